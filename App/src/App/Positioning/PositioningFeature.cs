using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Brimeto.Ssi.Connection;
using Brimeto.Ssi.Driver.AndroidInternal.Gps.Driver.Android;
using Brimeto.Ssi.DriverCommon.Interfaces.Gnss.Positioning;
using Brimeto.Ssi.Interfaces;
using Brimeto.Ssi.Interfaces.Gnss.Positioning;
using Brimeto.Ssi.Interfaces.Incremental;

namespace App.Positioning {
    /// <summary>
    /// Positioning feature for the built-in receiver. Observations reach the caller only while the
    /// state is Streaming, and the state drops to Stopped when the sensor disconnects.
    /// </summary>
    internal class PositioningFeature : SsiPositioningBase {


        private readonly Sensor _sensor;

        /// <summary>
        ///     constructor which takes a reference to the sensor
        ///     and subscribes to its events
        /// </summary>
        /// <param name="sensor">sensor object which is the manager for all commands on the device port</param>
        public PositioningFeature(Sensor sensor) : base(sensor) {
            _sensor = sensor;
            // Both subscriptions are made here and never removed, so this object stays reachable
            // for as long as the sensor and its implementation are.
            _sensor.Implementation.NewPositioningObservations += NewPositioningObservationsHandler;
            _sensor.ConnectionStateChanged += _sensor_ConnectionStateChanged;
        }

        /// <summary>
        ///     sets the streaming state to stopped when the receiver is disconnected
        /// </summary>
        private void _sensor_ConnectionStateChanged(object sender, ConnectionStateChangedEventArgs e) {
            // Only Disconnected is acted on. Other connection states leave the streaming state as
            // it is, and nothing here restarts streaming on reconnect.
            if (e.ConnectionState == ConnectionState.Disconnected) {
                CurrentStreamingState = StreamingState.Stopped;
            }
        }

        /// <summary>
        ///     handler which streams positioning information out
        ///     to the upper SSI object
        /// </summary>
        /// <param name="sender">object which sent this event</param>
        /// <param name="e">parameters to this event object which will contain the positioning observation</param>
        private void NewPositioningObservationsHandler(object sender, PositioningObservationEventArgs e) {
            // Observations from the sensor implementation are dropped unless streaming has been
            // started, so events raised before StartPositioning or after a disconnect never reach
            // the caller.
            if (CurrentStreamingState == StreamingState.Streaming) {
                OnNewPositioningObservations(sender, e);
            }
        }

        /// <summary>
        ///     returns list of parameter types that a user may send using CreatePositioningParameter
        /// </summary>
        public override IEnumerable<PositioningParameterType> ListSupportedPositioningParameterTypes() {
            // The sequence is empty, so every type passed to CreatePositioningParameter fails the
            // support check below.
            yield break;
        }


        /// <summary>
        ///     This function creates a parameter object for the user to populate in a positioning settings command
        ///     for all parameters supported by this driver look at PositioningParameterType
        /// </summary>
        /// <param name="positioningParameterType">the type of parameter this call will create </param>
        /// <returns>returns a positioning parameter object that contains necessary information specified by the API user</returns>
        public override IPositioningParameter CreatePositioningParameter(
            PositioningParameterType positioningParameterType) {
            // With no supported types this always throws, and the null return after it is never
            // reached.
            if (!IsSupported(positioningParameterType)) {
                throw new ArgumentException("Given positioning parameter type is not supported.",
                    "positioning parameter type");
            }

            return null;
        }

        /// <summary>
        ///     This function takes in the positioning settings,
        ///     starts positioning on the sensor implementation and
        ///     sets the streaming state to streaming
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "Brimeto.Ssi.Interfaces.Gnss.Positioning.PositioningSettings" +
                                                                                        ".NUPStructureParameters",
            Justification =
                "This is to support whatever callers may have created for positioning settings (NUP in this case), which may or may not contain information we care about")]
        public override void StartPositioning(PositioningSettings settings) {
            // Settings must not be null, but nothing else in them is read.
            if (settings == null) {
                throw new ArgumentNullException("Settings");
            }

            // The state is Requested while the sensor implementation starts, and becomes Streaming only
            // if that call returns without throwing.
            CurrentStreamingState = StreamingState.Requested;
            _sensor.Implementation.StartPositioning();
            CurrentStreamingState = StreamingState.Streaming;
        }
    }
}
