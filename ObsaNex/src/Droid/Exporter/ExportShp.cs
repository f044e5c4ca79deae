/*
 * Writes each class of the current project to its own shapefile, with one DBF column per class
 * column. Proceed drives the export. For each class it builds the column list, recreates the file
 * for the class's shape type and opens it read-write inside an edit transaction. It then adds a
 * feature for each entity of that class, with projected vertices, before committing and closing.
 * GetColumns and GetAgiColumn match attribute keys to columns through the same
 * ShapeHelper.FormatColumnName step that CreateColumns uses to name them. A class that yields no
 * feature has its file deleted; any other gets a .prj copied from the app assets when one matches.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Android.Content;
using ObsaNex.Core;
using ObsaNex.Droid.Activities;
using ObsaNex.Tools;
using ThinkGeo.MapSuite.Layers;
using ThinkGeo.MapSuite.Shapes;

namespace ObsaNex.Droid.Exporter
{
    public class ExportShp : ExportBase
    {
        /// <summary>
        /// The projection is handed to the base class; Proceed later reads its ProjCode through
        /// ProjStyle and converts coordinates through Projette.
        /// </summary>
        public ExportShp(Core.Projection.TELTEREXProjectionStyle projection) : base(projection)
        {
        }

        /// <summary>
        /// Any file already at the target name is deleted and recreated, so a rerun replaces
        /// earlier exports. The projection file is only written when an asset named after the
        /// export projection's code exists under "prj".
        /// </summary>
        public void Proceed(string directory, Context context)
        {
            foreach (var ac in ProjectControler.CurrentAgi.ListClass)
            {
                string filename = Path.Combine(directory, ac.Name + ".shp");
                var hasData = false;
                // Columns are built before the old file is deleted, so a duplicate column name
                // throws here and leaves this class's earlier file untouched. Classes already
                // exported in this run stay written.
                var listeDesColonnes = CreateColumns(ac);

                // The delete clears any earlier export so that CreateShapeFile starts from a new,
                // empty file.
                ShapeHelper.Delete(filename);
                switch (ac.ShapeType)
                {
                    case GsiShapeType.Point:
                        ShapeFileFeatureLayer.CreateShapeFile(ShapeFileType.Point, filename, listeDesColonnes);
                        break;
                    case GsiShapeType.Polyligne:
                        ShapeFileFeatureLayer.CreateShapeFile(ShapeFileType.Polyline, filename,listeDesColonnes);
                        break;
                    case GsiShapeType.Polygone:
                        ShapeFileFeatureLayer.CreateShapeFile(ShapeFileType.Polygon, filename, listeDesColonnes);
                        break;
                }

                var shapeFileFeatureLayer = new ShapeFileFeatureLayer(filename, GeoFileReadWriteMode.ReadWrite);
                shapeFileFeatureLayer.Open();
                // Features are buffered in this transaction and only reach the file at
                // CommitTransaction, after every entity has been scanned.
                shapeFileFeatureLayer.EditTools.BeginTransaction();

                // All entities are scanned once per class and filtered by exact class name, so the
                // work grows with classes times entities.
                foreach (var ae in ProjectControler.CurrentAgi.entities)
                {
                    if (ae.classe == ac.Name)
                    {
                        switch (ac.ShapeType)
                        {
                            case GsiShapeType.Point:
                                // A point needs at least one vertex. It is placed at
                                // MoyenneDesSommets rather than at a single vertex, and its Z
                                // comes from getMSL with the map's altitude grid and the WGS84
                                // style.
                                if (ae.objGeo.getNbSommet() <= 0) continue;
                                hasData = true;
                                Projette(ae.objGeo.MoyenneDesSommets.x, ae.objGeo.MoyenneDesSommets.y, out var xp, out var yp);
                                shapeFileFeatureLayer.EditTools.Add(new PointShape(xp, yp, ae.objGeo.MoyenneDesSommets.getMSL(MapActivity.TheMap.GrilleAltitude, Core.Projection.ProjectionManager.ProjectionStyleWgs84)),
                                    GetColumns(ac, ae));
                                break;
                            case GsiShapeType.Polyligne:
                                // A line needs at least two vertices; an entity with fewer is
                                // skipped and does not set hasData.
                                if (ae.objGeo.getNbSommet() <= 1) continue;
                                hasData = true;
                                var line = new LineShape();
                                foreach (var ap in ae.objGeo.ListeDesSommets)
                                {
                                    Projette(ap.x, ap.y, out var xl, out var yl);
                                    line.Vertices.Add(new Vertex(xl, yl));
                                }
                                shapeFileFeatureLayer.EditTools.Add(line, GetColumns(ac, ae));
                                break;
                            case GsiShapeType.Polygone:
                                // A polygon needs at least three vertices. Each vertex is
                                // projected in stored order into the outer ring.
                                if (ae.objGeo.getNbSommet() <= 2) continue;
                                hasData = true;
                                var polygon = new PolygonShape();
                                foreach (var ap in ae.objGeo.ListeDesSommets)
                                {
                                    Projette(ap.x, ap.y, out var x, out var y);
                                    polygon.OuterRing.Vertices.Add(new Vertex(x, y));
                                }
                                // The ring is closed by comparing the unprojected first and last
                                // vertices. For example, vertices A, B, C with A different from C
                                // give the ring A, B, C, A with four vertices. If they already
                                // match, nothing is appended.
                                if (ae.objGeo.getSommetAt(0).x != ae.objGeo.getSommetAt(ae.objGeo.getNbSommet()-1).x ||
                                    ae.objGeo.getSommetAt(0).y != ae.objGeo.getSommetAt(ae.objGeo.getNbSommet()-1).y)
                                {
                                    Projette(ae.objGeo.getSommetAt(0).x, ae.objGeo.getSommetAt(0).y, out var x, out var y);
                                    polygon.OuterRing.Vertices.Add(new Vertex(x, y));
                                }
                                shapeFileFeatureLayer.EditTools.Add(polygon, GetColumns(ac, ae));
                                break;
                        }
                    }
                }

                shapeFileFeatureLayer.EditTools.CommitTransaction();
                shapeFileFeatureLayer.Close();

                // hasData stays false when every entity of the class was skipped or none exists,
                // and the empty shapefile is then removed.
                if (!hasData)
                {
                    ShapeHelper.Delete(filename);
                }
                else
                {
                    //create projection file
                    var prjf = Path.Combine(directory, ac.Name + ".prj");
                    // The assets under "prj" are searched for a name equal to the projection code
                    // plus ".prj", compared case-sensitively.
                    var assetList = context.Assets.List("prj");

                    foreach (var fn in assetList)
                    {
                        if (fn.Equals(ProjStyle.ProjCode + ".prj"))
                        {
                            // The projection text is read and written as ISO-8859-1 and overwrites
                            // any existing .prj of the same name.
                            using (var stwPrj = new StreamWriter(prjf, false, System.Text.Encoding.GetEncoding("iso-8859-1")))
                            {
                                using (var srPrj = new StreamReader(context.Assets.Open("prj/" + fn), System.Text.Encoding.GetEncoding("iso-8859-1")))
                                {
                                    stwPrj.Write(srPrj.ReadToEnd());
                                }
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Maps each class column to a DBF column. Text gets width 253, Fichier 254 and numbers
        /// width 12; any other type becomes a 252-wide string. Names pass through
        /// ShapeHelper.FormatColumnName, so two names that format alike collide.
        /// </summary>
        private List<DbfColumn> CreateColumns(@file.agi.agiClass ac)
        {
            var dbfColumns = new List<DbfColumn>();

            foreach (var col in ac.ListColumn)
            {
                var colName = ShapeHelper.FormatColumnName(col.name);
                DbfColumn dbfColumn;
                switch (col.type)
                {
                    case @file.fdi.AttribType.Texte:
                        dbfColumn = new DbfColumn(colName, DbfColumnType.String, 253, 0);
                        break;
                    case @file.fdi.AttribType.Fichier:
                        dbfColumn = new DbfColumn(colName, DbfColumnType.String, 254, 0);
                        break;
                    case @file.fdi.AttribType.Numerique:
                        var fda = ProjectControler.CurrentDico.GetAttributeByNames(ac.Name, col.name) as @file.fdi.fdiAttribute_Numeric;
                        // Decimals come from the dictionary attribute's NbDigit and fall back to 0
                        // when no numeric attribute matches. The cap below keeps them within the
                        // width of 12; NbDigit 15, for example, becomes 12.
                        var decimals = fda?.NbDigit ?? 0;
                        decimals = Math.Min(decimals, 12);
                        dbfColumn = new DbfColumn(colName, DbfColumnType.Numeric, 12, decimals);
                        break;
                    default:
                        dbfColumn = new DbfColumn(colName, DbfColumnType.String, 252, 0);
                        break;
                }

                // The comparison ignores case, so "Name" and "NAME" count as the same column and
                // throw.
                if (ColumnExists(dbfColumns,dbfColumn.ColumnName))
                {
                    throw new System.ApplicationException("Il n'est pas possible d'ajouter 2 fois la colonne '" + colName + "' dans cette couche.");
                }

                dbfColumns.Add(dbfColumn);
            }

            return dbfColumns;
        }

        private static bool ColumnExists(List<DbfColumn> lCol, string name)
        {
            return lCol.Any(ecol => ecol.ColumnName.Equals(name, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Builds the field values for one entity, keyed by the formatted column name. If two
        /// attribute keys format to the same name, Dictionary.Add throws ArgumentException.
        /// </summary>
        private Dictionary<string, string> GetColumns(@file.agi.agiClass ac, @file.agi.agiEntity ae)
        {
            var dicValue = new Dictionary<string, string>();

            foreach (var kvp in ae.Attrib)
            {
                var key = ShapeHelper.FormatColumnName(kvp.Key);
                var value = Convert.ToString(kvp.Value);

                // A key with no matching column yields null here; its value has no field to go
                // to and is left out.
                var col = GetAgiColumn(ac, key);
                if (col == null) continue;
                if (col.type == @file.fdi.AttribType.Numerique)
                {
                    // Numeric values are parsed and written back with the invariant culture.
                    // Unparsable text becomes "0".
                    value = double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out var dval) ? dval.ToString(CultureInfo.InvariantCulture) : "0";
                }

                // Every value, numeric ones included, passes through Truncate(250) before being
                // stored.
                dicValue.Add(key, value.Truncate(250));
            }

            return dicValue;
        }

        /// <summary>
        /// Returns the first column whose formatted name equals fieldName, ignoring case, or null
        /// when none does.
        /// </summary>
        private static @file.agi.agiColumn GetAgiColumn(@file.agi.agiClass ac, string fieldName)
        {
            return ac.ListColumn.FirstOrDefault(c => ShapeHelper.FormatColumnName(c.name).Equals(fieldName, StringComparison.InvariantCultureIgnoreCase));
        }
    }
}
