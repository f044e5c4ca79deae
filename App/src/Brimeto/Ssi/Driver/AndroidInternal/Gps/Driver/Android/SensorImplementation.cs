/*
 * Adapts the Android location service to the driver's positioning and satellite events. Connect
 * obtains the LocationManager on the main thread and requires the GPS provider to be enabled.
 * Start and stop calls set one of two flags and post listener registration or removal to the main
 * looper. OnLocationChanged turns each fix and its extras into an observation container, and can
 * also build a satellite update from arrays in the extras. GPS status callbacks publish satellites
 * from the status snapshot, and both satellite paths map raw PRNs through TryGetSatelliteInfo.
 */
namespace Brimeto.Ssi.Driver.AndroidInternal.Gps.Driver.Android
{
    using global::Android.Content;
    using global::Android.Locations;
    using global::Android.OS;
    using global::Android.Runtime;
    using Brimeto.Ssi.DriverCommon.Interfaces.Gnss.Positioning;
    using Brimeto.Ssi.DriverCommon.Interfaces.Gnss.Satellites;
    using Brimeto.Ssi.Driver.AndroidInternal.Gps;
    using Brimeto.Ssi.Interfaces.Gnss.Positioning;
    using Brimeto.Ssi.Interfaces.Gnss.Satellites;
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using Coordinates = Brimeto.Ssi.Interfaces.Gnss.Coordinates;

    /// <summary>
    /// Implementation for Feature Sensor
    /// </summary>
    public sealed class SensorImplementation : Java.Lang.Object, ILocationListener, GpsStatus.IListener
    {
        #region Members

        private const string GpsProviderName = "gps";

        /// <summary>
        /// Set by Connect and cleared by Disconnect; RunOnMainThread reads its MainLooper, so
        /// posting works only while it is non-null.
        /// </summary>
        private Context context;

        /// <summary>
        /// Assigned on the main thread during InitializeLocationManager and used by every posted
        /// registration action and by PublishSatellites.
        /// </summary>
        private LocationManager locationManager;

        /// <summary>
        /// The two flags record which consumers want location updates; IsListening combines them so
        /// one consumer stopping does not cut off the other.
        /// </summary>
        private bool isPositioning;

        private bool isSatelliteStreaming;

        /// <summary>
        /// True when positioning, satellite streaming or both are active.
        /// </summary>
        private bool IsListening
        {
            get
            {
                if (!isPositioning)
                {
                    return isSatelliteStreaming;
                }

                return true;
            }
        }

        /// <summary>
        /// Throws ArgumentNullException for a null context, and can also throw the timeout or
        /// not-supported exceptions from InitializeLocationManager.
        /// </summary>
        public void Connect(Context context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            
            this.context = context;
            this.InitializeLocationManager();
        }

        public void Disconnect()
        {
            // Satellites are stopped before positioning, so the flags are already false when the
            // second posted StopLocationUpdates runs and the updates are removed. Both posts read
            // context before it is cleared below, and the actions themselves use only
            // locationManager.
            if (context != null)
            {
                StopSatelliteStreaming();
                StopPositioning();
            }

            context = null;
        }

        /// <summary>
        /// Fetches the service on the main thread and blocks the caller until it is stored. The
        /// wait depends on the main looper being free to run the posted delegate within 5000 ms;
        /// otherwise the call ends in OperationTimeoutException.
        /// </summary>
        private void InitializeLocationManager()
        {
            using (var readyEvent = new ManualResetEvent(false))
            {
                RunOnMainThread(delegate
                {
                    locationManager = (LocationManager)context.GetSystemService(Context.LocationService);
                    try
                    {
                        readyEvent.Set();
                    }
                    catch (ObjectDisposedException)
                    {
                        // The wait below has already timed out and disposed the event.
                    }
                });
                
                if (!readyEvent.WaitOne(5000))
                {
                    throw new OperationTimeoutException("Failed to retrieve the location service!");
                }

                // Runs after the wait, so locationManager is already assigned here.
                if (!locationManager.IsProviderEnabled(LocationManager.GpsProvider))
                {
                    throw new OperationNotSupportedException("The operation requires the GPS provider to be enabled!");
                }
            }
        }

        /// <summary>
        /// Degrees times 2π/360; for example 90 gives π/2 and 180 gives π.
        /// </summary>
        private static double ToRadians(double degree)
        {
            return degree * 2 * Math.PI / 360;
        }

        private void PostStartLocationUpdates()
        {
            RunOnMainThread(StartLocationUpdates);
        }

        private void PostStopLocationUpdates()
        {
            RunOnMainThread(StopLocationUpdates);
        }

        /// <summary>
        /// Queues the action on the main looper and returns at once without waiting for it to run.
        /// </summary>
        private void RunOnMainThread(Action action)
        {
            using (var handler = new Handler(context.MainLooper))
            {
                handler.Post(action);
            }
        }

        #endregion

        #region IPositionProvider

        public bool HasSsiPositioning => true;

        private EventHandler<PositioningObservationEventArgs> newPositioningObservations;

        /// <summary>
        /// Subscriptions use a compare-and-swap loop instead of a lock. If another thread replaced
        /// the delegate between the read and the exchange, the loop retries with the newer value,
        /// so no concurrent subscription is lost.
        /// </summary>
        public event EventHandler<PositioningObservationEventArgs> NewPositioningObservations
        {
            add
            {
                EventHandler<PositioningObservationEventArgs> original;
                var current = newPositioningObservations;
                do
                {
                    original = current;
                    var combined = (EventHandler<PositioningObservationEventArgs>) Delegate.Combine(original, value);
                    current = Interlocked.CompareExchange(ref newPositioningObservations, combined, original);
                } while (current != original);
            }

            remove
            {
                // Same retry loop as add, with Delegate.Remove building the reduced list.
                EventHandler<PositioningObservationEventArgs> original;
                var current = newPositioningObservations;
                do
                {
                    original = current;
                    var reduced = (EventHandler<PositioningObservationEventArgs>) Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange(ref newPositioningObservations, reduced, original);
                } while (current != original);
            }
        }

        public void StartPositioning()
        {
            // The flag is set before posting because StartLocationUpdates checks IsListening when
            // it runs on the main thread, not when it is posted.
            isPositioning = true;
            PostStartLocationUpdates();
        }

        public void StopPositioning()
        {
            // Clearing first lets the posted StopLocationUpdates see the new state. If satellite
            // streaming is still on, IsListening stays true and the updates are kept.
            isPositioning = false;
            PostStopLocationUpdates();
        }

        #endregion

        #region ISatelliteProvider

        public bool HasSsiSatellites => HasSsiPositioning;

        private EventHandler<SatelliteUpdateEventArgs> newSatelliteValues;

        public event EventHandler<SatelliteUpdateEventArgs> NewSatelliteValues
        {
            add
            {
                EventHandler<SatelliteUpdateEventArgs> original;
                var current = newSatelliteValues;
                do
                {
                    original = current;
                    var combined = (EventHandler<SatelliteUpdateEventArgs>) Delegate.Combine(original, value);
                    current = Interlocked.CompareExchange(ref newSatelliteValues, combined, original);
                } while (current != original);
            }

            remove
            {
                EventHandler<SatelliteUpdateEventArgs> original;
                var current = newSatelliteValues;
                do
                {
                    original = current;
                    var reduced = (EventHandler<SatelliteUpdateEventArgs>) Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange(ref newSatelliteValues, reduced, original);
                } while (current != original);
            }
        }

        /// <summary>
        /// Location updates are requested too, because satellite arrays may also arrive in location
        /// extras. The status listener drives OnGpsStatusChanged.
        /// </summary>
        public void StartSatelliteStreaming()
        {
            isSatelliteStreaming = true;
            PostStartLocationUpdates();
            RunOnMainThread(AddStatusListener);
        }

        public void StopSatelliteStreaming()
        {
            isSatelliteStreaming = false;
            PostStopLocationUpdates();
            RunOnMainThread(RemoveStatusListener);
        }

        /// <summary>
        /// Reads the handler once so a concurrent unsubscribe cannot make it null between the check
        /// and the call. The event is raised even when no satellite maps, in which case the
        /// container is empty.
        /// </summary>
        private void PublishSatellites(GpsEvent gpsEvent)
        {
            var satelliteHandler = newSatelliteValues;
            if (satelliteHandler != null)
            {
                var satelliteContainer = new SatelliteContainer();
                // Satellites with an unmapped PRN give null and are left out of the container.
                foreach (var satellite in locationManager.GetGpsStatus(null).Satellites.ToEnumerable<GpsSatellite>())
                {
                    var converted = CreateSatellite(satellite);
                    if (converted != null)
                    {
                        satelliteContainer.Add(converted);
                    }
                }

                satelliteHandler(this, new SatelliteUpdateEventArgs(satelliteContainer));
            }
        }

        /// <summary>
        /// Returns null when TryGetSatelliteInfo rejects the PRN. Azimuth and elevation are
        /// converted to radians, while SNR is copied unchanged.
        /// </summary>
        private static Brimeto.Ssi.DriverCommon.Interfaces.Gnss.Satellites.Satellite CreateSatellite(GpsSatellite satellite)
        {
            if (!TryGetSatelliteInfo(satellite.Prn, out SatelliteType satelliteType, out char typeChar, out int number))
            {
                return null;
            }

            return new Brimeto.Ssi.DriverCommon.Interfaces.Gnss.Satellites.Satellite
            {
                Azimuth = ToRadians(satellite.Azimuth),
                            Elevation = ToRadians(satellite.Elevation),
                            Enabled = true,
                            Number = number,
                            SatelliteType = satelliteType,
                            SatelliteTypeChar = typeChar,
                            SNR1 = satellite.Snr,
                            Used = satellite.UsedInFix()
            };
        }

        /// <summary>
        /// Maps a raw PRN to a constellation, a type letter and a satellite number. For example,
        /// PRN 40 gives WAAS with number 127, PRN 70 gives GLONASS 6, and PRN 210 gives BeiDou 10.
        /// GPS and QZSS keep the PRN unchanged.
        /// </summary>
        private static bool TryGetSatelliteInfo(int prn, out SatelliteType type, out char typeChar, out int number)
        {
            if (prn >= 1 && prn <= 32)
            {
                type = SatelliteType.Gps;
                typeChar = 'G';
                number = prn;
            }
            else if (prn >= 33 && prn <= 64)
            {
                type = SatelliteType.Waas;
                // With the +87 offset, PRNs 33 to 64 become numbers 120 to 151.
                number = prn + 87;
                typeChar = 'S';
            }
            else if (prn >= 65 && prn <= 96)
            {
                type = SatelliteType.Glonass;
                number = prn - 64;
                typeChar = 'R';
            }
            else if (prn >= 193 && prn <= 200)
            {
                type = SatelliteType.Qzss;
                typeChar = 'Q';
                number = prn;
            }
            else if (prn >= 201 && prn <= 235)
            {
                type = SatelliteType.Beidou;
                number = prn - 200;
                typeChar = 'B';
            }
            else
            {
                // Out-parameters must be assigned on every path, so unmapped PRNs get placeholder
                // values. Callers must check the false result, not these values.
                type = SatelliteType.Gps;
                typeChar = '\0';
                number = -1;
                return false;
            }

            return true;
        }

        #endregion

        #region ILocationListener

        /// <inheritdoc />
        public void OnLocationChanged(Location location)
        {
            // The argument order is latitude, then longitude, both in radians. A fix without
            // altitude reports 0.0 rather than omitting the height.
            Coordinates coordinates = new Coordinates(ToRadians(location.Latitude), ToRadians(location.Longitude),
                location.HasAltitude ? location.Altitude : 0.0);
            // Location.Time is milliseconds since the Unix epoch; for example, 86400000 becomes
            // one day after the epoch, with the kind set to UTC.
            DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(location.Time);
            // This is the only Extras access that checks for null. The later accesses sit inside
            // try blocks, so a fix without extras still yields the coordinate, satellite-count and
            // time observations.
            int satelliteCount = (location.Extras != null && location.Extras.ContainsKey("satellites")
                ? location.Extras.GetInt("satellites")
                : 0);
            EventHandler<PositioningObservationEventArgs> positioningHandler = newPositioningObservations;
            if (positioningHandler != null)
            {
                // Entries are added in a fixed order: solution type, coordinates, satellite count
                // and time, then any optional DOP, correction-age and precision entries.
                var observationContainer = new ObservationContainer();
                try
                {
                    // A missing "diffStatus" reads as 0 and falls to Invalid. Only the values 1, 2,
                    // 4 and 5 produce a valid solution type.
                    switch (location.Extras.GetInt("diffStatus", 0))
                    {
                        case 1:
                            observationContainer.Add(new SolutionTypeObservation(SolutionType.StandAloneFix));
                            break;
                        case 2:
                            observationContainer.Add(new SolutionTypeObservation(SolutionType.DifferentialFix));
                            break;
                        case 4:
                            observationContainer.Add(new SolutionTypeObservation(SolutionType.RtkFixed));
                            break;
                        case 5:
                            observationContainer.Add(new SolutionTypeObservation(SolutionType.Float));
                            break;
                        default:
                            observationContainer.Add(new SolutionTypeObservation(SolutionType.Invalid));
                            break;
                    }
                }
                catch
                {
                    // Any failure while reading diffStatus, such as null Extras, also records
                    // Invalid, so every container holds exactly one solution-type entry.
                    observationContainer.Add(new SolutionTypeObservation(SolutionType.Invalid));
                }

                observationContainer.Add(new CoordinateObservation(coordinates));
                observationContainer.Add(new SatellitesObservation(satelliteCount));
                observationContainer.Add(new GpsTimeObservation(dateTime));
                try
                {
                    // NaN is the missing-key marker. DOP is added only when all three values are
                    // present, so a fix with hdop but no vdop adds nothing.
                    var hdop = location.Extras.GetFloat("hdop", float.NaN);
                    var vdop = location.Extras.GetFloat("vdop", float.NaN);
                    var pdop = location.Extras.GetFloat("pdop", float.NaN);
                    if (!float.IsNaN(hdop) && !float.IsNaN(vdop) && !float.IsNaN(pdop))
                    {
                        observationContainer.Add(new DilutionOfPrecisionObservation(hdop, vdop, pdop));
                    }
                }
                catch
                {
                }

                try
                {
                    if (location.Extras.ContainsKey("diffAge"))
                    {
                        // diffAge is read as seconds; for example, 2.5 becomes a span of 2.5
                        // seconds.
                        observationContainer.Add(new CorrectionAgeObservation(TimeSpan.FromSeconds(location.Extras.GetFloat("diffAge"))));
                    }
                }
                catch
                {
                }

                try
                {
                    // Both RMS values must be present; one alone is dropped.
                    var horizontalRms = location.Extras.GetFloat("hrms", float.NaN);
                    var verticalRms = location.Extras.GetFloat("vrms", float.NaN);
                    if (!float.IsNaN(horizontalRms) && !float.IsNaN(verticalRms))
                    {
                        observationContainer.Add(new PrecisionObservation(horizontalRms, verticalRms));
                    }
                }
                catch
                {
                }

                // Positioning is published before the satellite arrays are read, so a failure in
                // the satellite block below cannot prevent this event.
                positioningHandler(this, new PositioningObservationEventArgs(observationContainer));
                try
                {
                    var satelliteHandler = newSatelliteValues;
                    // Satellite data from extras is published only when both positioning and
                    // satellite handlers exist and all six keys are present.
                    if (satelliteHandler != null && location.Extras.ContainsKey("satellitesView") && location.Extras.ContainsKey("satellitesId")
                        && location.Extras.ContainsKey("satellitesElv") && location.Extras.ContainsKey("satellitesAzm")
                        && location.Extras.ContainsKey("satellitesSnr") && location.Extras.ContainsKey("satellitesUse"))
                    {
                        var satellitesInView = location.Extras.GetInt("satellitesView");
                        var ids = location.Extras.GetIntArray("satellitesId");
                        var elevations = location.Extras.GetIntArray("satellitesElv");
                        var azimuths = location.Extras.GetIntArray("satellitesAzm");
                        var snrs = location.Extras.GetIntArray("satellitesSnr");
                        var usedInFix = location.Extras.GetBooleanArray("satellitesUse");
                        SatelliteType satelliteType;
                        char typeChar;
                        int number;
                        SatelliteContainer satelliteContainer = new SatelliteContainer();
                        int index = 0;
                        // The arrays are indexed in parallel up to satellitesInView. If any array
                        // is shorter than that count, the indexing throws and the catch drops the
                        // whole satellite update for this fix.
                        while (index < satellitesInView)
                        {
                            // PRNs that do not map are skipped, but index still advances, so the
                            // arrays stay aligned.
                            if (TryGetSatelliteInfo(ids[index], out satelliteType, out typeChar, out number))
                            {
                                var satellite = new Brimeto.Ssi.DriverCommon.Interfaces.Gnss.Satellites.Satellite
                                {
                                    Number = number,
                                                    Elevation = ToRadians(elevations[index]),
                                                    Azimuth = ToRadians(azimuths[index]),
                                                    SNR1 = snrs[index],
                                                    Enabled = true,
                                                    Used = usedInFix[index],
                                                    SatelliteType = satelliteType,
                                                    SatelliteTypeChar = typeChar
                                };
                                satelliteContainer.Add(satellite);
                            }

                            index++;
                        }

                        satelliteHandler(this, new SatelliteUpdateEventArgs(satelliteContainer));
                    }
                }
                catch
                {
                }
            }
        }

        /// <inheritdoc />
        public void OnProviderDisabled(string provider)
        {
        }

        /// <inheritdoc />
        public void OnProviderEnabled(string provider)
        {
        }

        /// <inheritdoc />
        public void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras)
        {
        }

        /// <inheritdoc />
        public void OnGpsStatusChanged([GeneratedEnum] GpsEvent gpsEvent)
        {
            // Only satellite-status events trigger a publish; other GPS events are ignored.
            if (gpsEvent == GpsEvent.SatelliteStatus)
            {
                PublishSatellites(gpsEvent);
            }
        }

        #endregion

        #region Additional Methods

        /// <summary>
        /// Runs on the main thread. A minimum time of 0 and a minimum distance of 0 ask for every
        /// update the GPS provider produces.
        /// </summary>
        private void StartLocationUpdates()
        {
            if (IsListening)
            {
                locationManager.RequestLocationUpdates(LocationManager.GpsProvider, 0L, 0f, this);
            }
        }

        /// <summary>
        /// Updates are removed only when neither positioning nor satellite streaming is active.
        /// Because both stop methods clear their flag before posting, the last consumer to stop
        /// triggers the removal.
        /// </summary>
        private void StopLocationUpdates()
        {
            if (!IsListening)
            {
                locationManager.RemoveUpdates(this);
            }
        }

        /// <summary>
        /// Registers this object for GPS status callbacks, which reach OnGpsStatusChanged.
        /// </summary>
        private void AddStatusListener()
        {
            locationManager.AddGpsStatusListener(this);
        }

        private void RemoveStatusListener()
        {
            locationManager.RemoveGpsStatusListener(this);
        }

        #endregion
    }
}
