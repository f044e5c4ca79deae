// Stands in for Brimeto.Ssi.Interfaces.Measurement (Brimeto sensor SDK): instrument angles.
namespace Brimeto.Ssi.Interfaces.Measurement
{
    /// <summary>A horizontal and a vertical angle, in radians.</summary>
    public partial class SphericalAngles
    {
        public SphericalAngles(double horizontalAngle, double verticalAngle)
        {
            HorizontalAngle = horizontalAngle;
            VerticalAngle = verticalAngle;
        }

        public double HorizontalAngle { get; private set; }

        public double VerticalAngle { get; private set; }

        public static SphericalAngles Add(SphericalAngles angles, double horizontalAngle, double verticalAngle)
        {
            return new SphericalAngles(angles.HorizontalAngle + horizontalAngle, angles.VerticalAngle + verticalAngle);
        }
    }
}
