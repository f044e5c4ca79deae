/*
 * Writes one GeoJSON feature collection per class into the target directory, using each point's
 * longitude and latitude instead of the export projection. Points become Point features with a
 * getMSL height, lines become LineString features and polygons become single-ring Polygon
 * features, each carrying a copy of the entity's attributes as properties. A class file is written
 * only when the class produced at least one feature.
 */
using System.Linq;
using System.IO;

using ObsaNex.Core.Projection;
using ObsaNex.Droid.Activities;
using ObsaNex.file.agi;

using ThinkGeo.MapSuite.Shapes;

using GeoJSON.Net.Feature;
using GeoJSON.Net.Geometry;
using LineString = GeoJSON.Net.Geometry.LineString;
using Point = GeoJSON.Net.Geometry.Point;
using Polygon = GeoJSON.Net.Geometry.Polygon;
using Position = GeoJSON.Net.Geometry.Position;
using Feature = GeoJSON.Net.Feature.Feature;
using Newtonsoft.Json;

namespace ObsaNex.Droid.Exporter
{
    /// <summary>
    /// Export GeoJson file
    /// </summary>
    public class ExportGeoJson: ExportBase
    {
        public ExportGeoJson(TELTEREXProjectionStyle projection) : base(projection) { }

        /// <summary>
        /// Proceed the export to GeoJson file
        /// </summary>
        /// <param name="directory">Directory.</param>
        public void Proceed(string directory)
        {
            foreach (var item in ProjectControler.CurrentAgi.ListClass)
            {
                // A fresh collection is made per class, so each file holds only that class's
                // features.
                var geoJSON = new FeatureCollection();
                foreach (var p in ProjectControler.CurrentAgi.entities)
                {
                    if (p.classe != item.Name) continue;

                    switch (p.type)
                    {
                        case ObsaNex.Core.GsiShapeType.Point3D:

                            agiPoint pCenter = p.objGeo.MoyenneDesSommets;

                            // GeoJSON.Net's Position takes latitude first and writes longitude
                            // first when serialized, as GeoJSON orders coordinates.
                            var _p = new Position(pCenter.Latitude, pCenter.Longitude, pCenter.getMSL(MapActivity.TheMap.GrilleAltitude, ProjectionManager.ProjectionStyleWgs84));
                            var _point = new Point(_p);

                            // Attributes are copied into a new property dictionary for each
                            // feature.
                            var _attrs = new System.Collections.Generic.Dictionary<string, object>();
                            foreach (var v in p.Attrib)
                            {
                                _attrs.Add(v.Key, v.Value);
                            }
                            var _ptFeature = new Feature(_point, _attrs);
                            geoJSON.Features.Add(_ptFeature);
                            break;

                        case ObsaNex.Core.GsiShapeType.PolyLine3D:
                            // A line needs two or more vertices and a polygon three or more;
                            // entities below that are skipped, as in the shapefile export.
                            if (p.objGeo.getNbSommet() <= 1) continue;

                            var _lineString = new System.Collections.Generic.List<IPosition>();
                            foreach (agiPoint p1 in p.objGeo.ListeDesSommets)
                            {
                                // Line vertices carry no altitude, unlike points.
                                _lineString.Add(new Position(p1.Latitude, p1.Longitude));
                            }

                            var _attrs2 = new System.Collections.Generic.Dictionary<string, object>();
                            foreach (var v in p.Attrib)
                            {
                                _attrs2.Add(v.Key, v.Value);
                            }
                            var _line = new LineString(_lineString);
                            var _polylineFeature = new Feature(_line, _attrs2);
                            geoJSON.Features.Add(_polylineFeature);

                            break;

                        case ObsaNex.Core.GsiShapeType.Polygone3D:
                            if (p.objGeo.getNbSommet() <= 2) continue;
                            var _ring = new System.Collections.Generic.List<IPosition>();
                            // The ThinkGeo polygon serves only to test and fix the ring's winding;
                            // its vertices are stored with X as longitude and Y as latitude.
                            PolygonShape _polygone = new PolygonShape();
                            foreach (agiPoint p1 in p.objGeo.ListeDesSommets)
                            {
                                _polygone.OuterRing.Vertices.Add(new Vertex((p1.Longitude), p1.Latitude));
                            }
                            // Repeating the first vertex closes the ring, since GeoJSON requires
                            // the first and last positions of a ring to match.
                            _polygone.OuterRing.Vertices.Add(new Vertex((p.objGeo.ListeDesSommets[0].Longitude), p.objGeo.ListeDesSommets[0].Latitude));

                            // A clockwise ring is reversed, so the written exterior ring is
                            // counter-clockwise, as the GeoJSON standard recommends.
                            if (!_polygone.OuterRing.IsCounterClockwise())
                            {
                                _polygone.OuterRing.ReversePoints();
                            }
                            foreach (var c in _polygone.OuterRing.Vertices)
                            {
                                // Y and X are swapped back into Position's latitude, longitude
                                // order.
                                _ring.Add(new Position(c.Y, c.X));
                            }

                            var _attrs3 = new System.Collections.Generic.Dictionary<string, object>();
                            foreach (var v in p.Attrib)
                            {
                                _attrs3.Add(v.Key, v.Value);
                            }

                            // The polygon has a single outer ring and no holes.
                            var rings = new System.Collections.Generic.List<LineString>();
                            rings.Add(new LineString(_ring));
                            var _gon = new Polygon(rings);

                            var _polygonFeature = new Feature(_gon, _attrs3);
                            geoJSON.Features.Add(_polygonFeature);
                            break;
                    }
                }

                if (geoJSON.Features.Any())
                {
                    // The file name comes from the class object's string conversion, not from its
                    // Name directly.
                    var geoJsonFile = Path.Combine(directory, "" + item + ".geojson");
                    // Creating the directory first lets the export target a folder that does not
                    // exist yet; an existing folder is left as it is.
                    Directory.CreateDirectory(Path.GetDirectoryName(geoJsonFile));
                    string output = JsonConvert.SerializeObject(geoJSON);
                    // WriteAllText replaces a file of the same name from an earlier export.
                    File.WriteAllText(geoJsonFile, output);
                }
            }
        }
    }
}
