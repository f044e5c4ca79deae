using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Brimeto.Ssi.DriverCommon.Interfaces.Gnss.Satellites;
using Brimeto.Ssi.Interfaces;
using Brimeto.Ssi.Interfaces.Gnss.Satellites;
using Brimeto.Ssi.Interfaces.Incremental;
using Brimeto.Ssi.Interfaces.Incremental.GnssSatelliteParameters;

namespace Brimeto.Ssi.Driver.AndroidInternal.Gps.Driver.Android.Features {

    /// <summary>
    /// Satellite feature for the built-in receiver. Only streaming of GPS satellite values is
    /// supported, and masking, enabling and tracking reset all throw.
    /// </summary>
    public class SsiSatellites : SsiSatellitesBase {


        private readonly Sensor _sensor;

        /// <summary>
        ///     constructor which takes a reference to the sensor
        ///     and subscribes to its satellite values
        /// </summary>
        /// <param name="sensor"></param>
        public SsiSatellites(Sensor sensor) {
            _sensor = sensor;
            // This subscription is never removed, so this object lives as long as the read data
            // thread.
            _sensor.Implementation.NewSatelliteValues += SatelliteValuesHandler;
        }

        /// <summary>
        ///     retrieves parameter types that are supported for satellite masking
        /// </summary>
        /// <returns>
        ///     returns a list of parameter types the user may query/create to specify their desired
        ///     satellite masking from us
        /// </returns>
        public override IEnumerable<SatelliteMaskParameterType> ListSupportedSatelliteMaskParameterTypes() {
            //not needed in this project, satellite masking is not supported, so no parameter type is returned
            yield break;
        }


        /// <summary>
        ///     Not supported
        /// </summary>
        /// <returns>
        ///     throws exception
        /// </returns>
        public override ISatelliteMaskParameter CreateSatelliteMaskParameter(
            SatelliteMaskParameterType satelliteMaskParameterType) {
            throw new NotImplementedException("Satellite mask not supported.");
        }

        /// <summary>
        ///     This function gets the current satellite mask.
        /// </summary>
        /// <returns>
        ///     returns an empty satellite mask, since masking is not supported
        /// </returns>
        public override SatelliteMask GetSatelliteMask() {
            //NOT SUPPORTED
            return new SatelliteMask(Enumerable.Empty<ISatelliteMaskParameter>());
        }

        /// <summary>
        ///     Not supported
        /// </summary>
        /// <param name="satelliteMask"></param>
        /// <returns>
        ///     throws ex
        /// </returns>
        public override void SetSatelliteMask(SatelliteMask satelliteMask) {
            throw new NotImplementedException("Satellite mask not supported.");
        }

        /// <summary>
        ///     This function enables streaming on the satellite values.
        ///     It sets the streaming state to Requested, starts the satellite streaming
        ///     of the sensor implementation and then sets the state to Streaming.
        /// </summary>
        public override void StartSatelliteStreaming() {
            // The state is Requested during the start call. If the call throws, the state stays
            // Requested and updates are still withheld.
            CurrentStreamingState = StreamingState.Requested;
            _sensor.Implementation.StartSatelliteStreaming();
            CurrentStreamingState = StreamingState.Streaming;
        }

        /// <summary>
        ///     sets state back to stopped
        /// </summary>
        public override void StopSatelliteStreaming() {
            // The state is StopRequested during the stop call, which blocks updates at once
            // because the handler checks for Streaming only.
            CurrentStreamingState = StreamingState.StopRequested;
            _sensor.Implementation.StopSatelliteStreaming();
            CurrentStreamingState = StreamingState.Stopped;
        }

        /// <summary>
        ///     function that is meant to turn on and off a sat's tracking status
        ///     but has not been implemented in this product
        /// </summary>
        /// <returns>
        ///     throws NotImplementedException
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public override void SetSatelliteEnabled(ISatellite satellite, bool enabled) {
            throw new NotImplementedException("Enable/Disable of Satellites is not supported.");
        }

        /// <summary>
        ///     This handler receives the satellite information extracted by the sensor implementation.
        ///     It checks if the current streaming state is streaming only then it sends this information
        ///     along to the top level application
        /// </summary>
        /// <param name="sender">the object that sent this event</param>
        /// <param name="e">parameters received from the sensor implementation</param>
        /// <returns>nothing explicitly</returns>
        private void SatelliteValuesHandler(object sender, SatelliteUpdateEventArgs e) {
            // Updates outside the Streaming state are discarded and not queued.
            if (CurrentStreamingState == StreamingState.Streaming) {
                OnSatellitesUpdate(e.SatelliteContainer);
            }
        }

        /// <summary>
        /// GPS is the only satellite type reported as supported.
        /// </summary>
        public override IEnumerable<SatelliteType> ListSupportedSatelliteTypes() {
            yield return SatelliteType.Gps;
        }

        /// <summary>
        ///     Not supported
        /// </summary>
        public override void ResetSatelliteTracking() {
            //no setting or reseting of tracked satellites in this product

            throw new OperationNotSupportedException("ResetSatelliteTracking is not supported");
        }
    }
}
