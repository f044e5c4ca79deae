/*
 * Relays tilt from the sensor's simulator through a handler subscribed in the constructor. Tilt
 * values are passed on only while streaming is started. A state-changed event is raised whenever
 * the tilt state differs from the last one seen, whether streaming is on or not. GetTilt reads the
 * simulator directly.
 */
using System.Collections.Generic;
using Brimeto.Ssi.DriverCommon.Interfaces.Tilt;
using Brimeto.Ssi.Interfaces;
using Brimeto.Ssi.Interfaces.Sensor;
using Brimeto.Ssi.Interfaces.Tilt;

namespace Brimeto.Ssi.Driver.MockBase.Features
{
    /// <summary>
    /// Class representing a mock implementation of the <see cref="ISsiTilt"/> feature.
    /// </summary>
    public class SsiTilt : SsiTiltBase
    {
        private readonly MockSensorBase sensor;
        private bool isStreamingTiltValuesStarted;
        /// <summary>
        /// Starts at the enum default, so the first event raises a state change only if its state
        /// differs from that default.
        /// </summary>
        private TiltState previousTiltState;

        public SsiTilt(MockSensorBase sensor)
        {
            this.sensor = sensor;
            this.sensor.Simulator.TiltChanged += this.OnMockTiltChanged;
            this.isStreamingTiltValuesStarted = false;
        }

        /// <inheritdoc />
        public override IEnumerable<TiltState> ListSupportedTiltStates()
        {
            yield return TiltState.Enabled;
            yield return TiltState.Disabled;
        }

        /// <inheritdoc />
        public override LevelTilt GetTilt()
        {
            this.sensor.ThrowSensorErrors();
            return this.sensor.Simulator.GetTilt();
        }

        /// <inheritdoc />
        public override void StartStreamingTiltValues()
        {
            this.sensor.ThrowSensorErrors();
            // The flag gates forwarding in OnMockTiltChanged; StreamingState is only the reported
            // status.
            this.isStreamingTiltValuesStarted = true;
            StreamingState = StreamingState.Streaming;
        }

        /// <inheritdoc />
        public override void StopStreamingTiltValues()
        {
            // Throw sensor errors if any
            this.sensor.ThrowSensorErrors();

            // Stopping and Stopped are set back to back, with only the flag change between them.
            StreamingState = StreamingState.Stopping;

            this.isStreamingTiltValuesStarted = false;

            StreamingState = StreamingState.Stopped;
        }

        private void OnMockTiltChanged(object sender, TiltChangedEventArgs e)
        {
            if (this.isStreamingTiltValuesStarted)
            {
                OnTiltChanged(e);
            }

            if (this.previousTiltState != e.Tilt.State)
            {
                this.OnTiltStateChanged(new TiltStateChangedEventArgs(e.Tilt.State));
                // Updated after the event is raised, so a handler of that event that reads this
                // field still sees the old state.
                this.previousTiltState = e.Tilt.State;
            }
        }
    }
}
