using System;
using System.Collections.Generic;
using Brimeto.Ssi.Driver.MockBase;
using Brimeto.Ssi.Driver.MockGnss;
using Brimeto.Ssi.DriverCommon.Interfaces.Gnss.NMEA;
using Brimeto.Ssi.Interfaces.Gnss.NMEAOutput;

namespace MockGnssAdapters
{
    /// <summary>
    /// NMEA output adapter that validates its input and simulates timing, but keeps no port
    /// configuration.
    /// </summary>
    internal class NmeaOutputAdapter : SsiNmeaOutputBetaBase
    {
        private readonly MockSensor mockSensor;
        public NmeaOutputAdapter(MockSensor sensor)
        {
            mockSensor = sensor;
        }

        /// <summary>
        /// Configures the NMEA output.
        /// </summary>
        /// <param name="outputSettings">The settings to configure the NMEA output. </param>
        public override void ConfigureNmeaOutput(INmeaOutputSettings outputSettings)
        {
            if (outputSettings == null)
            {
                throw new ArgumentNullException(nameof(outputSettings));
            }

            this.mockSensor.ThrowSensorErrors();
            // The settings are not stored; the fixed 200 delay only imitates the time a receiver
            // needs to apply them.
            MockSimulatorBase.WaitTimeOut(200);
        }

        /// <summary>
        /// Factory method for creating new NMEA output settings.
        /// </summary>
        /// <param name="nmeaDevicePort">The device port to read the settings for</param>
        /// <returns>A new INmeaOutputSettings</returns>
        public override INmeaOutputSettings CreateNmeaOutputSettings(NmeaDevicePort nmeaDevicePort)
        {
            // A null check against NmeaDevicePort, which only has an effect if that type is a
            // reference type.
            if (nmeaDevicePort == null)
            {
                throw new ArgumentNullException(nameof(nmeaDevicePort));
            }

            this.mockSensor.ThrowSensorErrors();
            // The settings are built from the port alone and do not read any configuration from
            // the simulator.
            return new OutputSettings(nmeaDevicePort);
        }

        /// <summary>
        /// List the supported devices ports on the device for the NMEA output
        /// </summary>
        /// <returns>An IEnumerable of NmeaDevicePort that are supported</returns>
        public override IEnumerable<NmeaDevicePort> ListSupportedNmeaDevicePort()
        {
            // Deferred iterator: sensor errors surface when the caller first enumerates, not at
            // the call itself.
            this.mockSensor.ThrowSensorErrors();
            // Fixed list of three Bluetooth and two serial ports, always returned in this order.
            yield return NmeaDevicePort.BluetoothOne;
            yield return NmeaDevicePort.BluetoothTwo;
            yield return NmeaDevicePort.BluetoothThree;
            yield return NmeaDevicePort.SerialOne;
            yield return NmeaDevicePort.SerialTwo;
        }
    }
}
