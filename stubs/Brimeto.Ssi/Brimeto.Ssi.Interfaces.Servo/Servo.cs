// Stands in for Brimeto.Ssi.Interfaces.Servo (Brimeto sensor SDK): turn-to parameters and states.
using Brimeto.Ssi.Interfaces.Measurement;

namespace Brimeto.Ssi.Interfaces.Servo
{
    public enum TurnToState
    {
        Ready,
        Busy,
    }

    public enum TurnToParameterType
    {
        Angle,
    }

    public enum TurnToFeatureType
    {
    }

    public partial interface ITurnToFeature
    {
    }

    public partial interface ITurnToParameter
    {
    }

    public partial interface ITurnToParameterAngle : ITurnToParameter
    {
        SphericalAngles Angles { get; }
    }

    /// <summary>Turn to the given angles; the constructor takes the ranges the angles may come from (radians) and starts
    /// at their lower ends.</summary>
    public partial class TurnToParameterAngle : ITurnToParameterAngle
    {
        public TurnToParameterAngle(double minimumHorizontalAngle, double maximumHorizontalAngle, double minimumVerticalAngle, double maximumVerticalAngle)
        {
            Angles = new SphericalAngles(minimumHorizontalAngle, minimumVerticalAngle);
        }

        public SphericalAngles Angles { get; set; }
    }

    public partial class TurnToSettings
    {
        public TurnToSettings(ITurnToParameter parameter)
        {
            Parameter = parameter;
        }

        public ITurnToParameter Parameter { get; private set; }
    }
}
