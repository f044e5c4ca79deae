/*
 * Builds one DXF drawing in the AutoCAD 2010 format from all entities of the project and saves it
 * in the target directory under the project file's name. Each class becomes a layer coloured with
 * the dictionary's default class colour. Points become inserts of a per-class block that carries
 * their attributes, lines become open polylines and polygons become closed ones, all with
 * projected X and Y and a getMSL height as Z. Layers and blocks are created when the first entity
 * of their class is met and are looked up by name afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using ObsaNex.Core.Projection;
using ObsaNex.Droid.Activities;
using ObsaNex.file.agi;

using netDxf;
using netDxf.Blocks;
using netDxf.Entities;
using netDxf.Header;
using netDxf.Tables;

namespace ObsaNex.Droid.Exporter
{
    public class ExportDXF: ExportBase
    {
        /// <summary>
        /// Positions come from the base class's Projette, so the projection given here fixes the
        /// drawing's X and Y.
        /// </summary>
        public ExportDXF(TELTEREXProjectionStyle projection) : base(projection) { }

        public void Proceed(string directory)
        {
            DxfDocument dxf = new DxfDocument(DxfVersion.AutoCad2010);

            // Entities are scanned once per class, so the drawing receives them grouped by class,
            // and an entity whose classe matches no class name is never exported.
            foreach (agiClass agiClass in ProjectControler.CurrentAgi.ListClass)
            {
                foreach (agiEntity p in ProjectControler.CurrentAgi.entities)
                {
                    if (p.classe != agiClass.Name) continue;

                    netDxf.Tables.Layer dxfLayer = null;

                    // Layer names replace spaces with underscores, so "Street lamp" gives layer
                    // "Street_lamp", and class names that become equal this way share one layer.
                    // Only classes with at least one entity get a layer.
                    if (!dxf.Layers.Contains(agiClass.Name.Replace(" ", "_")))
                    {
                        dxfLayer = new netDxf.Tables.Layer(agiClass.Name.Replace(" ", "_"));
                        dxf.Layers.Add(dxfLayer);
                        // The colour falls back to black when the dictionary has no class of that
                        // name or the class has no default colour.
                        var color = ProjectControler.CurrentDico.GetClassByName(agiClass.Name)?.DefaultColor;
                        dxfLayer.Color = new AciColor(color ?? System.Drawing.Color.Black);
                    }
                    else
                    {
                        dxfLayer = dxf.Layers[agiClass.Name.Replace(" ", "_")];
                    }

                    // Shape types other than these three are left out of the drawing.
                    switch (p.type)
                    {
                        case ObsaNex.Core.GsiShapeType.Point3D:
                            Block dxfBlock = null;

                            // The block is named like the layer and is built from the first point
                            // of the class, so its attribute definitions are only that point's
                            // attribute keys.
                            if (!dxf.Blocks.Contains(p.classe.Replace(" ", "_")))
                            {
                                dxfBlock = new Block(p.classe.Replace(" ", "_"));
                                dxfBlock.Layer = dxfLayer;

                                // The block's geometry is a single point at its origin, and the
                                // insert places it at the entity.
                                dxfBlock.Entities.Add(new netDxf.Entities.Point());

                                Vector3 pos = new Vector3();
                                // Definitions stack upwards: the first at Y 0.2, the next at 0.8,
                                // then 1.4, each step being 0.2 plus the 0.4 text height. All are
                                // hidden except a tag equal to "name" in any letter case, which
                                // stays visible.
                                foreach (var kStr in p.Attrib)
                                {
                                    AttributeDefinition dxfAttr = new AttributeDefinition(kStr.Key.Replace(" ", "_"), 0.4, TextStyle.Default);
                                    dxfAttr.Flags = AttributeFlags.Hidden;
                                    pos.Y = pos.Y + 0.2;
                                    dxfAttr.Position = pos;
                                    pos.Y = pos.Y + 0.4;
                                    var color = ProjectControler.CurrentDico.GetClassByName(agiClass.Name)?.DefaultColor;
                                    dxfAttr.Color = new AciColor(color ?? System.Drawing.Color.Black);
                                    if (dxfAttr.Tag.Equals("name", StringComparison.OrdinalIgnoreCase))
                                        dxfAttr.Flags = AttributeFlags.None;

                                    // Any exception from adding a definition is ignored, and that
                                    // definition is left out of the block.
                                    try
                                    {
                                        dxfBlock.AttributeDefinitions.Add(dxfAttr);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }
                            else
                            {
                                dxfBlock = dxf.Blocks[p.classe.Replace(" ", "_")];
                            }

                            agiPoint pStart = p.objGeo.MoyenneDesSommets;

                            double x1, y1;
                            // The point entity only carries the projected position with the getMSL
                            // height as Z; it is not added to the drawing, only the insert is.
                            Projette(pStart.x, pStart.y, out x1, out y1);
                            var _pt = new netDxf.Entities.Point(x1, y1, pStart.getMSL(MapActivity.TheMap.GrilleAltitude, ProjectionManager.ProjectionStyleWgs84));
                            _pt.Layer = dxfLayer;

                            // The insert takes its attributes from the block's definitions, which
                            // is why the loop below sets values by tag instead of adding
                            // attributes.
                            var dxfInsert = new Insert(dxfBlock);
                            dxfInsert.Layer = dxfLayer;
                            dxfInsert.Position = _pt.Position;

                            var color2 = ProjectControler.CurrentDico.GetClassByName(agiClass.Name)?.DefaultColor;
                            dxfInsert.Color = new AciColor(color2 ?? System.Drawing.Color.Black);

                            Vector3 _position = _pt.Position;
                            foreach (var kStr in p.Attrib)
                            {
                                // The insert's attributes are positioned relative to the point
                                // with the same 0.2 and 0.4 steps used in the block definition. A
                                // key the block (built from the class's first point) lacks is skipped.
                                if (dxfInsert.Attributes.AttributeWithTag(kStr.Key.Replace(" ", "_")) == null) continue;
                                dxfInsert.Attributes.AttributeWithTag(kStr.Key.Replace(" ", "_")).Value = kStr.Value;
                                _position.Y = _position.Y + 0.2;
                                dxfInsert.Attributes.AttributeWithTag(kStr.Key.Replace(" ", "_")).Position = _position;
                                _position.Y = _position.Y + 0.4;
                            }
                            dxf.AddEntity(dxfInsert);

                            break;

                        case ObsaNex.Core.GsiShapeType.PolyLine3D:

                            // An open polyline runs through every vertex in stored order, each
                            // with projected X and Y and its getMSL height.
                            List<Vector3> vecPolylineOpen = new List<Vector3>();
                            foreach (agiPoint p1 in p.objGeo.ListeDesSommets)
                            {
                                double x2, y2;
                                Projette(p1.x, p1.y, out x2, out y2);
                                vecPolylineOpen.Add(new Vector3(x2, y2, p1.getMSL(MapActivity.TheMap.GrilleAltitude, ProjectionManager.ProjectionStyleWgs84)));
                            }
                            var polyline = new Polyline(vecPolylineOpen);
                            polyline.Layer = dxfLayer;
                            dxf.AddEntity(polyline);

                            break;

                        case ObsaNex.Core.GsiShapeType.Polygone3D:

                            List<Vector3> vecPolyline = new List<Vector3>();

                            foreach (agiPoint p1 in p.objGeo.ListeDesSommets)
                            {
                                double x2, y2;
                                Projette(p1.x, p1.y, out x2, out y2);
                                vecPolyline.Add(new Vector3(x2, y2, p1.getMSL(MapActivity.TheMap.GrilleAltitude, ProjectionManager.ProjectionStyleWgs84)));
                            }

                            // The first vertex is appended again at the end, so the closed outline
                            // returns explicitly to its start point.
                            double xx1, yy1;
                            Projette(p.objGeo.ListeDesSommets[0].x, p.objGeo.ListeDesSommets[0].y, out xx1, out yy1);
                            vecPolyline.Add(new Vector3(xx1, yy1, p.objGeo.ListeDesSommets[0].getMSL(MapActivity.TheMap.GrilleAltitude, ProjectionManager.ProjectionStyleWgs84)));

                            var polyline2 = new Polyline(vecPolyline, true);
                            polyline2.Layer = dxfLayer;
                            dxf.AddEntity(polyline2);

                            break;
                    }
                }
            }

            // The output name is the project file's name without directory or extension plus
            // ".dxf", placed inside the target directory.
            string dxfFile = Path.Combine(directory, Path.GetFileNameWithoutExtension(ProjectControler.CurrentAgi.fileName) + ".dxf");
            dxf.Save(dxfFile);

        }

    }
}
