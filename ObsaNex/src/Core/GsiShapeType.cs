namespace ObsaNex.Core
{
    /// <summary>
    /// Geometry of a class or entity. The files spell the same geometry several ways; every
    /// spelling is an alias of one of the three values (plus NONE), so data keeps its geometry
    /// whichever spelling created it.
    /// </summary>
    public enum GsiShapeType
    {
        NONE = 0,
        Point = 1,
        Line = 2,
        Area = 3,

        POINT = Point,
        PointShape = Point,
        Point3D = Point,
        glpShape_point = Point,

        LINE = Line,
        ARC = Line,
        Ligne = Line,
        Polyligne = Line,
        PolyLine3D = Line,
        PolylineShape = Line,
        glpShape_polyline = Line,

        POLYGON = Area,
        Surface = Area,
        Polygone = Area,
        Polygone3D = Area,
        PolygonShape = Area,
        glpShape_polygon = Area
    }
}
