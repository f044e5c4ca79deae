/*
 * An editing overlay for the ThinkGeo map that snaps dragged points and moved vertices onto the
 * vertices of the project feature that Map.GetFeatureAtPoint returns for the target position, and
 * starts a sound when a snap begins. DrawCore caches the map unit, extent and screen size on every
 * draw, and the snapping searches read those fields, so their results depend on the last draw.
 * Tolerance is compared in screen pixels or in map distance, depending on ToleranceType. A
 * per-feature flag records whether the feature is currently snapped, so the sound starts once per
 * snap rather than on every move event. Map, PlayerAccrochage and both control point styles must
 * be set before editing or drawing.
 */
using Android.Graphics.Drawables;
using Android.Media;
using Android.Widget;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ThinkGeo.MapSuite;
using ThinkGeo.MapSuite.Android;
using ThinkGeo.MapSuite.Drawing;
using ThinkGeo.MapSuite.Layers;
using ThinkGeo.MapSuite.Shapes;
using ThinkGeo.MapSuite.Styles;
using static Android.Graphics.BitmapFactory;

namespace ObsaNex.Droid
{
    class SnapToLayerEditInteractiveOverlay : EditInteractiveOverlay
    {
        /// <summary>
        /// True while the feature's last drag or vertex move ended on a snap. Comparing against it
        /// detects the moment a snap begins.
        /// </summary>
        private readonly Dictionary<Feature, bool> featuresnapped = new Dictionary<Feature, bool>();
        private readonly DistanceUnit toleranceUnit;
        /// <summary>
        /// These four fields are written only in DrawCore and feed the pixel and distance
        /// conversions in the snapping searches.
        /// </summary>
        private GeographyUnit _geographyUnit;
        private float _mapHeight;
        private float _mapWidth;
        private RectangleShape _currentWorldExtent;

        public MapController Map;
        public PointStyle ControlPointStyle { get; set; } // object used for basic control point
        public PointStyle DraggedControlPointStyle { get; set; } // object used for dragged point
        public ToleranceCoordinates ToleranceType { get; set; } // enum used for tolerance value (real or screen tolerance)
        public float Tolerance { get; set; } // tolerance value
        public MediaPlayer PlayerAccrochage;

        public SnapToLayerEditInteractiveOverlay()
        {

        }

        /// <summary>
        /// Only point features are snapped here. For any other shape the flag is left as it is and
        /// the base drag moves the feature to the raw target.
        /// </summary>
        protected override Feature DragFeatureCore(Feature sourceFeature, PointShape sourceControlPoint, PointShape targetControlPoint)
        {
            if (!featuresnapped.ContainsKey(sourceFeature))
                featuresnapped[sourceFeature] = false; // empty value = false

            if (sourceFeature.GetShape().GetWellKnownType() == WellKnownType.Point) // if the feature is a point, there is no need to calculate vertices
            {
                PointShape getsnappingPointRes = null;
                if (ToleranceType == ToleranceCoordinates.Screen) { getsnappingPointRes = FindNearestSnappingPointPixel(targetControlPoint); } // screen pixel tolerance
                else { getsnappingPointRes = FindNearestSnappingPoint(targetControlPoint); } // map tolerance

                if (getsnappingPointRes != null)
                {
                    if (!featuresnapped[sourceFeature])
                    {
                        featuresnapped[sourceFeature] = true;
                        PlayerAccrochage.Start();
                    }
                    // The base drag receives the snapped vertex in place of the finger position,
                    // so the point lands exactly on it.
                    return base.DragFeatureCore(sourceFeature, sourceControlPoint, getsnappingPointRes); // recalculate the vertex's position if fit 
                }
                // Clearing the flag when no vertex is in range lets the sound play again on the
                // next snap.
                featuresnapped[sourceFeature] = false;
            }
            return base.DragFeatureCore(sourceFeature, sourceControlPoint, targetControlPoint);
        }

        /// <summary>
        /// Snaps vertex moves for every geometry type, unlike dragging. The base call gets either
        /// the snapped vertex or the raw target.
        /// </summary>
        protected override Feature MoveVertexCore(Feature sourceFeature, PointShape sourceControlPoint, PointShape targetControlPoint)
        {
            if (!featuresnapped.ContainsKey(sourceFeature))
                featuresnapped[sourceFeature] = false; // empty value = false

            // The event args object only carries the chosen vertex position into the base call;
            // nothing raises it here.
            var vmea = new VertexMovingEditInteractiveOverlayEventArgs(false, sourceFeature, new Vertex(targetControlPoint));
            PointShape getsnappingPointRes = null;
            if (ToleranceType == ToleranceCoordinates.Screen) { getsnappingPointRes = FindNearestSnappingPointPixel(targetControlPoint); } //screen pixel tolerance
            else { getsnappingPointRes = FindNearestSnappingPoint(targetControlPoint); } //map tolerance

            if (getsnappingPointRes != null)
            {
                if (!featuresnapped[sourceFeature])
                {
                    featuresnapped[sourceFeature] = true;
                    PlayerAccrochage.Start();
                }
                vmea.MovingVertex = new Vertex(getsnappingPointRes); // new vertex's position if fit
            }
            else { featuresnapped[sourceFeature] = false; }

            return base.MoveVertexCore(sourceFeature, sourceControlPoint, new PointShape(vmea.MovingVertex));
        }

        /// <summary>
        /// Runs the base draw first, then caches the map state and redraws every existing control
        /// point on top of the interactive view's bitmap.
        /// </summary>
        protected override void DrawCore(MapArguments mapArguments, OverlayRefreshType refreshType)
        {
            base.DrawCore(mapArguments, refreshType);

            _geographyUnit = mapArguments.MapUnit;
            _currentWorldExtent = mapArguments.CurrentExtent;
            _mapWidth = mapArguments.ScreenWidth;
            _mapHeight = mapArguments.ScreenHeight;

            var platformGeoCanvas = new PlatformGeoCanvas();
            // When the view has no drawable or no bitmap, the null-conditional yields null and a
            // new bitmap of the screen size is created.
            Android.Graphics.Bitmap mMapImage = ((BitmapDrawable)((ImageView)InteractiveView).Drawable)?.Bitmap ?? Android.Graphics.Bitmap.CreateBitmap((int)mapArguments.ScreenWidth, (int)mapArguments.ScreenHeight, MapView.BitmapConfig);

            platformGeoCanvas.BeginDrawing(mMapImage, mapArguments.CurrentExtent, mapArguments.MapUnit);

            // One collection serves as both label lists, so the styles share a single set of label
            // candidates.
            Collection<SimpleCandidate> labelsInThisLayer = new Collection<SimpleCandidate>();
            Collection<SimpleCandidate> labelsInAllLayers = labelsInThisLayer;
            ExistingControlPointsLayer.Open();
            Collection<Feature> features = ExistingControlPointsLayer.FeatureSource.GetAllFeatures(ReturningColumnsType.AllColumns);
            foreach (Feature f in features)
            {
                // A control point whose "state" column is present and not "selected" gets the
                // normal style. Selected points and points without the column get the dragged
                // style.
                if (f.ColumnValues.ContainsKey("state") && f.ColumnValues["state"] != "selected")
                {
                    ControlPointStyle.Draw(new[] { f }, platformGeoCanvas, labelsInAllLayers, labelsInThisLayer);
                }
                else { DraggedControlPointStyle.Draw(new[] { f }, platformGeoCanvas, labelsInAllLayers, labelsInThisLayer); }
            }
            platformGeoCanvas.EndDrawing();
            ((ImageView)InteractiveView).SetImageBitmap(mMapImage);

        }

        /// <summary>
        /// Checks a polygon's outer ring vertices, a line's vertices or a point itself, in screen
        /// pixels. It returns the first vertex within tolerance, not the nearest, and null when no
        /// feature is found or none is close enough.
        /// </summary>
        private PointShape FindNearestSnappingPointPixel(PointShape targetPointShape)
        {
            var fInfo = Map.GetFeatureAtPoint(Map.ProjectOverlay, targetPointShape, false);

            if (fInfo != null)
            {
                if (fInfo.Item2.GetShape().GetWellKnownType() == WellKnownType.Polygon)
                {
                    var polygon = (PolygonShape)fInfo.Item2.GetShape();
                    return getSnappingPoint(targetPointShape, polygon.OuterRing.Vertices);
                }
                else if (fInfo.Item2.GetShape().GetWellKnownType() == WellKnownType.Line)
                {
                    var line = (LineShape)fInfo.Item2.GetShape();
                    return getSnappingPoint(targetPointShape, line.Vertices);
                }
                else if (fInfo.Item2.GetShape().GetWellKnownType() == WellKnownType.Point)
                {
                    var point = (PointShape)fInfo.Item2.GetShape();
                    var pixel = ExtentHelper.GetScreenDistanceBetweenTwoWorldPoints(_currentWorldExtent, point, targetPointShape, _mapWidth, _mapHeight);
                    if (pixel <= Tolerance) { return new PointShape(point.X, point.Y); }
                }
            }
            return null;
        }

        /// <summary>
        /// Scans vertices in order and stops at the first one in range. With Tolerance 20 and
        /// vertices at 15 and 5 pixels, the one at 15 is returned. A new PointShape is returned,
        /// not the feature's own vertex.
        /// </summary>
        private PointShape getSnappingPoint(PointShape targetPointShape, Collection<Vertex> vertices)
        {
            foreach (Vertex vertex in vertices)
            {
                var point = new PointShape(vertex);
                var pixel = ExtentHelper.GetScreenDistanceBetweenTwoWorldPoints(_currentWorldExtent, point, targetPointShape, _mapWidth, _mapHeight);
                if (pixel <= Tolerance) { return new PointShape(point.X, point.Y); }
            }
            return null;
        }

        /// <summary>
        /// Same search as the pixel variant, but each distance comes from GetDistanceTo in the
        /// cached map unit, expressed in toleranceUnit. Shape types other than polygon, line and
        /// point return null.
        /// </summary>
        private PointShape FindNearestSnappingPoint(PointShape targetPointShape)
        {
            var fInfo = Map.GetFeatureAtPoint(Map.ProjectOverlay, targetPointShape, false);

            if (fInfo != null)
            {
                if (fInfo.Item2.GetShape().GetWellKnownType() == WellKnownType.Polygon)
                {
                    var polygon = (PolygonShape)fInfo.Item2.GetShape();
                    foreach (Vertex vertex in polygon.OuterRing.Vertices)
                    {
                        var point = new PointShape(vertex);
                        var distance = point.GetDistanceTo(targetPointShape, _geographyUnit, toleranceUnit);

                        if (distance <= Tolerance) { return new PointShape(point.X, point.Y); }
                    }
                }
                else if (fInfo.Item2.GetShape().GetWellKnownType() == WellKnownType.Line)
                {
                    var line = (LineShape)fInfo.Item2.GetShape();
                    foreach (Vertex vertex in line.Vertices)
                    {
                        var point = new PointShape(vertex);
                        var distance = point.GetDistanceTo(targetPointShape, _geographyUnit, toleranceUnit);

                        if (distance <= Tolerance) { return new PointShape(point.X, point.Y); }
                    }
                }
                else if (fInfo.Item2.GetShape().GetWellKnownType() == WellKnownType.Point)
                {
                    var point = (PointShape)fInfo.Item2.GetShape();
                    var distance = point.GetDistanceTo(targetPointShape, _geographyUnit, toleranceUnit);
                    if (distance <= Tolerance) { return new PointShape(point.X, point.Y); }
                }
            }
            return null;
        }
    }
}
