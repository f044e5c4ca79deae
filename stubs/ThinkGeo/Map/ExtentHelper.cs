// Stands in for ThinkGeo.MapSuite.ExtentHelper (ThinkGeo MapSuite): conversions between world and screen coordinates
// for an extent shown on a screen of a given size.
using System;
using System.Collections.Generic;
using ThinkGeo.MapSuite.Shapes;

namespace ThinkGeo.MapSuite
{
    public static partial class ExtentHelper
    {
        public static float GetScreenDistanceBetweenTwoWorldPoints(RectangleShape worldExtent, PointShape worldPoint1, PointShape worldPoint2, float screenWidth, float screenHeight)
        {
            double dx = (worldPoint2.X - worldPoint1.X) * screenWidth / worldExtent.Width;
            double dy = (worldPoint2.Y - worldPoint1.Y) * screenHeight / worldExtent.Height;
            return (float)Math.Sqrt(dx * dx + dy * dy);
        }

        public static PointShape ToWorldCoordinate(RectangleShape worldExtent, float screenX, float screenY, float screenWidth, float screenHeight)
        {
            return new PointShape(worldExtent.UpperLeftPoint.X + screenX * worldExtent.Width / screenWidth,
                worldExtent.UpperLeftPoint.Y - screenY * worldExtent.Height / screenHeight);
        }

        public static ScreenPointF ToScreenCoordinate(RectangleShape worldExtent, PointShape worldPoint, float screenWidth, float screenHeight)
        {
            return new ScreenPointF((float)((worldPoint.X - worldExtent.UpperLeftPoint.X) * screenWidth / worldExtent.Width),
                (float)((worldExtent.UpperLeftPoint.Y - worldPoint.Y) * screenHeight / worldExtent.Height));
        }

        /// <summary>The smallest rectangle holding every feature's shape (null when there is none).</summary>
        public static RectangleShape GetBoundingBoxOfItems(IEnumerable<Feature> features)
        {
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            foreach (var f in features)
            {
                var shape = f.GetShape();
                if (shape == null) continue;
                var b = shape.GetBoundingBox();
                minX = Math.Min(minX, b.UpperLeftPoint.X); maxY = Math.Max(maxY, b.UpperLeftPoint.Y);
                maxX = Math.Max(maxX, b.LowerRightPoint.X); minY = Math.Min(minY, b.LowerRightPoint.Y);
            }
            return minX > maxX ? null : new RectangleShape(minX, maxY, maxX, minY);
        }
    }

    public partial struct ScreenPointF
    {
        public ScreenPointF(float x, float y) { X = x; Y = y; }
        public float X { get; set; }
        public float Y { get; set; }
    }
}
