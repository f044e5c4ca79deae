// Stands in for Brimeto.Ssi.Interfaces.Gnss.Antenna (Brimeto sensor SDK): antennas and their heights.
using System.Collections.Generic;
using System.Linq;

namespace Brimeto.Ssi.Interfaces.Gnss.Antenna
{
    public enum AntennaType
    {
        Internal,
        External,
    }

    public enum MeasurementMethod
    {
        Vertical,
        Slant,
    }

    /// <summary>Antenna height (metres) and the offset to add to it.</summary>
    public partial class AntennaHeightConfiguration
    {
        public AntennaHeightConfiguration(double height, double offset)
        {
            Height = height;
            Offset = offset;
        }

        public double Height { get; private set; }

        public double Offset { get; private set; }
    }

    public partial interface IAntenna
    {
        AntennaType Type { get; }
        AntennaHeightConfiguration HeightConfiguration { get; }
    }

    public partial class AntennaInternal : IAntenna
    {
        public AntennaInternal(int id, string serialNumber, AntennaHeightConfiguration heightConfiguration, IEnumerable<MeasurementMethod> measurementMethods)
        {
            ID = id;
            SerialNumber = serialNumber;
            HeightConfiguration = heightConfiguration;
            MeasurementMethods = measurementMethods.ToArray();
        }

        public AntennaType Type { get { return AntennaType.Internal; } }
        public int ID { get; private set; }
        public string SerialNumber { get; private set; }
        public AntennaHeightConfiguration HeightConfiguration { get; private set; }
        public IEnumerable<MeasurementMethod> MeasurementMethods { get; private set; }
    }

    public partial class AntennaExternal : IAntenna
    {
        public AntennaExternal(int id, string serialNumber, AntennaHeightConfiguration heightConfiguration, IEnumerable<MeasurementMethod> measurementMethods)
        {
            ID = id;
            SerialNumber = serialNumber;
            HeightConfiguration = heightConfiguration;
            MeasurementMethods = measurementMethods.ToArray();
        }

        public AntennaType Type { get { return AntennaType.External; } }
        public int ID { get; private set; }
        public string SerialNumber { get; private set; }
        public AntennaHeightConfiguration HeightConfiguration { get; private set; }
        public IEnumerable<MeasurementMethod> MeasurementMethods { get; private set; }
    }
}
