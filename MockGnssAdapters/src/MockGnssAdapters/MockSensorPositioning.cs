/*
 * Adapts a simulated sensor to the positioning interface. Simulator observations are passed on
 * only while the streaming state is Streaming. A disconnect forces the state to Stopped, which
 * halts forwarding. Start and stop check the sensor for errors first, then step through Starting
 * or Stopping around the simulator call. The motion-state parameter is the only one listed.
 */
using System;
using System.Collections.Generic;
using Brimeto.Ssi.Connection;
using Brimeto.Ssi.Driver.MockGnss;
using Brimeto.Ssi.DriverCommon.Interfaces.Gnss.Positioning;
using Brimeto.Ssi.Interfaces;
using Brimeto.Ssi.Interfaces.Gnss.Positioning;

namespace MockGnssAdapters
{
    internal class MockSensorPositioning : SsiPositioningBase
    {
        private readonly MockSensor mockGnssSensor;

        public MockSensorPositioning(MockSensor sensor) : base(sensor)
        {
            mockGnssSensor = sensor;
            // Because this handler is attached here, a disconnect resets the state even if
            // StopPositioning is never called.
            sensor.ConnectionStateChanged += SensorConnectionStateChanged;
            mockGnssSensor.Simulator.NewPositioningObservations += SimulatorOnNewPositioningObservations;
        }

        private void SensorConnectionStateChanged(object sender, ConnectionStateChangedEventArgs e)
        {
            if (e.ConnectionState == ConnectionState.Disconnected)
            {
                CurrentStreamingState = StreamingState.Stopped;
            }
        }

        private void SimulatorOnNewPositioningObservations(object sender, PositioningObservationEventArgs e)
        {
            // Observations that arrive during Starting, Stopping or Stopped are dropped, not
            // queued.
            if (CurrentStreamingState != StreamingState.Streaming)
            {
                return;
            }

            OnNewPositioningObservations(sender, e);
        }
        
        public override IEnumerable<PositioningParameterType> ListSupportedPositioningParameterTypes()
        {

                yield return PositioningParameterType.PositioningParameterMotionState;
            
        }

        /// <inheritdoc />
        public override IPositioningParameter CreatePositioningParameter(
            PositioningParameterType positioningParameterType)
        {
            if (!IsSupported(positioningParameterType))
            {
                throw new ArgumentException("Given positioning parameter type is not supported.",
                    "positioning parameter type");
            }

            switch (positioningParameterType)
            {

                case PositioningParameterType.PositioningParameterMotionState:
                    // A newly created motion-state parameter starts as Static.
                    return new PositioningParameterMotionState(MotionState.Static);
            }

            return null;
        }

        /// <inheritdoc />
        public override void StartPositioning(PositioningSettings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("Settings");
            }

            // If this throws, the state is left unchanged and the simulator is not started.
            mockGnssSensor.ThrowSensorErrors();

            CurrentStreamingState = StreamingState.Starting;

            mockGnssSensor.Simulator.StartPositioning();

            // Streaming is set only after the simulator call returns, so an exception there leaves
            // the state at Starting.
            CurrentStreamingState = StreamingState.Streaming;
        }

        /// <inheritdoc />
        public override void StopPositioning()
        {
            // A sensor error here leaves both the state and the simulator as they were.
            mockGnssSensor.ThrowSensorErrors();

            CurrentStreamingState = StreamingState.Stopping;

            mockGnssSensor.Simulator.StopPositioning();

            CurrentStreamingState = StreamingState.Stopped;
        }
    }
}
