// Stands in for Brimeto.Ssi.DriverCommon.Interfaces.Gnss.Antenna (Brimeto sensor SDK): base class of the antenna feature.
using System.Collections.Generic;
using System.Linq;
using Brimeto.Ssi.Interfaces.Gnss.Antenna;

namespace Brimeto.Ssi.DriverCommon.Interfaces.Gnss.Antenna
{
    public abstract partial class SsiAntennaBase : ISsiInterface
    {
        public InterfaceType InterfaceType { get { return InterfaceType.Antenna; } }

        public abstract IAntenna GetAntenna(AntennaType type);

        public abstract IEnumerable<AntennaType> ListSupportedAntennaTypes();

        public abstract void SetAntenna(IAntenna antenna);

        public bool IsSupported(AntennaType type)
        {
            return ListSupportedAntennaTypes().Contains(type);
        }
    }
}
