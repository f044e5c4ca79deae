/*
 * Treats MSL heights as already known: it reports itself active, claims to cover every point, and
 * does no projection or grid lookup, handing back the caller's MSL value in both directions.
 */
namespace ObsaNex.Core.AltitudeGrid
{
    public class AgiGrid : GridBase
    {
        public AgiGrid()
        {
            Name = "Valeurs MSL définies dans l’AGI";
        }

        public override bool IsActive()
        {
            return true;
        }

        public override bool IsCovered(double x, double y, Projection.TELTEREXProjectionStyle proj)
        {
            return true;
        }

        public override double GetGridHae2Msl(double x, double y, double zHae, double zMsl, double adjustAltitude,
            Projection.TELTEREXProjectionStyle proj)
        {
            // zHae, adjustAltitude and the position are ignored, so the result is exactly the zMsl
            // argument.
            return zMsl;
        }

        public override double GetGridMsl2Hae(double x, double y, double zMsl, double adjustAltitude,
            Projection.TELTEREXProjectionStyle proj)
        {
            return zMsl;
        }
    }
}
