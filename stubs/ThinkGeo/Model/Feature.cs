// Stand-in for ThinkGeo MapSuite: ThinkGeo.MapSuite.Shapes.Feature, a shape with an id and column values.
using System;
using System.Collections.Generic;

namespace ThinkGeo.MapSuite.Shapes
{
    public partial class Feature
    {
        private BaseShape _shape;

        public Feature() : this((BaseShape)null) { }
        public Feature(Vertex vertex) : this(new PointShape(vertex)) { }
        public Feature(double x, double y) : this(new PointShape(x, y)) { }
        public Feature(BaseShape baseShape) : this(baseShape, new Dictionary<string, string>()) { }

        public Feature(BaseShape baseShape, IDictionary<string, string> columnValues)
        {
            _shape = baseShape == null ? null : baseShape.CloneDeep();
            Id = baseShape == null ? Guid.NewGuid().ToString() : baseShape.Id;
            ColumnValues = new Dictionary<string, string>(columnValues ?? new Dictionary<string, string>());
        }

        public string Id { get; set; }
        public Dictionary<string, string> ColumnValues { get; set; }
        public object Tag { get; set; }

        /// <summary>A fresh copy of the feature's shape, carrying the feature's id.</summary>
        public BaseShape GetShape()
        {
            if (_shape == null) return null;
            var shape = _shape.CloneDeep();
            shape.Id = Id;
            return shape;
        }

        public WellKnownType GetWellKnownType() { return _shape == null ? WellKnownType.Invalid : _shape.GetWellKnownType(); }

        public RectangleShape GetBoundingBox() { return _shape.GetBoundingBox(); }

        public Feature Buffer(double distance, int quadrantSegments, BufferCapType bufferCapType, GeographyUnit shapeUnit, DistanceUnit distanceUnit)
        {
            return new Feature(_shape.Buffer(distance, quadrantSegments, bufferCapType, shapeUnit, distanceUnit), ColumnValues) { Id = Id };
        }
    }
}
