// Stand-in for ThinkGeo MapSuite: ThinkGeo.MapSuite.Shapes.BaseShape, the geometry operations of every shape
// (distances, buffers, crossings, centres), handed on to NetTopologySuite.
using System;
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Geometries;
using NetTopologySuite.Operation.Buffer;
using NetTopologySuite.Operation.Distance;

namespace ThinkGeo.MapSuite.Shapes
{
    public abstract partial class BaseShape
    {
        internal static readonly GeometryFactory Factory = new GeometryFactory();

        protected BaseShape() { Id = Guid.NewGuid().ToString(); }

        public string Id { get; set; }
        public object Tag { get; set; }

        public abstract WellKnownType GetWellKnownType();

        /// <summary>The shape as an NTS geometry (x, y only).</summary>
        internal abstract Geometry ToGeometry();

        /// <summary>A copy of the shape with every vertex passed through <paramref name="f"/>.</summary>
        internal abstract BaseShape MapVertices(Func<Vertex, Vertex> f);

        public BaseShape CloneDeep() { return MapVertices(v => v); }

        public Feature GetFeature() { return new Feature(this); }

        public Feature GetFeature(IDictionary<string, string> columnValues) { return new Feature(this, columnValues); }

        public PointShape GetCenterPoint()
        {
            var c = ToGeometry().Centroid;
            return new PointShape(c.X, c.Y);
        }

        public RectangleShape GetBoundingBox()
        {
            var e = ToGeometry().EnvelopeInternal;
            return new RectangleShape(e.MinX, e.MaxY, e.MaxX, e.MinY);
        }

        public MultipolygonShape Buffer(double distance, GeographyUnit shapeUnit, DistanceUnit distanceUnit)
        {
            return Buffer(distance, 8, BufferCapType.Round, shapeUnit, distanceUnit);
        }

        public MultipolygonShape Buffer(double distance, int quadrantSegments, BufferCapType bufferCapType, GeographyUnit shapeUnit, DistanceUnit distanceUnit)
        {
            var meters = Units.ToMeters(distance, distanceUnit);
            var local = Units.LocalPlane(this, shapeUnit);
            var g = local.Item1(this).ToGeometry();
            var cap = bufferCapType == BufferCapType.Square ? EndCapStyle.Square : bufferCapType == BufferCapType.Butt ? EndCapStyle.Flat : EndCapStyle.Round;
            var buffered = g.Buffer(meters, new BufferParameters(quadrantSegments, cap));
            var result = new MultipolygonShape();
            foreach (var shape in FromGeometry(buffered).Flatten())
            {
                if (shape is PolygonShape p) result.Polygons.Add((PolygonShape)p.MapVertices(local.Item2));
            }
            return result;
        }

        /// <summary>The point of this shape nearest to <paramref name="targetShape"/> (a point: itself, with its height).</summary>
        public PointShape GetClosestPointTo(BaseShape targetShape, GeographyUnit shapeUnit)
        {
            if (this is PointShape point) return new PointShape(point.X, point.Y, point.Z);
            var nearest = DistanceOp.NearestPoints(ToGeometry(), targetShape.ToGeometry());
            return new PointShape(nearest[0].X, nearest[0].Y);
        }

        public double GetDistanceTo(BaseShape targetShape, GeographyUnit shapeUnit, DistanceUnit distanceUnit)
        {
            var nearest = DistanceOp.NearestPoints(ToGeometry(), targetShape.ToGeometry());
            double meters;
            if (shapeUnit == GeographyUnit.DecimalDegree)
                meters = Units.GeodesicMeters(nearest[0].X, nearest[0].Y, nearest[1].X, nearest[1].Y);
            else
                meters = nearest[0].Distance(nearest[1]) * (shapeUnit == GeographyUnit.Feet ? 0.3048 : 1);
            return Units.FromMeters(meters, distanceUnit);
        }

        /// <summary>The points where the outlines of this shape and <paramref name="targetShape"/> cross.</summary>
        public virtual MultipointShape GetCrossing(BaseShape targetShape)
        {
            var a = ToGeometry();
            var b = targetShape.ToGeometry();
            var crossing = (a.Dimension == Dimension.Surface ? a.Boundary : a).Intersection(b.Dimension == Dimension.Surface ? b.Boundary : b);
            var result = new MultipointShape();
            foreach (var c in crossing.Coordinates.Distinct())
                result.Points.Add(new PointShape(c.X, c.Y));
            return result;
        }

        public bool Intersects(BaseShape targetShape) { return ToGeometry().Intersects(targetShape.ToGeometry()); }

        internal virtual IEnumerable<BaseShape> Flatten() { yield return this; }

        internal static Coordinate[] Coords(IEnumerable<Vertex> vertices)
        {
            return vertices.Select(v => new Coordinate(v.X, v.Y)).ToArray();
        }

        internal static LinearRing Ring(IEnumerable<Vertex> vertices)
        {
            var c = Coords(vertices).ToList();
            if (c.Count > 0 && !c[0].Equals2D(c[c.Count - 1])) c.Add(c[0].Copy());
            while (c.Count < 4 && c.Count > 0) c.Add(c[0].Copy());
            return Factory.CreateLinearRing(c.ToArray());
        }

        internal static BaseShape FromGeometry(Geometry g)
        {
            switch (g)
            {
                case Point p: return new PointShape(p.X, p.Y);
                case LinearRing r: return new LineShape(r.Coordinates.Select(c => new Vertex(c.X, c.Y)));
                case LineString l: return new LineShape(l.Coordinates.Select(c => new Vertex(c.X, c.Y)));
                case Polygon p:
                    var polygon = new PolygonShape(new RingShape(p.ExteriorRing.Coordinates.Select(c => new Vertex(c.X, c.Y))));
                    foreach (var hole in p.InteriorRings) polygon.InnerRings.Add(new RingShape(hole.Coordinates.Select(c => new Vertex(c.X, c.Y))));
                    return polygon;
                case MultiPoint mp:
                    var points = new MultipointShape();
                    foreach (Point p in mp.Geometries) points.Points.Add(new PointShape(p.X, p.Y));
                    return points;
                case MultiLineString ml:
                    var lines = new MultilineShape();
                    foreach (LineString l in ml.Geometries) lines.Lines.Add((LineShape)FromGeometry(l));
                    return lines;
                case MultiPolygon mpo:
                    var polygons = new MultipolygonShape();
                    foreach (Polygon p in mpo.Geometries) polygons.Polygons.Add((PolygonShape)FromGeometry(p));
                    return polygons;
            }
            throw new NotSupportedException(g.GeometryType);
        }
    }

    /// <summary>Unit conversions and the local metric plane used for buffers in degrees.</summary>
    internal static class Units
    {
        internal const double EarthRadius = 6371008.8;

        /// <summary>
        /// Any DistanceUnit other than feet, kilometres and miles is taken as metres in this stub,
        /// unlike MapSuite, which converts each of its distance units to its own length;
        /// FromMeters, buffers, distances and circle radii all inherit this.
        /// </summary>
        internal static double ToMeters(double value, DistanceUnit unit)
        {
            switch (unit)
            {
                case DistanceUnit.Feet: return value * 0.3048;
                case DistanceUnit.Kilometer: return value * 1000;
                case DistanceUnit.Mile: return value * 1609.344;
                default: return value;
            }
        }

        internal static double FromMeters(double meters, DistanceUnit unit) { return meters / ToMeters(1, unit); }

        /// <summary>Great-circle distance in metres between two lon/lat points.</summary>
        internal static double GeodesicMeters(double lon1, double lat1, double lon2, double lat2)
        {
            double r = Math.PI / 180, dLat = (lat2 - lat1) * r, dLon = (lon2 - lon1) * r;
            var h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1 * r) * Math.Cos(lat2 * r) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 2 * EarthRadius * Math.Asin(Math.Min(1, Math.Sqrt(h)));
        }

        /// <summary>Maps to a plane in metres around the shape's centre (and back); identity for metric shapes.</summary>
        internal static Tuple<Func<BaseShape, BaseShape>, Func<Vertex, Vertex>> LocalPlane(BaseShape shape, GeographyUnit unit)
        {
            if (unit == GeographyUnit.DecimalDegree)
            {
                var c = shape.ToGeometry().Centroid;
                double lon0 = c.X, lat0 = c.Y, m = EarthRadius * Math.PI / 180, k = Math.Cos(lat0 * Math.PI / 180);
                return Tuple.Create<Func<BaseShape, BaseShape>, Func<Vertex, Vertex>>(
                    s => s.MapVertices(v => new Vertex((v.X - lon0) * m * k, (v.Y - lat0) * m)),
                    v => new Vertex(v.X / (m * k) + lon0, v.Y / m + lat0));
            }
            var f = unit == GeographyUnit.Feet ? 0.3048 : 1;
            return Tuple.Create<Func<BaseShape, BaseShape>, Func<Vertex, Vertex>>(
                s => s.MapVertices(v => new Vertex(v.X * f, v.Y * f)), v => new Vertex(v.X / f, v.Y / f));
        }
    }
}
