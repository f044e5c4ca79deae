/*
 * Stands for "no grid": it is inactive, covers no point, and returns the input height unchanged in
 * both directions, ignoring position, adjustment and projection.
 */
using ObsaNex.Core.Projection;

namespace ObsaNex.Core.AltitudeGrid
{
    public class NullGrid : GridBase
    {

        public NullGrid()
        {
            Name = "(Aucun)";
        }


        public override bool IsActive()
        {
            return false;
        }

        public override bool IsCovered(double x, double y, TELTEREXProjectionStyle proj)
        {
            return false;
        }

        public override double GetGridHae2Msl(double x, double y, double zHae,
            double zIgnoredMsl, double adjustAltitude, TELTEREXProjectionStyle proj)
        {
            // Returns zHae rather than the zIgnoredMsl argument, so the HAE value passes through
            // as MSL.
            return zHae;
        }

        public override double GetGridMsl2Hae(double x, double y, double zMsl,
            double adjustAltitude, TELTEREXProjectionStyle proj)
        {
            return zMsl;
        }
    }
}
