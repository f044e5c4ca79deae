using System.Collections.Generic;
using Brimeto.Ssi.Connection;
using Brimeto.Ssi.Driver.MockBase.Features;
using Brimeto.Ssi.DriverCommon;

namespace Brimeto.Ssi.Driver.MockBase
{
    /// <summary>
    /// Base of the mock sensors: a simulated sensor that needs no link, driven by its simulator. Its features are
    /// built on each connection; by default all the generic mock features.
    /// </summary>
    public abstract class MockSensorBase : SensorBase
    {
        protected MockSensorBase(MockDriverBase driver, MockSimulatorBase simulator)
        {
            Driver = driver;
            Simulator = simulator;
        }

        public MockDriverBase Driver { get; private set; }

        public MockSimulatorBase Simulator { get; private set; }

        /// <summary>
        /// Throws when the sensor cannot take a command: not connected, or (unless ignoreBusy) still busy with a
        /// movement after the simulator's wait.
        /// </summary>
        public void ThrowSensorErrors(bool ignoreBusy = false)
        {
            if (ConnectionState != ConnectionState.Connected)
                throw new NotConnectedException();
            if (!ignoreBusy)
                Simulator.WaitOnNoLongerBusy();
        }

        protected override IEnumerable<ISsiInterface> CreateInterfaces()
        {
            yield return new SsiServo(this);
            yield return new SsiJoystick(this);
            yield return new SsiTilt(this);
            yield return new SsiTiltCompensator(this);
            yield return new SsiTemperature(this);
            yield return new SsiPressure(this);
            yield return new SsiPpmCorrectionParameter(this);
            yield return new SsiPower(this);
            yield return new SsiSensorProperties(this);
        }

        protected override void Dispose(bool disposing)
        {
            // Ends the simulator's timer thread.
            if (disposing)
                Simulator.Dispose();
        }
    }
}
