// Stands in for Brimeto.Ssi.DriverCommon (Brimeto sensor SDK): the base classes of drivers and sensors.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Brimeto.Ssi.Connection;

namespace Brimeto.Ssi.DriverCommon
{
    /// <summary>Base of a driver: holds the application licence and creates the driver's information and sensors.</summary>
    public abstract partial class DriverBase
    {
        private IDriverInformation driverInformation;

        protected DriverBase(IApplicationLicense license)
        {
            License = license;
        }

        public IApplicationLicense License { get; private set; }

        public IDriverInformation DriverInformation
        {
            get { return driverInformation ?? (driverInformation = CreateDriverInformation()); }
        }

        /// <summary>What the SDK's driver manager does: creates a driver through its private constructor with the licence.</summary>
        public static DriverBase Create(Type driverType, IApplicationLicense license)
        {
            return (DriverBase)Activator.CreateInstance(driverType, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public,
                null, new object[] { license }, null);
        }

        public ISensor CreateSensor()
        {
            return CreateSensorInternal();
        }

        protected abstract IDriverInformation CreateDriverInformation();

        protected abstract ISensor CreateSensorInternal();
    }

    /// <summary>Debug output of a sensor.</summary>
    public partial class Logger
    {
    }

    /// <summary>
    /// Base of a sensor. It keeps the connection state and raises ConnectionStateChanged on each change; entering
    /// Connected calls OnConnected, which builds the features (CreateInterfaces), entering Disconnecting calls
    /// OnDisconnecting, which drops them. GetInterface answers from the features while connected.
    /// </summary>
    public abstract partial class SensorBase : ISensor
    {
        private ConnectionState connectionState = ConnectionState.Disconnected;
        private ISsiInterface[] features = new ISsiInterface[0];

        public event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;

        public ConnectionState ConnectionState
        {
            get { return connectionState; }
            protected set
            {
                if (connectionState == value)
                    return;
                connectionState = value;
                if (value == ConnectionState.Connected)
                    OnConnected();
                else if (value == ConnectionState.Disconnecting)
                    OnDisconnecting();
                ConnectionStateChanged?.Invoke(this, new ConnectionStateChangedEventArgs(value));
            }
        }

        public ConnectionSettings ConnectionSettings { get; protected set; }

        protected virtual Logger Logger { get { return null; } }

        protected virtual void OnConnected()
        {
            features = CreateInterfaces().ToArray();
        }

        protected virtual void OnDisconnecting()
        {
            features = new ISsiInterface[0];
        }

        /// <summary>The features of the sensor, built on each connection.</summary>
        protected virtual IEnumerable<ISsiInterface> CreateInterfaces()
        {
            yield break;
        }

        public virtual T GetInterface<T>() where T : ISsiInterface
        {
            if (ConnectionState != ConnectionState.Connected)
                throw new NotConnectedException();
            return features.OfType<T>().FirstOrDefault();
        }

        public virtual IEnumerable<InterfaceType> ListSupportedInterfaceTypes()
        {
            return features.Select(f => f.InterfaceType).ToArray();
        }

        public virtual IConnectionParameter CreateConnectionParameter(ConnectionParameterType connectionParameterType)
        {
            throw new ArgumentException("Unsupported connection parameter type.", nameof(connectionParameterType));
        }

        public virtual IEnumerable<ConnectionType> ListSupportedConnectionTypes()
        {
            return Enumerable.Empty<ConnectionType>();
        }

        public virtual IEnumerable<ConnectionParameterType> ListSupportedConnectionParameterTypes(ConnectionType connectionType)
        {
            return Enumerable.Empty<ConnectionParameterType>();
        }

        public virtual IEnumerable<DisconnectMode> ListSupportedDisconnectModes()
        {
            return new[] { default(DisconnectMode) };
        }

        /// <summary>Connects a sensor that needs no link (a simulated one): Connecting, then Connected.</summary>
        public virtual void Connect(ConnectionSettings connectionSettings)
        {
            if (connectionSettings == null)
                throw new ArgumentNullException(nameof(connectionSettings));
            if (ConnectionState == ConnectionState.Connected)
                throw new AlreadyConnectedException("Already connected.");
            ConnectionState = ConnectionState.Connecting;
            ConnectionSettings = connectionSettings;
            ConnectionState = ConnectionState.Connected;
        }

        public virtual void CancelConnect()
        {
        }

        public virtual void Disconnect(DisconnectMode disconnectMode)
        {
            Disconnect();
        }

        public virtual void Disconnect()
        {
            if (ConnectionState == ConnectionState.Disconnected)
                return;
            ConnectionState = ConnectionState.Disconnecting;
            ConnectionState = ConnectionState.Disconnected;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
