using System;
using System.Linq;
using ThinkGeo.MapSuite.Layers;

namespace ObsaNex.Droid
{
    [Serializable]
    class CustomOSMZoomLevelSet : ZoomLevelSet
    {
        /// <summary>
        /// Builds 23 levels, 0 to 22, each halving the resolution of the one before.
        /// </summary>
        public CustomOSMZoomLevelSet()
        {
            CustomZoomLevels.Clear();
            double worldWideWidthInMeters = 40075016.704;//This number is from ThinkGeo open source layers, sample OpenStreetMapLayer.
            double tileWidth = 512;

            for (int i = 0; i < 23; i++)
            {
                // Metres per pixel with 512-pixel tiles; level 0 gives 40075016.704 / 512, about
                // 78271.5.
                double actualResolution = worldWideWidthInMeters / (tileWidth * Math.Pow(2, i));
                // Level 0 gives a scale of about 295,829,355.
                double scale = 3779.5296 * actualResolution;//This number is 96 DPI/0.0254 Meter, sample OpenStreetMapLayer.

                CustomZoomLevels.Add(new ZoomLevel(scale));
            }
        }
    }
}
