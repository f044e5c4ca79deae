/*
 * Mocks an RTX quick-start driver over a simulated sensor. A handler on the simulator's
 * positioning events keeps the latest coordinates. The initialization calls only check their input
 * and raise any sensor errors, then demand the Initializable state, and otherwise do nothing.
 */
using Brimeto.Ssi.DriverCommon.Interfaces.Gnss;
using System;
using Brimeto.Ssi;
using Brimeto.Ssi.Driver.MockGnss;
using Brimeto.Ssi.Interfaces.Gnss;
using Brimeto.Ssi.Interfaces.Gnss.Positioning;
using Brimeto.Ssi.Interfaces.Gnss.RtxQuickStart;

namespace MockGnssAdapters
{
    internal class RtxQuickStartDriver : SsiRtxQuickStartBetaBase
    {
        readonly MockSensor _sensor;
        Coordinates _coordinates;

        public RtxQuickStartDriver(MockSensor sensor)
        {
            _sensor = sensor;
            // Events without a coordinate observation leave the cached value as it is, so it holds
            // the last coordinates seen.
            _sensor.Simulator.NewPositioningObservations += (o, e) =>
            {
                if (e.GetObservations().HasObservation<ICoordinateObservation>(ObservationType.Coordinate))
                {
                    _coordinates = e.GetObservations()
                        .GetObservation<ICoordinateObservation>(ObservationType.Coordinate).Coordinates;
                }
            };


            // Holds the origin until the first coordinate observation arrives.
            _coordinates = new Coordinates(0, 0,0);
        }

        public override void InitRtxReferencePosition(Coordinates coordinates)
        {
            if(coordinates is null)
                throw new ArgumentNullException("Coordinates");
            // Sensor errors are raised before the state check, so they win over
            // NotSupportedModeException.
            _sensor.ThrowSensorErrors();

            if (CurrentState != RtxInitializationState.Initializable)
                throw new NotSupportedModeException("RTX reference position is not initializable");
        }

        public override void CompleteInitialization()
        {
            _sensor.ThrowSensorErrors();

            if (CurrentState != RtxInitializationState.Initializable)
                throw new NotSupportedModeException("RTX reference position initialization is not completable.");
        }

        public override void CancelInitRtxReferencePosition()
        {
            // There is no state check here, so only sensor errors can make cancelling fail.
            _sensor.ThrowSensorErrors();
        }
    }
}
