// Stands in for Brimeto.Ssi.DriverCommon.Interfaces.SensorProperties (Brimeto sensor SDK): base class of the properties feature.
using System.Collections.Generic;
using System.Linq;
using Brimeto.Ssi.Interfaces.SensorProperties;

namespace Brimeto.Ssi.DriverCommon.Interfaces.SensorProperties
{
    public abstract partial class SsiSensorPropertiesBase : ISsiInterface
    {
        public InterfaceType InterfaceType { get { return InterfaceType.SensorProperties; } }

        protected abstract IEnumerable<ISensorProperty> Properties { get; }

        /// <summary>The sensor's properties, read now.</summary>
        public IEnumerable<ISensorProperty> GetProperties()
        {
            return Properties.ToArray();
        }
    }
}
