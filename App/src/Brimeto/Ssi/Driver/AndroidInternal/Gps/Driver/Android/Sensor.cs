/*
 * Exposes the Android internal GNSS receiver as a sensor, handling connection state and handing
 * out feature interfaces. Connect checks the settings, takes the Android Context from the first
 * service-settings parameter, and hands the real work to SensorImplementation. Meanwhile
 * ConnectionState moves through Connecting to Connected, or back to Disconnected if that work
 * fails. OnConnected builds the feature array (positioning and satellites) and OnDisconnecting
 * clears it, so GetInterface and ListSupportedInterfaceTypes only find features after a
 * connection. Disconnect goes through Disconnecting and restores Connected if the implementation
 * throws InvalidOperationException.
 */
namespace Brimeto.Ssi.Driver.AndroidInternal.Gps.Driver.Android
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using global::Android.Content;
    using App.Positioning;
    using Brimeto.Ssi.Connection;
    using Brimeto.Ssi.DriverCommon;
    using Brimeto.Ssi.DriverCommon.Connection;
    using Brimeto.Ssi.Driver.AndroidInternal.Gps.Driver.Android.Features;

    public class Sensor : SensorBase
    {
        /// <summary>
        /// Set from the first matching connection parameter in Connect and passed to
        /// SensorImplementation.Connect.
        /// </summary>
        private Context applicationContext;
        
        #region Debug Information
        private readonly Logger logger;
        protected override Logger Logger { get { return this.logger; } }
        #endregion Debug Information

        internal SensorImplementation Implementation { get; set; }

        public Sensor(Driver driver, SensorImplementation implementation)
        {
            this.Driver = driver;
            this.Implementation = implementation;
            this.logger = null;
        }

        ~Sensor()
        {
            this.Dispose(false);
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods.", MessageId = "0", Justification = "Conforms to original IDisposable pattern.")]
        protected override void Dispose(bool disposing)
        {
        }
        public Driver Driver { get; private set; }

        #region MANAGE INTERFACES
        /// <summary>
        /// Holds the features of the current connection; the field is replaced by a new array
        /// rather than changed in place.
        /// </summary>
        private ISsiInterface[] interfaces = new ISsiInterface[0];

        protected override void OnConnected()
        {
            base.OnConnected();
            // CreateInterfaces is a lazy iterator; ToArray runs it once, so each connection gets
            // one PositioningFeature and one SsiSatellites instance instead of new ones on every
            // query.
            this.interfaces = this.CreateInterfaces().ToArray();
        }

        protected override void OnDisconnecting()
        {
            base.OnDisconnecting();
            this.interfaces = new ISsiInterface[] { };
        }

        /// <summary>
        /// Retrieve an object implementing the requested interface.
        /// </summary>
        /// <typeparam name="T">Interface requested, derived from <see cref="ISsiInterface"/>.</typeparam>
        /// <returns>Reference to an object implementing the requested interface or <c>null</c> if requested interface is not supported by this sensor.</returns>
        public override T GetInterface<T>()
        {
            // The connection check comes first, so while disconnected even an unsupported T throws
            // NotConnectedException instead of returning null.
            if (!this.IsSensorConnected)
            {
                throw new NotConnectedException();
            }

            // OfType matches by runtime type, so the first feature that implements T is returned;
            // if none does, FirstOrDefault gives default(T), which is null for reference types.
            return this.interfaces.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Create a list of interfaces that are supported by this sensor.
        /// </summary>
        protected IEnumerable<ISsiInterface> CreateInterfaces()
        {
            yield return new PositioningFeature(this);
            yield return new SsiSatellites(this);
        }

        /// <summary>
        /// Gets all interface types that are supported by the sensor.
        /// </summary>
        /// <returns>Set of interface types that are supported.</returns>
        public override IEnumerable<InterfaceType> ListSupportedInterfaceTypes()
        {
            // The field is read when Select is called, so a later reassignment of interfaces does
            // not change what an already returned sequence enumerates.
            return this.interfaces.Select(interf => interf.InterfaceType);
        }

        public bool IsSensorConnected
        {
            [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods.", MessageId = "0", Justification = "State comparison.")]
            get { return this.ConnectionState == ConnectionState.Connected; }
        }
        #endregion MANAGE INTERFACES

        #region CONNECT INTERFACE
        public override IConnectionParameter CreateConnectionParameter(ConnectionParameterType connectionParameterType)
        {
            // Only AndroidServiceSettings is accepted; any other type throws ArgumentException.
            if (connectionParameterType == ConnectionParameterType.AndroidServiceSettings)
            {
                return new ConnectionParameterAndroidServiceSettings();
            }

            throw new ArgumentException("Unsupported connection parameter type.", nameof(connectionParameterType));
        }

        public override IEnumerable<ConnectionType> ListSupportedConnectionTypes()
        {
            return new[] { ConnectionType.InternalAndroidGnss };
        }

        public override IEnumerable<DisconnectMode> ListSupportedDisconnectModes()
        {
            // The single default mode is listed; Disconnect(DisconnectMode) ignores the mode
            // anyway.
            return new[] { default(DisconnectMode) };
        }

        /// <summary>
        /// Because this is an iterator, the ArgumentException for an unsupported type is raised
        /// only when the result is enumerated, not when the method is called.
        /// </summary>
        public override IEnumerable<ConnectionParameterType> ListSupportedConnectionParameterTypes(ConnectionType connectionType)
        {
            if (connectionType == ConnectionType.InternalAndroidGnss)
            {
                yield return ConnectionParameterType.AndroidServiceSettings;
                yield break;
            }

            throw new ArgumentException("Unsupported connection type.", nameof(connectionType));
        }

        public override void Connect(ConnectionSettings connectionSettings)
        {
            if (connectionSettings == null)
            {
                throw new ArgumentNullException("Connection settings.");
            }
            else if (this.ConnectionState == ConnectionState.Connected)
            {
                throw new AlreadyConnectedException("Already connected.");
            }
            else if (this.ConnectionState != ConnectionState.Disconnected)
            {
                // Any other state, such as Connecting or Disconnecting, makes Connect return
                // silently instead of throwing.
                return;
            }

            if (!connectionSettings.ConnectionParameters.Any())
            {
                throw new ArgumentException("Missing connection parameters.", nameof(connectionSettings));
            }

            // Only Android service-settings parameters count here; if several are given, only the
            // first one's Context is used.
            IConnectionParameterAndroidServiceSettings[] settings = connectionSettings.ConnectionParameters.OfType<IConnectionParameterAndroidServiceSettings>().ToArray();
            if (!settings.Any())
            {
                throw new ArgumentException("Unsupported connection parameters.", nameof(connectionSettings));
            }

            // A null Context survives the cast and is caught by the check below, while an object
            // of another type throws InvalidCastException here.
            this.applicationContext = (Context)settings[0].Context;
            if (null == this.applicationContext)
            {
                throw new ArgumentException("Application context missing", nameof(connectionSettings));
            }

            // Clearing the features before entering Connecting keeps stale features from an
            // earlier connection out of the new one.
            this.interfaces = new ISsiInterface[0];
            this.ConnectionState = ConnectionState.Connecting;
            try
            {
                this.Implementation.Connect(this.applicationContext);
            }
            catch
            {
                // Any failure rolls the state back to Disconnected and is rethrown unchanged,
                // which allows a later retry; ConnectionSettings stays as it was.
                this.ConnectionState = ConnectionState.Disconnected;
                throw;
            }

            // Settings are recorded only after the implementation succeeds, just before the state
            // becomes Connected.
            this.ConnectionSettings = connectionSettings;

            this.ConnectionState = ConnectionState.Connected;
        }

        public override void CancelConnect()
        {
            throw new NotSupportedException("Cancellation is not supported!");
        }

        public override void Disconnect(DisconnectMode disconnectMode)
        {
            // Every mode takes the same path.
            this.Disconnect();
        }

        public override void Disconnect()
        {
            // The current state is not checked, so calling this while already disconnected still
            // runs through Disconnecting and the implementation's Disconnect.
            this.ConnectionState = ConnectionState.Disconnecting;
            try
            {
                this.Implementation.Disconnect();
                this.ConnectionState = ConnectionState.Disconnected;
            }
            catch (InvalidOperationException)
            {
                // Only InvalidOperationException counts as a failed disconnect that leaves the
                // sensor connected; any other exception propagates with the state left at
                // Disconnecting.
                this.ConnectionState = ConnectionState.Connected;
            }
        }
        #endregion CONNECT INTERFACE
    }
}
