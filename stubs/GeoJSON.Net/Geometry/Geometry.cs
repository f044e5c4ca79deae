// Stands in for GeoJSON.Net.Geometry (GeoJSON.Net): positions and the Point, LineString and Polygon geometries,
// which Newtonsoft.Json serialises as RFC 7946 GeoJSON (coordinates in the order longitude, latitude[, altitude]).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;

namespace GeoJSON.Net.Geometry
{
    public partial interface IPosition
    {
        double Latitude { get; }
        double Longitude { get; }
        double? Altitude { get; }
    }

    [JsonConverter(typeof(PositionConverter))]
    public partial class Position : IPosition
    {
        public double Latitude { get; }
        public double Longitude { get; }
        public double? Altitude { get; }

        public Position(double latitude, double longitude, double? altitude = null)
        {
            Latitude = latitude;
            Longitude = longitude;
            Altitude = altitude;
        }
    }

    /// <summary>Writes a position as the array [longitude, latitude] or [longitude, latitude, altitude].</summary>
    internal partial class PositionConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => typeof(IPosition).IsAssignableFrom(objectType);

        /// <summary>
        /// Reading is off in this stub, and ReadJson throws. GeoJSON.Net reads GeoJSON text back
        /// into its geometry types, but these converters only write it.
        /// </summary>
        public override bool CanRead => false;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) =>
            throw new NotSupportedException();

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var p = (IPosition)value;
            writer.WriteStartArray();
            writer.WriteValue(p.Longitude);
            writer.WriteValue(p.Latitude);
            if (p.Altitude.HasValue) writer.WriteValue(p.Altitude.Value);
            writer.WriteEndArray();
        }
    }

    /// <summary>Writes a ring (a LineString inside a Polygon) as its array of positions.</summary>
    internal partial class RingConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(LineString);

        public override bool CanRead => false;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) =>
            throw new NotSupportedException();

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) =>
            serializer.Serialize(writer, ((LineString)value).Coordinates);
    }

    public partial interface IGeometryObject
    {
        [JsonProperty("type", Order = -2)]
        string Type { get; }
    }

    public partial class Point : IGeometryObject
    {
        [JsonProperty("type", Order = -2)]
        public string Type => "Point";

        [JsonProperty("coordinates")]
        public IPosition Coordinates { get; }

        public Point(IPosition coordinates)
        {
            Coordinates = coordinates ?? throw new ArgumentNullException(nameof(coordinates));
        }
    }

    public partial class LineString : IGeometryObject
    {
        [JsonProperty("type", Order = -2)]
        public string Type => "LineString";

        [JsonProperty("coordinates")]
        public ReadOnlyCollection<IPosition> Coordinates { get; }

        public LineString(IEnumerable<IPosition> coordinates)
        {
            Coordinates = new ReadOnlyCollection<IPosition>(coordinates.ToList());
            // as the library: a LineString has two positions or more
            if (Coordinates.Count < 2) throw new ArgumentOutOfRangeException(nameof(coordinates));
        }
    }

    public partial class Polygon : IGeometryObject
    {
        [JsonProperty("type", Order = -2)]
        public string Type => "Polygon";

        [JsonProperty("coordinates", ItemConverterType = typeof(RingConverter))]
        public ReadOnlyCollection<LineString> Coordinates { get; }

        public Polygon(IEnumerable<LineString> coordinates)
        {
            Coordinates = new ReadOnlyCollection<LineString>(coordinates.ToList());
            // as the library: each ring is closed, with four positions or more
            if (Coordinates.Any(r => r.Coordinates.Count < 4 || r.Coordinates[0].Latitude != r.Coordinates[r.Coordinates.Count - 1].Latitude
                || r.Coordinates[0].Longitude != r.Coordinates[r.Coordinates.Count - 1].Longitude))
                throw new ArgumentException("All elements must be closed LineStrings with 4 or more positions", nameof(coordinates));
        }
    }
}
