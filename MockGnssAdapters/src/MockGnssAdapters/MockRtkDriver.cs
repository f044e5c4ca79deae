using System;
using Brimeto.Ssi.Interfaces.Gnss.Rtk;
using Brimeto.Ssi.DriverCommon.Interfaces.Gnss.Rtk;
using Brimeto.Ssi.Interfaces;
using System.Collections.Generic;
using Brimeto.Ssi.Driver.MockGnss;
using Brimeto.Ssi.Interfaces.Gnss;

namespace MockGnssAdapters
{
    /// <summary>
    /// This class handles the survey and data support for the GNSS Mock driver.
    /// </summary>
    /// <inheritdoc />
    internal class MockRtkDriver : SsiRtkBase
    {
        /// <summary>
        /// The mock sensor instance.
        /// </summary>
        private readonly MockSensor _mockSensor;

        /// <summary>
        /// The last survey settings used for survey.
        /// </summary>
        private SurveySettings m_ActiveSurveySettings;

        /// <summary>
        /// Starts at (0, 0, 0) so correction sources created before the first coordinate
        /// observation still get a position.
        /// </summary>
        private Brimeto.Ssi.Interfaces.Gnss.Coordinates m_LastSeenPosition = new Brimeto.Ssi.Interfaces.Gnss.Coordinates(0, 0, 0);

        /// <summary>
        /// Initializes a new instance of the <see cref="MockRtkDriver" /> class.
        /// </summary>
        /// <param name="sensor">The parent sensor.</param>
        public MockRtkDriver(MockSensor sensor)
        {
            _mockSensor = sensor;

            // Register to coordinate callbacks hooked to simulator
            _mockSensor.Simulator.NewPositioningObservations += ProcessPositioningObservations;

            // Register to reference station callback hooked to simulator
            _mockSensor.Simulator.NewReferenceStationUpdate += (sender, e) => OnReferenceStationUpdate(sender, e);
        }

        /// <summary>
        /// Only observations that carry a coordinate update the stored position; others leave the
        /// previous value in place.
        /// </summary>
        private void ProcessPositioningObservations(object sender, Brimeto.Ssi.Interfaces.Gnss.Positioning.PositioningObservationEventArgs e)
        {
            if (e.GetObservations().HasObservation<Brimeto.Ssi.Interfaces.Gnss.Positioning.ICoordinateObservation>(Brimeto.Ssi.Interfaces.Gnss.Positioning.ObservationType.Coordinate))
            {
                m_LastSeenPosition = e.GetObservations().GetObservation<Brimeto.Ssi.Interfaces.Gnss.Positioning.ICoordinateObservation>(Brimeto.Ssi.Interfaces.Gnss.Positioning.ObservationType.Coordinate).Coordinates;
            }
        }

        /// <summary>
        /// List the settings of the survey that currently in progress or available.
        /// </summary>
        /// <returns>
        /// The survey settings. In most case there is only one survey at a time.
        /// </returns>
        public override SurveySettings SurveySettings
        {
            // Null until the first StartSurvey succeeds; CancelStartSurvey does not clear it.
            get { return m_ActiveSurveySettings; }
        }

        /// <summary>
        /// List link parameter types, supported by a sensor.
        /// </summary>
        /// <returns>
        /// List link parameter types, supported by a sensor.
        /// </returns>
        public override IEnumerable<LinkParameterType> ListSupportedLinkParameterTypes()
        {
            // Because this is an iterator, sensor errors are raised only when the caller starts
            // enumerating, not when the method is called.
            _mockSensor.ThrowSensorErrors();

            yield return LinkParameterType.BluetoothModem;
            yield return LinkParameterType.ControllerInternet;
            yield return LinkParameterType.ControllerModem;
            yield return LinkParameterType.RadioWithExternalController;
            yield return LinkParameterType.InternetOverGsm;
            yield return LinkParameterType.InternetOverWiFi;
            yield return LinkParameterType.RadioWithActiveSensor;
            yield return LinkParameterType.RTXSatellite;
        }

        /// <summary>
        /// List correction data sources types supported by a specified link parameter type.
        /// </summary>
        /// <param name="linkParameterType">The link parameter type to be checked.</param>
        /// <returns>
        /// The list of correction data source types supported by given link parameter type.
        /// </returns>
        public override IEnumerable<CorrectionDataSourceType> ListSupportedCorrectionDataSourceTypes(LinkParameterType linkParameterType)
        {
            switch (linkParameterType)
            {
                case LinkParameterType.RadioWithActiveSensor:
                    yield return CorrectionDataSourceType.RadioRover;
                    break;

                case LinkParameterType.RadioWithExternalController:
                    yield return CorrectionDataSourceType.RadioRover;
                    break;

                case LinkParameterType.RTXSatellite:
                    yield return CorrectionDataSourceType.RTXViaSatellite;
                    yield return CorrectionDataSourceType.RTXViaIp;
                    yield return CorrectionDataSourceType.PPPService;
                    break;

                // Every link type without its own case, including the internet and modem links,
                // offers the full NTRIP, GSM and radio set.
                default:
                    yield return CorrectionDataSourceType.Ntrip;
                    yield return CorrectionDataSourceType.NtripWithVRSPosition;
                    yield return CorrectionDataSourceType.GsmInternal;
                    yield return CorrectionDataSourceType.GsmModem;
                    yield return CorrectionDataSourceType.RadioRover;
                    yield return CorrectionDataSourceType.Radio;
                    break;
            }
        }

        /// <summary>
        /// List RTK feature types supported by a specified correction data source type.
        /// </summary>
        /// <param name="correctionDataSourceType">The correction data source type to be checked.</param>
        /// <returns>
        /// The list of RTK feature types supported by given correction data source type.
        /// </returns>
        public override IEnumerable<RtkFeatureType> ListSupportedRtkFeatureTypes(CorrectionDataSourceType correctionDataSourceType)
        {
            // Any source type without a case, such as Radio, RTX or PPPService, yields an empty
            // sequence rather than throwing.
            switch (correctionDataSourceType)
            {
                case CorrectionDataSourceType.Ntrip:
                case CorrectionDataSourceType.GsmInternal:
                case CorrectionDataSourceType.GsmModem:
                case CorrectionDataSourceType.RadioRover:
                case CorrectionDataSourceType.NtripWithVRSPosition:
                // DirectIp has features here, but CreateCorrectionDataSource has no case for it
                // and throws for that type.
                case CorrectionDataSourceType.DirectIp:
                    yield return RtkFeatureType.XFill;
                    yield return RtkFeatureType.PPP;
                    yield return RtkFeatureType.UserIdentification;
                    break;
            }
        }

        /// <summary>
        /// Create a link parameter instance for a specified link parameter type.
        /// </summary>
        /// <param name="linkParameterType">The link parameter type to be checked.</param>
        /// <returns>
        /// A link parameter instance for given link parameter type.
        /// </returns>
        public override ILinkParameter CreateLinkParameter(LinkParameterType linkParameterType)
        {
            // The check runs before the switch, so a type that the switch knows but the list does
            // not offer is rejected with the "not supported" message.
            if (!IsSupported(linkParameterType))
            {
                throw new ArgumentException("Given link parameter type is not supported.", "link parameter type");
            }

            switch (linkParameterType)
            {
                case LinkParameterType.InternetOverGsm:
                    return new LinkParameterInternalInternetSettings();
                case LinkParameterType.ControllerInternet:
                    // The controller internet settings get an empty action as their callback.
                    return new LinkParameterControllerInternetSettings(() => { });
                case LinkParameterType.InternetOverWiFi:
                    return new LinkParameterInternalModemSettings();
                case LinkParameterType.ControllerModem:
                    return new LinkParameterControllerModemSettings();
                case LinkParameterType.BluetoothModem:
                    // Each call to the callback builds a new list holding one sample device.
                    return new LinkParameterBluetoothModemSettings(() => GetTestBluetooth());
                case LinkParameterType.RadioWithExternalController:
                    // The serial port parameters are ignored; the result is always the single
                    // channel 1.
                    return new LinkParameterExternalRadioSettings(GetTestExternalRadio);
                case LinkParameterType.RadioWithActiveSensor:
                    return new LinkParameterInternalRadioSettings(() => GetTestRadio());
                // BluetoothWithActiveSensor is not yielded by ListSupportedLinkParameterTypes, so
                // the support check above rejects it before this case is reached.
                case LinkParameterType.BluetoothWithActiveSensor:
                    return new LinkParameterInternalBluetoothSettings();
                case LinkParameterType.RTXSatellite:
                    return new LinkParameterRTXSatelliteSettings();
                default:
                    throw new ArgumentException("Invalid link parameter type.", "link parameter type");
            }
        }

        private IEnumerable<IBluetoothDevice> GetTestBluetooth()
        {
            IList<IBluetoothDevice> RetVal = new List<IBluetoothDevice>();

            var Id = "0815";
            var Name = "BrimetoMockMobilePhone";
            RetVal.Add(new BluetoothDevice(Id, Name));

            return RetVal;
        }

        /// <summary>
        /// Returns one selected sample channel, channel 2 at strength 99.99, for the active-sensor
        /// radio.
        /// </summary>
        private IList<IRadioChannel> GetTestRadio()
        {
            IList<IRadioChannel> RetVal = new List<IRadioChannel>();

            bool IsSelected = true;
            int Channel = 2;
            double Strength = 99.99;
            RetVal.Add(new RadioChannel(Channel, Strength, IsSelected));

            return RetVal;
        }

        private IEnumerable<IRadioChannel> GetTestExternalRadio(int port, int baudRate, int dataBits, int stopBits, Brimeto.Ssi.Interfaces.Parity parity)
        {
            IList<IRadioChannel> RetVal = new List<IRadioChannel>();

            bool IsSelected = true;
            int Channel = 1;
            double Strength = 99.99;
            RetVal.Add(new RadioChannel(Channel, Strength, IsSelected));

            return RetVal;
        }

        /// <summary>
        /// Create RTK feature for a specified RTK feature type.
        /// </summary>
        /// <param name="rtkFeatureType">The RTK feature type to be checked.</param>
        /// <returns>
        /// A RTK feature for given RTK feature type.
        /// </returns>
        public override IRtkFeature CreateRtkFeature(RtkFeatureType rtkFeatureType)
        {
            switch (rtkFeatureType)
            {
                case RtkFeatureType.XFill:
                    return new RtkFeatureXFill();
                case RtkFeatureType.PPP:
                    return new RtkFeaturePPP();
                case RtkFeatureType.UserIdentification:
                    return new RtkFeatureUserIdentification();
                default:
                    throw new ArgumentException("The given RTK feature type is not supported.", "Rtk feature type");
            }
        }

        /// <summary>
        /// Start survey
        /// </summary>
        /// <param name="settings">Basic survey settings.</param>
        /// <exception cref="System.ArgumentException">Settings cannot be null.</exception>
        public override void StartSurvey(SurveySettings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("Settings");
            }

            // As an ordinary method, sensor errors are checked before any state changes, so a
            // failing sensor leaves SurveyState and the active settings as they were.
            _mockSensor.ThrowSensorErrors();

            CorrectionDataSourceNTRIPSettings ntripSettings = settings.CorrectionDataSource as CorrectionDataSourceNTRIPSettings;

            SurveyState = SurveyState.Initializing;

            if (ntripSettings != null)
            {
                if (string.IsNullOrEmpty(ntripSettings.MountPoint))
                {
                    // A missing mount point is filled by offering one mock source-table row; the
                    // first and seventh fields name "MockBase" and the format field reads "RTCM
                    // 3.2".
                    ntripSettings.RequestMountPoint(() => new string[1][] { new string[19] { "MockBase", string.Empty, string.Empty, string.Empty, "RTCM 3.2", string.Empty, "MockBase", string.Empty, "N", "N", "0", "None", string.Empty, "IGS08", string.Empty, "2013.0", string.Empty, "0", string.Empty } });
                }
            }

            // CorrectionDataSource is dereferenced here without a check, so settings without a
            // correction data source fail after SurveyState has already become Initializing.
            _mockSensor.Simulator.BeginReferenceStation(settings.CorrectionDataSource.Type.ToString());

            SurveyState = SurveyState.Initialized;
            // The settings are stored only after the simulator has begun the reference station, so
            // SurveySettings keeps the previous survey if that call throws.
            m_ActiveSurveySettings = settings;
        }

        /// <summary>
        /// Cancel starting a survey that was requested earlier by calling <see cref="StartSurvey" />.
        /// </summary>
        /// <exception cref="Brimeto.Ssi.OperationCanceledException">Start survey was canceled.</exception>
        public override void CancelStartSurvey()
        {
            _mockSensor.ThrowSensorErrors();

            // Canceling is set before the simulator cancels the reference station and Stopped after, so
            // observers see the transition in that order. A reference station that already streams
            // is stopped.
            SurveyState = SurveyState.Canceling;
            _mockSensor.Simulator.CancelReferenceStation();
            _mockSensor.Simulator.StopReferenceStation();
            SurveyState = SurveyState.Stopped;
            // This always throws, even after a successful cancel; callers see the end state
            // Stopped together with OperationCanceledException.
            throw new Brimeto.Ssi.OperationCanceledException("Start survey was canceled.");
        }

        /// <summary>
        /// Disconnect connection to a correction data source that was connected by <see cref="StartSurvey" />.
        /// </summary>
        /// <param name="linkParameterType">The link parameter type.</param>
        public override void DisconnectCorrectionSource(LinkParameterType linkParameterType)
        {
        }

        /// <summary>
        /// Create a correction data source instance for a specified type.
        /// </summary>
        /// <param name="correctionDataSourceType">The type of the correction data source to be created.</param>
        /// <returns>
        /// A correction data source instance.
        /// </returns>
        public override ICorrectionDataSource CreateCorrectionDataSource(CorrectionDataSourceType correctionDataSourceType)
        {
            switch (correctionDataSourceType)
            {
                case CorrectionDataSourceType.Ntrip:
                    return new CorrectionDataSourceNTRIPSettings(SupportedCorrectionDataFormats());
                case CorrectionDataSourceType.NtripWithVRSPosition:
                    // The VRS source is seeded with the last coordinate seen from the simulator,
                    // which is (0, 0, 0) until a coordinate observation arrives.
                    return new CorrectionDataSourceNTRIPWithVRSPositionSettings(SupportedCorrectionDataFormats(), m_LastSeenPosition);
                case CorrectionDataSourceType.GsmInternal:
                    return new CorrectionDataSourceGSMInternalSettings(SupportedCorrectionDataFormats());
                case CorrectionDataSourceType.GsmModem:
                    return new CorrectionDataSourceGSMSettings(SupportedCorrectionDataFormats());
                case CorrectionDataSourceType.RadioRover:
                    return new CorrectionDataSourceRadioRoverSettings(CorrectionDataFormatsForRadioRover());
                case CorrectionDataSourceType.Radio:
                    // The base radio takes the last seen position as its coordinates and shares
                    // the rover's format list.
                    return new CorrectionDataSourceRadioBaseSettings(CorrectionDataFormatsForRadioRover()) { Coordinates = m_LastSeenPosition };
                case CorrectionDataSourceType.RTXViaSatellite:
                    return new CorrectionDataSourceRtxViaSatelliteSettings();
                case CorrectionDataSourceType.RTXViaIp:
                    return new CorrectionDataSourceRtxViaIpSettings();
                case CorrectionDataSourceType.PPPService:
                    return new CorrectionDataSourcePPPServiceSettings();
                default:
                    throw new ArgumentException("Invalid correction data source type", "Correction data source type");
            }
        }

        /// <summary>
        /// NTRIP and GSM sources offer RTCM 2.3, 2.4 and 3.3 only.
        /// </summary>
        private IEnumerable<CorrectionDataFormat> SupportedCorrectionDataFormats()
        {
            yield return CorrectionDataFormat.RTCM23;
            yield return CorrectionDataFormat.RTCM24;
            yield return CorrectionDataFormat.RTCM33;
        }

        /// <summary>
        /// Radio sources offer RTCM 3.0 to 3.2 and the CMR family, not the RTCM 2.x formats.
        /// </summary>
        private IEnumerable<CorrectionDataFormat> CorrectionDataFormatsForRadioRover()
        {
            yield return CorrectionDataFormat.RTCM30;
            yield return CorrectionDataFormat.RTCM31;
            yield return CorrectionDataFormat.RTCM32;
            yield return CorrectionDataFormat.CMR;
            yield return CorrectionDataFormat.CMRplus;
            yield return CorrectionDataFormat.CMRx;
        }
    }
}
