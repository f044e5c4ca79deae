// Stand-in for ThinkGeo MapSuite: the concrete shapes of ThinkGeo.MapSuite.Shapes (point, line, ring, polygon,
// multi-shapes, rectangle, ellipse); their geometry goes through NetTopologySuite (BaseShape).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NetTopologySuite.Algorithm;
using NetTopologySuite.Geometries;

namespace ThinkGeo.MapSuite.Shapes
{
    public partial class PointShape : BaseShape
    {
        public PointShape() { }
        public PointShape(double x, double y) { X = x; Y = y; }
        public PointShape(double x, double y, double z) { X = x; Y = y; Z = z; }
        public PointShape(Vertex vertex) { X = vertex.X; Y = vertex.Y; }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public override WellKnownType GetWellKnownType() { return WellKnownType.Point; }
        internal override Geometry ToGeometry() { return Factory.CreatePoint(new Coordinate(X, Y)); }
        internal override BaseShape MapVertices(Func<Vertex, Vertex> f)
        {
            var v = f(new Vertex(X, Y));
            return new PointShape(v.X, v.Y, Z) { Id = Id, Tag = Tag };
        }

        public bool Equal2D(PointShape targetPointShape) { return X == targetPointShape.X && Y == targetPointShape.Y; }

        /// <summary>Moves this point by <paramref name="distance"/> towards <paramref name="angleInDegree"/> (0 = north, clockwise).</summary>
        public void TranslateByDegree(double distance, double angleInDegree, GeographyUnit shapeUnit, DistanceUnit distanceUnit)
        {
            var meters = Units.ToMeters(distance, distanceUnit);
            var a = angleInDegree * Math.PI / 180;
            if (shapeUnit == GeographyUnit.DecimalDegree)
            {
                double r = Math.PI / 180, d = meters / Units.EarthRadius, lat1 = Y * r, lon1 = X * r;
                var lat2 = Math.Asin(Math.Sin(lat1) * Math.Cos(d) + Math.Cos(lat1) * Math.Sin(d) * Math.Cos(a));
                var lon2 = lon1 + Math.Atan2(Math.Sin(a) * Math.Sin(d) * Math.Cos(lat1), Math.Cos(d) - Math.Sin(lat1) * Math.Sin(lat2));
                X = lon2 / r;
                Y = lat2 / r;
            }
            else
            {
                var f = shapeUnit == GeographyUnit.Feet ? 0.3048 : 1;
                X += meters * Math.Sin(a) / f;
                Y += meters * Math.Cos(a) / f;
            }
        }

        public override string ToString() { return X + "," + Y; }
    }

    public partial class LineShape : BaseShape
    {
        public LineShape() { Vertices = new Collection<Vertex>(); }
        public LineShape(IEnumerable<Vertex> points) { Vertices = new Collection<Vertex>(points.ToList()); }

        public Collection<Vertex> Vertices { get; private set; }

        public override WellKnownType GetWellKnownType() { return WellKnownType.Line; }
        internal override Geometry ToGeometry()
        {
            var c = Coords(Vertices);
            return Factory.CreateLineString(c.Length == 1 ? new[] { c[0], c[0] } : c);
        }
        internal override BaseShape MapVertices(Func<Vertex, Vertex> f) { return new LineShape(Vertices.Select(f)) { Id = Id, Tag = Tag }; }
    }

    public partial class RingShape : BaseShape
    {
        public RingShape() { Vertices = new Collection<Vertex>(); }
        public RingShape(IEnumerable<Vertex> points) { Vertices = new Collection<Vertex>(points.ToList()); }

        public Collection<Vertex> Vertices { get; private set; }

        public override WellKnownType GetWellKnownType() { return WellKnownType.Polygon; }
        internal override Geometry ToGeometry() { return Factory.CreatePolygon(Ring(Vertices)); }
        internal override BaseShape MapVertices(Func<Vertex, Vertex> f) { return new RingShape(Vertices.Select(f)) { Id = Id, Tag = Tag }; }

        public bool IsCounterClockwise() { return Orientation.IsCCW(Ring(Vertices).CoordinateSequence); }

        public void ReversePoints()
        {
            var reversed = Vertices.Reverse().ToList();
            Vertices.Clear();
            foreach (var v in reversed) Vertices.Add(v);
        }
    }

    public partial class PolygonShape : BaseShape
    {
        public PolygonShape() : this(new RingShape()) { }
        public PolygonShape(RingShape outerRing) { OuterRing = outerRing; InnerRings = new Collection<RingShape>(); }

        public RingShape OuterRing { get; set; }
        public Collection<RingShape> InnerRings { get; private set; }

        public override WellKnownType GetWellKnownType() { return WellKnownType.Polygon; }
        internal override Geometry ToGeometry()
        {
            return Factory.CreatePolygon(Ring(OuterRing.Vertices), InnerRings.Select(r => Ring(r.Vertices)).ToArray());
        }

        /// <summary>The surface in the given unit (in decimal degrees, measured on a local plane around the centre).</summary>
        public double GetArea(ThinkGeo.MapSuite.GeographyUnit shapeUnit, AreaUnit returningUnit)
        {
            var squareMeters = Units.LocalPlane(this, shapeUnit).Item1(this).ToGeometry().Area;
            // Any AreaUnit other than Hectares gives square metres in this stub, unlike MapSuite,
            // which converts the area to the requested unit.
            return returningUnit == AreaUnit.Hectares ? squareMeters / 10000 : squareMeters;
        }
        internal override BaseShape MapVertices(Func<Vertex, Vertex> f)
        {
            var p = new PolygonShape((RingShape)OuterRing.MapVertices(f)) { Id = Id, Tag = Tag };
            foreach (var r in InnerRings) p.InnerRings.Add((RingShape)r.MapVertices(f));
            return p;
        }
    }

    public partial class MultipointShape : BaseShape
    {
        public MultipointShape() { Points = new Collection<PointShape>(); }

        public Collection<PointShape> Points { get; private set; }

        public override WellKnownType GetWellKnownType() { return WellKnownType.Multipoint; }
        internal override Geometry ToGeometry() { return Factory.CreateMultiPoint(Points.Select(p => (Point)p.ToGeometry()).ToArray()); }
        internal override BaseShape MapVertices(Func<Vertex, Vertex> f)
        {
            var m = new MultipointShape { Id = Id, Tag = Tag };
            foreach (var p in Points) m.Points.Add((PointShape)p.MapVertices(f));
            return m;
        }
        internal override IEnumerable<BaseShape> Flatten() { return Points; }
    }

    public partial class MultilineShape : BaseShape
    {
        public MultilineShape() { Lines = new Collection<LineShape>(); }

        public Collection<LineShape> Lines { get; private set; }

        public override WellKnownType GetWellKnownType() { return WellKnownType.Multiline; }
        internal override Geometry ToGeometry() { return Factory.CreateMultiLineString(Lines.Select(l => (LineString)l.ToGeometry()).ToArray()); }
        internal override BaseShape MapVertices(Func<Vertex, Vertex> f)
        {
            var m = new MultilineShape { Id = Id, Tag = Tag };
            foreach (var l in Lines) m.Lines.Add((LineShape)l.MapVertices(f));
            return m;
        }
        internal override IEnumerable<BaseShape> Flatten() { return Lines; }
    }

    public partial class MultipolygonShape : BaseShape
    {
        public MultipolygonShape() { Polygons = new Collection<PolygonShape>(); }

        public Collection<PolygonShape> Polygons { get; private set; }

        public override WellKnownType GetWellKnownType() { return WellKnownType.Multipolygon; }
        internal override Geometry ToGeometry() { return Factory.CreateMultiPolygon(Polygons.Select(p => (Polygon)p.ToGeometry()).ToArray()); }
        internal override BaseShape MapVertices(Func<Vertex, Vertex> f)
        {
            var m = new MultipolygonShape { Id = Id, Tag = Tag };
            foreach (var p in Polygons) m.Polygons.Add((PolygonShape)p.MapVertices(f));
            return m;
        }
        internal override IEnumerable<BaseShape> Flatten() { return Polygons; }
    }

    public partial class RectangleShape : BaseShape
    {
        public RectangleShape() : this(0, 0, 0, 0) { }
        public RectangleShape(double minX, double maxY, double maxX, double minY)
        {
            UpperLeftPoint = new PointShape(minX, maxY);
            LowerRightPoint = new PointShape(maxX, minY);
        }
        public RectangleShape(PointShape upperLeftPoint, PointShape lowerRightPoint)
            : this(upperLeftPoint.X, upperLeftPoint.Y, lowerRightPoint.X, lowerRightPoint.Y) { }

        public PointShape UpperLeftPoint { get; set; }
        public PointShape LowerRightPoint { get; set; }
        public double Width { get { return LowerRightPoint.X - UpperLeftPoint.X; } }
        public double Height { get { return UpperLeftPoint.Y - LowerRightPoint.Y; } }

        public override WellKnownType GetWellKnownType() { return WellKnownType.Polygon; }
        internal override Geometry ToGeometry()
        {
            double x1 = UpperLeftPoint.X, y1 = UpperLeftPoint.Y, x2 = LowerRightPoint.X, y2 = LowerRightPoint.Y;
            return Factory.CreatePolygon(new[] { new Coordinate(x1, y1), new Coordinate(x2, y1), new Coordinate(x2, y2), new Coordinate(x1, y2), new Coordinate(x1, y1) });
        }
        internal override BaseShape MapVertices(Func<Vertex, Vertex> f)
        {
            var ul = f(new Vertex(UpperLeftPoint.X, UpperLeftPoint.Y));
            var lr = f(new Vertex(LowerRightPoint.X, LowerRightPoint.Y));
            return new RectangleShape(ul.X, ul.Y, lr.X, lr.Y) { Id = Id, Tag = Tag };
        }
    }

    /// <summary>A circle of a radius given in a distance unit around a centre.</summary>
    public partial class EllipseShape : BaseShape
    {
        private readonly GeographyUnit _unit;
        private readonly double _radiusMeters;

        public EllipseShape(PointShape center, double radius, GeographyUnit shapeUnit, DistanceUnit unitOfRadius)
        {
            Center = center;
            _unit = shapeUnit;
            _radiusMeters = Units.ToMeters(radius, unitOfRadius);
        }

        public PointShape Center { get; set; }

        public override WellKnownType GetWellKnownType() { return WellKnownType.Polygon; }
        internal override Geometry ToGeometry() { return Center.Buffer(_radiusMeters, 64, BufferCapType.Round, _unit, DistanceUnit.Meter).ToGeometry().GetGeometryN(0); }
        internal override BaseShape MapVertices(Func<Vertex, Vertex> f) { return FromGeometry(ToGeometry()).MapVertices(f); }

        /// <summary>Two circles cross where their outlines meet (solved exactly in a plane in metres).</summary>
        public override MultipointShape GetCrossing(BaseShape targetShape)
        {
            var other = targetShape as EllipseShape;
            if (other == null) return base.GetCrossing(targetShape);
            var local = Units.LocalPlane(Center, _unit);
            var c1 = (PointShape)local.Item1(Center);
            var c2 = (PointShape)local.Item1(other.Center);
            double r1 = _radiusMeters, r2 = other._radiusMeters;
            double dx = c2.X - c1.X, dy = c2.Y - c1.Y, d = Math.Sqrt(dx * dx + dy * dy);
            var result = new MultipointShape();
            if (d == 0 || d > r1 + r2 || d < Math.Abs(r1 - r2)) return result;
            var a = (r1 * r1 - r2 * r2 + d * d) / (2 * d);
            var h = Math.Sqrt(Math.Max(0, r1 * r1 - a * a));
            double mx = c1.X + a * dx / d, my = c1.Y + a * dy / d;
            result.Points.Add(new PointShape(local.Item2(new Vertex(mx + h * dy / d, my - h * dx / d))));
            if (h > 0) result.Points.Add(new PointShape(local.Item2(new Vertex(mx - h * dy / d, my + h * dx / d))));
            return result;
        }
    }
}
