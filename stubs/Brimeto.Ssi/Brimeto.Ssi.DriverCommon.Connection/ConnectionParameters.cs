// Stands in for Brimeto.Ssi.DriverCommon.Connection (Brimeto sensor SDK): the connection parameters a driver creates.
using Brimeto.Ssi.Connection;

namespace Brimeto.Ssi.DriverCommon.Connection
{
    public partial class ConnectionParameterAndroidServiceSettings : IConnectionParameterAndroidServiceSettings
    {
        /// <summary>The Android Context, set by the caller before connecting.</summary>
        public object Context { get; set; }
    }
}
