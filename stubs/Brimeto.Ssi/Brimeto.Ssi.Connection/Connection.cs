// Stands in for Brimeto.Ssi.Connection (Brimeto sensor SDK): connection states, settings and parameters.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brimeto.Ssi.Connection
{
    /// <summary>Connection state of a sensor. NotConnected (one driver's spelling) is the same value as Disconnected.</summary>
    public enum ConnectionState
    {
        Disconnected,
        Connecting,
        Connected,
        Disconnecting,
        NotConnected = Disconnected,
    }

    public partial class ConnectionStateChangedEventArgs : EventArgs
    {
        public ConnectionStateChangedEventArgs(ConnectionState connectionState)
        {
            ConnectionState = connectionState;
        }

        public ConnectionState ConnectionState { get; private set; }
    }

    public partial class ConnectionSettings
    {
        public ConnectionSettings(IEnumerable<IConnectionParameter> connectionParameters)
        {
            ConnectionParameters = (connectionParameters ?? Enumerable.Empty<IConnectionParameter>()).ToArray();
        }

        public IEnumerable<IConnectionParameter> ConnectionParameters { get; private set; }
    }

    public partial interface IConnectionParameter
    {
    }

    public partial interface IConnectionParameterAndroidServiceSettings : IConnectionParameter
    {
        /// <summary>The Android Context the driver works with.</summary>
        object Context { get; }
    }

    public enum ConnectionParameterType
    {
        AndroidServiceSettings,
    }

    public enum ConnectionType
    {
        InternalAndroidGnss,
    }

    public enum DisconnectMode
    {
        Default,
    }
}
