// Stands in for Brimeto.Ssi.DriverCommon.Interfaces.Gnss.NMEA (Brimeto sensor SDK): base class of the NMEA output feature.
using System.Collections.Generic;
using Brimeto.Ssi.Interfaces.Gnss.NMEAOutput;

namespace Brimeto.Ssi.DriverCommon.Interfaces.Gnss.NMEA
{
    public abstract partial class SsiNmeaOutputBetaBase : ISsiInterface
    {
        public InterfaceType InterfaceType { get { return InterfaceType.NmeaOutput; } }

        public abstract void ConfigureNmeaOutput(INmeaOutputSettings outputSettings);

        public abstract INmeaOutputSettings CreateNmeaOutputSettings(NmeaDevicePort nmeaDevicePort);

        public abstract IEnumerable<NmeaDevicePort> ListSupportedNmeaDevicePort();
    }
}
