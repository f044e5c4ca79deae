// Stands in for GeoJSON.Net.Feature (GeoJSON.Net): Feature and FeatureCollection as Newtonsoft.Json writes them (RFC 7946).
using System.Collections.Generic;
using GeoJSON.Net.Geometry;
using Newtonsoft.Json;

namespace GeoJSON.Net.Feature
{
    public partial class Feature
    {
        [JsonProperty("type", Order = -2)]
        public string Type => "Feature";

        [JsonProperty("geometry")]
        public IGeometryObject Geometry { get; }

        [JsonProperty("properties")]
        public IDictionary<string, object> Properties { get; }

        /// <summary>
        /// GeoJSON.Net's constructor also takes an optional id, written as "id". This stub has no
        /// id.
        /// </summary>
        public Feature(IGeometryObject geometry, IDictionary<string, object> properties = null)
        {
            Geometry = geometry;
            Properties = properties ?? new Dictionary<string, object>();
        }
    }

    public partial class FeatureCollection
    {
        [JsonProperty("type", Order = -2)]
        public string Type => "FeatureCollection";

        [JsonProperty("features")]
        public List<Feature> Features { get; } = new List<Feature>();

        public FeatureCollection()
        {
        }
    }
}
