// Stand-in for ThinkGeo MapSuite: ThinkGeo.MapSuite.Shapes.Projection, the base of projections that convert
// coordinates, shapes and features between an internal and an external system.
using System;

namespace ThinkGeo.MapSuite.Shapes
{
    public abstract partial class Projection
    {
        public bool IsOpen { get; protected set; }

        public void Open() { OpenCore(); IsOpen = true; }
        public void Close() { CloseCore(); IsOpen = false; }

        protected virtual void OpenCore() { }
        protected virtual void CloseCore() { }

        /// <summary>Converts one coordinate from the internal to the external system.</summary>
        protected abstract Vertex ToExternal(double x, double y);

        /// <summary>Converts one coordinate from the external to the internal system.</summary>
        protected abstract Vertex ToInternal(double x, double y);

        public Vertex ConvertToExternalProjection(double x, double y) { return ToExternal(x, y); }
        public Vertex ConvertToInternalProjection(double x, double y) { return ToInternal(x, y); }

        public BaseShape ConvertToExternalProjection(BaseShape baseShape) { return baseShape.MapVertices(v => ToExternal(v.X, v.Y)); }
        public BaseShape ConvertToInternalProjection(BaseShape baseShape) { return baseShape.MapVertices(v => ToInternal(v.X, v.Y)); }

        public RectangleShape ConvertToExternalProjection(RectangleShape rectangle) { return ConvertToExternalProjection((BaseShape)rectangle).GetBoundingBox(); }
        public RectangleShape ConvertToInternalProjection(RectangleShape rectangle) { return ConvertToInternalProjection((BaseShape)rectangle).GetBoundingBox(); }

        public Feature ConvertToExternalProjection(Feature feature)
        {
            return new Feature(ConvertToExternalProjection(feature.GetShape()), feature.ColumnValues) { Id = feature.Id, Tag = feature.Tag };
        }

        public Feature ConvertToInternalProjection(Feature feature)
        {
            return new Feature(ConvertToInternalProjection(feature.GetShape()), feature.ColumnValues) { Id = feature.Id, Tag = feature.Tag };
        }
    }
}
