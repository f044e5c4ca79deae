// Stand-in for ThinkGeo MapSuite: ThinkGeo.MapSuite.Shapes.Vertex (a coordinate pair of a shape).
namespace ThinkGeo.MapSuite.Shapes
{
    public partial struct Vertex
    {
        public Vertex(double x, double y) { X = x; Y = y; }

        public Vertex(PointShape point) { X = point.X; Y = point.Y; }

        public double X { get; set; }
        public double Y { get; set; }

        public override string ToString() { return X + "," + Y; }
    }
}
