// Stands in for ThinkGeo.MapSuite.Android.MapView (ThinkGeo MapSuite for Android): a view holding the overlays, the
// current extent and the interactive (track and edit) overlays. Touches (SingleTap, LongPress, Drag, in screen pixels)
// go to the interactive overlays in order, then to the map's own tap events; Refresh() asks every visible overlay for
// its content of the current extent and draws nothing.
using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Widget;
using ThinkGeo.MapSuite.Layers;
using ThinkGeo.MapSuite.Shapes;

namespace ThinkGeo.MapSuite.Android
{
    public partial class MapView : RelativeLayout
    {
        /// <summary>Screen size used while the view has no size of its own.</summary>
        private const int DefaultWidth = 480, DefaultHeight = 800;
        /// <summary>Hit tolerance of a touch, in pixels.</summary>
        private const float TouchTolerance = 20;
        /// <summary>Scale per map unit per pixel: 96 dpi / 0.0254 m, and metres per degree at the equator.</summary>
        private const double InchesPerMeterAt96Dpi = 3779.5296, MetersPerDegree = 111319.49079327357;

        private TrackInteractiveOverlay _trackOverlay;
        private EditInteractiveOverlay _editOverlay;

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
        public RectangleShape CurrentExtent { get; set; } = new RectangleShape(-180, 90, 180, -90);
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

        private bool Dispatch(Func<InteractiveOverlay, InteractiveResult> action)
        {
            foreach (var o in InteractiveOverlays)
                if (o.IsVisible && action(o).Handled) return true;
            return false;
        }
    }
}
