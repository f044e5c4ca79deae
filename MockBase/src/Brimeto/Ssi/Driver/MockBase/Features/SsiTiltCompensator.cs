/*
 * Mock tilt compensator that keeps its enabled state in a local flag, which starts false. The
 * getter and both methods first call the sensor's ThrowSensorErrors, so a sensor error blocks
 * reads and changes alike.
 */
using Brimeto.Ssi.DriverCommon.Interfaces.Tilt;

namespace Brimeto.Ssi.Driver.MockBase.Features
{
    /// <summary>
    /// Class representing a mock implementation of the tilt compensator feature.
    /// </summary>
    public class SsiTiltCompensator : SsiTiltCompensatorBase
    {
        private readonly MockSensorBase sensor;
        private bool isCompensatorEnabled;

        public SsiTiltCompensator(MockSensorBase sensor)
        {
            this.sensor = sensor;
            this.isCompensatorEnabled = false;
        }

        /// <inheritdoc />
        public override bool IsCompensatorEnabled
        {
            get
            {
                this.sensor.ThrowSensorErrors();
                // The value comes only from this flag, never from the simulator.
                return this.isCompensatorEnabled;
            }
        }

        /// <inheritdoc />
        public override void EnableCompensator()
        {
            this.sensor.ThrowSensorErrors();
            this.isCompensatorEnabled = true;
        }

        /// <inheritdoc />
        public override void DisableCompensator()
        {
            this.sensor.ThrowSensorErrors();
            this.isCompensatorEnabled = false;
        }
    }
}
