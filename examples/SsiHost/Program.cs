// The sensor SDK host's part: finds the drivers, prints their information, runs their sensors.
// As the SDK's driver installer and manager would: the driver assemblies in the program folder (those built against
// Brimeto.Ssi) are searched for IDriverInformation types and [SensorDriver] classes; a driver is created through its
// private constructor with the host's licence object and asked for a sensor. Then the mock GNSS sensor is connected,
// its features listed, positions and satellites streamed and printed, and it is disconnected; then an RTK survey is started
// on it and cancelled; with ANDROID_GPS_FILE
// set, the same with the built-in GPS driver over the Android stand-in.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Brimeto.Ssi;
using Brimeto.Ssi.Connection;
using Brimeto.Ssi.DriverCommon;
using Brimeto.Ssi.DriverCommon.Interfaces.Gnss.Positioning;
using Brimeto.Ssi.DriverCommon.Interfaces.Gnss.Rtk;
using Brimeto.Ssi.DriverCommon.Interfaces.Gnss.Satellites;
using Brimeto.Ssi.DriverCommon.Interfaces.SensorProperties;
using Brimeto.Ssi.Interfaces.Gnss.Positioning;
using Brimeto.Ssi.Interfaces.Gnss.Rtk;
using Brimeto.Ssi.Interfaces.Gnss.Satellites;

namespace SsiHost
{
    public static class Program
    {
        /// <summary>
        /// Looked up against the UniqueId of the driver information classes that FindDrivers
        /// registers.
        /// </summary>
        const string MockGnssDriver = "12326F74-615E-444f-B900-ACCBE3F4EF98";
        const string AndroidGpsDriver = "B2F617B8-1C82-441D-BC5D-8B82344B66E4";

        public static int Main(string[] args)
        {
            var drivers = FindDrivers();

            var mock = CreateSensor(drivers, new Guid(MockGnssDriver));
            RunSensor("mock GNSS", mock, new ConnectionSettings(new IConnectionParameter[0]), 4, TimeSpan.FromSeconds(6));
            // A fresh sensor is needed because RunSensor disposes the one it was given.
            RunSurvey("mock GNSS", CreateSensor(drivers, new Guid(MockGnssDriver)));

            // The built-in GPS driver runs only when this variable is set; otherwise Main ends
            // with 0 after the mock runs.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("ANDROID_GPS_FILE")))
            {
                Console.WriteLine("ANDROID_GPS_FILE not set: the built-in GPS driver is not run.");
                return 0;
            }
            var gps = CreateSensor(drivers, new Guid(AndroidGpsDriver));
            // The direct cast assumes the driver returns this concrete settings type for
            // AndroidServiceSettings and throws InvalidCastException otherwise. The Context is set
            // on the parameter before it goes into the connection settings.
            var parameter = (Brimeto.Ssi.DriverCommon.Connection.ConnectionParameterAndroidServiceSettings)
                gps.CreateConnectionParameter(ConnectionParameterType.AndroidServiceSettings);
            parameter.Context = Android.App.Application.Context;
            RunSensor("built-in GPS", gps, new ConnectionSettings(new IConnectionParameter[] { parameter }), 3, TimeSpan.FromSeconds(5));
            return 0;
        }

        /// <summary>The [SensorDriver] classes by the id of their driver information; prints every driver information found.</summary>
        static Dictionary<Guid, Type> FindDrivers()
        {
            var drivers = new Dictionary<Guid, Type>();
            // Sorting by ordinal file name makes the printed driver order, and which duplicate id
            // wins in the dictionary, the same on every run.
            foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll").OrderBy(f => f, StringComparer.Ordinal))
            {
                Assembly assembly;
                // Files that are not .NET assemblies throw BadImageFormatException and are
                // skipped; any other load error ends the program.
                try { assembly = Assembly.Load(AssemblyName.GetAssemblyName(file)); }
                catch (BadImageFormatException) { continue; }
                // Only assemblies that reference Brimeto.Ssi by name are searched, so the SDK
                // assembly itself is never scanned.
                if (!assembly.GetReferencedAssemblies().Any(a => a.Name == "Brimeto.Ssi"))
                    continue;
                var types = assembly.GetTypes();
                foreach (var infoType in types.Where(t => typeof(IDriverInformation).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface))
                {
                    // The true argument lets a non-public parameterless constructor be used.
                    var info = (IDriverInformation)Activator.CreateInstance(infoType, true);
                    // The driver class is looked for only in the same assembly as its information
                    // type; the first type whose [SensorDriver] names this information type is
                    // taken.
                    var driverType = types.FirstOrDefault(t => t.GetCustomAttribute<SensorDriverAttribute>()?.DriverInformationType == infoType);
                    Console.WriteLine("driver: {0} | id {1} | version {2} | {3} | licence {4} | {5}", info.DisplayName, info.UniqueId,
                        info.Version, info.Copyright, info.LicenseName,
                        driverType == null ? "no [SensorDriver] class (" + assembly.GetName().Name + ")" : "driver class " + driverType.FullName);
                    // Information types without a driver class are printed but not registered, so
                    // CreateSensor with their id fails in the dictionary indexer with
                    // KeyNotFoundException.
                    if (driverType != null)
                        drivers[info.UniqueId] = driverType;
                }
            }
            return drivers;
        }

        static ISensor CreateSensor(Dictionary<Guid, Type> drivers, Guid id)
        {
            return DriverBase.Create(drivers[id], new ApplicationLicense()).CreateSensor();
        }

        static void RunSensor(string name, ISensor sensor, ConnectionSettings settings, int positions, TimeSpan timeout)
        {
            // Subscribed before Connect so that state changes raised during the connection are
            // printed too.
            sensor.ConnectionStateChanged += (s, e) => Console.WriteLine("{0}: connection {1}", name, e.ConnectionState);
            sensor.Connect(settings);
            Console.WriteLine("{0}: features {1}", name, string.Join(", ", sensor.ListSupportedInterfaceTypes()));
            var properties = sensor.GetInterface<SsiSensorPropertiesBase>();
            // Properties are optional, and the line is printed only when the sensor offers them.
            if (properties != null)
                Console.WriteLine("{0}: properties {1}", name, string.Join(", ", properties.GetProperties().Select(p => p.GetType().Name + "=" + p.Value)));

            // Counts down once per position until the requested number has arrived; one satellite
            // list is enough for the second event.
            var received = new CountdownEvent(positions);
            var satelliteLists = new CountdownEvent(1);
            var positioning = sensor.GetInterface<SsiPositioningBase>();
            var satellites = sensor.GetInterface<SsiSatellitesBase>();
            positioning.NewPositioningObservations += (s, e) =>
            {
                Console.WriteLine("{0}: position {1}", name, Format(e.GetObservations()));
                // Positions keep arriving after the count reaches zero, and Signal on a zero count
                // would throw, hence the check.
                if (received.CurrentCount > 0) received.Signal();
            };
            satellites.SatellitesUpdate += (s, e) =>
            {
                var list = e.SatelliteContainer.Satellites.ToArray();
                Console.WriteLine("{0}: {1} satellites: {2}", name, list.Length, string.Join(", ", list.Select(Format)));
                if (satelliteLists.CurrentCount > 0) satelliteLists.Signal();
            };
            positioning.StartPositioning(new PositioningSettings());
            satellites.StartSatelliteStreaming();
            // The two waits run one after the other, and their results are ignored. With 4
            // positions and 6 s, the run goes on after at most 12 s whether or not everything
            // arrived.
            received.Wait(timeout);
            satelliteLists.Wait(timeout);
            // Streams are stopped before Disconnect, and Dispose comes last, after which the
            // sensor is not used again.
            positioning.StopPositioning();
            satellites.StopSatelliteStreaming();
            sensor.Disconnect();
            sensor.Dispose();
        }

        /// <summary>An RTK survey (NTRIP, mount point offered by the sensor): a reference station and a position, then the cancel and
        /// a position after it; the station updates counted after the cancel.</summary>
        static void RunSurvey(string name, ISensor sensor)
        {
            sensor.Connect(new ConnectionSettings(new IConnectionParameter[0]));
            var rtk = sensor.GetInterface<SsiRtkBase>();
            var positioning = sensor.GetInterface<SsiPositioningBase>();
            // Updated with Interlocked because the event may be raised on another thread; only the
            // first update is printed and releases the wait.
            int stations = 0;
            var station = new ManualResetEventSlim();
            var position = new AutoResetEvent(false);
            rtk.ReferenceStationUpdate += (s, e) => { if (Interlocked.Increment(ref stations) == 1) { Console.WriteLine("{0}: reference station {1}", name, e.ReferenceStation.Name); station.Set(); } };
            ObservationContainer last = null;
            positioning.NewPositioningObservations += (s, e) => { last = e.GetObservations(); position.Set(); };
            positioning.StartPositioning(new PositioningSettings());
            var ntrip = (CorrectionDataSourceNTRIPSettings)rtk.CreateCorrectionDataSource(CorrectionDataSourceType.Ntrip);
            rtk.StartSurvey(new SurveySettings(ntrip));
            // Printed right after the start, so the mount point is the one the sensor filled into
            // the NTRIP settings it created.
            Console.WriteLine("{0}: survey {1}, mount point {2}", name, rtk.SurveyState, ntrip.MountPoint);
            station.Wait(TimeSpan.FromSeconds(3));
            // Reset drops any position signalled earlier, so the wait ends only on a position that
            // arrives after the reference-station wait.
            position.Reset();
            position.WaitOne(TimeSpan.FromSeconds(3));
            Console.WriteLine("{0}: position {1}", name, Format(last));
            // The cancel can end in the SDK's own OperationCanceledException (not the System one);
            // it is caught and printed with the survey state.
            try { rtk.CancelStartSurvey(); }
            catch (Brimeto.Ssi.OperationCanceledException e) { Console.WriteLine("{0}: cancel: {1} survey {2}", name, e.Message, rtk.SurveyState); }
            // Snapshot at the cancel; the difference printed later is the number of station
            // updates that still arrived afterwards.
            int atCancel = stations;
            position.Reset();
            position.WaitOne(TimeSpan.FromSeconds(3));
            Console.WriteLine("{0}: position {1} | station updates since the cancel: {2}", name, Format(last), stations - atCancel);
            positioning.StopPositioning();
            sensor.Disconnect();
            sensor.Dispose();
        }

        /// <summary>
        /// Each observation is optional and is added only when present, always in the same order;
        /// an empty container gives an empty string. Angles arrive in radians and are printed in
        /// degrees, e.g. 0.8 rad gives 45.8366236.
        /// </summary>
        static string Format(ObservationContainer observations)
        {
            var parts = new List<string>();
            var solution = observations.GetObservation<SolutionTypeObservation>(ObservationType.SolutionType);
            if (solution != null) parts.Add(solution.SolutionType.ToString());
            var coordinate = observations.GetObservation<ICoordinateObservation>(ObservationType.Coordinate);
            if (coordinate != null)
                parts.Add(string.Format(CultureInfo.InvariantCulture, "lat {0:F7} lon {1:F7} h {2:F2}",
                    coordinate.Coordinates.Latitude * 180 / Math.PI, coordinate.Coordinates.Longitude * 180 / Math.PI, coordinate.Coordinates.Height));
            var precision = observations.GetObservation<PrecisionObservation>(ObservationType.Precision);
            if (precision != null) parts.Add(string.Format(CultureInfo.InvariantCulture, "precision {0:F2}/{1:F2} m", precision.Horizontal, precision.Vertical));
            var dop = observations.GetObservation<DilutionOfPrecisionObservation>(ObservationType.DilutionOfPrecision);
            if (dop != null) parts.Add(string.Format(CultureInfo.InvariantCulture, "DOP h {0:F2} v {1:F2} p {2:F2}", dop.Hdop, dop.Vdop, dop.Pdop));
            var count = observations.GetObservation<SatellitesObservation>(ObservationType.Satellites);
            if (count != null) parts.Add(count.NumberOfSatellites + " sats");
            var time = observations.GetObservation<GpsTimeObservation>(ObservationType.GpsTime);
            // The format shows tenths of a second.
            if (time != null) parts.Add(time.Time.ToString("HH:mm:ss.f", CultureInfo.InvariantCulture));
            return string.Join(" | ", parts);
        }

        static string Format(ISatellite satellite)
        {
            // The number is padded to two digits, so char G, number 5, elevation 30° and azimuth
            // 120°, when used, gives "G05 el 30 az 120 used".
            return string.Format(CultureInfo.InvariantCulture, "{0}{1:00} el {2:F0} az {3:F0}{4}", satellite.SatelliteTypeChar, satellite.Number,
                satellite.Elevation * 180 / Math.PI, satellite.Azimuth * 180 / Math.PI, satellite.Used ? " used" : "");
        }
    }
}
