/*
 * Simulates a GNSS receiver by producing randomized positioning, reference-station, tilt and
 * satellite data on each instrument timer tick, and raising an event for each stream whose flag is
 * on. Start, stop, enable and disable methods only flip boolean fields that OnInstrumentTimerTicks
 * reads, so a stream flows from the tick after its start call until its stop call. Positions
 * scatter around a base position in radians, set randomly at construction or by ApplyOption.
 * Satellites come from a random list that changes every 20th tick and is filtered by elevation and
 * system switches before publishing. Antenna, calibration and tracking settings live in fields
 * that the getters read back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Brimeto.Ssi.Driver.MockBase;
using Brimeto.Ssi.DriverCommon.Interfaces.Gnss.Positioning;
using Brimeto.Ssi.DriverCommon.Interfaces.Gnss.Satellites;
using Brimeto.Ssi.Interfaces.Gnss;
using Brimeto.Ssi.Interfaces.Gnss.Antenna;
using Brimeto.Ssi.Interfaces.Gnss.ElectronicBubble;
using Brimeto.Ssi.Interfaces.Gnss.Positioning;
using Brimeto.Ssi.Interfaces.Gnss.Rtk;
using Brimeto.Ssi.Interfaces.Gnss.Satellites;
using Satellite = Brimeto.Ssi.DriverCommon.Interfaces.Gnss.Satellites.Satellite;

namespace Brimeto.Ssi.Driver.MockGnss
{
    /// <summary>
    /// Mock receiver whose state is kept in flags and lists that the timer tick reads, so callers
    /// drive it by toggling streams and settings rather than by calling the tick directly.
    /// </summary>
    public class MockSimulator : MockSimulatorBase
    {
        #region __  member variables

        /// <summary>
        /// Centre of the simulated fix: latitude and longitude in radians plus height; every
        /// randomized coordinate is an offset from it.
        /// </summary>
        private Coordinates _simulatedBasePosition;
        /// <summary>
        /// Set by StartPositioning and cleared by StopPositioning; gates the positioning
        /// observations on each tick.
        /// </summary>
        private bool _timerActive;
        private bool _trackTiltValues;
        private bool _trackSatelliteUpdates;
        /// <summary>
        /// Gates reference-station events on each tick, and while true makes CancelReferenceStation
        /// return without doing anything.
        /// </summary>
        private bool _trackReferenceStationUpdate = false;
        /// <summary>
        /// Chooses the solution type and precision range of the positioning observations: GlonassE
        /// with 0.05–0.1 while true, Autonomous with 0.5–2.5 otherwise.
        /// </summary>
        private bool _referenceStationActive;

        /// Current lower elevation limit for satellites (in °)
        private double _minimumElevation;

        /// True if GPS should be tracked
        private bool _trackGps;
        /// True if GLONASS should be tracked
        private bool _trackGlonass;
        /// True if GALILEO should be tracked
        private bool _trackGalileo;
        /// True if Beidou should be tracked
        private bool _trackBeidou;
        /// True if QZSS should be tracked
        private bool _trackQzss;

        /// <summary>
        /// Simulated constellation, built by InitSatelliteContainer and grown or shrunk by
        /// UpdateSatelliteStatus.
        /// </summary>
        private List<Satellite> _satellites;
        /// <summary>
        /// Satellites the caller disabled, matched by number and type; any satellite matching an
        /// entry gets Enabled false on the next 20th tick.
        /// </summary>
        private readonly List<ISatellite> _satelliteSelection;
        /// <summary>
        /// Only the starting size; the list changes size later.
        /// </summary>
        private const int numberOfSatellites = 10;
        /// <summary>
        /// Static, so every instance shares this tick counter, and the 5th and 20th tick rhythm
        /// spans all simulators.
        /// </summary>
        private static int _tickCount;
        private int _antennaType;
        private string _antennaSn;
        private bool _calibrationCanceled;
        private int _calibrationAgeLimit;

        public event EventHandler<TiltValuesChangedEventArgs> NewTiltValues;
        public event EventHandler<ElectronicBubbleStateChangedEventArgs> NewElectronicBubbleState;
        public event EventHandler<PositioningObservationEventArgs> NewPositioningObservations;

        private string _simulatedReferenceName;
        private AntennaHeightConfiguration _topHeight;
        private AntennaHeightConfiguration _bottomHeight;

        public event EventHandler<ReferenceStationUpdateEventArgs> NewReferenceStationUpdate;
        public event EventHandler<SatelliteUpdateEventArgs> NewSatelliteValues;
        public event EventHandler<SatelliteUpdateEventArgs> SatellitesUpdate;

        /// <summary>
        /// Flipped on each GetRandomizedCoordinates call, so successive fixes fall on alternating
        /// sides of the base position.
        /// </summary>
        private int _errorSign = -1;
        /// <summary>
        /// Signalled by CancelReferenceStation to break the wait loop in BeginReferenceStation.
        /// </summary>
        private ManualResetEvent _referenceStationCancelEvent = new ManualResetEvent(false);

        #endregion __  member variables

        #region __ constructors and destructors

        public MockSimulator()
        {
            // Latitude is drawn from [0, π) and longitude from [0, 2π), then folded: latitude 2.0
            // becomes π/2 − 2.0 ≈ −0.43, longitude 4.0 becomes π − 4.0 ≈ −0.86, while smaller
            // values stay as drawn; height is 91.
            double latitude = SimRange(Rnd, 0d, Math.PI);
            double longitude = SimRange(Rnd, 0d, 2 * Math.PI);

            _simulatedBasePosition =
                new Coordinates(latitude > Math.PI / 2 ? (Math.PI / 2) - latitude : latitude,
                                               longitude > Math.PI ? Math.PI - longitude : longitude, 91);
            _trackGps = _trackGlonass = _trackGalileo = _trackBeidou = _trackQzss = true;
            _minimumElevation = 10;
            _satelliteSelection = new List<ISatellite>();
            InitSatelliteContainer();
        }
        #endregion __ constructors and destructors

        #region __ private methods

        protected override void OnInstrumentTimerTicks()
        {
            // Runs the base tick work before any event is built.
            base.OnInstrumentTimerTicks();
            var observation = new ObservationContainer();

            // One observation container per tick; its six entries (solution type, DOP, precision,
            // coordinates, satellite count, time) are filled only while positioning is active.
            if (_timerActive)
            {
                if (_referenceStationActive)
                {
                    var now = DateTime.Now;
                    observation.Add(new SolutionTypeObservation(SolutionType.GlonassE));
                    observation.Add(GetRandomizedDilutionofPrecision());
                    observation.Add(new PrecisionObservation(SimRange(Rnd, 0.05, 0.1), SimRange(Rnd, 0.05, 0.1)));
                    observation.Add(new CoordinateObservation(GetRandomizedCoordinates()));
                    observation.Add(new SatellitesObservation(_satellites.Count));
                    observation.Add(new GpsTimeObservation(now, 0));

                    NewPositioningObservations(this, new PositioningObservationEventArgs(observation));
                }
                else
                {
                    var timeStamp = DateTime.Now;
                    observation.Add(new SolutionTypeObservation(SolutionType.Autonomous));
                    observation.Add(GetRandomizedDilutionofPrecision());
                    observation.Add(new PrecisionObservation(SimRange(Rnd, 0.5, 2.5), SimRange(Rnd, 0.5, 2.5)));
                    observation.Add(new CoordinateObservation(GetRandomizedCoordinates()));
                    observation.Add(new SatellitesObservation(_satellites.Count));
                    observation.Add(new GpsTimeObservation(timeStamp, 0));
                    NewPositioningObservations(this, new PositioningObservationEventArgs(observation));
                }
            }

            // Reference-station coordinates are fresh random values in [0, 1) each tick; the name
            // is the one passed to BeginReferenceStation.
            if (_trackReferenceStationUpdate)
            {
                NewReferenceStationUpdate(this,
                    new ReferenceStationUpdateEventArgs(new ReferenceStation(
                                                            new Coordinates(Rnd.NextDouble(), Rnd.NextDouble(), Rnd.NextDouble()), _simulatedReferenceName, 1508, Rnd.NextDouble(), null)));
            }

            if (_trackTiltValues)
            {
                NewTiltValues(this, new TiltValuesChangedEventArgs(GetTiltValues()));
            }

            if (_trackSatelliteUpdates)
            {
                // _tickCount counts timer ticks. The filtered satellite list is published every 5th
                // tick, and the constellation is changed and re-flagged every 20th tick.
                if ((_tickCount % 5) == 0)
                {
                    var container = new SatelliteContainer();

                    if (_trackSatelliteUpdates)
                    {
                        foreach (Satellite s in _satellites)
                        {
                            // Elevation is in radians while the limit is in degrees, so the
                            // default 10° becomes about 0.1745 rad, and a satellite at 0.15 rad is
                            // skipped.
                            if (s.Elevation < (_minimumElevation * Math.PI / 180))
                                continue;
                            // A Galileo satellite passes only while Galileo tracking is on. Any
                            // other satellite is skipped only when none of its system rules let it
                            // through. Omnistar and Sbas satellites always pass the final
                            // clause, so they are never dropped by the system switches.
                            if (s.SatelliteType != SatelliteType.Galileo || !_trackGalileo)
                            {
                                if ((s.SatelliteType != SatelliteType.Glonass || !_trackGlonass)
                                    && (s.SatelliteType != SatelliteType.GPS || !_trackGps)
                                    && (s.SatelliteType != SatelliteType.Beidou || !_trackBeidou)
                                    && (s.SatelliteType != SatelliteType.QZSS || !_trackQzss)
                                    && (s.SatelliteType != SatelliteType.Omnistar && s.SatelliteType != SatelliteType.Sbas)
                                    )
                                    continue;
                            }
                            container.Add(s);
                        }
                        // The container holds only satellites that passed both filters; Enabled
                        // does not filter here, so disabled satellites are still published.
                        NewSatelliteValues(this, new SatelliteUpdateEventArgs(container));
                    }
                }

                // On multiples of 20 both blocks run, and the filtered list is published before
                // the constellation changes; the first tick, count 0, does both.
                if ((_tickCount % 20) == 0)
                {
                    UpdateSatelliteStatus();

                    foreach (var sat in _satellites)
                    {
                        // Enabled is recomputed from the selection, so SetSatelliteEnabled takes
                        // effect only on the next 20th tick.
                        if ((_satelliteSelection.Count(s => s.Number == sat.Number && s.SatelliteType == sat.SatelliteType) == 0))
                        {
                            sat.Enabled = true;
                        }
                        else
                            sat.Enabled = false;
                        // Each satellite's azimuth drifts by less than 0.01 rad per update.
                        sat.Azimuth += Rnd.NextDouble() / 100;
                    }
                }

                // Runs every tick while satellite tracking is on and wraps azimuth back to 0 once
                // it passes 6.28 rad.
                foreach (Satellite s in _satellites)
                {
                    if (s.Azimuth > 6.28)
                        s.Azimuth = 0;
                }
            }
            // Advances on every tick even when no stream is active, so the 5 and 20 tick rhythm
            // keeps running.
            _tickCount++;
        }

        public int GetAntennaTypeLastSet()
        {
            return _antennaType;
        }

        /// <summary>
        /// Fixed value, independent of what SetAntennaInfo stored.
        /// </summary>
        public int GetInternalAntennaType()
        {
            return 90;
        }

        public string GetAntennaSnLastSet()
        {
            return _antennaSn;
        }

        /// <summary>
        /// Fixed serial, independent of SetAntennaInfo.
        /// </summary>
        public string GetInternalAntennaSn()
        {
            return "12345678";
        }

        /// <summary>
        /// Clears the last-set antenna values; heights become zero configurations, not null.
        /// </summary>
        public void Reset()
        {
            _antennaType = 0;
            _topHeight = new AntennaHeightConfiguration(0, 0);
            _antennaSn = string.Empty;
            _bottomHeight = new AntennaHeightConfiguration(0, 0);
        }

        internal void SetInternalAntennaHeight(AntennaHeightConfiguration antennaHeight)
        {
            _topHeight = antennaHeight;
        }

        internal void SetExternalAntennaHeight(AntennaHeightConfiguration antennaHeight)
        {
            _bottomHeight = antennaHeight;
        }

        internal void SetAntennaInfo(int newAntennaID, string newAntennaSn)
        {
            _antennaType = newAntennaID;
            // Keeps only the last eight characters, so "ABC123456789" is stored as "23456789"; a
            // null or empty serial leaves the previous one while the type is still updated.
            if (!string.IsNullOrEmpty(newAntennaSn))
                if (newAntennaSn.Length > 8)
                    _antennaSn = newAntennaSn.Substring(newAntennaSn.Length - 8, 8);
                else
                    _antennaSn = newAntennaSn;
        }

        internal void EnableTiltStreaming()
        {
            // The flag is set only after the wait, so tilt events start after this call returns.
            WaitTimeOut(200);
            _trackTiltValues = true;
        }

        internal void RunTiltCalibration(int hoursLimit)
        {
            // Clearing the flag first means a cancel from an earlier run does not abort this one;
            // a CancelCalibration during the wait below does.
            _calibrationCanceled = false;
            WaitTimeOut(200);
            if (_calibrationCanceled)
            {
                throw new OperationCanceledException("Tilt calibration has been canceled.");
            }
            // Reached only when no cancel arrived during the wait.
            NewElectronicBubbleState(this, new ElectronicBubbleStateChangedEventArgs(ElectronicBubbleState.StoringCalibration));
        }

        internal void DisableTiltStreaming()
        {
            _trackTiltValues = false;
            // The flag is cleared before the wait, so no tilt events are raised once this returns.
            WaitTimeOut(200);
        }

        internal void CancelCalibration()
        {
            // Only sets a flag; it cancels only a RunTiltCalibration that checks it after its
            // wait.
            SetCancel();
        }

        internal void SetCalibrationAgeLimit(int calibrationAgeLimit)
        {
            // Stored and returned by GetCalibrationAgeLimit; the tick logic does not read it.
            _calibrationAgeLimit = calibrationAgeLimit;
        }

        internal int GetCalibrationAgeLimit()
        {
            return _calibrationAgeLimit;
        }

        internal DateTime GetSystemTime()
        {
            return DateTime.Now;
        }

        private void SetCancel()
        {
            _calibrationCanceled = true;
        }

        private TiltValues GetTiltValues()
        {
            // Both axes are random values in [0, 1), drawn fresh per tick.
            return new TiltValues() { X = Rnd.NextDouble(), Y = Rnd.NextDouble() };
        }

        internal TiltValues BuildTiltValues()
        {
            // Same random construction as GetTiltValues, for callers outside the tick.
            return new TiltValues() { X = Rnd.NextDouble(), Y = Rnd.NextDouble() };
        }

        internal void ApplyOption(string code)
        {
            if (code == null)
                throw new ArgumentNullException("code");

            // Only the first match is used, and the pattern may sit anywhere in the string;
            // numbers such as "-.5" or "+12" parse, but exponents do not.
            MatchCollection m = Regex.Matches(code, @"initpos:([-+]?[0-9]*\.?[0-9]+),([-+]?[0-9]*\.?[0-9]+),([-+]?[0-9]*\.?[0-9]+);");
            if (m.Count > 0)
            {
                double lat = double.Parse(m[0].Groups[1].Value, CultureInfo.InvariantCulture);
                double lon = double.Parse(m[0].Groups[2].Value, CultureInfo.InvariantCulture);
                double h = double.Parse(m[0].Groups[3].Value, CultureInfo.InvariantCulture);
                // The option gives degrees; the simulator works in radians, latitude first.
                // "initpos:47.1,8.5,400;" therefore sets latitude 47.1 and longitude 8.5 degrees.
                _simulatedBasePosition = new Coordinates(lat / 180 * Math.PI, lon / 180 * Math.PI, h);
                // A valid position option returns here, so the check below applies only to strings
                // without one.
                return;
            }

            // Any string that carries no position and is not exactly this value throws
            // SsiException with code 1508; the accepted value changes nothing.
            if ("{696C365F-3536-4538-A802-65AA0AF180CA}" != code)
                throw new SsiException("Option code unknown.", 1508);
        }

        public void StartPositioning()
        {
            // Positioning observations begin on the first tick after the wait.
            WaitTimeOut(500);
            _timerActive = true;
        }

        public void StopPositioning()
        {
            // The flag drops before the wait, so no more observations are raised once this
            // returns.
            _timerActive = false;
            WaitTimeOut(500);
        }

        protected Coordinates GetRandomizedCoordinates()
        {
            // Starting from −1, the first call yields +1 and the next −1, so offsets alternate in
            // sign.
            _errorSign = (_errorSign != -1 ? -1 : 1);

            // Each axis gets an offset of up to 0.00034 rad for latitude and longitude and up to 1
            // for height, all with the same sign on one call.
            return new Coordinates(_simulatedBasePosition.Latitude + (_errorSign * SimRange(Rnd, 0, 0.00034)),
                _simulatedBasePosition.Longitude + (_errorSign * SimRange(Rnd, 0, 0.00034)),
                _simulatedBasePosition.Height + (_errorSign * SimRange(Rnd, 0, 1)));
        }

        private double SimRange(Random random, double min, double max)
        {
            // Scales a uniform draw from [0, 1) into [min, max); for 0.5 and 2.5 a draw of 0.25
            // gives 1.0.
            return min + random.NextDouble() * (max - min);
        }

        protected DilutionOfPrecisionObservation GetRandomizedDilutionofPrecision()
        {
            // All three DOP values are independent draws in [0.05, 0.5).
            return new DilutionOfPrecisionObservation(SimRange(Rnd, 0.05, 0.5), SimRange(Rnd, 0.05, 0.5), SimRange(Rnd, 0.05, 0.5));
        }

        internal void BeginReferenceStation(string refname)
        {
            int retries = 10;
            // Reset first, so a cancel from an earlier attempt does not abort this one.
            _referenceStationCancelEvent.Reset();
            // Ten 100 ms waits give about one second of setup, checked for cancellation after each
            // wait.
            while (retries != 0)
            {
                retries--;
                if (_referenceStationCancelEvent.WaitOne(100, false))
                {
                    // On cancel the name and flags stay unchanged, so the station never starts.
                    throw new OperationCanceledException("Cancelled by user.");
                }
            }

            // These are set only after the full wait, so reference updates and the GlonassE
            // solution begin afterward.
            _simulatedReferenceName = refname;
            _trackReferenceStationUpdate = true;
            _referenceStationActive = true;
        }

        internal void StopReferenceStation()
        {
            _trackReferenceStationUpdate = false;
            _referenceStationActive = false;
            // The flags drop before the wait, so updates stop as soon as this is called.
            WaitTimeOut(200);
        }

        internal void CancelReferenceStation()
        {
            // Once a station is running, cancelling does nothing; only StopReferenceStation ends
            // it.
            if (_trackReferenceStationUpdate)
                return;

            // Wakes BeginReferenceStation during its wait, making it throw.
            _referenceStationCancelEvent.Set();
            _trackReferenceStationUpdate = false;
            _referenceStationActive = false;
        }

        internal void GetTrackingOptions(
                    out double minElevation,
                    out double maxPdop,
                    out bool trackGPS,
                    out bool trackGlonass,
                    out bool trackGalileo,
                    out bool trackBeiDou,
                    out bool trackQZSS)
        {
            minElevation = _minimumElevation;
            // Fixed value; the tracking options hold no PDOP setting.
            maxPdop = 5.0;
            trackGPS = _trackGps;
            trackGlonass = _trackGlonass;
            trackGalileo = _trackGalileo;
            trackBeiDou = _trackBeidou;
            trackQZSS = _trackQzss;
        }

        internal void SetValues(double minElevation, bool trackGPS, bool trackGlonass, bool trackGalileo, bool trackBeiDou, bool trackQZSS)
        {
            // Takes effect on the next 5th tick publication: minimum elevation in degrees, and
            // system switches read by the filter in OnInstrumentTimerTicks.
            _minimumElevation = minElevation;
            _trackGps = trackGPS;
            _trackGlonass = trackGlonass;
            _trackGalileo = trackGalileo;
            _trackBeidou = trackBeiDou;
            _trackQzss = trackQZSS;
        }

        internal void StopSatelliteStreaming()
        {
            // Updates keep flowing during the wait and stop afterward.
            WaitTimeOut(200);
            _trackSatelliteUpdates = false;
        }

        internal void StartSatelliteStreaming()
        {
            // Flag first, so ticks during the wait may already publish.
            _trackSatelliteUpdates = true;
            WaitTimeOut(200);
        }

        protected void OnSatellitesUpdate(ISatelliteContainer container)
        {
            // Raised only if a handler is attached; the tick logic itself raises
            // NewSatelliteValues, not this event.
            if (SatellitesUpdate != null)
            {
                SatellitesUpdate(this, new SatelliteUpdateEventArgs(container));
            }
        }

        internal void SetSatelliteEnabled(ISatellite satellite, bool enabled)
        {
            var s = satellite;
            if (!enabled)
            {
                // Disabling the same satellite twice adds two entries, and one enable removes
                // both, since it removes every match on type and number.
                _satelliteSelection.Add(s);
            }
            else
            {
                _satelliteSelection.RemoveAll(p => p.SatelliteType == s.SatelliteType && p.Number == s.Number);
            }
        }

        /// <summary>
        /// Builds the starting constellation, replacing any previous list.
        /// </summary>
        private void InitSatelliteContainer()
        {
            _satellites = new List<Satellite>();
            for (int i = 0; i < numberOfSatellites; i++)
            {
                // Draws one of the first four enum values; any type the switch does not name gets
                // the letter 'G'.
                var type = (SatelliteType)Rnd.Next(0, 4);
                char standardLetter;
                switch (type)
                {
                    case SatelliteType.GPS: standardLetter = 'G'; break;
                    case SatelliteType.Sbas: standardLetter = 'S'; break;
                    case SatelliteType.Glonass: standardLetter = 'R'; break;
                    case SatelliteType.Omnistar: standardLetter = 'O'; break;
                    case SatelliteType.Galileo: standardLetter = 'E'; break;
                    default: standardLetter = 'G'; break;
                }
                // Elevation runs from 0 to 1.56 rad and azimuth from 0 to 6.17 rad in 0.01 steps;
                // numbers 1–99 may repeat across satellites.
                _satellites.Add(new Satellite()
                {
                    Elevation = Rnd.Next(0, 157) / 100d,
                    Azimuth = Rnd.Next(0, 618) / 100d,
                    Number = Rnd.Next(1, 100),
                    Enabled = true,
                    SatelliteType = type,
                    SatelliteTypeChar = standardLetter,
                });
            }
        }

        /// <summary>
        /// Updates the satellite status.
        /// </summary>
        private void UpdateSatelliteStatus()
        {
            // One draw decides both changes: below 0.2 a satellite is added, above 0.8 one is
            // removed, and between the two the list stays as it is.
            double draw = Rnd.NextDouble();
            double addChance = 0.2;
            if (draw < addChance)
            {
                var type = (SatelliteType)Rnd.Next(0, 4);
                char standardLetter;
                switch (type)
                {
                    case SatelliteType.GPS: standardLetter = 'G'; break;
                    case SatelliteType.Sbas: standardLetter = 'S'; break;
                    case SatelliteType.Glonass: standardLetter = 'R'; break;
                    case SatelliteType.Omnistar: standardLetter = 'O'; break;
                    case SatelliteType.Galileo: standardLetter = 'E'; break;
                    default: standardLetter = 'G'; break;
                }
                _satellites.Add(new Satellite()
                {
                    Elevation = Rnd.Next(0, 157) / 100d,
                    Azimuth = Rnd.Next(0, 618) / 100d,
                    Number = Rnd.Next(1, 100),
                    Enabled = true,
                    SatelliteType = type,
                    SatelliteTypeChar = standardLetter,
                });
            }
            // Removes the element at index 1, the second satellite, and never empties the list
            // below one entry.
            if (draw > 0.8 && _satellites.Count > 1)
                _satellites.RemoveRange(1, 1);
        }

        /// <summary>Returns the top antenna height configuration.</summary>
        /// <remarks>Returns null if the top antenna height is not known</remarks>
        public AntennaHeightConfiguration GetInternalAntennaHeight()
        {
            // Holds whatever SetInternalAntennaHeight or Reset stored last.
            return _topHeight;
        }

        /// <summary>Returns the bottom antenna height configuration.</summary>
        /// <remarks>Returns null if the bottom antenna height is not known</remarks>
        public AntennaHeightConfiguration GetAntennaHeight()
        {
            // Holds whatever SetExternalAntennaHeight or Reset stored last.
            return _bottomHeight;
        }
        /// <summary>
        /// Append-only list exposed in insertion order. The tick builds a new one for each
        /// publication, so its list does not change afterward, though its satellites are the shared
        /// objects whose azimuth and Enabled keep changing.
        /// </summary>
        public class SatelliteContainer: ISatelliteContainer
        {
            private List<ISatellite> _satellites = new List<ISatellite>();
            public void Add(ISatellite satellite) { _satellites.Add(satellite); }
            public IEnumerable<ISatellite> Satellites { get { return _satellites; } }
        }
        #endregion __ private methods
    }
}
