/*
 * A mock GNSS sensor that holds the simulator it was built with in both the base class and its own
 * Simulator property, resets that simulator after every completed connection, and exposes eleven
 * interface adapters.
 */
using System.Collections.Generic;

using Brimeto.Ssi.Driver.MockBase;
using Brimeto.Ssi.Driver.MockBase.Features;
using Brimeto.Ssi.Driver.MockGnss.Features;

using MockGnssAdapters;

namespace Brimeto.Ssi.Driver.MockGnss
{
    /// <summary>
    /// MockSensor for GNSS implementation
    /// </summary>
    public class MockSensor : MockSensorBase
    {
        private MockSimulator _simulator;
        /// <summary>
        /// MockSensor
        /// </summary>
        internal MockSensor(MockDriverBase driver, MockSimulator gnsssimulator) : base(driver, gnsssimulator)
        {
            Simulator = gnsssimulator;
        }

        protected override void OnConnected()
        {
            // Base connection handling runs first; only then is the simulator reset, so each new
            // connection starts from a freshly reset simulator.
            base.OnConnected();

            Simulator.Reset();
        }

        /// <summary>
        /// CreateInterfaces
        /// </summary>
        /// <remarks>by default driver returns all interfaces that are 
        /// applicable for all features.
        /// However array of interfaces can be overridden.
        /// </remarks>
        protected override IEnumerable<ISsiInterface> CreateInterfaces()
        {
            // Being an iterator, each enumeration creates new adapter objects; all except
            // SsiSubscriptions are handed this sensor.
            yield return new SsiSensorProperties(this);
            yield return new SsiPower(this);
            yield return new OptionCodeAdapter(this);
            yield return new AntennaAdapter(this);
            yield return new RtxQuickStartDriver(this);
            yield return new MockSensorPositioning(this);
            yield return new ElectronicBubbleAdapter(this);
            yield return new MockRtkDriver(this);
            yield return new MockSatellites(this);
            yield return new NmeaOutputAdapter(this);
            yield return new SsiSubscriptions();
        }

        /// <summary>
        /// Assigned only in the constructor, so it is the same simulator instance passed to the
        /// base class.
        /// </summary>
        public MockSimulator Simulator
        {
            get => _simulator;
            private set => _simulator = value;
        }
    }
}
