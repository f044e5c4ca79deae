// Stands in for Brimeto.Ssi.DriverCommon.Interfaces.Gnss.Positioning (Brimeto sensor SDK): the positioning base
// class, the observation container and the observations.
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Ssi.Interfaces;
using Brimeto.Ssi.Interfaces.Gnss;
using Brimeto.Ssi.Interfaces.Gnss.Positioning;

namespace Brimeto.Ssi.DriverCommon.Interfaces.Gnss.Positioning
{
    /// <summary>Positioning feature: observations reach the caller through NewPositioningObservations.</summary>
    public abstract partial class SsiPositioningBase : ISsiInterface
    {
        protected SsiPositioningBase(ISensor sensor)
        {
            Sensor = sensor;
        }

        protected ISensor Sensor { get; private set; }

        public InterfaceType InterfaceType { get { return InterfaceType.Positioning; } }

        public event EventHandler<PositioningObservationEventArgs> NewPositioningObservations;

        public StreamingState CurrentStreamingState { get; protected set; }

        public abstract IEnumerable<PositioningParameterType> ListSupportedPositioningParameterTypes();

        public abstract IPositioningParameter CreatePositioningParameter(PositioningParameterType positioningParameterType);

        public abstract void StartPositioning(PositioningSettings settings);

        /// <summary>Stops handing on observations.</summary>
        public virtual void StopPositioning()
        {
            CurrentStreamingState = StreamingState.Stopped;
        }

        public bool IsSupported(PositioningParameterType positioningParameterType)
        {
            return ListSupportedPositioningParameterTypes().Contains(positioningParameterType);
        }

        protected void OnNewPositioningObservations(object sender, PositioningObservationEventArgs e)
        {
            NewPositioningObservations?.Invoke(sender, e);
        }
    }

    public partial class PositioningParameterMotionState : IPositioningParameter
    {
        public PositioningParameterMotionState(MotionState motionState)
        {
            MotionState = motionState;
        }

        public PositioningParameterType Type { get { return PositioningParameterType.PositioningParameterMotionState; } }

        public MotionState MotionState { get; set; }
    }

    /// <summary>The observations of one epoch.</summary>
    public partial class ObservationContainer
    {
        private readonly List<IObservation> observations = new List<IObservation>();

        public void Add(IObservation observation)
        {
            observations.Add(observation);
        }

        public bool HasObservation<T>(ObservationType type)
        {
            return observations.Any(o => o.Type == type && o is T);
        }

        public T GetObservation<T>(ObservationType type)
        {
            return observations.Where(o => o.Type == type).OfType<T>().FirstOrDefault();
        }
    }

    public partial class SolutionTypeObservation : IObservation
    {
        public SolutionTypeObservation(SolutionType solutionType)
        {
            SolutionType = solutionType;
        }

        public ObservationType Type { get { return ObservationType.SolutionType; } }

        public SolutionType SolutionType { get; private set; }
    }

    public partial class CoordinateObservation : ICoordinateObservation
    {
        public CoordinateObservation(Coordinates coordinates)
        {
            Coordinates = coordinates;
        }

        public ObservationType Type { get { return ObservationType.Coordinate; } }

        public Coordinates Coordinates { get; private set; }
    }

    public partial class SatellitesObservation : IObservation
    {
        public SatellitesObservation(int numberOfSatellites)
        {
            NumberOfSatellites = numberOfSatellites;
        }

        public ObservationType Type { get { return ObservationType.Satellites; } }

        public int NumberOfSatellites { get; private set; }
    }

    public partial class GpsTimeObservation : IObservation
    {
        public GpsTimeObservation(DateTime time)
            : this(time, 0)
        {
        }

        public GpsTimeObservation(DateTime time, int leapSeconds)
        {
            Time = time;
            LeapSeconds = leapSeconds;
        }

        public ObservationType Type { get { return ObservationType.GpsTime; } }

        public DateTime Time { get; private set; }

        public int LeapSeconds { get; private set; }
    }

    public partial class DilutionOfPrecisionObservation : IObservation
    {
        public DilutionOfPrecisionObservation(double hdop, double vdop, double pdop)
        {
            Hdop = hdop;
            Vdop = vdop;
            Pdop = pdop;
        }

        public ObservationType Type { get { return ObservationType.DilutionOfPrecision; } }

        public double Hdop { get; private set; }

        public double Vdop { get; private set; }

        public double Pdop { get; private set; }
    }

    /// <summary>Precision (metres) of the position.</summary>
    public partial class PrecisionObservation : IObservation
    {
        public PrecisionObservation(double horizontal, double vertical)
        {
            Horizontal = horizontal;
            Vertical = vertical;
        }

        public ObservationType Type { get { return ObservationType.Precision; } }

        public double Horizontal { get; private set; }

        public double Vertical { get; private set; }
    }

    public partial class CorrectionAgeObservation : IObservation
    {
        public CorrectionAgeObservation(TimeSpan age)
        {
            Age = age;
        }

        public ObservationType Type { get { return ObservationType.CorrectionAge; } }

        public TimeSpan Age { get; private set; }
    }
}
