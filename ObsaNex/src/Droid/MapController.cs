/*
 * Init builds a fixed stack of overlays on the map view: tile base map, WMS, user background
 * files, project, marks and popups. ApplyMapProjection derives the map projection from the
 * base-map choice and the user projection. When that projection changes, every layer whose data is
 * in WGS84 gets a new projection object, and positions given as longitude and latitude go through
 * ToMap. User background files are read by extension into layers. Taps either measure distances or
 * open an attribute popup, and the remaining methods keep the GPS, impact and navigation marks up
 * to date. Until SetBackgroundProjection has run, ApplyMapProjection does nothing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Widget;
using ObsaNex.Core.AltitudeGrid;
using ObsaNex.Core.Projection;
using ObsaNex.Droid.Activities;
using ObsaNex.Droid.CustomLayer.jp2;
using ObsaNex.Droid.Exporter;
using ObsaNex.Droid.ToShare;
using ObsaNex.file.agi;
using ThinkGeo.MapSuite;
using ThinkGeo.MapSuite.Android;
using ThinkGeo.MapSuite.Layers;
using ThinkGeo.MapSuite.Shapes;

namespace ObsaNex.Droid
{
    /// <summary>
    /// Owns the map view and its overlays (base map, WMS, user backgrounds, project, GPS and navigation marks, popup)
    /// and the geoid grid. The map is shown in Google Mercator under a tile base map, otherwise in the user's projection;
    /// the project is kept in WGS84 and drawn through Proj4ProjectionFromWGS84.
    /// </summary>
    public class MapController : IDisposable
    {
        /// <summary>
        /// Used for toasts, strings, popups and the compass call in Navigation.
        /// </summary>
        private readonly Activity _owner;
        private readonly LayerOverlay _baseOverlay = new LayerOverlay();
        private readonly LayerOverlay _wmsOverlay = new LayerOverlay();
        private readonly LayerOverlay _marksOverlay = new LayerOverlay();
        private readonly PopupOverlay _popupOverlay = new PopupOverlay();
        /// <summary>
        /// The four mark layers hold features in map coordinates; ToMap converts positions before
        /// they are added.
        /// </summary>
        private readonly InMemoryFeatureLayer _gpsLayer = new InMemoryFeatureLayer();
        private readonly InMemoryFeatureLayer _impactLayer = new InMemoryFeatureLayer();
        private readonly InMemoryFeatureLayer _navigationLayer = new InMemoryFeatureLayer();
        private readonly InMemoryFeatureLayer _measureLayer = new InMemoryFeatureLayer();
        /// <summary>
        /// The last tile base map chosen. Opening user files never changes it, so under a tile map
        /// the map stays in Google Mercator even with backgrounds open.
        /// </summary>
        private BackgroundEnumStyle _baseMap = BackgroundEnumStyle.OpenStreetMap;
        /// <summary>
        /// The projection the map is drawn in. It stays null until the first ApplyMapProjection
        /// with a user projection, and that null also tells ApplyMapProjection there is no centre
        /// to keep.
        /// </summary>
        private TELTEREXProjectionStyle _mapStyle;
        private bool _measureMode;

        public MapController(Activity owner, MapView mapView)
        {
            _owner = owner;
            AndroidMap = mapView;
        }

        public MapView AndroidMap { get; }

        /// <summary>Geoid grid turning ellipsoid heights into sea-level heights.</summary>
        public GridBase GrilleAltitude { get; set; } = new NullGrid();

        public TELTEREXProjectionStyle UserBackgroundProjection { get; private set; }

        /// <summary>"GoogleMap" while the map is in Google Mercator (tile base maps), else the user projection's name.</summary>
        public string CurrentProjectionName { get; private set; }

        /// <summary>Map to WGS84 (internal: map, external: WGS84); null when the map is in WGS84.</summary>
        public Proj4Projection Proj4ProjectionToWGS84 { get; private set; }

        /// <summary>WGS84 to map (internal: WGS84, external: map); null when the map is in WGS84.</summary>
        public Proj4Projection Proj4ProjectionFromWGS84 { get; private set; }

        public LayerOverlay ProjectOverlay { get; private set; }
        public LayerOverlay BkgOverlay { get; private set; }

        /// <summary>The user background files currently shown.</summary>
        public string[] BkgFileNames { get; private set; }

        /// <summary>Stake-out points of a background CSV (column "Implantation Realisée" = "oui"/"non"), else null.</summary>
        public IEnumerable<Feature> NavCsvFeatures { get; private set; }
        /// <summary>
        /// Set by callers to the stake-out point being worked on; cleared whenever the background
        /// files are reopened.
        /// </summary>
        public Feature NavCsvFeature { get; set; }

        /// <summary>While on, map taps measure the distance along the tapped points.</summary>
        public bool MeasureDistanceBetweenLocationMode
        {
            get { return _measureMode; }
            set
            {
                // Switching the mode either way drops the points measured so far, so each
                // measurement starts from the first tap after it is turned on.
                _measureMode = value;
                _measureLayer.InternalFeatures.Clear();
            }
        }

        public void Init()
        {
            // These overlays stay null until Init runs, which ApplyMapProjection and Dispose allow
            // for.
            ProjectOverlay = new LayerOverlay();
            BkgOverlay = new LayerOverlay();
            // The GPS layer is added last of the mark layers, so it is drawn over the navigation,
            // measure and impact marks.
            _marksOverlay.Layers.Add("Impacts", _impactLayer);
            _marksOverlay.Layers.Add("Measure", _measureLayer);
            _marksOverlay.Layers.Add("Navigation", _navigationLayer);
            _marksOverlay.Layers.Add("Gps", _gpsLayer);
            // Overlays are drawn in the order they are added: user backgrounds cover the base map
            // and WMS, and the project covers the backgrounds.
            AndroidMap.Overlays.Add("Base", _baseOverlay);
            AndroidMap.Overlays.Add("Wms", _wmsOverlay);
            AndroidMap.Overlays.Add("Background", BkgOverlay);
            AndroidMap.Overlays.Add("Project", ProjectOverlay);
            AndroidMap.Overlays.Add("Marks", _marksOverlay);
            AndroidMap.Overlays.Add("Popup", _popupOverlay);
            // Starts on OpenStreetMap; the projection is not applied yet, because no user
            // projection has been set.
            OpenBackground(BackgroundEnumStyle.OpenStreetMap, null, false, 0);
            AddTapEvent();
        }

        public void SetBackgroundProjection(TELTEREXProjectionStyle projection)
        {
            // The user projection decides the map projection when there is no tile base map. It is
            // also the source projection of user shapefiles, CSV and DXF files.
            UserBackgroundProjection = projection;
            ApplyMapProjection();
        }

        /// <summary>
        /// Sets the map's projection from the base map and the user projection; when it changes, the view and the layers
        /// drawn from WGS84 follow.
        /// </summary>
        private void ApplyMapProjection()
        {
            if (UserBackgroundProjection == null) return;
            // A tile base map forces Google Mercator; only without one is the map drawn in the
            // user projection.
            var mapStyle = _baseMap == BackgroundEnumStyle.None || _baseMap == BackgroundEnumStyle.UserDefined
                ? UserBackgroundProjection
                : ProjectionManager.ProjectionStyleGoogle;
            // Nothing changes when the projection in effect is the same, for example when
            // switching between two tile base maps.
            if (mapStyle == _mapStyle) return;

            // The view centre is taken in WGS84 with the old projections before they are replaced.
            // It is then re-projected with the new ones at the same scale, so the same place stays
            // in view.
            PointShape center = _mapStyle == null ? null : GetDeprojectedPointShape(AndroidMap.CurrentExtent.GetCenterPoint()) as PointShape;
            double scale = AndroidMap.CurrentScale;
            _mapStyle = mapStyle;
            CurrentProjectionName = mapStyle.IsGoogleMap() ? "GoogleMap" : mapStyle.Name;
            Proj4ProjectionToWGS84 = ProjectionManager.GetProjectionToWGS84(mapStyle);
            Proj4ProjectionFromWGS84 = ProjectionManager.GetProjectionFromWGS84(mapStyle);
            AndroidMap.MapUnit = mapStyle.GetProjectionUnit();
            // The full extent is the world, either in degrees or as ±20037508.34 map units; every
            // projection not in degrees gets those bounds before the zoom below.
            AndroidMap.CurrentExtent = AndroidMap.MapUnit == GeographyUnit.DecimalDegree
                ? new RectangleShape(-180, 90, 180, -90)
                : new RectangleShape(-20037508.34, 20037508.34, 20037508.34, -20037508.34);
            if (center != null) AndroidMap.ZoomTo(ToMap(center.X, center.Y), scale);

            foreach (var overlay in new[] { ProjectOverlay, BkgOverlay })
            {
                if (overlay == null) continue;
                foreach (var layer in overlay.Layers.OfType<FeatureLayer>())
                {
                    // Only layers reading WGS84 data are matched, by their internal parameter
                    // string; each one gets a new projection to the new map and is opened.
                    if (layer.FeatureSource.Projection is Proj4Projection p && p.InternalProjectionParametersString == Proj4Projection.GetWgs84ParametersString())
                    {
                        layer.FeatureSource.Projection = NewProjectionFromWgs84();
                        layer.FeatureSource.Projection?.Open();
                    }
                }
            }
        }

        private PointShape ToMap(double lon, double lat)
        {
            var p = new PointShape(lon, lat);
            // Returns the input point itself when the map is in WGS84, and a converted point
            // otherwise.
            return Proj4ProjectionFromWGS84 == null ? p : (PointShape)Proj4ProjectionFromWGS84.ConvertToExternalProjection(p);
        }

        /// <summary>A WGS84 copy of a shape given in map coordinates.</summary>
        public BaseShape GetDeprojectedPointShape(BaseShape shape)
        {
            return Proj4ProjectionToWGS84 == null ? shape : Proj4ProjectionToWGS84.ConvertToExternalProjection(shape);
        }

        public void OpenBackground(BackgroundEnumStyle style, string[] files, bool transparency, int etiquette)
        {
            switch (style)
            {
                case BackgroundEnumStyle.None:
                    // None empties the base map, and with _baseMap set to None, ApplyMapProjection
                    // switches to the user projection.
                    _baseOverlay.Layers.Clear();
                    _baseOverlay.TileCache = null;
                    break;
                case BackgroundEnumStyle.OpenStreetMap:
                    SetBaseLayer(new OpenStreetMapLayer(), Global.TileCacheOsmId);
                    break;
                case BackgroundEnumStyle.GoogleMapRoad:
                    SetBaseLayer(new GoogleMapsLayer { MapType = GoogleMapsMapType.RoadMap }, Global.TileCacheGM0Id);
                    break;
                case BackgroundEnumStyle.GoogleMapAerien:
                    SetBaseLayer(new GoogleMapsLayer { MapType = GoogleMapsMapType.Satellite }, Global.TileCacheGM2Id);
                    break;
                case BackgroundEnumStyle.UserDefined:
                    OpenUserFiles(files, transparency, etiquette);
                    break;
            }
            // User files only fill the background overlay; the base map, zoom levels and
            // projection stay as they were.
            if (style != BackgroundEnumStyle.UserDefined)
            {
                _baseMap = style;
                // OpenStreetMap uses its own zoom-level set; the other choices use the default
                // set.
                AndroidMap.ZoomLevelSet = style == BackgroundEnumStyle.OpenStreetMap ? new CustomOSMZoomLevelSet() : new ZoomLevelSet();
                ApplyMapProjection();
            }
            AndroidMap.Refresh();
        }

        private void SetBaseLayer(Layer layer, string cacheId)
        {
            _baseOverlay.Layers.Clear();
            _baseOverlay.Layers.Add(layer);
            // Each provider id has its own SQLite tile cache, so tiles from different providers
            // never mix.
            _baseOverlay.TileCache = new SqliteBitmapTileCache(Global.TileCachePath + cacheId, cacheId);
        }

        /// <summary>User files as background layers, one per file (named after the file): shp, agi, images, stake-out csv.</summary>
        private void OpenUserFiles(string[] files, bool transparency, int etiquette)
        {
            // The file list is stored before the null check, so passing null clears the
            // backgrounds and records null.
            BkgFileNames = files;
            BkgOverlay.Layers.Clear();
            NavCsvFeatures = null;
            NavCsvFeature = null;
            if (files == null) return;

            // Converts from the user projection to the current map, for shapefiles, stake-out CSV
            // and DXF files, whose coordinates are in the user projection; when it is null,
            // coordinates are used as read.
            var fromUser = ProjectionManager.GetProjection(UserBackgroundProjection, _mapStyle);
            foreach (var file in files)
            {
                // Each file is loaded in its own try, so a bad file shows a toast with its name
                // and the message while the others still load. Unknown extensions are skipped
                // without a message.
                try
                {
                    string name = Path.GetFileName(file);
                    switch (Path.GetExtension(file).ToLowerInvariant())
                    {
                        case ".shp":
                            var shp = new ShapeFileFeatureLayer(file) { Name = name };
                            shp.FeatureSource.Projection = fromUser;
                            BkgOverlay.Layers.Add(name, shp);
                            break;
                        case ".agi":
                            string message;
                            var agi = AgiDocument.Load(file, out message);
                            if (agi == null) throw new ApplicationException(message);
                            // Project files hold WGS84 data, so they go through the WGS84-to-map
                            // projection rather than the user one, along with the size and label
                            // settings.
                            ImporterAGI.Process(agi, null, BkgOverlay, Proj4ProjectionFromWGS84, transparency, Global.getSetting_SymbolSize(),
                                Global.getSetting_LineSize(), Global.getSetting_AreaSize(), etiquette, Global.getSetting_EtiquetteSize());
                            break;
                        case ".jp2":
                            BkgOverlay.Layers.Add(name, new CustomJpeg2000RasterLayer(file));
                            break;
                        case ".tif":
                        case ".jpg":
                        case ".png":
                            BkgOverlay.Layers.Add(name, new NativeImageRasterLayer(file));
                            break;
                        case ".csv":
                            var stakeOut = ReadStakeOut(file, fromUser);
                            BkgOverlay.Layers.Add(name, stakeOut);
                            // With several CSV files, the stake-out list is the one from the last
                            // file read.
                            NavCsvFeatures = stakeOut.InternalFeatures;
                            break;
                        case ".json":
                        case ".geojson":
                            // GeoJSON, KML and GPX are read as WGS84 longitude and latitude and
                            // reprojected when drawn.
                            BkgOverlay.Layers.Add(name, Wgs84Layer(ReadGeoJson(Newtonsoft.Json.Linq.JToken.Parse(File.ReadAllText(file)))));
                            break;
                        case ".kml":
                            // The KML and GPX readers are lazy, so their parse errors surface
                            // while Wgs84Layer enumerates them, which is still inside this try.
                            BkgOverlay.Layers.Add(name, Wgs84Layer(ReadKml(XDocument.Load(file))));
                            break;
                        case ".gpx":
                            BkgOverlay.Layers.Add(name, Wgs84Layer(ReadGpx(XDocument.Load(file))));
                            break;
                        case ".dxf":
                            var dxf = new InMemoryFeatureLayer();
                            // DXF coordinates are converted once at load time, unlike the WGS84
                            // formats.
                            foreach (var f in ReadDxf(File.ReadAllLines(file)))
                                dxf.InternalFeatures.Add(fromUser == null ? f : fromUser.ConvertToExternalProjection(f));
                            BkgOverlay.Layers.Add(name, dxf);
                            break;
                    }
                }
                catch (Exception e)
                {
                    Toast.MakeText(_owner, _owner.GetString(Resource.String.msg_invalid_file) + " " + Path.GetFileName(file) + ": " + e.Message, ToastLength.Long).Show();
                }
            }
            // Opens all the new layers together after loading.
            BkgOverlay.Open();
        }

        /// <summary>
        /// A stake-out list: a header line, then one point a line (";" or "," separated), X and Y (and Z) in the user
        /// projection; every column is kept, and "Implantation Realisée" starts at "non".
        /// </summary>
        private static InMemoryFeatureLayer ReadStakeOut(string file, Projection fromUser)
        {
            // Blank lines are dropped before the header is taken; an empty file throws on lines[0]
            // and is reported as a toast.
            var lines = File.ReadAllLines(file).Where(l => l.Trim().Length > 0).ToList();
            // The header decides the separator: "X;Y;Z;Nom" gives ';' and "X,Y,Z" gives ','. In
            // both cases decimals must use a point.
            char sep = lines[0].Contains(';') ? ';' : ',';
            var header = lines[0].Split(sep).Select(h => h.Trim()).ToArray();
            int ix = Array.FindIndex(header, h => h.Equals("X", StringComparison.OrdinalIgnoreCase));
            int iy = Array.FindIndex(header, h => h.Equals("Y", StringComparison.OrdinalIgnoreCase));
            int iz = Array.FindIndex(header, h => h.Equals("Z", StringComparison.OrdinalIgnoreCase));
            // The message names the required columns; OpenUserFiles reports the exception.
            if (ix < 0 || iy < 0) throw new ApplicationException("X;Y");
            var layer = new InMemoryFeatureLayer();
            foreach (var line in lines.Skip(1))
            {
                var cells = line.Split(sep);
                var columns = new Dictionary<string, string>();
                // Short rows are padded with empty values, and cells beyond the header are
                // ignored; when a header name repeats, the last column's value is kept.
                for (int i = 0; i < header.Length; i++) columns[header[i]] = i < cells.Length ? cells[i].Trim() : "";
                // Every point starts as not staked out unless the file has that column.
                if (!columns.ContainsKey("Implantation Realisée")) columns["Implantation Realisée"] = "non";
                // A missing Z column or an unreadable Z gives 0.
                double.TryParse(iz < 0 ? null : columns[header[iz]], NumberStyles.Float, CultureInfo.InvariantCulture, out double z);
                // X and Y are read straight from the cells, so an unreadable value, or a row
                // without those cells, throws and drops the whole file.
                BaseShape point = new PointShape(double.Parse(cells[ix], CultureInfo.InvariantCulture), double.Parse(cells[iy], CultureInfo.InvariantCulture), z);
                if (fromUser != null) point = fromUser.ConvertToExternalProjection(point);
                layer.InternalFeatures.Add(new Feature(point, columns));
            }
            return layer;
        }

        /// <summary>A layer of features given in WGS84, drawn through the map projection.</summary>
        private InMemoryFeatureLayer Wgs84Layer(IEnumerable<Feature> features)
        {
            var layer = new InMemoryFeatureLayer();
            foreach (var f in features) layer.InternalFeatures.Add(f);
            // When the map is in WGS84 this projection is null, and the features are drawn as
            // read.
            layer.FeatureSource.Projection = NewProjectionFromWgs84();
            return layer;
        }

        /// <summary>A layer's own copy of the WGS84-to-map projection (null when the map is in WGS84).</summary>
        private Proj4Projection NewProjectionFromWgs84()
        {
            // A new instance for each layer, built from the same parameter strings;
            // ApplyMapProjection replaces these when the map changes.
            return Proj4ProjectionFromWGS84 == null ? null
                : new Proj4Projection(Proj4ProjectionFromWGS84.InternalProjectionParametersString, Proj4ProjectionFromWGS84.ExternalProjectionParametersString);
        }

        /// <summary>GeoJSON (RFC 7946): a FeatureCollection, a Feature or a geometry; properties become columns.</summary>
        private static IEnumerable<Feature> ReadGeoJson(Newtonsoft.Json.Linq.JToken json)
        {
            // Dispatches on type; a FeatureCollection recurses into each of its features and
            // flattens the result.
            switch ((string)json["type"])
            {
                case "FeatureCollection":
                    return json["features"].SelectMany(ReadGeoJson).ToList();
                case "Feature":
                    var columns = new Dictionary<string, string>();
                    foreach (var p in (json["properties"] as Newtonsoft.Json.Linq.JObject)?.Properties() ?? Enumerable.Empty<Newtonsoft.Json.Linq.JProperty>())
                        columns[p.Name] = p.Value.Type == Newtonsoft.Json.Linq.JTokenType.Null ? "" : Convert.ToString(((Newtonsoft.Json.Linq.JValue)p.Value).Value, CultureInfo.InvariantCulture);
                    // A feature with null geometry, or with a geometry type not handled, gives no
                    // feature.
                    var shape = json["geometry"].Type == Newtonsoft.Json.Linq.JTokenType.Null ? null : GeoJsonShape(json["geometry"]);
                    return shape == null ? new Feature[0] : new[] { new Feature(shape, columns) };
                default:
                    // A bare geometry becomes one feature without columns.
                    var geometry = GeoJsonShape(json);
                    return geometry == null ? new Feature[0] : new[] { new Feature(geometry) };
            }
        }

        private static BaseShape GeoJsonShape(Newtonsoft.Json.Linq.JToken geometry)
        {
            var c = geometry["coordinates"];
            switch ((string)geometry["type"])
            {
                // Only the first two numbers of each position are read, so altitude is dropped.
                case "Point": return new PointShape((double)c[0], (double)c[1]);
                case "MultiPoint": var mp = new MultipointShape(); foreach (var p in c) mp.Points.Add(new PointShape((double)p[0], (double)p[1])); return mp;
                case "LineString": return new LineShape(Positions(c));
                case "MultiLineString": var ml = new MultilineShape(); foreach (var l in c) ml.Lines.Add(new LineShape(Positions(l))); return ml;
                case "Polygon": return GeoJsonPolygon(c);
                case "MultiPolygon": var mg = new MultipolygonShape(); foreach (var g in c) mg.Polygons.Add(GeoJsonPolygon(g)); return mg;
                // GeometryCollection and unknown types return null.
                default: return null;
            }
        }

        private static IEnumerable<Vertex> Positions(Newtonsoft.Json.Linq.JToken positions) => positions.Select(p => new Vertex((double)p[0], (double)p[1]));

        private static PolygonShape GeoJsonPolygon(Newtonsoft.Json.Linq.JToken rings)
        {
            // The first ring is the outer boundary and any further rings are holes.
            var polygon = new PolygonShape(new RingShape(Positions(rings[0])));
            foreach (var inner in rings.Skip(1)) polygon.InnerRings.Add(new RingShape(Positions(inner)));
            return polygon;
        }

        /// <summary>KML placemarks (Point, LineString, Polygon, also inside MultiGeometry); name and data become columns.</summary>
        private static IEnumerable<Feature> ReadKml(XDocument kml)
        {
            // Placemarks are found at any depth, so folders and documents are flattened.
            foreach (var placemark in kml.Descendants().Where(e => e.Name.LocalName == "Placemark"))
            {
                var columns = new Dictionary<string, string>();
                var name = placemark.Elements().FirstOrDefault(e => e.Name.LocalName == "name");
                if (name != null) columns["name"] = name.Value.Trim();
                // Data takes the text of its value child, SimpleData its own text. An entry
                // without a name is stored under an empty key, and a later entry overwrites an
                // earlier one with the same name.
                foreach (var data in placemark.Descendants().Where(e => e.Name.LocalName == "Data" || e.Name.LocalName == "SimpleData"))
                    columns[(string)data.Attribute("name") ?? ""] = data.Name.LocalName == "Data" ? data.Elements().FirstOrDefault(e => e.Name.LocalName == "value")?.Value ?? "" : data.Value;
                // Every geometry element below the placemark becomes its own feature, and they all
                // share one column dictionary, so a MultiGeometry gives several features.
                foreach (var g in placemark.Descendants())
                {
                    BaseShape shape = null;
                    // A point takes the first tuple of its coordinates.
                    if (g.Name.LocalName == "Point") shape = new PointShape(KmlCoordinates(g)[0]);
                    else if (g.Name.LocalName == "LineString") shape = new LineShape(KmlCoordinates(g));
                    else if (g.Name.LocalName == "Polygon")
                    {
                        // A polygon without an outerBoundaryIs makes First throw, and the file is
                        // reported.
                        var polygon = new PolygonShape(new RingShape(KmlCoordinates(g.Elements().First(e => e.Name.LocalName == "outerBoundaryIs"))));
                        foreach (var inner in g.Elements().Where(e => e.Name.LocalName == "innerBoundaryIs")) polygon.InnerRings.Add(new RingShape(KmlCoordinates(inner)));
                        shape = polygon;
                    }
                    if (shape != null) yield return new Feature(shape, columns);
                }
            }
        }

        /// <summary>The "lon,lat[,alt]" tuples of the first coordinates element below the element.</summary>
        private static List<Vertex> KmlCoordinates(XElement element)
        {
            var text = element.Descendants().First(e => e.Name.LocalName == "coordinates").Value;
            // Tuples are split on whitespace and then on commas, so "2.35,48.85,35 2.36,48.86"
            // gives two vertices and the altitude is ignored.
            return text.Split(new[] { ' ', '\n', '\r', '\t' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(t => t.Split(',')).Select(t => new Vertex(double.Parse(t[0], CultureInfo.InvariantCulture), double.Parse(t[1], CultureInfo.InvariantCulture))).ToList();
        }

        /// <summary>GPX waypoints as points, routes and track segments as lines; name (and ele) become columns.</summary>
        private static IEnumerable<Feature> ReadGpx(XDocument gpx)
        {
            // Explicit attribute conversion parses lon and lat independently of culture; a missing
            // attribute throws.
            Func<XElement, Vertex> position = p => new Vertex((double)p.Attribute("lon"), (double)p.Attribute("lat"));
            // Two name or two ele children make ToDictionary throw.
            Func<XElement, Dictionary<string, string>> columns = e => e.Elements().Where(c => c.Name.LocalName == "name" || c.Name.LocalName == "ele")
                .ToDictionary(c => c.Name.LocalName, c => c.Value);
            foreach (var e in gpx.Descendants())
            {
                // Track segments take their columns from the parent track, so every segment of one
                // track shares its name.
                if (e.Name.LocalName == "wpt") yield return new Feature(new PointShape(position(e)), columns(e));
                else if (e.Name.LocalName == "rte") yield return new Feature(new LineShape(e.Elements().Where(p => p.Name.LocalName == "rtept").Select(position)), columns(e));
                else if (e.Name.LocalName == "trkseg") yield return new Feature(new LineShape(e.Elements().Where(p => p.Name.LocalName == "trkpt").Select(position)), columns(e.Parent));
            }
        }

        /// <summary>
        /// DXF entities as features (column "Layer"): POINT, LINE, LWPOLYLINE, POLYLINE (VERTEX...SEQEND) and INSERT (at its
        /// insertion point, column "Block"); closed polylines become areas.
        /// </summary>
        private static IEnumerable<Feature> ReadDxf(string[] lines)
        {
            var pairs = new List<KeyValuePair<int, string>>();
            // The file is read as pairs of lines, a group code and then a value. A trailing odd
            // line is ignored, and a non-numeric code throws.
            for (int i = 0; i + 1 < lines.Length; i += 2) pairs.Add(new KeyValuePair<int, string>(int.Parse(lines[i].Trim(), CultureInfo.InvariantCulture), lines[i + 1].Trim()));
            // The pair code 2, ENTITIES names the section; a file without it gives nothing.
            int start = pairs.FindIndex(p => p.Key == 2 && p.Value == "ENTITIES");
            if (start < 0) yield break;
            var entities = new List<List<KeyValuePair<int, string>>>();
            // Each entity starts at a code 0, and the section ends at 0 ENDSEC; pairs before the
            // first code 0 are dropped.
            for (int i = start + 1; i < pairs.Count && !(pairs[i].Key == 0 && pairs[i].Value == "ENDSEC"); i++)
            {
                if (pairs[i].Key == 0) entities.Add(new List<KeyValuePair<int, string>>());
                if (entities.Count > 0) entities[entities.Count - 1].Add(pairs[i]);
            }
            // num reads the first value of a code and throws if it is missing; all reads every
            // value of a code, in order.
            Func<List<KeyValuePair<int, string>>, int, double> num = (e, code) => double.Parse(e.First(p => p.Key == code).Value, CultureInfo.InvariantCulture);
            Func<List<KeyValuePair<int, string>>, int, List<double>> all = (e, code) => e.Where(p => p.Key == code).Select(p => double.Parse(p.Value, CultureInfo.InvariantCulture)).ToList();
            // The lowest bit of code 70 marks a closed polyline, so 1 or 129 is closed and 0 or
            // 128 is open.
            Func<List<KeyValuePair<int, string>>, bool> closed = e => e.Any(p => p.Key == 70 && (int.Parse(p.Value, CultureInfo.InvariantCulture) & 1) == 1);
            // Closed paths become polygons whose ring repeats the first vertex at the end.
            Func<IList<Vertex>, bool, BaseShape> path = (vs, isClosed) => isClosed ? (BaseShape)new PolygonShape(new RingShape(vs.Concat(new[] { vs[0] }))) : new LineShape(vs);
            for (int i = 0; i < entities.Count; i++)
            {
                var e = entities[i];
                // Code 8 is the layer name; an entity without it goes on layer "0".
                var columns = new Dictionary<string, string> { { "Layer", e.FirstOrDefault(p => p.Key == 8).Value ?? "0" } };
                switch (e[0].Value)
                {
                    case "POINT":
                        yield return new Feature(new PointShape(num(e, 10), num(e, 20)), columns);
                        break;
                    case "INSERT":
                        columns["Block"] = e.FirstOrDefault(p => p.Key == 2).Value ?? "";
                        yield return new Feature(new PointShape(num(e, 10), num(e, 20)), columns);
                        break;
                    case "LINE":
                        yield return new Feature(new LineShape(new[] { new Vertex(num(e, 10), num(e, 20)), new Vertex(num(e, 11), num(e, 21)) }), columns);
                        break;
                    case "LWPOLYLINE":
                        var xs = all(e, 10);
                        var ys = all(e, 20);
                        // X values (code 10) and Y values (code 20) are paired by position: the
                        // k-th X goes with the k-th Y.
                        yield return new Feature(path(xs.Select((x, k) => new Vertex(x, ys[k])).ToList(), closed(e)), columns);
                        break;
                    case "POLYLINE":
                        var vertices = new List<Vertex>();
                        // The VERTEX entities that follow are consumed here by advancing i. With a
                        // POLYLINE at 4, VERTEX entities at 5 to 7 and a SEQEND at 8, i stops at 8
                        // and the outer loop moves on to 9, past the SEQEND.
                        for (i++; i < entities.Count && entities[i][0].Value == "VERTEX"; i++) vertices.Add(new Vertex(num(entities[i], 10), num(entities[i], 20)));
                        // A polyline without vertices gives no feature.
                        if (vertices.Count > 0) yield return new Feature(path(vertices, closed(e)), columns);
                        break;
                }
            }
        }

        /// <summary>Shows a WMS (or Geoportail) layer over the base map and keeps it as the last choice.</summary>
        public void AddWms(string url, string version, int maxWidth, List<string> layers, List<string> styles, bool geoportail)
        {
            // Needs the map projection, because its EPSG code becomes the requested CRS; _mapStyle
            // is read here and is null until SetBackgroundProjection has applied a projection.
            var wms = new WmsRasterLayer(new Uri(url)) { MaxWidth = maxWidth, Crs = "EPSG:" + _mapStyle.ProjCode };
            wms.Parameters["VERSION"] = version;
            foreach (var l in layers ?? new List<string>()) wms.ActiveLayerNames.Add(l);
            foreach (var s in styles ?? new List<string>()) wms.ActiveStyleNames.Add(s);
            // Only one WMS layer is shown at a time, and a new one replaces the previous one.
            _wmsOverlay.Layers.Clear();
            _wmsOverlay.Layers.Add(wms);
            _wmsOverlay.TileCache = new SqliteBitmapTileCache(Global.TileCachePath + (geoportail ? Global.TileCacheGPId : Global.TileCacheWmsId), geoportail ? Global.TileCacheGPId : Global.TileCacheWmsId);
            // Geoportail layers are not stored in the settings; other layers store the URL,
            // version, width, and the layer and style lists as JSON.
            if (!geoportail)
            {
                Global.setSetting_WMSUrl(url);
                Global.setSetting_WMSVersion(version);
                Global.setSetting_WMSServerMaxWidth(maxWidth);
                Global.setSetting_WMSLayers(Newtonsoft.Json.JsonConvert.SerializeObject(layers));
                Global.setSetting_WMSStyles(Newtonsoft.Json.JsonConvert.SerializeObject(styles));
            }
            AndroidMap.Refresh();
        }

        public void ExportShp(string directory)
        {
            // The shapefile and DXF exports create the folder first; the CSV and GeoJSON exporters
            // receive the folder as given.
            Directory.CreateDirectory(directory);
            new ExportShp(UserBackgroundProjection).Proceed(directory, _owner);
        }

        public void ExportDxf(string directory)
        {
            Directory.CreateDirectory(directory);
            new ExportDXF(UserBackgroundProjection).Proceed(directory);
        }

        public void ExportCsv(string directory)
        {
            new ExportCSV(UserBackgroundProjection).Proceed(directory);
        }

        public void ExportGeoJson(string directory)
        {
            new ExportGeoJson(UserBackgroundProjection).Proceed(directory);
        }

        /// <summary>The project entity drawn by the feature (matched by feature id), or null.</summary>
        public agiEntity GetAEfromFeature(Feature feature)
        {
            // Matches by feature id over the open project's entities; with no project open the
            // result is null.
            return ProjectControler.CurrentAgi?.entities.FirstOrDefault(e => e.featureId == feature.Id);
        }

        /// <summary>The entity of a background .agi drawn by the feature, or null.</summary>
        public agiEntity GetBkgAEfromFeature(Feature feature)
        {
            // Searches every background .agi layer, in overlay order.
            return BkgOverlay.Layers.OfType<CustomLayer.AgiInMemoryFeatureLayer>()
                .SelectMany(l => l.agiDocument.entities).FirstOrDefault(e => e.featureId == feature.Id);
        }

        /// <summary>The map feature (map coordinates) of an entity of the open project; null once it left the project.</summary>
        public Feature GetFeatureFromAE(agiEntity entity)
        {
            // The feature is looked up in the project layer named after the entity's class.
            if (ProjectControler.CurrentAgi == null || !ProjectControler.CurrentAgi.entities.Contains(entity)) return null;
            if (!ProjectOverlay.Layers.Contains(entity.classe)) return null;
            return (ProjectOverlay.Layers[entity.classe] as FeatureLayer)?.QueryTools.GetFeatureById(entity.featureId, ReturningColumnsType.AllColumns);
        }

        /// <summary>The topmost feature of the overlay under a map point (within a finger's width), with its layer.</summary>
        public Tuple<FeatureLayer, Feature> GetFeatureAtPoint(LayerOverlay overlay, PointShape mapPoint, bool includeHidden)
        {
            // The tolerance is 20 pixels expressed in map units: a view 1,000 units wide on 500 px
            // gives 2 units per pixel, so the box reaches 40 units from the tap. Before layout the
            // view width is 0, and 480 px is assumed instead.
            double tolerance = 20 * AndroidMap.CurrentExtent.Width / (AndroidMap.Width > 0 ? AndroidMap.Width : 480);
            var around = new RectangleShape(mapPoint.X - tolerance, mapPoint.Y + tolerance, mapPoint.X + tolerance, mapPoint.Y - tolerance);
            // Layers are tried from the last one added down, and within a layer the last matching
            // feature wins.
            foreach (var layer in overlay.Layers.OfType<FeatureLayer>().Reverse())
            {
                if (!layer.IsVisible && !includeHidden) continue;
                // Closed layers are opened so that they can be queried.
                if (!layer.IsOpen) layer.Open();
                var feature = layer.QueryTools.GetAllFeatures(ReturningColumnsType.AllColumns).LastOrDefault(f => f.GetShape() != null && f.GetShape().Intersects(around));
                if (feature != null) return Tuple.Create(layer, feature);
            }
            return null;
        }

        public agiEntity GetAgiEntityAtPoint(PointShape mapPoint, bool includeHidden)
        {
            var hit = GetFeatureAtPoint(ProjectOverlay, mapPoint, includeHidden);
            return hit == null ? null : GetAEfromFeature(hit.Item2);
        }

        private void AndroidMapOnMapSingleTap(object sender, InteractionArguments e)
        {
            AndroidMapOnSingleTap(new PointShape(e.WorldX, e.WorldY), false);
        }

        /// <summary>
        /// A tap on the map: in measuring mode it adds a point and shows the length so far; otherwise it shows a popup
        /// with the attributes of the feature under it (those the dictionary shows in popups).
        /// </summary>
        public void AndroidMapOnSingleTap(PointShape mapPoint, bool includeHidden)
        {
            // Any open popup closes on every tap, in measure mode too.
            ClosePopup();
            if (MeasureDistanceBetweenLocationMode)
            {
                // Measure points are kept in map coordinates, and each leg is measured after
                // conversion to WGS84, so the total is in metres whatever the map projection.
                var points = _measureLayer.InternalFeatures.Select(f => (PointShape)f.GetShape()).ToList();
                points.Add(mapPoint);
                _measureLayer.InternalFeatures.Add(new Feature(mapPoint));
                double length = 0;
                // The toast shows the running total from the first point: taps at A, B and C show
                // AB, then AB + BC.
                for (int i = 1; i < points.Count; i++)
                    length += ((PointShape)GetDeprojectedPointShape(points[i - 1])).GetDistanceTo(GetDeprojectedPointShape(points[i]), GeographyUnit.DecimalDegree, DistanceUnit.Meter);
                Toast.MakeText(_owner, CompassHelper.HumanReadableDistance(length), ToastLength.Short).Show();
                AndroidMap.Refresh();
                return;
            }

            // Project features take precedence over background features under the same tap.
            var hit = GetFeatureAtPoint(ProjectOverlay, mapPoint, includeHidden) ?? GetFeatureAtPoint(BkgOverlay, mapPoint, includeHidden);
            if (hit == null) return;
            var entity = GetAEfromFeature(hit.Item2) ?? GetBkgAEfromFeature(hit.Item2);
            var lines = new List<string>();
            if (entity != null)
            {
                lines.Add(entity.classe);
                var fc = ProjectControler.CurrentDico?.GetClassByName(entity.classe);
                // With a known class, only the attributes marked for popups are listed; with no
                // dictionary or an unknown class, every attribute is listed.
                foreach (var a in entity.Attrib)
                    if (fc == null || fc.Attributes.Any(x => x.Name == a.Key && x.DisplayedInPopupList))
                        lines.Add(a.Key + ": " + a.Value);
                if (entity.type == ObsaNex.Core.GsiShapeType.Area) lines.Add(AreaText(entity));
            }
            else
            {
                // A feature with no entity shows its layer name, which for most backgrounds is the
                // file name, followed by all its columns.
                lines.Add(hit.Item1.Name);
                lines.AddRange(hit.Item2.ColumnValues.Select(c => c.Key + ": " + c.Value));
            }
            var popup = new Popup(_owner) { Position = mapPoint };
            popup.AddView(new TextView(_owner) { Text = string.Join("\n", lines) });
            _popupOverlay.Popups.Add(popup);
            AndroidMap.Refresh();
        }

        /// <summary>The area of a surface entity in the unit of the settings, e.g. "Area: 1,250.0 m²" or "Area: 0.1250 ha".</summary>
        public string AreaText(agiEntity entity)
        {
            var unit = Global.getSetting_AreaUnit();
            // The surface's vertices are used as longitude and latitude, and the area is computed
            // in the unit set in the settings.
            var ring = new RingShape(entity.objGeo.ListeDesSommets.Cast<agiPoint>().Select(p => new Vertex(p.x, p.y)));
            double area = new PolygonShape(ring).GetArea(GeographyUnit.DecimalDegree, unit);
            // msg_area receives the formatted area, with its unit, as its only argument.
            return string.Format(_owner.GetString(Resource.String.msg_area), unit == AreaUnit.SquareMeters ? area.ToString("n1") + " m²" : area.ToString("n4") + " ha");
        }

        public void ClosePopup()
        {
            _popupOverlay.Popups.Clear();
        }

        public void AddTapEvent()
        {
            // Removing before adding keeps exactly one subscription, however often this is called.
            AndroidMap.MapSingleTap -= AndroidMapOnMapSingleTap;
            AndroidMap.MapSingleTap += AndroidMapOnMapSingleTap;
        }

        public void RemoveTapEvent()
        {
            AndroidMap.MapSingleTap -= AndroidMapOnMapSingleTap;
        }

        public void RefreshProjectOverlay()
        {
            AndroidMap.Refresh();
        }

        /// <summary>Zooms to the project's features (a single point at zoom level 18).</summary>
        public void SetCurrentExtentToProjectOverlay()
        {
            ProjectOverlay.Open();
            // The extent covers every feature of the project layers; when there are none it is
            // null, and only a refresh follows.
            var extent = ExtentHelper.GetBoundingBoxOfItems(ProjectOverlay.Layers.OfType<FeatureLayer>()
                .SelectMany(l => l.QueryTools.GetAllFeatures(ReturningColumnsType.NoColumns)));
            if (extent != null)
            {
                // Otherwise a 10% margin is added on each side, so a 100 × 50 extent becomes 120 ×
                // 70.
                if (extent.Width == 0 && extent.Height == 0)
                    AndroidMap.ZoomTo(extent.GetCenterPoint(), AndroidMap.ZoomLevelSet.ZoomLevel18.Scale);
                else
                    AndroidMap.CurrentExtent = new RectangleShape(extent.UpperLeftPoint.X - extent.Width * 0.1, extent.UpperLeftPoint.Y + extent.Height * 0.1,
                        extent.LowerRightPoint.X + extent.Width * 0.1, extent.LowerRightPoint.Y - extent.Height * 0.1);
            }
            AndroidMap.Refresh();
        }

        public void CenterAt(double lon, double lat, double scale)
        {
            AndroidMap.ZoomTo(ToMap(lon, lat), scale);
            AndroidMap.Refresh();
        }

        /// <summary>Re-centres only when the position comes within a fifth of the view's size of its edge.</summary>
        public void CenterAtWithTolerance(double lon, double lat)
        {
            var p = ToMap(lon, lat);
            var e = AndroidMap.CurrentExtent;
            // With a view 500 units wide the margin is 100 units: a position within 100 units of
            // an edge recentres the map, and anything further inside leaves it where it is.
            if (p.X < e.UpperLeftPoint.X + e.Width / 5 || p.X > e.LowerRightPoint.X - e.Width / 5
                || p.Y > e.UpperLeftPoint.Y - e.Height / 5 || p.Y < e.LowerRightPoint.Y + e.Height / 5)
            {
                AndroidMap.CenterAt(p);
                AndroidMap.Refresh();
            }
        }

        /// <summary>The GPS position mark, with its horizontal accuracy.</summary>
        public void RefreshGpsLocation(double lon, double lat, float accuracyH)
        {
            // Only one GPS mark exists, and each call replaces it.
            _gpsLayer.InternalFeatures.Clear();
            // The accuracy is carried on the feature as a column, written with the invariant
            // culture.
            _gpsLayer.InternalFeatures.Add(new Feature(ToMap(lon, lat), new Dictionary<string, string> { { "Accuracy", accuracyH.ToString(CultureInfo.InvariantCulture) } }));
            AndroidMap.Refresh();
        }

        public void AddGpsImpactPoint(double lon, double lat)
        {
            _impactLayer.InternalFeatures.Add(new Feature(ToMap(lon, lat)));
            AndroidMap.Refresh();
        }

        /// <summary>The line or surface being recorded (WGS84 vertices).</summary>
        public void AddGpsImpactPolyline(agiPoints points)
        {
            // The line is kept under the key Polyline, so each call replaces the previous line
            // while the impact points stay.
            _impactLayer.InternalFeatures.Remove("Polyline");
            var line = new LineShape();
            foreach (agiPoint p in points)
            {
                var m = ToMap(p.x, p.y);
                line.Vertices.Add(new Vertex(m.X, m.Y));
            }
            _impactLayer.InternalFeatures.Add("Polyline", new Feature(line) { Id = "Polyline" });
            AndroidMap.Refresh();
        }

        public void ClearGpsImpactOverlay()
        {
            _impactLayer.InternalFeatures.Clear();
            AndroidMap.Refresh();
        }

        public void ClearGpsImpactOverlayPointsOnly()
        {
            // The matching points are copied to a list first, so removing them does not change the
            // collection being enumerated; the Polyline feature stays.
            foreach (var f in _impactLayer.InternalFeatures.Where(f => f.GetWellKnownType() == WellKnownType.Point).ToList())
                _impactLayer.InternalFeatures.Remove(f.Id);
            AndroidMap.Refresh();
        }

        /// <summary>The navigation target mark (WGS84, height in column "Z").</summary>
        public void SetNavigationTarget(double lon, double lat, double alt)
        {
            _navigationLayer.InternalFeatures.Clear();
            // The target is replaced rather than added to, and the altitude is written in column Z
            // with the invariant culture.
            _navigationLayer.InternalFeatures.Add(new Feature(ToMap(lon, lat), new Dictionary<string, string> { { "Z", alt.ToString(CultureInfo.InvariantCulture) } }));
            AndroidMap.Refresh();
        }

        public void CleanNavigationTarget()
        {
            _navigationLayer.InternalFeatures.Clear();
            AndroidMap.Refresh();
        }

        /// <summary>Navigates to a feature (map coordinates) with the compass; centres the map on it when asked.</summary>
        public void Navigation(Feature feature, bool centerOnFeature)
        {
            // Centring uses the feature's geometry in map coordinates; the compass is set
            // afterwards only when the owner is a MapActivity.
            if (centerOnFeature)
            {
                AndroidMap.CenterAt(feature);
                AndroidMap.Refresh();
            }
            (_owner as MapActivity)?.setCompass(feature);
        }

        public void Dispose()
        {
            // Stops taps and clears popups, then closes the project and background overlays if
            // Init created them.
            RemoveTapEvent();
            ClosePopup();
            ProjectOverlay?.Close();
            BkgOverlay?.Close();
        }
    }
}
