/*
 * Exercises the mock GNSS driver the way a host does. It finds the driver's information type
 * through the SensorDriver attribute, connects a MockSensor with ConnectMock, then fetches
 * interfaces and starts and stops streams. Record attaches a lock-guarded handler that keeps every
 * positioning container or satellite array, and the tests poll those lists with WaitFor and Count
 * while events arrive off the test thread. Several tests cast to MockSensor to change the
 * simulator timer and get ticks sooner. The tests cover positioning, satellite masks, antennas,
 * option codes, RTK surveys and their cancellation, the electronic bubble, power sources and
 * sensor properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Brimeto.Ssi;
using Brimeto.Ssi.Connection;
using Brimeto.Ssi.Driver.MockGnss;
using Brimeto.Ssi.DriverCommon.Interfaces.Gnss;
using Brimeto.Ssi.DriverCommon.Interfaces.Gnss.Antenna;
using Brimeto.Ssi.DriverCommon.Interfaces.Gnss.NMEA;
using Brimeto.Ssi.DriverCommon.Interfaces.Gnss.Positioning;
using Brimeto.Ssi.DriverCommon.Interfaces.Gnss.Rtk;
using Brimeto.Ssi.DriverCommon.Interfaces.Gnss.Satellites;
using Brimeto.Ssi.DriverCommon.Interfaces.Power;
using Brimeto.Ssi.DriverCommon.Interfaces.SensorProperties;
using Brimeto.Ssi.Interfaces;
using Brimeto.Ssi.Interfaces.Gnss;
using Brimeto.Ssi.Interfaces.Gnss.Antenna;
using Brimeto.Ssi.Interfaces.Gnss.ElectronicBubble;
using Brimeto.Ssi.Interfaces.Gnss.NMEAOutput;
using Brimeto.Ssi.Interfaces.Gnss.Positioning;
using Brimeto.Ssi.Interfaces.Gnss.Rtk;
using Brimeto.Ssi.Interfaces.Gnss.Satellites;
using Brimeto.Ssi.Interfaces.Power;
using Xunit;
using static ObsaNex.Tests.Drivers.SsiHostHelper;

namespace ObsaNex.Tests.Drivers
{
    /// <summary>The mock GNSS driver (MockGnssAdapters on MockBase), driven as the SDK host drives it.</summary>
    public class MockGnssTests
    {
        /// <summary>
        /// Must be called before StartPositioning, otherwise the earliest containers are missed;
        /// the list is locked because the handler adds while the test thread reads.
        /// </summary>
        static List<ObservationContainer> Record(SsiPositioningBase positioning)
        {
            var list = new List<ObservationContainer>();
            positioning.NewPositioningObservations += (s, e) => { lock (list) list.Add(e.GetObservations()); };
            return list;
        }

        /// <summary>
        /// ToArray copies each update's satellites, so a later update cannot change an array
        /// already stored, though the satellite objects inside are still shared.
        /// </summary>
        static List<ISatellite[]> Record(SsiSatellitesBase satellites)
        {
            var list = new List<ISatellite[]>();
            satellites.SatellitesUpdate += (s, e) => { lock (list) list.Add(e.SatelliteContainer.Satellites.ToArray()); };
            return list;
        }

        /// <summary>
        /// Latitude and Longitude are in radians, as the degree conversions in the tests show.
        /// </summary>
        static Coordinates Position(ObservationContainer o)
        {
            return o.GetObservation<ICoordinateObservation>(ObservationType.Coordinate).Coordinates;
        }

        [Fact]
        public void G1_MockDriverConnectsAndStreamsPositionsUntilStopped()
        {
            var driverType = typeof(MockDriver);
            // Reads the information type from the attribute on the driver class, as a host does
            // before creating a driver, and then checks that the created driver reports the same
            // UniqueId.
            var infoType = driverType.GetCustomAttribute<SensorDriverAttribute>().DriverInformationType;
            var info = (IDriverInformation)Activator.CreateInstance(infoType);
            Assert.Equal(new Guid("12326F74-615E-444f-B900-ACCBE3F4EF98"), info.UniqueId);
            Assert.Equal("BrimetoMockGnss", info.LicenseName);
            Assert.Equal(info.UniqueId, CreateDriver(driverType).DriverInformation.UniqueId);

            using (var sensor = ConnectMock())
            {
                // A mock connection exposes eleven interfaces.
                Assert.Equal(11, sensor.ListSupportedInterfaceTypes().Count());
                var positioning = sensor.GetInterface<SsiPositioningBase>();
                var motion = (PositioningParameterMotionState)positioning.CreatePositioningParameter(PositioningParameterType.PositioningParameterMotionState);
                // A freshly created motion-state parameter defaults to Static.
                Assert.Equal(MotionState.Static, motion.MotionState);

                var observations = Record(positioning);
                positioning.StartPositioning(new PositioningSettings());
                // The state reads Streaming as soon as StartPositioning returns.
                Assert.Equal(StreamingState.Streaming, positioning.CurrentStreamingState);
                Assert.True(WaitFor(() => Count(observations) >= 2, 3000));
                positioning.StopPositioning();
                int stopped = Count(observations);
                Thread.Sleep(1100);
                // No container may arrive in the 1100 ms after StopPositioning.
                Assert.Equal(stopped, Count(observations));

                var first = observations[0];
                // Without corrections the mock reports Autonomous, with horizontal precision
                // between 0.5 and 2.5 and PDOP between 0.05 and 0.5.
                Assert.Equal(SolutionType.Autonomous, first.GetObservation<SolutionTypeObservation>(ObservationType.SolutionType).SolutionType);
                var precision = first.GetObservation<PrecisionObservation>(ObservationType.Precision);
                Assert.InRange(precision.Horizontal, 0.5, 2.5);
                Assert.InRange(first.GetObservation<DilutionOfPrecisionObservation>(ObservationType.DilutionOfPrecision).Pdop, 0.05, 0.5);
                Assert.True(first.GetObservation<SatellitesObservation>(ObservationType.Satellites).NumberOfSatellites > 0);
                // Successive fixes must move, but by less than 0.0007 radians of latitude, which
                // is about 0.04 degrees.
                Assert.NotEqual(Position(observations[0]).Latitude, Position(observations[1]).Latitude);
                Assert.InRange(Position(observations[1]).Latitude - Position(observations[0]).Latitude, -0.0007, 0.0007);
            }
        }

        [Fact]
        public void DisconnectStopsStreamingAndANewConnectionStreamsOnlyOnceStarted()
        {
            using (var sensor = ConnectMock())
            {
                var positioning = sensor.GetInterface<SsiPositioningBase>();
                var satellites = sensor.GetInterface<SsiSatellitesBase>();
                var observations = Record(positioning);
                positioning.StartPositioning(new PositioningSettings());
                satellites.StartSatelliteStreaming();
                Assert.True(WaitFor(() => Count(observations) >= 1, 2000));

                sensor.Disconnect();
                // Disconnect stops both streams, even though nothing called StopPositioning or
                // StopSatelliteStreaming.
                Assert.Equal(StreamingState.Stopped, positioning.CurrentStreamingState);
                Assert.Equal(StreamingState.Stopped, satellites.CurrentStreamingState);
                // Both the sensor and the interface object kept from before throw
                // NotConnectedException once disconnected.
                Assert.Throws<NotConnectedException>(() => sensor.GetInterface<SsiPositioningBase>());
                Assert.Throws<NotConnectedException>(() => positioning.StartPositioning(new PositioningSettings()));
                int atDisconnect = Count(observations);

                // The simulator still runs; the new connection's feature hands nothing on before it is started.
                sensor.Connect(new ConnectionSettings(new IConnectionParameter[0]));
                // The new connection hands out its own positioning interface; during 1100 ms it
                // delivers nothing because it was never started, and the old recorder stays at its
                // count.
                var again = Record(sensor.GetInterface<SsiPositioningBase>());
                Thread.Sleep(1100);
                Assert.Equal(0, Count(again));
                Assert.Equal(atDisconnect, Count(observations));
            }
        }

        [Fact]
        public void G2_SatellitesStreamWithSystemMaskAndDisabledSatellite()
        {
            using (var sensor = ConnectMock())
            {
                var satellites = sensor.GetInterface<SsiSatellitesBase>();
                ((MockSensor)sensor).Simulator.SetInstrumentTimer(20);
                var mask = satellites.GetSatelliteMask();
                // The default mask has a minimum elevation of 10 degrees, with GPS tracked.
                Assert.Equal(10, mask.Parameters.OfType<ISatelliteMaskParameterMinElevation>().Single().MinElevation);
                Assert.True(mask.Parameters.OfType<ISatelliteMaskParameterTrackGPS>().Single().TrackGPS);

                var gps = (SatelliteMaskParameterTrackGPS)satellites.CreateSatelliteMaskParameter(SatelliteMaskParameterType.TrackGPS);
                var beiDou = (SatelliteMaskParameterTrackBeiDou)satellites.CreateSatelliteMaskParameter(SatelliteMaskParameterType.TrackBeiDou);
                gps.TrackGPS = false;
                beiDou.TrackBeiDou = false;
                // Only the GPS and BeiDou switches are passed, yet the mask read back still has
                // Glonass on, so SetSatelliteMask changes just the parameters it is given.
                satellites.SetSatelliteMask(new SatelliteMask(new ISatelliteMaskParameter[] { gps, beiDou }));
                mask = satellites.GetSatelliteMask();
                Assert.False(mask.Parameters.OfType<ISatelliteMaskParameterTrackGPS>().Single().TrackGPS);
                Assert.False(mask.Parameters.OfType<ISatelliteMaskParameterTrackBeiDou>().Single().TrackBeiDou);
                Assert.True(mask.Parameters.OfType<ISatelliteMaskParameterTrackGlonass>().Single().TrackGlonass);

                var updates = Record(satellites);
                satellites.StartSatelliteStreaming();
                Assert.True(WaitFor(() => Count(updates) >= 1, 3500));
                var list = updates[0];
                // With GPS off no GPS satellite is listed, and every elevation lies between the
                // 10-degree mask (about 0.1745 rad) and the zenith, π/2.
                Assert.DoesNotContain(list, s => s.SatelliteType == SatelliteType.GPS);
                Assert.All(list, s => Assert.InRange(s.Elevation, 10 * Math.PI / 180, Math.PI / 2));

                // Disabled satellites are flagged every 20th tick (one of them may leave the sky meanwhile).
                foreach (var satellite in list)
                    satellites.SetSatelliteEnabled(satellite, false);
                // The check reads Enabled on objects inside the already stored array, so the flag
                // changes on those same objects; Length − 1 allows for one satellite leaving the
                // sky before it is flagged.
                Assert.True(WaitFor(() => list.Count(s => !s.Enabled) >= list.Length - 1, 3000));
                satellites.StopSatelliteStreaming();
                // After StopSatelliteStreaming the state reads NotStreaming, while after
                // Disconnect it reads Stopped.
                Assert.Equal(StreamingState.NotStreaming, satellites.CurrentStreamingState);
            }
        }

        [Fact]
        public void ElevationMaskDropsLowSatellitesAndKeepsTheSystemSwitches()
        {
            using (var sensor = ConnectMock())
            {
                var satellites = sensor.GetInterface<SsiSatellitesBase>();
                ((MockSensor)sensor).Simulator.SetInstrumentTimer(20);
                var elevation = (SatelliteMaskParameterMinElevation)satellites.CreateSatelliteMaskParameter(SatelliteMaskParameterType.MinElevation);
                // A minimum elevation of 90 degrees admits only a satellite exactly at the zenith.
                elevation.MinElevation = 90;
                satellites.SetSatelliteMask(new SatelliteMask(new ISatelliteMaskParameter[] { elevation }));
                var mask = satellites.GetSatelliteMask();
                Assert.Equal(90, mask.Parameters.OfType<ISatelliteMaskParameterMinElevation>().Single().MinElevation);
                // The mask passed held only the elevation, so QZSS tracking keeps its default of
                // on.
                Assert.True(mask.Parameters.OfType<ISatelliteMaskParameterTrackQZSS>().Single().TrackQZSS);

                var updates = Record(satellites);
                satellites.StartSatelliteStreaming();
                Assert.True(WaitFor(() => Count(updates) >= 1, 3500));
                // Updates still arrive while every satellite is masked out; the first one is an
                // empty list.
                Assert.Empty(updates[0]);
            }
        }

        [Fact]
        public void G3_AntennaOptionCodeRtxAndNmea()
        {
            using (var sensor = ConnectMock())
            {
                var antenna = sensor.GetInterface<SsiAntennaBase>();
                var methods = Enum.GetValues(typeof(MeasurementMethod)).Cast<MeasurementMethod>();
                // Every MeasurementMethod value is allowed; the ten-character serial number is
                // expected back as its last eight characters.
                antenna.SetAntenna(new AntennaExternal(12, "ABCDEFGHIJ", new AntennaHeightConfiguration(1.5, 0), methods));
                var external = (AntennaExternal)antenna.GetAntenna(AntennaType.External);
                Assert.Equal(12, external.ID);
                Assert.Equal("CDEFGHIJ", external.SerialNumber);
                Assert.Equal(1.5, external.HeightConfiguration.Height);
                // The internal antenna is reported on its own, with ID 90 and zero height, and the
                // external SetAntenna leaves it unchanged.
                var inside = (AntennaInternal)antenna.GetAntenna(AntennaType.Internal);
                Assert.Equal(90, inside.ID);
                Assert.Equal(0, inside.HeightConfiguration.Height);

                var positioning = sensor.GetInterface<SsiPositioningBase>();
                var observations = Record(positioning);
                // Installed before positioning starts, the initpos code sets the simulated start
                // to latitude 47.1, longitude 8.5 and height 400; the first fix matches to one
                // decimal in degrees and within a metre.
                sensor.GetInterface<SsiOptionCodeBase>().InstallOptionCode("initpos:47.1,8.5,400;");
                positioning.StartPositioning(new PositioningSettings());
                Assert.True(WaitFor(() => Count(observations) >= 1, 2000));
                var position = Position(observations[0]);
                Assert.Equal(47.1, position.Latitude * 180 / Math.PI, 1);
                Assert.Equal(8.5, position.Longitude * 180 / Math.PI, 1);
                Assert.InRange(position.Height, 399, 401);

                var rtx = sensor.GetInterface<SsiRtxQuickStartBetaBase>();
                Assert.Throws<ArgumentNullException>(() => rtx.InitRtxReferencePosition(null));
                // The reference position passed here is the fix just received, in radians as the
                // interface returns it.
                rtx.InitRtxReferencePosition(position);
                rtx.CompleteInitialization();

                var nmea = sensor.GetInterface<SsiNmeaOutputBetaBase>();
                // Five NMEA device ports are listed.
                Assert.Equal(5, nmea.ListSupportedNmeaDevicePort().Count());
                nmea.ConfigureNmeaOutput(nmea.CreateNmeaOutputSettings(NmeaDevicePort.SerialTwo));
                Assert.Throws<ArgumentNullException>(() => nmea.ConfigureNmeaOutput(null));
            }
        }

        [Fact]
        public void OptionCodesOtherThanInitposAndTheUnlockCodeAreRefused()
        {
            using (var sensor = ConnectMock())
            {
                var options = sensor.GetInterface<SsiOptionCodeBase>();
                // The test name calls this code the unlock code, and it installs without error.
                options.InstallOptionCode("{696C365F-3536-4538-A802-65AA0AF180CA}");
                // An initpos code with only two values is refused with an SsiException whose
                // ErrorCode is 1508.
                Assert.Equal(1508, Assert.Throws<SsiException>(() => options.InstallOptionCode("initpos:47.1,8.5;")).ErrorCode);
                Assert.Throws<ArgumentException>(() => options.InstallOptionCode(""));
                sensor.Disconnect();
                // After Disconnect, the interface object kept from before throws
                // NotConnectedException even for a well-formed code.
                Assert.Throws<NotConnectedException>(() => options.InstallOptionCode("initpos:1,2,3;"));
            }
        }

        [Fact]
        public void G4_RtkSurveyWithNtripGivesReferenceStationAndPrecisePositions()
        {
            using (var sensor = ConnectMock())
            {
                var rtk = sensor.GetInterface<SsiRtkBase>();
                // The mock's RTK capabilities are fixed: eight link types, three sources for RTX
                // satellite links, three features for NTRIP and none for Radio.
                Assert.Equal(8, rtk.ListSupportedLinkParameterTypes().Count());
                Assert.Equal(new[] { CorrectionDataSourceType.RTXViaSatellite, CorrectionDataSourceType.RTXViaIp, CorrectionDataSourceType.PPPService },
                    rtk.ListSupportedCorrectionDataSourceTypes(LinkParameterType.RTXSatellite));
                Assert.Equal(3, rtk.ListSupportedRtkFeatureTypes(CorrectionDataSourceType.Ntrip).Count());
                Assert.Empty(rtk.ListSupportedRtkFeatureTypes(CorrectionDataSourceType.Radio));
                var bluetooth = (LinkParameterBluetoothModemSettings)rtk.CreateLinkParameter(LinkParameterType.BluetoothModem);
                // The Bluetooth modem parameter lists exactly one device.
                Assert.Equal("0815", bluetooth.ListDevices().Single().Id);
                // BluetoothWithActiveSensor is not among the parameters this driver can create.
                Assert.Throws<ArgumentException>(() => rtk.CreateLinkParameter(LinkParameterType.BluetoothWithActiveSensor));
                Assert.Contains(CorrectionDataFormat.CMRx,
                    ((CorrectionDataSourceSettings)rtk.CreateCorrectionDataSource(CorrectionDataSourceType.RadioRover)).CorrectionDataFormats);

                var stations = new List<ReferenceStation>();
                rtk.ReferenceStationUpdate += (s, e) => { lock (stations) stations.Add(e.ReferenceStation); };
                var positioning = sensor.GetInterface<SsiPositioningBase>();
                var observations = Record(positioning);
                // Positioning is started before the survey, so the fixes before and after
                // corrections can be compared.
                positioning.StartPositioning(new PositioningSettings());

                var ntrip = (CorrectionDataSourceNTRIPSettings)rtk.CreateCorrectionDataSource(CorrectionDataSourceType.Ntrip);
                rtk.StartSurvey(new SurveySettings(ntrip));
                // StartSurvey fills MountPoint into the very settings object passed in and keeps
                // that same object as the survey's correction source.
                Assert.Equal("MockBase", ntrip.MountPoint);
                Assert.Equal(SurveyState.Initialized, rtk.SurveyState);
                Assert.Same(ntrip, rtk.SurveySettings.CorrectionDataSource);
                int before = Count(observations);
                // Waits for a station update and at least two fixes beyond the count at survey
                // start, so the last fix comes after corrections arrived.
                Assert.True(WaitFor(() => Count(stations) >= 1 && Count(observations) > before + 1, 3000));
                Assert.Equal("Ntrip", stations[0].Name);
                var last = Last(observations);
                // With NTRIP corrections the solution type becomes GlonassE and horizontal
                // precision tightens to 0.05–0.1, against 0.5–2.5 without corrections.
                Assert.Equal(SolutionType.GlonassE, last.GetObservation<SolutionTypeObservation>(ObservationType.SolutionType).SolutionType);
                Assert.InRange(last.GetObservation<PrecisionObservation>(ObservationType.Precision).Horizontal, 0.05, 0.1);
            }
        }

        [Fact]
        public void SurveyIsInitializingWhileStartingAndACancelStopsIt()
        {
            using (var sensor = ConnectMock())
            {
                var rtk = sensor.GetInterface<SsiRtkBase>();
                // StartSurvey with a radio rover source blocks while initializing, so it runs on a
                // task and the test cancels it from its own thread.
                var start = Task.Run(() => rtk.StartSurvey(new SurveySettings(rtk.CreateCorrectionDataSource(CorrectionDataSourceType.RadioRover))));
                Assert.True(WaitFor(() => rtk.SurveyState == SurveyState.Initializing, 1000));
                Thread.Sleep(200);
                // CancelStartSurvey itself throws the SDK's OperationCanceledException, and the
                // blocked StartSurvey ends with the same exception type, which Task.Wait wraps in
                // an AggregateException.
                Assert.Throws<Brimeto.Ssi.OperationCanceledException>(() => rtk.CancelStartSurvey());
                var error = Assert.Throws<AggregateException>(() => start.Wait(3000));
                Assert.IsType<Brimeto.Ssi.OperationCanceledException>(error.InnerException);
                // After the cancel the state is Stopped and SurveySettings is cleared to null.
                Assert.Equal(SurveyState.Stopped, rtk.SurveyState);
                Assert.Null(rtk.SurveySettings);
            }
        }

        [Fact]
        public void G4_ACancelOnceTheStationStreamsStopsItsUpdatesAndRtkFixes_AndALaterStartCanBeCancelled()
        {
            using (var sensor = ConnectMock())
            {
                var rtk = sensor.GetInterface<SsiRtkBase>();
                var stations = new List<ReferenceStation>();
                rtk.ReferenceStationUpdate += (s, e) => { lock (stations) stations.Add(e.ReferenceStation); };
                var positioning = sensor.GetInterface<SsiPositioningBase>();
                var observations = Record(positioning);
                positioning.StartPositioning(new PositioningSettings());
                rtk.StartSurvey(new SurveySettings(rtk.CreateCorrectionDataSource(CorrectionDataSourceType.Ntrip)));
                Assert.True(WaitFor(() => Count(stations) >= 1, 3000));

                // Even after the station has started streaming, the cancel still throws, and it
                // still stops the survey at once.
                Assert.Throws<Brimeto.Ssi.OperationCanceledException>(() => rtk.CancelStartSurvey());
                Assert.Equal(SurveyState.Stopped, rtk.SurveyState);
                int updates = Count(stations), fixes = Count(observations);
                // At least two more fixes arrive with no further station update, and the fixes
                // fall back to Autonomous.
                Assert.True(WaitFor(() => Count(observations) > fixes + 1, 3000));
                Assert.Equal(updates, Count(stations));
                Assert.Equal(SolutionType.Autonomous, Last(observations).GetObservation<SolutionTypeObservation>(ObservationType.SolutionType).SolutionType);

                // A survey started after an earlier cancel can itself be cancelled while it is
                // Initializing.
                var start = Task.Run(() => rtk.StartSurvey(new SurveySettings(rtk.CreateCorrectionDataSource(CorrectionDataSourceType.RadioRover))));
                Assert.True(WaitFor(() => rtk.SurveyState == SurveyState.Initializing, 1000));
                Assert.Throws<Brimeto.Ssi.OperationCanceledException>(() => rtk.CancelStartSurvey());
                var error = Assert.Throws<AggregateException>(() => start.Wait(3000));
                Assert.IsType<Brimeto.Ssi.OperationCanceledException>(error.InnerException);
            }
        }

        [Fact]
        public void G5_ElectronicBubbleTiltValuesAndCalibrationAge()
        {
            using (var sensor = ConnectMock())
            {
                var bubble = sensor.GetInterface<SsiElectronicBubbleBetaBase>();
                // The bubble starts Calibrated, with an X tilt between 0 and 1.
                Assert.Equal(ElectronicBubbleState.Calibrated, bubble.ElectronicBubbleState);
                Assert.InRange(bubble.GetTiltValues().X, 0, 1);
                var values = new List<TiltValues>();
                bubble.TiltValuesChanged += (s, e) => { lock (values) values.Add(e.TiltValues); };
                bubble.StartStreamingTiltValues(TiltRate.Default);
                // The bubble's state reads Started, where the positioning stream reads Streaming.
                Assert.Equal(StreamingState.Started, bubble.StreamingState);
                Assert.True(WaitFor(() => Count(values) >= 2, 2000));
                bubble.SetCalibrationAgeLimit(30);
                Assert.Equal(30, bubble.GetCalibrationAgeInformation().CalibrationAgeLimit);
            }
        }

        [Fact]
        public void G6_PowerCyclesBatteryAThenBThenChargerAndPropertiesAreReported()
        {
            using (var sensor = ConnectMock())
            {
                // Property values are compared in order, so the order GetProperties returns is
                // part of what is expected.
                var properties = sensor.GetInterface<SsiSensorPropertiesBase>().GetProperties().Select(p => p.Value);
                Assert.Equal(new[] { "001", "0815", "4711", "Mock" }, properties);

                var power = sensor.GetInterface<SsiPowerBase>();
                var events = new List<string>();
                power.CurrentPowerSourceChanged += (s, e) =>
                {
                    var battery = e.PowerSource as InternalBattery;
                    // Each event becomes one string: the source name, plus the level and state for
                    // an internal battery, such as "Internal A 19 RemainingWorkTimeLimited".
                    lock (events) events.Add(e.PowerSource.Name + (battery == null ? "" : " " + battery.Level + " " + battery.BatteryState));
                };
                Assert.Equal("Internal A", power.CurrentPowerSource.Name);
                ((MockSensor)sensor).Simulator.SetInstrumentTimer(1);
                // With the timer at 1 the power cycle runs fast; the wait ends once an Internal A
                // entry appears after the first Charger, which means one full cycle of A, then B,
                // then the charger, then A again.
                Assert.True(WaitFor(() => { lock (events) return events.SkipWhile(e => e != "Charger").Any(e => e.StartsWith("Internal A")); }, 15000));
                ((MockSensor)sensor).Simulator.SetInstrumentTimer(500);

                string[] seen;
                // The events are copied under the lock, so the assertions read a fixed snapshot
                // while the handler may still be adding.
                lock (events) seen = events.ToArray();
                // On its way down battery A reports RemainingWorkTimeLimited at level 19 and
                // BatteryEmpty at level 4.
                Assert.Contains("Internal A 19 RemainingWorkTimeLimited", seen);
                Assert.Contains("Internal A 4 BatteryEmpty", seen);
                // When A reaches 0, the very next event switches to a full battery B.
                int a0 = Array.IndexOf(seen, "Internal A 0 BatteryEmpty");
                Assert.Equal("Internal B 100 RemainingWorkTimeEnough", seen[a0 + 1]);
                // The first Charger event comes right after B reaches 0.
                int charger = Array.IndexOf(seen, "Charger");
                Assert.Equal("Internal B 0 BatteryEmpty", seen[charger - 1]);
                // The first Internal A entry after the charger is back at 100 with
                // RemainingWorkTimeEnough, and the copy must hold exactly 100 Charger entries from
                // the first one on.
                Assert.Equal("Internal A 100 RemainingWorkTimeEnough", seen.Skip(charger).First(e => e.StartsWith("Internal A")));
                Assert.Equal(100, seen.Skip(charger).Count(e => e == "Charger"));
            }
        }
    }
}
