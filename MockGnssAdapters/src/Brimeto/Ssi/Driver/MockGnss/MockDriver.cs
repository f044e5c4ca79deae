using Brimeto.Ssi.Driver.MockBase;

using MockGnssAdapters;

namespace Brimeto.Ssi.Driver.MockGnss
{
    /// <summary>
    /// Example implementation of the Core.Mock driver.
    /// </summary>
    [SensorDriver(typeof(MockDriverInformation))]
    public class MockDriver : MockDriverBase
    {
        /// <summary>
        /// Private constructor; instances are only created by the framework through the
        /// SensorDriver attribute, never by callers.
        /// </summary>
        private MockDriver(IApplicationLicense license)
            : base(license)
        {

        }
        protected override IDriverInformation CreateDriverInformation()
        {
            return new MockDriverInformation();
        }

        /// <summary>
        /// Implements the driver's sensor extraction point.
        /// </summary>
        protected override ISensor CreateSensorInternal()
        {
            // Each sensor gets its own new simulator, so sensors from the same driver share no
            // simulated state.
            return new MockSensor(this, new MockSimulator());
        }
    }
}
