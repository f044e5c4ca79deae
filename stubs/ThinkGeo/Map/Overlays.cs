// Stands in for the ThinkGeo.MapSuite.Android overlays (ThinkGeo MapSuite for Android): layer overlays, popups, and the
// interactive overlays that turn touches into shapes — TrackInteractiveOverlay (tap adds a vertex, long press ends the
// track) and EditInteractiveOverlay (drag moves a vertex or the shape, tap on a side adds a vertex, long press on a
// vertex removes it) — raising their events. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using ThinkGeo.MapSuite.Drawing;
using ThinkGeo.MapSuite.Layers;
using ThinkGeo.MapSuite.Shapes;

namespace ThinkGeo.MapSuite.Android
{
    public enum OverlayRefreshType { Redraw = 0, Pan = 1 }

    public enum ProcessOtherOverlaysMode { ProcessOtherOverlays = 0, DoNotProcessOtherOverlays = 1 }

    public partial class InteractiveResult
    {
        public InteractiveResult() { }
        public InteractiveResult(ProcessOtherOverlaysMode mode) { ProcessOtherOverlaysMode = mode; }
        public ProcessOtherOverlaysMode ProcessOtherOverlaysMode { get; set; }
        internal bool Handled => ProcessOtherOverlaysMode == ProcessOtherOverlaysMode.DoNotProcessOtherOverlays;
        internal static InteractiveResult Pass => new InteractiveResult(ProcessOtherOverlaysMode.ProcessOtherOverlays);
        internal static InteractiveResult Done => new InteractiveResult(ProcessOtherOverlaysMode.DoNotProcessOtherOverlays);
    }

    /// <summary>What the map is showing when it asks an overlay for its content.</summary>
    public partial class MapArguments
    {
        public GeographyUnit MapUnit { get; set; }
        public RectangleShape CurrentExtent { get; set; }
        public float ScreenWidth { get; set; }
        public float ScreenHeight { get; set; }
        public double CurrentScale { get; set; }
    }

    /// <summary>A touch on the map: its world position (and, from the map, screen position and hit tolerance).</summary>
    public partial class InteractionArguments : EventArgs
    {
        public InteractionArguments() { }
        public double WorldX { get; set; }
        public double WorldY { get; set; }
        public float ScreenX { get; set; }
        public float ScreenY { get; set; }
        public RectangleShape CurrentExtent { get; set; }
        public GeographyUnit MapUnit { get; set; }
        /// <summary>Hit tolerance in world units (the map sets it from its scale).</summary>
        public double SearchingTolerance { get; set; }
    }

    public abstract partial class Overlay
    {
        public string Name { get; set; }
        public bool IsVisible { get; set; } = true;
        internal MapView Map { get; set; }

        public void Draw(MapArguments mapArguments, OverlayRefreshType refreshType)
        {
            if (IsVisible) DrawCore(mapArguments, refreshType);
        }

        protected virtual void DrawCore(MapArguments mapArguments, OverlayRefreshType refreshType) { }

        /// <summary>Asks the overlay again for its content of the map's current extent.</summary>
        public void Refresh()
        {
            if (Map != null) Draw(Map.GetMapArguments(), OverlayRefreshType.Redraw);
        }
    }

    public partial class LayerOverlay : Overlay
    {
        public GeoCollection<Layer> Layers { get; } = new GeoCollection<Layer>();
        /// <summary>
        /// TileCache is only held here, and drawing never reads or fills it; in MapSuite a
        /// LayerOverlay's tile cache stores rendered tiles for reuse.
        /// </summary>
        public TileCache TileCache { get; set; }

        public void Open()
        {
            foreach (var l in Layers) if (!l.IsOpen) l.Open();
        }

        public void Close()
        {
            foreach (var l in Layers) if (l.IsOpen) l.Close();
        }

        protected override void DrawCore(MapArguments mapArguments, OverlayRefreshType refreshType)
        {
            foreach (var l in Layers)
                if (l.IsVisible) l.Draw(mapArguments.CurrentExtent, (int)mapArguments.ScreenWidth, (int)mapArguments.ScreenHeight);
        }
    }

    /// <summary>A popup shown at a world position; its content is its child views.</summary>
    public partial class Popup : FrameLayout
    {
        public Popup(Context context) : base(context) { }
        public PointShape Position { get; set; }
    }

    public partial class PopupOverlay : Overlay
    {
        /// <summary>
        /// Popups are only collected, and PopupOverlay keeps the base DrawCore, which does nothing,
        /// so no popup is ever placed at its Position; MapSuite's PopupOverlay lays its popups out
        /// over the map at their world positions.
        /// </summary>
        public Collection<Popup> Popups { get; } = new Collection<Popup>();
    }

    public abstract partial class InteractiveOverlay
    {
        private ImageView _interactiveView;
        public bool IsVisible { get; set; } = true;
        internal MapView Map { get; set; }

        /// <summary>The view the overlay draws into (an image of the map's size).</summary>
        public ImageView InteractiveView => _interactiveView ??= new ImageView(Map?.Context ?? global::Android.App.Application.Context);

        public void Draw(MapArguments mapArguments, OverlayRefreshType refreshType)
        {
            if (IsVisible) DrawCore(mapArguments, refreshType);
        }

        /// <summary>Gives the interactive view a blank image of the screen's size (nothing is drawn on it).</summary>
        protected virtual void DrawCore(MapArguments mapArguments, OverlayRefreshType refreshType)
        {
            var bmp = (InteractiveView.Drawable as global::Android.Graphics.Drawables.BitmapDrawable)?.Bitmap;
            if (bmp == null || bmp.Width != (int)mapArguments.ScreenWidth || bmp.Height != (int)mapArguments.ScreenHeight)
                InteractiveView.SetImageBitmap(Bitmap.CreateBitmap((int)mapArguments.ScreenWidth, (int)mapArguments.ScreenHeight, MapView.BitmapConfig));
        }

        public InteractiveResult SingleTap(InteractionArguments interactionArguments) => SingleTapCore(interactionArguments);
        public InteractiveResult LongPress(InteractionArguments interactionArguments) => LongPressCore(interactionArguments);
        public InteractiveResult ManipulationStarted(InteractionArguments interactionArguments) => ManipulationStartedCore(interactionArguments);
        public InteractiveResult ManipulationDelta(InteractionArguments interactionArguments) => ManipulationDeltaCore(interactionArguments);
        public InteractiveResult ManipulationCompleted(InteractionArguments interactionArguments) => ManipulationCompletedCore(interactionArguments);

        protected virtual InteractiveResult SingleTapCore(InteractionArguments interactionArguments) => InteractiveResult.Pass;
        protected virtual InteractiveResult LongPressCore(InteractionArguments interactionArguments) => InteractiveResult.Pass;
        protected virtual InteractiveResult ManipulationStartedCore(InteractionArguments interactionArguments) => InteractiveResult.Pass;
        protected virtual InteractiveResult ManipulationDeltaCore(InteractionArguments interactionArguments) => InteractiveResult.Pass;
        protected virtual InteractiveResult ManipulationCompletedCore(InteractionArguments interactionArguments) => InteractiveResult.Pass;
    }

    public enum TrackMode { None = 0, Point = 1, Line = 2, Polygon = 3 }

    public partial class VertexAddedTrackInteractiveOverlayEventArgs : EventArgs
    {
        public VertexAddedTrackInteractiveOverlayEventArgs(Vertex addedVertex) { AddedVertex = addedVertex; }
        public Vertex AddedVertex { get; set; }
    }

    public partial class TrackEndedTrackInteractiveOverlayEventArgs : EventArgs
    {
        public TrackEndedTrackInteractiveOverlayEventArgs(BaseShape trackShape) { TrackShape = trackShape; }
        public BaseShape TrackShape { get; set; }
    }

    /// <summary>
    /// Draws shapes by taps: in Point mode a tap adds a point and ends the track; in Line and Polygon modes each tap adds
    /// a vertex to the shape in TrackShapeLayer and a long press ends the track.
    /// </summary>
    public partial class TrackInteractiveOverlay : InteractiveOverlay
    {
        private readonly List<Vertex> _vertices = new List<Vertex>();
        private string _trackId;
        private TrackMode _trackMode;

        public InMemoryFeatureLayer TrackShapeLayer { get; set; } = new InMemoryFeatureLayer();

        public TrackMode TrackMode
        {
            get => _trackMode;
            set
            {
                // a new mode starts a new shape; setting the mode it has keeps the shape being drawn
                if (_trackMode == value) return;
                _trackMode = value;
                _vertices.Clear();
                _trackId = null;
            }
        }

        public event EventHandler<VertexAddedTrackInteractiveOverlayEventArgs> VertexAdded;
        public event EventHandler<TrackEndedTrackInteractiveOverlayEventArgs> TrackEnded;

        protected override InteractiveResult SingleTapCore(InteractionArguments e)
        {
            if (TrackMode == TrackMode.None) return InteractiveResult.Pass;
            var v = new Vertex(e.WorldX, e.WorldY);
            if (TrackMode == TrackMode.Point)
            {
                var point = new PointShape(v);
                TrackShapeLayer.InternalFeatures.Add(new Feature(point));
                VertexAdded?.Invoke(this, new VertexAddedTrackInteractiveOverlayEventArgs(v));
                TrackEnded?.Invoke(this, new TrackEndedTrackInteractiveOverlayEventArgs(point));
                return InteractiveResult.Done;
            }
            _vertices.Add(v);
            var shape = CurrentShape();
            if (_trackId == null) _trackId = shape.Id;
            var feature = new Feature(shape) { Id = _trackId };
            if (TrackShapeLayer.InternalFeatures.Contains(_trackId)) TrackShapeLayer.InternalFeatures[_trackId] = feature;
            else TrackShapeLayer.InternalFeatures.Add(_trackId, feature);
            VertexAdded?.Invoke(this, new VertexAddedTrackInteractiveOverlayEventArgs(v));
            return InteractiveResult.Done;
        }

        protected override InteractiveResult LongPressCore(InteractionArguments e)
        {
            if (TrackMode == TrackMode.None || TrackMode == TrackMode.Point || _vertices.Count == 0) return InteractiveResult.Pass;
            var shape = CurrentShape();
            _vertices.Clear();
            _trackId = null;
            TrackEnded?.Invoke(this, new TrackEndedTrackInteractiveOverlayEventArgs(shape));
            return InteractiveResult.Done;
        }

        private BaseShape CurrentShape()
        {
            if (TrackMode == TrackMode.Line) return new LineShape(_vertices);
            var ring = new RingShape(_vertices);
            ring.Vertices.Add(_vertices[0]);
            return new PolygonShape(ring);
        }
    }

    public partial class VertexMovingEditInteractiveOverlayEventArgs : EventArgs
    {
        public VertexMovingEditInteractiveOverlayEventArgs(bool cancel, Feature affectedFeature, Vertex movingVertex)
        {
            Cancel = cancel; AffectedFeature = affectedFeature; MovingVertex = movingVertex;
        }

        public bool Cancel { get; set; }
        public Feature AffectedFeature { get; set; }
        public Vertex MovingVertex { get; set; }
    }

    public partial class VertexMovedEditInteractiveOverlayEventArgs : EventArgs
    {
        public VertexMovedEditInteractiveOverlayEventArgs(Feature affectedFeature, Vertex movedVertex)
        {
            AffectedFeature = affectedFeature; MovedVertex = movedVertex;
        }

        public Feature AffectedFeature { get; set; }
        public Vertex MovedVertex { get; set; }
    }

    public partial class VertexRemovingEditInteractiveOverlayEventArgs : EventArgs
    {
        public VertexRemovingEditInteractiveOverlayEventArgs(bool cancel, Feature affectedFeature, Vertex removingVertex)
        {
            Cancel = cancel; AffectedFeature = affectedFeature; RemovingVertex = removingVertex;
        }

        public bool Cancel { get; set; }
        public Feature AffectedFeature { get; set; }
        public Vertex RemovingVertex { get; set; }
    }

    public partial class VertexAddingEditInteractiveOverlayEventArgs : EventArgs
    {
        public VertexAddingEditInteractiveOverlayEventArgs(bool cancel, Feature affectedFeature, Vertex addingVertex)
        {
            Cancel = cancel; AffectedFeature = affectedFeature; AddingVertex = addingVertex;
        }

        public bool Cancel { get; set; }
        public Feature AffectedFeature { get; set; }
        public Vertex AddingVertex { get; set; }
    }

    /// <summary>
    /// Edits the shapes of EditShapesLayer through their control points (ExistingControlPointsLayer, one point per vertex,
    /// column "state"): a drag that starts on a control point moves that vertex (VertexMoving at the start and on each
    /// move, VertexMoved at the end); a drag that starts inside a shape moves it (CanDrag); a tap on a side adds a vertex
    /// (CanAddVertex, VertexAdding); a long press on a control point removes it (CanRemoveVertex, VertexRemoving).
    /// </summary>
    public partial class EditInteractiveOverlay : InteractiveOverlay
    {
        private string _featureId;
        private PointShape _sourcePoint;
        private Vertex _movedTo;
        private bool _dragFeature;

        public InMemoryFeatureLayer EditShapesLayer { get; set; } = new InMemoryFeatureLayer();
        public InMemoryFeatureLayer ExistingControlPointsLayer { get; set; } = new InMemoryFeatureLayer();

        /// <summary>
        /// CanRotate and CanResize are stored but never read, and this stub has no rotate or resize
        /// handles; MapSuite's EditInteractiveOverlay rotates and resizes shapes through control
        /// points of its own.
        /// </summary>
        public bool CanRotate { get; set; } = true;
        public bool CanResize { get; set; } = true;
        public bool CanDrag { get; set; } = true;
        public bool CanAddVertex { get; set; } = true;
        public bool CanRemoveVertex { get; set; } = true;

        public event EventHandler<VertexMovingEditInteractiveOverlayEventArgs> VertexMoving;
        public event EventHandler<VertexMovedEditInteractiveOverlayEventArgs> VertexMoved;
        public event EventHandler<VertexRemovingEditInteractiveOverlayEventArgs> VertexRemoving;
        public event EventHandler<VertexAddingEditInteractiveOverlayEventArgs> VertexAdding;

        public void CalculateAllControlPoints()
        {
            ExistingControlPointsLayer.InternalFeatures.Clear();
            foreach (var f in EditShapesLayer.InternalFeatures)
                foreach (var v in Vertices(f.GetShape()))
                    ExistingControlPointsLayer.InternalFeatures.Add(new Feature(new PointShape(v), new Dictionary<string, string> { { "state", "normal" }, { "featureId", f.Id } }));
        }

        public void ClearAllControlPoints() => ExistingControlPointsLayer.InternalFeatures.Clear();

        /// <summary>The vertices a user can move: a polygon's outer ring without its closing vertex.</summary>
        private static List<Vertex> Vertices(BaseShape shape)
        {
            if (shape is PointShape p) return new List<Vertex> { new Vertex(p) };
            if (shape is LineShape l) return l.Vertices.ToList();
            if (shape is PolygonShape g)
            {
                var vs = g.OuterRing.Vertices.ToList();
                if (vs.Count > 1 && vs[0].X == vs[vs.Count - 1].X && vs[0].Y == vs[vs.Count - 1].Y) vs.RemoveAt(vs.Count - 1);
                return vs;
            }
            return new List<Vertex>();
        }

        private Feature ControlPointAt(InteractionArguments e)
        {
            Feature best = null;
            double bestD = double.MaxValue;
            foreach (var c in ExistingControlPointsLayer.InternalFeatures)
            {
                var p = (PointShape)c.GetShape();
                double d = Math.Sqrt((p.X - e.WorldX) * (p.X - e.WorldX) + (p.Y - e.WorldY) * (p.Y - e.WorldY));
                if (d <= e.SearchingTolerance && d < bestD) { best = c; bestD = d; }
            }
            return best;
        }

        protected override InteractiveResult ManipulationStartedCore(InteractionArguments e)
        {
            _featureId = null;
            var control = ControlPointAt(e);
            if (control != null)
            {
                _featureId = control.ColumnValues["featureId"];
                _sourcePoint = (PointShape)control.GetShape();
                _movedTo = new Vertex(_sourcePoint);
                _dragFeature = false;
                control.ColumnValues["state"] = "selected";
                VertexMoving?.Invoke(this, new VertexMovingEditInteractiveOverlayEventArgs(false, EditShapesLayer.InternalFeatures[_featureId], new Vertex(_sourcePoint)));
                return InteractiveResult.Done;
            }
            var hit = new PointShape(e.WorldX, e.WorldY);
            var target = EditShapesLayer.InternalFeatures.FirstOrDefault(f => f.GetShape() is PolygonShape && f.GetShape().Intersects(hit));
            if (CanDrag && target != null)
            {
                _featureId = target.Id;
                _sourcePoint = hit;
                _dragFeature = true;
                return InteractiveResult.Done;
            }
            return InteractiveResult.Pass;
        }

        protected override InteractiveResult ManipulationDeltaCore(InteractionArguments e)
        {
            if (_featureId == null) return InteractiveResult.Pass;
            var feature = EditShapesLayer.InternalFeatures[_featureId];
            var target = new PointShape(e.WorldX, e.WorldY);
            Feature moved;
            if (_dragFeature)
            {
                moved = DragFeatureCore(feature, _sourcePoint, target);
            }
            else
            {
                var args = new VertexMovingEditInteractiveOverlayEventArgs(false, feature, new Vertex(target));
                VertexMoving?.Invoke(this, args);
                if (args.Cancel) return InteractiveResult.Done;
                moved = MoveVertexCore(feature, _sourcePoint, new PointShape(args.MovingVertex));
            }
            if (moved != null)
            {
                moved.Id = _featureId;
                EditShapesLayer.InternalFeatures[_featureId] = moved;
                _sourcePoint = _dragFeature ? target : new PointShape(_movedTo);
            }
            return InteractiveResult.Done;
        }

        protected override InteractiveResult ManipulationCompletedCore(InteractionArguments e)
        {
            if (_featureId == null) return InteractiveResult.Pass;
            var feature = EditShapesLayer.InternalFeatures[_featureId];
            if (!_dragFeature) VertexMoved?.Invoke(this, new VertexMovedEditInteractiveOverlayEventArgs(feature, _movedTo));
            _featureId = null;
            CalculateAllControlPoints();
            return InteractiveResult.Done;
        }

        /// <summary>The feature moved by the offset from the source to the target point.</summary>
        protected virtual Feature DragFeatureCore(Feature sourceFeature, PointShape sourceControlPoint, PointShape targetControlPoint)
        {
            double dx = targetControlPoint.X - sourceControlPoint.X, dy = targetControlPoint.Y - sourceControlPoint.Y;
            return Rebuild(sourceFeature, v => new Vertex(v.X + dx, v.Y + dy));
        }

        /// <summary>The feature with its vertex at the source point moved to the target point.</summary>
        protected virtual Feature MoveVertexCore(Feature sourceFeature, PointShape sourceControlPoint, PointShape targetControlPoint)
        {
            _movedTo = new Vertex(targetControlPoint);
            return Rebuild(sourceFeature, v => v.X == sourceControlPoint.X && v.Y == sourceControlPoint.Y ? new Vertex(targetControlPoint) : v);
        }

        private static Feature Rebuild(Feature feature, Func<Vertex, Vertex> map)
        {
            var shape = feature.GetShape();
            BaseShape result;
            if (shape is PointShape p) result = new PointShape(map(new Vertex(p))) { Z = p.Z };
            else if (shape is LineShape l) result = new LineShape(l.Vertices.Select(map));
            else if (shape is PolygonShape g) result = new PolygonShape(new RingShape(g.OuterRing.Vertices.Select(map)));
            else result = shape;
            return new Feature(result, feature.ColumnValues) { Id = feature.Id };
        }

        protected override InteractiveResult SingleTapCore(InteractionArguments e)
        {
            if (!CanAddVertex || ControlPointAt(e) != null) return InteractiveResult.Pass;
            var tap = new PointShape(e.WorldX, e.WorldY);
            foreach (var f in EditShapesLayer.InternalFeatures.ToList())
            {
                var shape = f.GetShape();
                Collection<Vertex> vs = shape is LineShape l ? l.Vertices : shape is PolygonShape g ? g.OuterRing.Vertices : null;
                if (vs == null) continue;
                for (int i = 0; i + 1 < vs.Count; i++)
                {
                    if (SegmentDistance(tap, vs[i], vs[i + 1]) > e.SearchingTolerance) continue;
                    var args = new VertexAddingEditInteractiveOverlayEventArgs(false, f, new Vertex(tap));
                    VertexAdding?.Invoke(this, args);
                    if (args.Cancel) return InteractiveResult.Done;
                    vs.Insert(i + 1, args.AddingVertex);
                    EditShapesLayer.InternalFeatures[f.Id] = new Feature(shape, f.ColumnValues) { Id = f.Id };
                    CalculateAllControlPoints();
                    return InteractiveResult.Done;
                }
            }
            return InteractiveResult.Pass;
        }

        protected override InteractiveResult LongPressCore(InteractionArguments e)
        {
            var control = CanRemoveVertex ? ControlPointAt(e) : null;
            if (control == null) return InteractiveResult.Pass;
            var feature = EditShapesLayer.InternalFeatures[control.ColumnValues["featureId"]];
            var shape = feature.GetShape();
            var p = (PointShape)control.GetShape();
            var vertex = new Vertex(p);
            bool isPolygon = shape is PolygonShape;
            var vs = Vertices(shape);
            if (shape is PointShape || vs.Count <= (isPolygon ? 3 : 2)) return InteractiveResult.Done;
            var args = new VertexRemovingEditInteractiveOverlayEventArgs(false, feature, vertex);
            VertexRemoving?.Invoke(this, args);
            if (args.Cancel) return InteractiveResult.Done;
            vs.RemoveAll(v => v.X == vertex.X && v.Y == vertex.Y);
            BaseShape result = shape is LineShape ? (BaseShape)new LineShape(vs) : new PolygonShape(new RingShape(vs.Concat(new[] { vs[0] })));
            EditShapesLayer.InternalFeatures[feature.Id] = new Feature(result, feature.ColumnValues) { Id = feature.Id };
            CalculateAllControlPoints();
            return InteractiveResult.Done;
        }

        private static double SegmentDistance(PointShape p, Vertex a, Vertex b)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y, len = dx * dx + dy * dy;
            double t = len == 0 ? 0 : Math.Max(0, Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / len));
            double x = a.X + t * dx - p.X, y = a.Y + t * dy - p.Y;
            return Math.Sqrt(x * x + y * y);
        }
    }
}
