/*
 * Holds one named map layer together with the overlay it belongs to and a list of filters,
 * wrapping either an in-memory feature layer or a shapefile feature layer. Each constructor sets
 * only one of the two layer properties, so the other stays null unless assigned later.
 */
using ObsaNex.Droid.CustomLayer;
using System.Collections.Generic;
using ThinkGeo.MapSuite.Android;
using ThinkGeo.MapSuite.Layers;

namespace ObsaNex.Droid
{
	/// <summary>
	/// Layer where filter can be applied
	/// </summary>
	public class FilteredLayer
    {
        public bool IsVisible { get; set; } = true;

        public FilteredLayer(LayerOverlay layerOverlay, AgiInMemoryFeatureLayer agiLayer, string layerKey)
        {
            Name = layerKey;
            LayerOverlay = layerOverlay;
            AgiLayer = agiLayer;
            // The filter list starts empty in both constructors, so AgiFilters is non-null until
            // something assigns its setter.
            AgiFilters = new List<fdiFilter>();
        }

        public FilteredLayer(LayerOverlay layerOverlay, ShapeFileFeatureLayer shpLayer, string layerKey)
        {
            Name = layerKey;
            LayerOverlay = layerOverlay;
            ShpLayer = shpLayer;
            AgiFilters = new List<fdiFilter>();
        }

        #region public properties
        public string Name { get; set; }
        public List<fdiFilter> AgiFilters { get; set; }
        public LayerOverlay LayerOverlay { get; set; }
        public AgiInMemoryFeatureLayer AgiLayer { get; set; }
        public ShapeFileFeatureLayer ShpLayer { get; set; }
        #endregion
    }

}
