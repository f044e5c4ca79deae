// Stands in for the Brimeto sensor SDK (Brimeto.Ssi): driver identity, licence, sensor, feature and exception types.
using System;
using System.Collections.Generic;
using Brimeto.Ssi.Connection;

namespace Brimeto.Ssi
{
    /// <summary>What the driver installer shows of a driver.</summary>
    public partial interface IDriverInformation
    {
        Guid UniqueId { get; }
        string DisplayName { get; }
        string Version { get; }
        string Copyright { get; }
        string LicenseName { get; }
    }

    /// <summary>The licence of the application that loads the drivers; handed to each driver's constructor.</summary>
    public partial interface IApplicationLicense
    {
    }

    /// <summary>The licence object the SDK host gives the drivers it creates.</summary>
    public partial class ApplicationLicense : IApplicationLicense
    {
    }

    /// <summary>Marks a driver class and names the type of its driver information.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public partial class SensorDriverAttribute : Attribute
    {
        public SensorDriverAttribute(Type driverInformationType)
        {
            DriverInformationType = driverInformationType;
        }

        public Type DriverInformationType { get; private set; }
    }

    /// <summary>A sensor: connection, and the features it offers while connected.</summary>
    public partial interface ISensor : IDisposable
    {
        ConnectionState ConnectionState { get; }
        ConnectionSettings ConnectionSettings { get; }
        event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;
        IConnectionParameter CreateConnectionParameter(ConnectionParameterType connectionParameterType);
        IEnumerable<ConnectionType> ListSupportedConnectionTypes();
        IEnumerable<ConnectionParameterType> ListSupportedConnectionParameterTypes(ConnectionType connectionType);
        IEnumerable<DisconnectMode> ListSupportedDisconnectModes();
        void Connect(ConnectionSettings connectionSettings);
        void CancelConnect();
        void Disconnect(DisconnectMode disconnectMode);
        void Disconnect();
        T GetInterface<T>() where T : ISsiInterface;
        IEnumerable<InterfaceType> ListSupportedInterfaceTypes();
    }

    /// <summary>A feature of a sensor.</summary>
    public partial interface ISsiInterface
    {
        InterfaceType InterfaceType { get; }
    }

    public enum InterfaceType
    {
        Positioning,
        Satellites,
        Rtk,
        RtxQuickStart,
        Antenna,
        OptionCode,
        ElectronicBubble,
        NmeaOutput,
        Subscriptions,
        SensorProperties,
        Power,
        Servo,
        Joystick,
        Tilt,
        TiltCompensator,
        Temperature,
        Pressure,
        PpmCorrectionParameter,
    }

    public partial class SsiException : Exception
    {
        public SsiException(string message) : base(message) { }

        public SsiException(string message, int errorCode) : base(message)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; private set; }
    }

    public partial class OperationCanceledException : SsiException
    {
        public OperationCanceledException(string message) : base(message) { }
    }

    public partial class OperationNotSupportedException : SsiException
    {
        public OperationNotSupportedException(string message) : base(message) { }
    }

    public partial class OperationTimeoutException : SsiException
    {
        public OperationTimeoutException(string message) : base(message) { }
    }

    public partial class NotSupportedModeException : SsiException
    {
        public NotSupportedModeException(string message) : base(message) { }
    }

    public partial class NotConnectedException : SsiException
    {
        public NotConnectedException() : base("The sensor is not connected.") { }
    }

    public partial class AlreadyConnectedException : SsiException
    {
        public AlreadyConnectedException(string message) : base(message) { }
    }
}
