/*
 * Tests the built-in Android GPS driver by writing a text file of fixes, pointing the
 * ANDROID_GPS_FILE environment variable at it and connecting a sensor made by CreateDriver. The
 * tests then check how each fix line becomes positioning observations and satellite lists. The
 * environment variable is process-wide state, so each test instance remembers its earlier value,
 * and Dispose puts it back and deletes the per-instance file. The variable must hold the file path
 * before Connect is called. A third test loads the Gnss.Driver assembly by name and checks the
 * identity its proxy driver information class reports.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brimeto.Ssi;
using Brimeto.Ssi.Connection;
using Brimeto.Ssi.DriverCommon.Connection;
using Brimeto.Ssi.DriverCommon.Interfaces.Gnss.Positioning;
using Brimeto.Ssi.DriverCommon.Interfaces.Gnss.Satellites;
using Brimeto.Ssi.Interfaces.Gnss.Positioning;
using Brimeto.Ssi.Interfaces.Gnss.Satellites;
using Xunit;
using static ObsaNex.Tests.Drivers.SsiHostHelper;
using GpsDriver = Brimeto.Ssi.Driver.AndroidInternal.Gps.Driver.Android.Driver;

namespace ObsaNex.Tests.Drivers
{
    /// <summary>The built-in GPS driver (App) over the Android stand-in's "gps" provider, and the proxy driver's identity (GnssDriver).</summary>
    public class AndroidGpsTests : IDisposable
    {
        /// <summary>
        /// Each line is one fix: latitude and longitude in degrees, then height, then a fourth
        /// number the tests never check, then optional key=value fields. Across the five lines
        /// diffStatus goes 1, 2, 4, 5 and then is absent. Only line one carries satellitesView and
        /// the per-satellite lists, and each comma list there holds one entry per satellite in the
        /// same order.
        /// </summary>
        const string Fixes =
            "47.3769 8.5417 408.2 3.5 satellites=7 diffStatus=1 hdop=0.9 vdop=1.3 pdop=1.6 hrms=1.8 vrms=2.9 satellitesView=3 satellitesId=5,70,201 satellitesElv=45,60,20 satellitesAzm=120,30,300 satellitesSnr=40,38,30 satellitesUse=true,false,true\n" +
            "47.3770 8.5419 408.6 1.0 satellites=9 diffStatus=2 diffAge=2.5 hrms=0.6 vrms=0.9\n" +
            "47.3771 8.5421 408.9 0.02 satellites=11 diffStatus=4\n" +
            "47.3772 8.5423 409.0 0.05 satellites=11 diffStatus=5\n" +
            "47.3773 8.5425 409.1 5.0\n";

        /// <summary>
        /// The GUID in "N" format is 32 hex digits with no dashes, so the name is unique per
        /// instance; xUnit builds a new instance for each test, so each test writes and deletes
        /// only its own file.
        /// </summary>
        readonly string fixFile = Path.Combine(Path.GetTempPath(), "drivers-fixes-" + Guid.NewGuid().ToString("N") + ".txt");
        /// <summary>
        /// Captured when the instance is built, so Dispose can restore the variable exactly as it
        /// was, null included.
        /// </summary>
        readonly string previous = Environment.GetEnvironmentVariable("ANDROID_GPS_FILE");

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("ANDROID_GPS_FILE", previous);
            // File.Delete does not throw for a missing file, so this also runs cleanly after G9,
            // which never writes the file.
            File.Delete(fixFile);
        }

        /// <summary>
        /// Builds the single Android service parameter directly with the given context; passing
        /// null lets a test check that Connect refuses a missing context.
        /// </summary>
        static ConnectionSettings Settings(object context)
        {
            return new ConnectionSettings(new IConnectionParameter[] { new ConnectionParameterAndroidServiceSettings { Context = context } });
        }

        [Fact]
        public void G8_FixesOfTheGpsProviderBecomePositionsAndSatellites()
        {
            // The file must exist and the variable must point at it before Connect, since the
            // second test shows Connect fails while the variable is unset.
            File.WriteAllText(fixFile, Fixes);
            Environment.SetEnvironmentVariable("ANDROID_GPS_FILE", fixFile);
            using (var sensor = CreateDriver(typeof(GpsDriver)).CreateSensor())
            {
                // Unlike Settings, this asks the sensor's own factory for the parameter and then
                // fills in the context.
                var parameter = (ConnectionParameterAndroidServiceSettings)sensor.CreateConnectionParameter(ConnectionParameterType.AndroidServiceSettings);
                parameter.Context = Android.App.Application.Context;
                sensor.Connect(new ConnectionSettings(new IConnectionParameter[] { parameter }));
                var positioning = sensor.GetInterface<SsiPositioningBase>();
                var satellites = sensor.GetInterface<SsiSatellitesBase>();
                var observations = new List<ObservationContainer>();
                var lists = new List<ISatellite[]>();
                // The events are raised off the test thread, so each handler locks its list while
                // WaitFor and Count read it.
                positioning.NewPositioningObservations += (s, e) => { lock (observations) observations.Add(e.GetObservations()); };
                satellites.SatellitesUpdate += (s, e) => { lock (lists) lists.Add(e.SatelliteContainer.Satellites.ToArray()); };
                positioning.StartPositioning(new PositioningSettings());
                satellites.StartSatelliteStreaming();
                // Five containers means every line of Fixes has been delivered; 7000 is WaitFor's
                // upper bound, and the wait returns as soon as the count is reached.
                Assert.True(WaitFor(() => Count(observations) >= 5, 7000));
                // The lists are read by index only after Disconnect.
                sensor.Disconnect();

                var first = observations[0];
                var coordinates = first.GetObservation<ICoordinateObservation>(ObservationType.Coordinate).Coordinates;
                // Coordinates come back in radians, so 47.3769 degrees arrives as about 0.82688
                // and is multiplied by 180/π before the six-decimal comparison.
                Assert.Equal(47.3769, coordinates.Latitude * 180 / Math.PI, 6);
                Assert.Equal(8.5417, coordinates.Longitude * 180 / Math.PI, 6);
                Assert.Equal(408.2, coordinates.Height, 3);
                // From line one, satellites=7 becomes NumberOfSatellites, pdop=1.6 the PDOP and
                // hrms=1.8 the horizontal precision.
                Assert.Equal(7, first.GetObservation<SatellitesObservation>(ObservationType.Satellites).NumberOfSatellites);
                Assert.Equal(1.6, first.GetObservation<DilutionOfPrecisionObservation>(ObservationType.DilutionOfPrecision).Pdop, 5);
                Assert.Equal(1.8, first.GetObservation<PrecisionObservation>(ObservationType.Precision).Horizontal, 5);
                // diffAge=2.5 on line two becomes a correction age of exactly 2.5 seconds.
                Assert.Equal(TimeSpan.FromSeconds(2.5), observations[1].GetObservation<CorrectionAgeObservation>(ObservationType.CorrectionAge).Age);
                // Line three has no hdop, vdop or pdop, so its container has no dilution
                // observation at all rather than one holding zeros.
                Assert.False(observations[2].HasObservation<DilutionOfPrecisionObservation>(ObservationType.DilutionOfPrecision));
                // Line five has no satellites key, yet it still carries a satellite count, of
                // zero.
                Assert.Equal(0, observations[4].GetObservation<SatellitesObservation>(ObservationType.Satellites).NumberOfSatellites);
                // The expected order follows diffStatus 1, 2, 4, 5 and missing on lines one to
                // five.
                Assert.Equal(new[] { SolutionType.StandAloneFix, SolutionType.DifferentialFix, SolutionType.RtkFixed, SolutionType.Float, SolutionType.Invalid },
                    observations.Take(5).Select(o => o.GetObservation<SolutionTypeObservation>(ObservationType.SolutionType).SolutionType));

                var list = lists.First();
                // satellitesId 5, 70 and 201 are expected to read as G5, R6 and B1, so the driver
                // takes both the system letter and the number from the ID.
                Assert.Equal(new[] { "G5", "R6", "B1" }, list.Select(s => s.SatelliteTypeChar + "" + s.Number));
                // The second satellite has satellitesElv 60, returned as π/3 radians (about
                // 1.0472), and satellitesUse false, read back as Used false.
                Assert.Equal(SatelliteType.Glonass, list[1].SatelliteType);
                Assert.Equal(Math.PI / 3, list[1].Elevation, 6);
                Assert.False(list[1].Used);
            }
        }

        [Fact]
        public void ConnectNeedsAContextAndTheGpsProviderAndKeepsTheFeaturesOfAConnection()
        {
            // Clearing the variable means no fix file is available for the first two Connect
            // attempts.
            Environment.SetEnvironmentVariable("ANDROID_GPS_FILE", null);
            using (var sensor = CreateDriver(typeof(GpsDriver)).CreateSensor())
            {
                // A null context is refused with ArgumentException, and the sensor stays
                // Disconnected.
                Assert.Throws<ArgumentException>(() => sensor.Connect(Settings(null)));
                Assert.Equal(ConnectionState.Disconnected, sensor.ConnectionState);
                // With a context but no fix file, Connect throws OperationNotSupportedException,
                // and again the state stays Disconnected.
                Assert.Throws<OperationNotSupportedException>(() => sensor.Connect(Settings(Android.App.Application.Context)));
                Assert.Equal(ConnectionState.Disconnected, sensor.ConnectionState);

                File.WriteAllText(fixFile, Fixes);
                Environment.SetEnvironmentVariable("ANDROID_GPS_FILE", fixFile);
                sensor.Connect(Settings(Android.App.Application.Context));
                // A second Connect while connected throws AlreadyConnectedException, and the live
                // connection stays Connected with its interfaces.
                Assert.Throws<AlreadyConnectedException>(() => sensor.Connect(Settings(Android.App.Application.Context)));
                Assert.Equal(ConnectionState.Connected, sensor.ConnectionState);
                Assert.NotNull(sensor.GetInterface<SsiPositioningBase>());
                sensor.Disconnect();
                // Once disconnected the sensor lists no interface types, so the features belong to
                // a connection.
                Assert.Empty(sensor.ListSupportedInterfaceTypes());
            }
        }

        [Fact]
        public void G9_ProxyDriverInformation()
        {
            // The assembly is reached only through reflection, and the type is created with its
            // parameterless constructor.
            var assembly = System.Reflection.Assembly.Load("Gnss.Driver");
            var info = (IDriverInformation)Activator.CreateInstance(assembly.GetType("Gnss.Driver.ProxyDriverInformation"));
            // These identity values are fixed constants that the proxy must report unchanged.
            Assert.Equal(new Guid("41628196-9740-423F-9643-2A5902D4A5AD"), info.UniqueId);
            Assert.Equal("C++ Brimeto SP80 Proxy Driver", info.DisplayName);
            Assert.Equal("2019.0.58.18941", info.Version);
            Assert.Equal("GarviRoGNSS", info.LicenseName);
        }
    }
}
