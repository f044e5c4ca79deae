using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Ssi.Driver.MockGnss;
using Brimeto.Ssi.DriverCommon.Interfaces.Gnss.Antenna;
using Brimeto.Ssi.Interfaces.Gnss.Antenna;

namespace MockGnssAdapters
{
    /// <summary>
    /// Antenna adapter that serves every call from the mock sensor's simulator instead of a
    /// connected receiver.
    /// </summary>
    internal class AntennaAdapter : SsiAntennaBase
    {
        private readonly MockSensor mockSensor;
        public AntennaAdapter(MockSensor sensor)
        {
            mockSensor = sensor;
        }


        /// <summary>
        /// Retrieves the antenna currently attached to the device
        /// </summary>
        /// <param name="type">
        ///     <para>Distinguishes between the internal and external antenna.</para>
        ///     <para>Depends on the specific Device.</para>
        /// </param>
        /// <returns>
        ///     <para>A class containing the information concerning the antenna.</para>
        ///     <para>If the requested type is not supported an ArgumentException will be thrown</para>
        /// </returns>
        /// <see>Brimeto.Ssi.Interfaces.Gnss.Antenna.AntennaType</see>
        public override IAntenna GetAntenna(AntennaType type)
        {
            if (!this.IsSupported(type))
            {
                throw new ArgumentException("Given antenna type is not supported", nameof(type));
            }

            // Runs after argument validation, so an unsupported type raises ArgumentException even
            // while simulated sensor errors are active.
            this.mockSensor.ThrowSensorErrors();

            // Repeats the check above; it only matters if ThrowSensorErrors returns and the
            // support answer has changed.
            if (!IsSupported(type))
            {
                throw new ArgumentException("Given antenna type is not supported", nameof(type));
            }

            switch (type)
            {
                case AntennaType.Internal:
                    // The internal antenna is read from the simulator's internal values, while the
                    // external one reports the type and serial last set through SetAntenna.
                    return new AntennaInternal(mockSensor.Simulator.GetInternalAntennaType(),
                                                                mockSensor.Simulator.GetInternalAntennaSn(),
                                                                mockSensor.Simulator.GetInternalAntennaHeight(),
                                                                Enum.GetValues(typeof(MeasurementMethod)).Cast<MeasurementMethod>());

                case AntennaType.External:
                    return new AntennaExternal(mockSensor.Simulator.GetAntennaTypeLastSet(),
                                                                mockSensor.Simulator.GetAntennaSnLastSet(),
                                                                mockSensor.Simulator.GetAntennaHeight(),
                                                                Enum.GetValues(typeof(MeasurementMethod)).Cast<MeasurementMethod>());
                default:
                    throw new ArgumentException("Unknown antenna type", nameof(type));
            }
        }

        /// <summary>
        /// Is used to retrieve a list of the antenna types that are supported by the product.
        /// </summary>
        /// <returns>
        /// A list of AntennaTypes that are supported</returns>
        public override IEnumerable<AntennaType> ListSupportedAntennaTypes()
        {
            // Because this is an iterator, sensor errors are thrown only when enumeration starts,
            // not when the method is called.
            this.mockSensor.ThrowSensorErrors();
            yield return AntennaType.Internal;
            yield return AntennaType.External;
        }

        public override void SetAntenna(IAntenna antenna)
        {
            if (antenna == null)
            {
                throw new ArgumentNullException("Antenna");
            }

            this.mockSensor.ThrowSensorErrors();

            // A non-external antenna is never cast, so only the external branch depends on the
            // concrete AntennaExternal type.
            if (antenna.Type == AntennaType.External)
            {
                var specificAntenna = (AntennaExternal)antenna;
                mockSensor.Simulator.SetAntennaInfo(specificAntenna.ID, specificAntenna.SerialNumber);
                // The height of an external antenna is handed to SetExternalAntennaHeight and that
                // of other antennas to SetInternalAntennaHeight, which GetAntenna later reports.
                mockSensor.Simulator.SetExternalAntennaHeight(antenna.HeightConfiguration);
            }
            else
            {
                mockSensor.Simulator.SetInternalAntennaHeight(antenna.HeightConfiguration);
            }
        }
    }
}
