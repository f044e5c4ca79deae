using Brimeto.Ssi.Interfaces.Gnss.NMEAOutput;

namespace MockGnssAdapters
{
    /// <summary>
    /// NMEA output settings of one device port.
    /// </summary>
    internal class OutputSettings : INmeaOutputSettings
    {
        public OutputSettings(NmeaDevicePort port)
        {
            Port = port;
        }

        public NmeaDevicePort Port { get; private set; }
    }
}
