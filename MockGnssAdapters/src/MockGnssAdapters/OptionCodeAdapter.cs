using System;
using Brimeto.Ssi.Driver.MockGnss;
using Brimeto.Ssi.DriverCommon.Interfaces.Gnss;

namespace MockGnssAdapters
{
    /// <summary>
    /// Method for handling option code on the mock sensor
    /// </summary>
    internal class OptionCodeAdapter: SsiOptionCodeBase
    {
        private readonly MockSensor mockSensor;

        /// <summary>
        /// The constructor to be used for this class
        /// </summary>
        /// <param name="sensor">A reference to the MockInstance that the class reside inside</param>
        public OptionCodeAdapter(MockSensor sensor)
        {
            mockSensor = sensor;
        }

        /// <summary>
        /// This function takes in a string and does its best to use that to install an option code on the current
        /// connected device.
        /// </summary>
        public override void InstallOptionCode(string code)
        {
            // Null and empty codes are rejected before simulated sensor errors, so invalid
            // arguments always produce argument exceptions.
            if (code == null)
            {
                throw new ArgumentNullException("Code");
            }

            // Whitespace-only codes pass this check and reach the simulator unchanged.
            if (code == string.Empty)
            {
                throw new ArgumentException("Parameter must not be an empty string.", "Code");
            }

            this.mockSensor.ThrowSensorErrors();
            // The code is passed to the simulator unchanged, with no format validation here.
            mockSensor.Simulator.ApplyOption(code);
        }
    }
}
