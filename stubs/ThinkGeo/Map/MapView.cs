// Stands in for ThinkGeo.MapSuite.Android.MapView (ThinkGeo MapSuite for Android): a view holding the overlays, the
// current extent and the interactive (track and edit) overlays. A finger's touch events become a tap, a long press or
// a drag (SingleTap, LongPress, Drag, in screen pixels), which go to the interactive overlays in order, then to the
// map's own tap events; Refresh() asks every visible overlay for its content of the current extent and draws nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using ThinkGeo.MapSuite.Layers;
using ThinkGeo.MapSuite.Shapes;

namespace ThinkGeo.MapSuite.Android
{
    public partial class MapView : RelativeLayout, global::Android.App.Host.IMapView
    {
        /// <summary>Screen size used while the view has no size of its own.</summary>
        private const int DefaultWidth = 480, DefaultHeight = 800;
        /// <summary>Hit tolerance of a touch, in pixels.</summary>
        private const float TouchTolerance = 20;
        /// <summary>Scale per map unit per pixel: 96 dpi / 0.0254 m, and metres per degree at the equator.</summary>
        private const double InchesPerMeterAt96Dpi = 3779.5296, MetersPerDegree = 111319.49079327357;
        /// <summary>A finger held this long (ms) presses long; moved this far (pixels) it drags.</summary>
        private const long LongPressTimeout = 500;
        private const float TouchSlop = 8;

        private TrackInteractiveOverlay _trackOverlay;
        private EditInteractiveOverlay _editOverlay;
        private MotionEvent _down;

        public MapView(Context context) : this(context, null) { }

        public MapView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            TrackOverlay = new TrackInteractiveOverlay();
            EditOverlay = new EditInteractiveOverlay();
            InteractiveOverlays.Add(TrackOverlay);
            InteractiveOverlays.Add(EditOverlay);
        }

        public static Bitmap.Config BitmapConfig { get; set; } = Bitmap.Config.Argb8888;

        public GeographyUnit MapUnit { get; set; } = GeographyUnit.DecimalDegree;
        private RectangleShape _currentExtent = new RectangleShape(-180, 90, 180, -90);

        /// <summary>The extent set, widened about its centre to the screen's shape as the map draws it (one scale across and down).</summary>
        public RectangleShape CurrentExtent
        {
            get
            {
                var e = _currentExtent;
                if (e == null) return null;
                double ratio = ScreenWidth / ScreenHeight, w = Math.Max(e.Width, e.Height * ratio), h = w / ratio;
                var c = e.GetCenterPoint();
                return new RectangleShape(c.X - w / 2, c.Y + h / 2, c.X + w / 2, c.Y - h / 2);
            }
            set => _currentExtent = value;
        }
        public ZoomLevelSet ZoomLevelSet { get; set; } = new ZoomLevelSet();
        public GeoCollection<Overlay> Overlays { get; } = new GeoCollection<Overlay>();
        public GeoCollection<InteractiveOverlay> InteractiveOverlays { get; } = new GeoCollection<InteractiveOverlay>();

        public TrackInteractiveOverlay TrackOverlay
        {
            get => _trackOverlay;
            set { _trackOverlay = value; if (value != null) value.Map = this; }
        }

        public EditInteractiveOverlay EditOverlay
        {
            get => _editOverlay;
            set { _editOverlay = value; if (value != null) value.Map = this; }
        }

        /// <summary>A tap no interactive overlay took.</summary>
        public event EventHandler<InteractionArguments> MapSingleTap;

        private float ScreenWidth => Width > 0 ? Width : DefaultWidth;
        private float ScreenHeight => Height > 0 ? Height : DefaultHeight;

        private double ScaleFactor => InchesPerMeterAt96Dpi * (MapUnit == GeographyUnit.DecimalDegree ? MetersPerDegree : 1);

        public double CurrentScale => CurrentExtent.Width / ScreenWidth * ScaleFactor;

        public MapArguments GetMapArguments() => new MapArguments
        {
            MapUnit = MapUnit, CurrentExtent = CurrentExtent, ScreenWidth = ScreenWidth, ScreenHeight = ScreenHeight, CurrentScale = CurrentScale
        };

        public void CenterAt(PointShape worldPoint) => ZoomTo(worldPoint, CurrentScale);

        public void CenterAt(Feature feature) => CenterAt(feature.GetShape().GetCenterPoint());

        /// <summary>Centres the map on the point at the scale (1:scale on a 96 dpi screen).</summary>
        public void ZoomTo(PointShape center, double scale)
        {
            double halfW = scale / ScaleFactor * ScreenWidth / 2, halfH = scale / ScaleFactor * ScreenHeight / 2;
            CurrentExtent = new RectangleShape(center.X - halfW, center.Y + halfH, center.X + halfW, center.Y - halfH);
        }

        public void Refresh()
        {
            var args = GetMapArguments();
            foreach (var o in Overlays)
            {
                o.Map = this;
                o.Draw(args, OverlayRefreshType.Redraw);
            }
            foreach (var o in InteractiveOverlays)
            {
                o.Map = this;
                o.Draw(args, OverlayRefreshType.Redraw);
            }
        }

        public PointShape ToWorldCoordinate(float screenX, float screenY) =>
            ExtentHelper.ToWorldCoordinate(CurrentExtent, screenX, screenY, ScreenWidth, ScreenHeight);

        public ScreenPointF ToScreenCoordinate(PointShape worldPoint) =>
            ExtentHelper.ToScreenCoordinate(CurrentExtent, worldPoint, ScreenWidth, ScreenHeight);

        private InteractionArguments Touch(float screenX, float screenY)
        {
            var world = ToWorldCoordinate(screenX, screenY);
            return new InteractionArguments
            {
                WorldX = world.X, WorldY = world.Y, ScreenX = screenX, ScreenY = screenY, CurrentExtent = CurrentExtent, MapUnit = MapUnit,
                SearchingTolerance = TouchTolerance * CurrentExtent.Width / ScreenWidth
            };
        }

        /// <summary>A finger taps the screen at (x, y) pixels.</summary>
        public void SingleTap(float screenX, float screenY)
        {
            var e = Touch(screenX, screenY);
            if (Dispatch(o => o.SingleTap(e))) Refresh();
            else MapSingleTap?.Invoke(this, e);
        }

        /// <summary>A finger presses long on the screen at (x, y) pixels.</summary>
        public void LongPress(float screenX, float screenY)
        {
            var e = Touch(screenX, screenY);
            if (Dispatch(o => o.LongPress(e))) Refresh();
        }

        /// <summary>A finger drags from one screen point to another (pixels); a drag no overlay takes pans the map.</summary>
        public void Drag(float fromX, float fromY, float toX, float toY)
        {
            var start = Touch(fromX, fromY);
            var end = Touch(toX, toY);
            InteractiveOverlay taker = null;
            foreach (var o in InteractiveOverlays)
                if (o.IsVisible && o.ManipulationStarted(start).Handled) { taker = o; break; }
            if (taker == null)
            {
                var c = CurrentExtent.GetCenterPoint();
                CenterAt(new PointShape(c.X - (end.WorldX - start.WorldX), c.Y - (end.WorldY - start.WorldY)));
            }
            else
            {
                taker.ManipulationDelta(end);
                taker.ManipulationCompleted(end);
            }
            Refresh();
        }

        /// <summary>Down then up at the same place is a tap, or a long press when held; moved past the slop, a drag.</summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            if (e.Action == MotionEventActions.Down) { _down = e; return true; }
            if (e.Action != MotionEventActions.Up || _down == null) return e.Action == MotionEventActions.Move;
            var down = _down;
            _down = null;
            if (Math.Abs(e.GetX() - down.GetX()) > TouchSlop || Math.Abs(e.GetY() - down.GetY()) > TouchSlop) Drag(down.GetX(), down.GetY(), e.GetX(), e.GetY());
            else if (e.EventTime - down.DownTime >= LongPressTimeout) LongPress(down.GetX(), down.GetY());
            else SingleTap(down.GetX(), down.GetY());
            return true;
        }

        float[] global::Android.App.Host.IMapView.ScreenPointOf(double lon, double lat)
        {
            if (!TryGetProjection(out var fromWgs84)) return null;
            var world = fromWgs84 == null ? new Vertex(lon, lat) : fromWgs84.ConvertToExternalProjection(lon, lat);
            var p = ToScreenCoordinate(new PointShape(world.X, world.Y));
            return p.X < 0 || p.Y < 0 || p.X > ScreenWidth || p.Y > ScreenHeight ? null : new[] { p.X, p.Y };
        }

        /// <summary>
        /// What the map shows, for the host's `screen`: each overlay's layers in drawing order (visible or not, the features
        /// the last refresh drew, a raster's image size and extent, a WMS server and layers), the shapes being drawn or
        /// edited, the popups, and the current extent in WGS84.
        /// </summary>
        IEnumerable<string> global::Android.App.Host.IMapView.Describe()
        {
            var overlayNames = Overlays.GetKeys();
            for (int i = 0; i < Overlays.Count; i++)
            {
                if (Overlays[i] is LayerOverlay layers)
                {
                    var names = layers.Layers.GetKeys();
                    for (int j = 0; j < layers.Layers.Count; j++)
                        yield return "layer " + overlayNames[i] + "/" + names[j] + ": " + Describe(layers.Layers[j], Overlays[i].IsVisible);
                }
                if (Overlays[i] is PopupOverlay popups && popups.IsVisible)
                    foreach (var popup in popups.Popups)
                        yield return "popup: " + string.Join(" | ", popup.AllViews().OfType<TextView>().Select(t => t.Text.Replace("\n", " | ")));
            }
            bool known = TryGetProjection(out var fromWgs84);
            string units = known ? " (WGS84)" : " (map units)";
            if (TrackOverlay.TrackShapeLayer.InternalFeatures.Count > 0) yield return "drawing: " + Describe(TrackOverlay.TrackShapeLayer.InternalFeatures, fromWgs84) + units;
            if (EditOverlay.EditShapesLayer.InternalFeatures.Count > 0) yield return "editing: " + Describe(EditOverlay.EditShapesLayer.InternalFeatures, fromWgs84) + units;
            yield return "extent: " + Describe(fromWgs84 == null ? CurrentExtent : fromWgs84.ConvertToInternalProjection(CurrentExtent)) + units;
        }

        private static string Describe(Layer layer, bool overlayVisible)
        {
            var text = overlayVisible && layer.IsVisible ? "visible" : "hidden";
            if (layer is FeatureLayer f && text == "visible") text += ", " + f.DrawnFeatures.Count + " features shown";
            if (layer is RasterLayer r)
            {
                var box = r.GetBoundingBox();
                text += ", image " + r.ImageSource.GetImageWidth() + "x" + r.ImageSource.GetImageHeight() + ", extent " + (box == null ? "none" : Describe(box));
            }
            if (layer is WmsRasterLayer wms) text += ", server " + wms.Uri + ", layers " + string.Join(",", wms.ActiveLayerNames);
            if (layer is GoogleMapsLayer google) text += ", map type " + google.MapType;
            return text;
        }

        /// <summary>Each shape's type and vertices, in WGS84 when the projection is given.</summary>
        private static string Describe(IEnumerable<Feature> features, Projection fromWgs84)
        {
            var shapes = new List<string>();
            foreach (var f in features)
            {
                var vertices = new List<string>();
                f.GetShape().MapVertices(v =>
                {
                    var w = fromWgs84 == null ? v : fromWgs84.ConvertToInternalProjection(v.X, v.Y);
                    vertices.Add(Describe(w.X) + "," + Describe(w.Y));
                    return v;
                });
                shapes.Add(f.GetWellKnownType() + " " + string.Join(" ", vertices));
            }
            return string.Join("; ", shapes);
        }

        private static string Describe(RectangleShape r) => Describe(r.UpperLeftPoint.X) + "," + Describe(r.UpperLeftPoint.Y) + " " + Describe(r.LowerRightPoint.X) + "," + Describe(r.LowerRightPoint.Y);

        private static string Describe(double v) => v.ToString("0.######", CultureInfo.InvariantCulture);

        /// <summary>
        /// The map's projection from WGS84 (null in degrees), false when nothing tells it: Google Mercator under a tile
        /// base map, else that of the layers drawn from WGS84.
        /// </summary>
        private bool TryGetProjection(out Projection fromWgs84)
        {
            fromWgs84 = null;
            if (MapUnit == GeographyUnit.DecimalDegree) return true;
            var layers = Overlays.OfType<LayerOverlay>().SelectMany(o => o.Layers).ToList();
            if (layers.Any(l => l is OpenStreetMapLayer || l is GoogleMapsLayer))
            {
                fromWgs84 = new Proj4Projection(Proj4Projection.GetWgs84ParametersString(), Proj4Projection.GetGoogleMapParametersString());
                fromWgs84.Open();
                return true;
            }
            fromWgs84 = layers.OfType<FeatureLayer>().Select(l => l.FeatureSource.Projection as Proj4Projection)
                .FirstOrDefault(p => p != null && p.InternalProjectionParametersString == Proj4Projection.GetWgs84ParametersString());
            if (fromWgs84 != null && !fromWgs84.IsOpen) fromWgs84.Open();
            return fromWgs84 != null;
        }

        private bool Dispatch(Func<InteractiveOverlay, InteractiveResult> action)
        {
            foreach (var o in InteractiveOverlays)
                if (o.IsVisible && action(o).Handled) return true;
            return false;
        }
    }
}
