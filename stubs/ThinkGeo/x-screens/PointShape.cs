// Stand-in for ThinkGeo MapSuite (ThinkGeo.MapSuite.Shapes.PointShape): the offset move the duplicate-line dialog uses.
using System;
using ThinkGeo.MapSuite;

namespace ThinkGeo.MapSuite.Shapes
{
    public partial class PointShape
    {
        /// <summary>Moves this point by <paramref name="xOffsetDistance"/> eastwards and <paramref name="yOffsetDistance"/> northwards.</summary>
        public void TranslateByOffset(double xOffsetDistance, double yOffsetDistance, GeographyUnit shapeUnit, DistanceUnit distanceUnit)
        {
            var distance = Math.Sqrt(xOffsetDistance * xOffsetDistance + yOffsetDistance * yOffsetDistance);
            if (distance == 0) return;
            // TranslateByDegree takes 0 = north, clockwise.
            TranslateByDegree(distance, Math.Atan2(xOffsetDistance, yOffsetDistance) * 180 / Math.PI, shapeUnit, distanceUnit);
        }
    }
}
