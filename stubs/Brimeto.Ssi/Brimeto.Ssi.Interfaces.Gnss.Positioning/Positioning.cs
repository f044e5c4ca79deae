// Stands in for Brimeto.Ssi.Interfaces.Gnss.Positioning (Brimeto sensor SDK): positioning settings, observation kinds and events.
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Ssi.DriverCommon.Interfaces.Gnss.Positioning;

namespace Brimeto.Ssi.Interfaces.Gnss.Positioning
{
    public enum ObservationType
    {
        SolutionType,
        Coordinate,
        Satellites,
        GpsTime,
        DilutionOfPrecision,
        Precision,
        CorrectionAge,
    }

    /// <summary>Kind of position solution. Autonomous (one driver's spelling) is the same value as StandAloneFix.</summary>
    public enum SolutionType
    {
        Invalid,
        StandAloneFix,
        DifferentialFix,
        Float,
        RtkFixed,
        GlonassE,
        Autonomous = StandAloneFix,
    }

    public enum PositioningParameterType
    {
        PositioningParameterMotionState,
    }

    public enum MotionState
    {
        Static,
    }

    public partial interface IObservation
    {
        ObservationType Type { get; }
    }

    public partial interface ICoordinateObservation : IObservation
    {
        Coordinates Coordinates { get; }
    }

    public partial interface IPositioningParameter
    {
        PositioningParameterType Type { get; }
    }

    public partial class PositioningSettings
    {
        public IEnumerable<IPositioningParameter> Parameters { get; set; }
    }

    public partial class PositioningObservationEventArgs : EventArgs
    {
        private readonly ObservationContainer observations;

        public PositioningObservationEventArgs(ObservationContainer observations)
        {
            this.observations = observations;
        }

        public ObservationContainer GetObservations()
        {
            return observations;
        }
    }
}
