// Stands in for ThinkGeo.MapSuite.Layers.ZoomLevelSet and ZoomLevel (ThinkGeo MapSuite): twenty levels of scale, each
// with the styles a layer draws with from that level on.
using System;
using System.Collections.ObjectModel;
using ThinkGeo.MapSuite.Styles;

namespace ThinkGeo.MapSuite.Layers
{
    public enum ApplyUntilZoomLevel
    {
        None = 0, Level01, Level02, Level03, Level04, Level05, Level06, Level07, Level08, Level09, Level10,
        Level11, Level12, Level13, Level14, Level15, Level16, Level17, Level18, Level19, Level20
    }

    [Serializable]
    public partial class ZoomLevel
    {
        public ZoomLevel(double scale) { Scale = scale; }
        public double Scale { get; set; }
        public Collection<Style> CustomStyles { get; } = new Collection<Style>();
        public ApplyUntilZoomLevel ApplyUntilZoomLevel { get; set; }
    }

    /// <summary>
    /// Levels 1-20 (level 1 at scale 590,591,790, each next one half); a set whose CustomZoomLevels are filled
    /// uses those instead.
    /// </summary>
    [Serializable]
    public partial class ZoomLevelSet
    {
        private readonly ZoomLevel[] _levels = new ZoomLevel[20];

        public ZoomLevelSet()
        {
            for (int i = 0; i < 20; i++) _levels[i] = new ZoomLevel(590591790.0 / Math.Pow(2, i));
        }

        public Collection<ZoomLevel> CustomZoomLevels { get; } = new Collection<ZoomLevel>();

        public ZoomLevel ZoomLevel01 => Level(0);
        public ZoomLevel ZoomLevel18 => Level(17);

        private ZoomLevel Level(int i) => CustomZoomLevels.Count > i ? CustomZoomLevels[i] : _levels[i];
    }
}
