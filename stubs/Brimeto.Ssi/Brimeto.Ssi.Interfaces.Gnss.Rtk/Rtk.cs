// Stands in for Brimeto.Ssi.Interfaces.Gnss.Rtk (Brimeto sensor SDK): RTK links, correction sources, features,
// survey settings and reference stations.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brimeto.Ssi.Interfaces.Gnss.Rtk
{
    public enum SurveyState
    {
        Stopped,
        Initializing,
        Initialized,
        Canceling,
    }

    public enum LinkParameterType
    {
        BluetoothModem,
        ControllerInternet,
        ControllerModem,
        RadioWithExternalController,
        InternetOverGsm,
        InternetOverWiFi,
        RadioWithActiveSensor,
        RTXSatellite,
        BluetoothWithActiveSensor,
    }

    public enum CorrectionDataSourceType
    {
        RadioRover,
        Radio,
        RTXViaSatellite,
        RTXViaIp,
        PPPService,
        Ntrip,
        NtripWithVRSPosition,
        GsmInternal,
        GsmModem,
        DirectIp,
    }

    public enum RtkFeatureType
    {
        XFill,
        PPP,
        UserIdentification,
    }

    public enum CorrectionDataFormat
    {
        RTCM23,
        RTCM24,
        RTCM30,
        RTCM31,
        RTCM32,
        RTCM33,
        CMR,
        CMRplus,
        CMRx,
    }

    // ---- link parameters ----

    public partial interface ILinkParameter
    {
        LinkParameterType Type { get; }
    }

    public partial class LinkParameterInternalInternetSettings : ILinkParameter
    {
        public LinkParameterType Type { get { return LinkParameterType.InternetOverGsm; } }
    }

    public partial class LinkParameterInternalModemSettings : ILinkParameter
    {
        public LinkParameterType Type { get { return LinkParameterType.InternetOverWiFi; } }
    }

    public partial class LinkParameterControllerModemSettings : ILinkParameter
    {
        public LinkParameterType Type { get { return LinkParameterType.ControllerModem; } }
    }

    public partial class LinkParameterInternalBluetoothSettings : ILinkParameter
    {
        public LinkParameterType Type { get { return LinkParameterType.BluetoothWithActiveSensor; } }
    }

    public partial class LinkParameterRTXSatelliteSettings : ILinkParameter
    {
        public LinkParameterType Type { get { return LinkParameterType.RTXSatellite; } }
    }

    /// <summary>Internet through the controller (the action is the driver's hook for opening it).</summary>
    public partial class LinkParameterControllerInternetSettings : ILinkParameter
    {
        private readonly Action connect;

        public LinkParameterControllerInternetSettings(Action connect)
        {
            this.connect = connect;
        }

        public LinkParameterType Type { get { return LinkParameterType.ControllerInternet; } }
    }

    /// <summary>A Bluetooth modem; the function lists the devices to choose from.</summary>
    public partial class LinkParameterBluetoothModemSettings : ILinkParameter
    {
        private readonly Func<IEnumerable<IBluetoothDevice>> listDevices;

        public LinkParameterBluetoothModemSettings(Func<IEnumerable<IBluetoothDevice>> listDevices)
        {
            this.listDevices = listDevices;
        }

        public LinkParameterType Type { get { return LinkParameterType.BluetoothModem; } }

        public IEnumerable<IBluetoothDevice> ListDevices()
        {
            return listDevices().ToArray();
        }
    }

    /// <summary>A radio on the controller's serial port (the function scans its channels).</summary>
    public partial class LinkParameterExternalRadioSettings : ILinkParameter
    {
        private readonly Func<int, int, int, int, Parity, IEnumerable<IRadioChannel>> listChannels;

        public LinkParameterExternalRadioSettings(Func<int, int, int, int, Parity, IEnumerable<IRadioChannel>> listChannels)
        {
            this.listChannels = listChannels;
        }

        public LinkParameterType Type { get { return LinkParameterType.RadioWithExternalController; } }
    }

    /// <summary>The sensor's own radio (the function scans its channels).</summary>
    public partial class LinkParameterInternalRadioSettings : ILinkParameter
    {
        private readonly Func<IEnumerable<IRadioChannel>> listChannels;

        public LinkParameterInternalRadioSettings(Func<IEnumerable<IRadioChannel>> listChannels)
        {
            this.listChannels = listChannels;
        }

        public LinkParameterType Type { get { return LinkParameterType.RadioWithActiveSensor; } }
    }

    public partial interface IBluetoothDevice
    {
        string Id { get; }
        string Name { get; }
    }

    public partial class BluetoothDevice : IBluetoothDevice
    {
        public BluetoothDevice(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; private set; }
        public string Name { get; private set; }
    }

    public partial interface IRadioChannel
    {
        int Channel { get; }
        double Strength { get; }
        bool IsSelected { get; }
    }

    public partial class RadioChannel : IRadioChannel
    {
        public RadioChannel(int channel, double strength, bool isSelected)
        {
            Channel = channel;
            Strength = strength;
            IsSelected = isSelected;
        }

        public int Channel { get; private set; }
        public double Strength { get; private set; }
        public bool IsSelected { get; private set; }
    }

    // ---- RTK features ----

    public partial interface IRtkFeature
    {
        RtkFeatureType Type { get; }
    }

    public partial class RtkFeatureXFill : IRtkFeature
    {
        public RtkFeatureType Type { get { return RtkFeatureType.XFill; } }
    }

    public partial class RtkFeaturePPP : IRtkFeature
    {
        public RtkFeatureType Type { get { return RtkFeatureType.PPP; } }
    }

    public partial class RtkFeatureUserIdentification : IRtkFeature
    {
        public RtkFeatureType Type { get { return RtkFeatureType.UserIdentification; } }
    }

    // ---- correction data sources ----

    public partial interface ICorrectionDataSource
    {
        CorrectionDataSourceType Type { get; }
    }

    /// <summary>A correction data source of a type, with the correction formats it offers.</summary>
    public abstract partial class CorrectionDataSourceSettings : ICorrectionDataSource
    {
        protected CorrectionDataSourceSettings(CorrectionDataSourceType type, IEnumerable<CorrectionDataFormat> formats)
        {
            Type = type;
            CorrectionDataFormats = (formats ?? Enumerable.Empty<CorrectionDataFormat>()).ToArray();
        }

        public CorrectionDataSourceType Type { get; private set; }

        public IEnumerable<CorrectionDataFormat> CorrectionDataFormats { get; private set; }
    }

    /// <summary>An NTRIP caster. Without a mount point, the driver offers the source table through RequestMountPoint;
    /// the first row's mount point (its first field) is taken.</summary>
    public partial class CorrectionDataSourceNTRIPSettings : CorrectionDataSourceSettings
    {
        public CorrectionDataSourceNTRIPSettings(IEnumerable<CorrectionDataFormat> formats)
            : base(CorrectionDataSourceType.Ntrip, formats)
        {
        }

        public string MountPoint { get; set; }

        public void RequestMountPoint(Func<string[][]> sourceTable)
        {
            var rows = sourceTable();
            var row = rows == null ? null : rows.FirstOrDefault(r => r != null && r.Length > 0 && !string.IsNullOrEmpty(r[0]));
            if (row != null)
                MountPoint = row[0];
        }
    }

    public partial class CorrectionDataSourceNTRIPWithVRSPositionSettings : CorrectionDataSourceSettings
    {
        public CorrectionDataSourceNTRIPWithVRSPositionSettings(IEnumerable<CorrectionDataFormat> formats, Coordinates position)
            : base(CorrectionDataSourceType.NtripWithVRSPosition, formats)
        {
            Position = position;
        }

        public Coordinates Position { get; set; }
    }

    public partial class CorrectionDataSourceGSMInternalSettings : CorrectionDataSourceSettings
    {
        public CorrectionDataSourceGSMInternalSettings(IEnumerable<CorrectionDataFormat> formats)
            : base(CorrectionDataSourceType.GsmInternal, formats)
        {
        }
    }

    public partial class CorrectionDataSourceGSMSettings : CorrectionDataSourceSettings
    {
        public CorrectionDataSourceGSMSettings(IEnumerable<CorrectionDataFormat> formats)
            : base(CorrectionDataSourceType.GsmModem, formats)
        {
        }
    }

    public partial class CorrectionDataSourceRadioRoverSettings : CorrectionDataSourceSettings
    {
        public CorrectionDataSourceRadioRoverSettings(IEnumerable<CorrectionDataFormat> formats)
            : base(CorrectionDataSourceType.RadioRover, formats)
        {
        }
    }

    public partial class CorrectionDataSourceRadioBaseSettings : CorrectionDataSourceSettings
    {
        public CorrectionDataSourceRadioBaseSettings(IEnumerable<CorrectionDataFormat> formats)
            : base(CorrectionDataSourceType.Radio, formats)
        {
        }

        public Coordinates Coordinates { get; set; }
    }

    public partial class CorrectionDataSourceRtxViaSatelliteSettings : CorrectionDataSourceSettings
    {
        public CorrectionDataSourceRtxViaSatelliteSettings()
            : base(CorrectionDataSourceType.RTXViaSatellite, null)
        {
        }
    }

    public partial class CorrectionDataSourceRtxViaIpSettings : CorrectionDataSourceSettings
    {
        public CorrectionDataSourceRtxViaIpSettings()
            : base(CorrectionDataSourceType.RTXViaIp, null)
        {
        }
    }

    public partial class CorrectionDataSourcePPPServiceSettings : CorrectionDataSourceSettings
    {
        public CorrectionDataSourcePPPServiceSettings()
            : base(CorrectionDataSourceType.PPPService, null)
        {
        }
    }

    // ---- survey ----

    public partial class SurveySettings
    {
        public SurveySettings(ICorrectionDataSource correctionDataSource)
        {
            CorrectionDataSource = correctionDataSource;
        }

        public ICorrectionDataSource CorrectionDataSource { get; private set; }
    }

    /// <summary>A reference station the rover receives corrections from.</summary>
    public partial class ReferenceStation
    {
        public ReferenceStation(Coordinates coordinates, string name, int id, double distance, string description)
        {
            Coordinates = coordinates;
            Name = name;
            Id = id;
            Distance = distance;
            Description = description;
        }

        public Coordinates Coordinates { get; private set; }
        public string Name { get; private set; }
        public int Id { get; private set; }
        public double Distance { get; private set; }
        public string Description { get; private set; }
    }

    public partial class ReferenceStationUpdateEventArgs : EventArgs
    {
        public ReferenceStationUpdateEventArgs(ReferenceStation referenceStation)
        {
            ReferenceStation = referenceStation;
        }

        public ReferenceStation ReferenceStation { get; private set; }
    }
}
