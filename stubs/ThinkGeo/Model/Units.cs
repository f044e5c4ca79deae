// Stand-in for ThinkGeo MapSuite: the unit and kind enums of ThinkGeo.MapSuite and ThinkGeo.MapSuite.Shapes.
namespace ThinkGeo.MapSuite
{
    public enum GeographyUnit { Unknown = 0, DecimalDegree = 1, Feet = 2, Meter = 3 }
}

namespace ThinkGeo.MapSuite.Shapes
{
    public enum DistanceUnit { Meter = 0, Feet = 1, Kilometer = 2, Mile = 3 }

    public enum AreaUnit { SquareMeters = 0, Hectares = 1 }

    public enum BufferCapType { Round = 0, Square = 1, Butt = 2 }

    public enum WellKnownType { Invalid = 0, Point = 1, Line = 2, Polygon = 3, Multipoint = 4, Multiline = 5, Multipolygon = 6, GeometryCollection = 7 }

    public enum ReturningColumnsType { NoColumns = 0, AllColumns = 1 }
}
