/*
 * Gives exporters one shared coordinate conversion: the constructor looks up a projection for the
 * chosen style once, and derived classes pass each point through Projette.
 */
using ObsaNex.Core.Projection;
using ThinkGeo.MapSuite.Shapes;

namespace ObsaNex.Droid.Exporter
{
    public abstract class ExportBase
    {
        private readonly Proj4Projection _proj;
        protected readonly TELTEREXProjectionStyle ProjStyle;

        protected ExportBase(TELTEREXProjectionStyle projection)
        {
            ProjStyle = projection;
            _proj = ProjectionManager.GetProjectionFromWGS84(projection);
        }

        protected void Projette(double x, double y, out double xx, out double yy)
        {
            // Without a projection the point passes through unchanged, e.g. (2.35, 48.85) comes
            // back as (2.35, 48.85).
            if (_proj == null)
            {
                xx = x;
                yy = y;
                return;
            }

            Vertex projected = (_proj).ConvertToExternalProjection(x, y);
            xx = projected.X;
            yy = projected.Y;
        }
    }
}
