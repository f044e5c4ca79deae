using Brimeto.Ssi.Driver.MockGnss;
using Brimeto.Ssi.DriverCommon.Interfaces.Gnss;
using Brimeto.Ssi.Interfaces.Gnss.ElectronicBubble;

namespace MockGnssAdapters
{
    /// <summary>
    /// Starts in the Calibrated state and then follows the simulator through its events.
    /// </summary>
    internal class ElectronicBubbleAdapter : SsiElectronicBubbleBetaBase
    {
        private readonly MockSensor mockSensor;
        public ElectronicBubbleAdapter(MockSensor sensor) : base(ElectronicBubbleState.Calibrated)
        {
            mockSensor = sensor;
            // Both handlers stay attached for the simulator's lifetime and are never detached
            // here, so the simulator keeps this adapter reachable.
            mockSensor.Simulator.NewTiltValues += OnSimulatorNewTiltValues;
            mockSensor.Simulator.NewElectronicBubbleState += OnSimulatorNewElectronicBubbleState;
        }

        private void OnSimulatorNewTiltValues(object sender, TiltValuesChangedEventArgs e)
        {
            base.OnTiltValuesChanged(e.TiltValues);
        }

        private void OnSimulatorNewElectronicBubbleState(object sender, ElectronicBubbleStateChangedEventArgs e)
        {
            base.OnElectronicBubbleStateChanged(e.ElectronicBubbleState);
        }

        /// <summary>
        /// <para>This method is used to poll the current MMV2 Tilt Values. The returned values will always be the latest available values.</para>
        /// </summary>
        public override TiltValues GetTiltValues()
        {
            mockSensor.ThrowSensorErrors();
            return mockSensor.Simulator.BuildTiltValues();
        }

        /// <summary>
        /// <para>This method is used to start the streaming of MMV2 Tilt Values in a background process.</para>
        /// <para>This method must set the <see cref="Brimeto.Ssi.Interfaces.StreamingState" /> to .Started in order to indicate that the streaming is indeed active</para>
        /// </summary>
        /// <param name="tiltRate">The requested tilt rate for the streaming</param>
        public override void StartStreamingTiltValues(TiltRate tiltRate)
        {
            mockSensor.ThrowSensorErrors();

            // Set to Stopped first, so if EnableTiltStreaming throws the state does not read
            // Started.
            StreamingState = global::Brimeto.Ssi.Interfaces.StreamingState.Stopped;
            mockSensor.Simulator.EnableTiltStreaming();
            // Started is set only after the simulator has accepted the request, which is the
            // signal the base contract asks for.
            StreamingState = global::Brimeto.Ssi.Interfaces.StreamingState.Started;
        }

        /// <summary>
        /// <para>Used to set the calibration age limit, that is the maximum time in minutes that the Tilt Compensator can perform Tilt Compensated Positions without a calibration.</para>
        /// </summary>
        /// <param name="calibrationAgeLimit">Maximum allowed past time after a calibration in minutes</param>
        public override void SetCalibrationAgeLimit(int calibrationAgeLimit)
        {
            // No ThrowSensorErrors call here, so this setter succeeds even while sensor errors are
            // simulated.
            mockSensor.Simulator.SetCalibrationAgeLimit(calibrationAgeLimit);
        }

        /// <summary>
        /// <para>This method is used to retrieve information about the current calibration age</para>
        /// </summary>
        public override CalibrationAgeInformation GetCalibrationAgeInformation()
        {
            mockSensor.ThrowSensorErrors();
            // Pairs the simulator's current system time with the stored value last given to
            // SetCalibrationAgeLimit.
            return new CalibrationAgeInformation(mockSensor.Simulator.GetSystemTime(), mockSensor.Simulator.GetCalibrationAgeLimit());
        }
    }
}
