/*
 * Every screen derived from this class starts the GPS source when it comes to the front, and
 * always stops it on destroy. On pause it stops it too, unless _gpsNeededInBackground asks to keep
 * it running. StartGps picks the source from the external GPS setting. The Bluetooth path feeds
 * NMEA sentences through NmeaParser into GpsCurrInfo. The built-in and mock drivers connect on a
 * worker thread and push observations, which OnPositioningObservations copies into GpsCurrInfo on
 * the UI thread. Both paths end in OnGpsChanged. _gpsStarted records whether the source should be
 * running, so StartSensor can stop a sensor whose connection finished after the screen paused.
 */
using System;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Brimeto.Ssi;
using Brimeto.Ssi.Connection;
using Brimeto.Ssi.DriverCommon;
using Brimeto.Ssi.DriverCommon.Connection;
using Brimeto.Ssi.DriverCommon.Interfaces.Gnss;
using Brimeto.Ssi.DriverCommon.Interfaces.Gnss.Positioning;
using Brimeto.Ssi.Interfaces.Gnss.ElectronicBubble;
using Brimeto.Ssi.Interfaces.Gnss.Positioning;
using ObsaNex.Droid.Activities;
using ObsaNex.tools.gnss.NMEA;

namespace ObsaNex.Droid
{
    /// <summary>
    /// Base of the screens that follow the position. Runs the start-up, then keeps GpsCurrInfo up to date from
    /// the GPS source of the settings: the built-in GPS (App driver over the location service), an external
    /// Bluetooth NMEA receiver (its device name), or "Catalyst" (MockGnssAdapters mock GNSS driver). The source runs while
    /// the screen is in front, or behind it while _gpsNeededInBackground is set.
    /// </summary>
    public abstract class LocatedActivity : Activity
    {
        /// <summary>
        /// Chosen again at every start, so a change of receiver in the settings takes effect on the
        /// next resume.
        /// </summary>
        protected enum GpsMode { Internal, External, Catalyst }

        protected GpsMode _gpsMode;
        /// <summary>
        /// Read in OnPause; a screen that must keep recording while another screen is in front sets
        /// it.
        /// </summary>
        protected bool _gpsNeededInBackground;
        /// <summary>
        /// Both sources fill this one object in place, so anything holding this reference sees each
        /// new fix.
        /// </summary>
        protected GpsInfo GpsCurrInfo = new GpsInfo();

        /// <summary>
        /// True from StartGps until StopGps, and checked by StartSensor once a slow connection
        /// completes.
        /// </summary>
        private bool _gpsStarted;
        private GpsExternListener _gpsExtern;
        private ISensor _sensor;
        private SsiPositioningBase _positioning;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            StartUp.Init(this);
        }

        protected override void OnResume()
        {
            base.OnResume();
            // After a pause that kept the GPS running, the flag is still set and nothing restarts.
            if (!_gpsStarted)
            {
                StartGps();
            }
        }

        protected override void OnPause()
        {
            if (!_gpsNeededInBackground)
            {
                StopGps();
            }
            base.OnPause();
        }

        protected override void OnDestroy()
        {
            StopGps();
            base.OnDestroy();
        }

        /// <summary>
        /// Called on the UI thread after each new fix.
        /// </summary>
        protected virtual void OnGpsChanged()
        {
        }

        protected void Debug(string message)
        {
            System.Diagnostics.Debug.WriteLine(message);
        }

        protected void DisplayException(string message)
        {
            RunOnUiThread(() => Toast.MakeText(this, message, ToastLength.Long).Show());
        }

        private void StartGps()
        {
            _gpsStarted = true;
            string device = Global.getSetting_GpsExterne();
            // No setting means the built-in GPS, the text Catalyst means the mock driver, and any
            // other text is taken as the Bluetooth device name.
            _gpsMode = device == null ? GpsMode.Internal : device == "Catalyst" ? GpsMode.Catalyst : GpsMode.External;
            if (_gpsMode == GpsMode.External)
            {
                var nmea = new NmeaParser(GpsCurrInfo);
                _gpsExtern = new GpsExternListener(device);
                _gpsExtern.OnNMEA += (sender, sentence) =>
                {
                    // Only sentences for which Parse returns true raise OnGpsChanged.
                    if (nmea.Parse(sentence)) OnGpsChanged();
                };
                // If Init fails, the listener is kept but never started, and no fix arrives until
                // the next start.
                if (_gpsExtern.Init())
                {
                    _gpsExtern.Start();
                }
                return;
            }
            Type driver = _gpsMode == GpsMode.Internal
                ? typeof(Brimeto.Ssi.Driver.AndroidInternal.Gps.Driver.Android.Driver)
                : typeof(Brimeto.Ssi.Driver.MockGnss.MockDriver);
            // the driver connects off the UI thread (the built-in one waits for the main looper)
            new Thread(() => StartSensor(driver)).Start();
        }

        private void StartSensor(Type driverType)
        {
            try
            {
                // Runs on the worker thread. Errors while connecting or starting the streams are
                // only written to debug output, so the screen simply receives no fix.
                var sensor = ConnectSensor(driverType, ApplicationContext);
                _sensor = sensor;
                _positioning = sensor.GetInterface<SsiPositioningBase>();
                _positioning.NewPositioningObservations += OnPositioningObservations;
                _positioning.StartPositioning(new PositioningSettings());
                if (_gpsMode == GpsMode.Catalyst)
                {
                    // the receiver's electronic bubble gives the level shown and checked before a fix is stored
                    var bubble = sensor.GetInterface<SsiElectronicBubbleBetaBase>();
                    // Tilt events are posted to the UI thread and update the bubble fragment only
                    // if one exists.
                    bubble.TiltValuesChanged += (s, e) => RunOnUiThread(() => BubbleFragment.Instance?.SetNiveau(Tilt(e.TiltValues)));
                    bubble.StartStreamingTiltValues(TiltRate.Default);
                }
                // If the screen paused while this was connecting, StopGps found no sensor yet to
                // stop, so it is called again now to release this one.
                if (!_gpsStarted) StopGps();
            }
            catch (Exception e)
            {
                Debug("GPS: " + e.Message);
            }
        }

        /// <summary>
        /// Creates the driver as the SDK does and connects its sensor; the built-in GPS driver uses the location
        /// service of the context.
        /// </summary>
        internal static ISensor ConnectSensor(Type driverType, Context context)
        {
            // Each call creates a new driver and sensor; the caller owns the connected sensor and
            // disconnects it when done.
            var sensor = DriverBase.Create(driverType, new ApplicationLicense()).CreateSensor();
            sensor.Connect(new ConnectionSettings(new[] { new ConnectionParameterAndroidServiceSettings { Context = context } }));
            return sensor;
        }

        private void OnPositioningObservations(object sender, PositioningObservationEventArgs e)
        {
            var observations = e.GetObservations();
            // Observations without coordinates are dropped entirely, so time, precision and
            // satellite counts only change together with a position.
            if (!observations.HasObservation<ICoordinateObservation>(ObservationType.Coordinate)) return;
            RunOnUiThread(() =>
            {
                var coordinates = observations.GetObservation<ICoordinateObservation>(ObservationType.Coordinate).Coordinates;
                // Driver angles are in radians: 0.8527 rad becomes about 48.86 degrees.
                GpsCurrInfo.Longitude = coordinates.Longitude * 180 / Math.PI;
                GpsCurrInfo.Latitude = coordinates.Latitude * 180 / Math.PI;
                GpsCurrInfo.AltHae = (float)coordinates.Height;
                // Each optional observation overwrites its field only when it is present;
                // otherwise the previous fix's value stays.
                if (observations.HasObservation<GpsTimeObservation>(ObservationType.GpsTime))
                    GpsCurrInfo.DtTime = observations.GetObservation<GpsTimeObservation>(ObservationType.GpsTime).Time;
                if (observations.HasObservation<SolutionTypeObservation>(ObservationType.SolutionType))
                    GpsCurrInfo.DGps = DGps(observations.GetObservation<SolutionTypeObservation>(ObservationType.SolutionType).SolutionType);
                if (observations.HasObservation<SatellitesObservation>(ObservationType.Satellites))
                    GpsCurrInfo.NbSatUsed = observations.GetObservation<SatellitesObservation>(ObservationType.Satellites).NumberOfSatellites;
                if (observations.HasObservation<DilutionOfPrecisionObservation>(ObservationType.DilutionOfPrecision))
                    GpsCurrInfo.PDop = observations.GetObservation<DilutionOfPrecisionObservation>(ObservationType.DilutionOfPrecision).Pdop;
                if (observations.HasObservation<PrecisionObservation>(ObservationType.Precision))
                {
                    var precision = observations.GetObservation<PrecisionObservation>(ObservationType.Precision);
                    GpsCurrInfo.AccuracyH = (float)precision.Horizontal;
                    GpsCurrInfo.AccuracyV = (float)precision.Vertical;
                }
                OnGpsChanged();
            });
        }

        // the pole's tilt from the vertical (degrees) from the bubble's two axes (degrees)
        private static float Tilt(TiltValues tilt)
        {
            // A tilt of 3 on X and 4 on Y gives a combined tilt of 5.
            return (float)Math.Sqrt(tilt.X * tilt.X + tilt.Y * tilt.Y);
        }

        // SSI solution type to the GpsInfo mode code (GpsInfo.DiffentialMode)
        private static int DGps(SolutionType solution)
        {
            switch (solution)
            {
                // Invalid has no GpsInfo mode and maps to -1; any solution type not listed counts
                // as plain GPS.
                case SolutionType.Invalid: return -1;
                case SolutionType.DifferentialFix: return (int)GpsInfo.DiffentialMode.Dgnss;
                case SolutionType.Float: return (int)GpsInfo.DiffentialMode.RtkFlottant;
                case SolutionType.RtkFixed: return (int)GpsInfo.DiffentialMode.RtkFixe;
                default: return (int)GpsInfo.DiffentialMode.Gps;
            }
        }

        private void StopGps()
        {
            _gpsStarted = false;
            // The Bluetooth listener is disposed right here, on the calling thread.
            _gpsExtern?.Dispose();
            _gpsExtern = null;
            if (_sensor != null)
            {
                var sensor = _sensor;
                var positioning = _positioning;
                // The handler is detached and _sensor cleared at once, so no further fix reaches
                // this screen and the next start connects a new sensor. Stopping and disconnecting
                // then run on a worker thread, so the UI thread does not wait for the driver, and
                // their errors are ignored.
                positioning.NewPositioningObservations -= OnPositioningObservations;
                _sensor = null;
                new Thread(() => { try { positioning.StopPositioning(); sensor.Disconnect(); } catch (Exception) { } }).Start();
            }
        }
    }
}
