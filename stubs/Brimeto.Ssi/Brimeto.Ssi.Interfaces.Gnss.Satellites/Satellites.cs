// Stands in for Brimeto.Ssi.Interfaces.Gnss.Satellites (Brimeto sensor SDK): satellites, satellite lists and masks.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brimeto.Ssi.Interfaces.Gnss.Satellites
{
    /// <summary>Satellite system. The drivers spell some systems differently; both spellings are the same value.</summary>
    public enum SatelliteType
    {
        GPS,
        Sbas,
        Glonass,
        Omnistar,
        Galileo,
        Beidou,
        QZSS,
        CompassRNC,
        GnssUnspecified,
        Gps = GPS,
        Waas = Sbas,
        Qzss = QZSS,
    }

    public partial interface ISatellite
    {
        int Number { get; }
        SatelliteType SatelliteType { get; }
        char SatelliteTypeChar { get; }
        /// <summary>Radians.</summary>
        double Elevation { get; }
        /// <summary>Radians.</summary>
        double Azimuth { get; }
        double SNR1 { get; }
        bool Enabled { get; }
        bool Used { get; }
    }

    public partial interface ISatelliteContainer
    {
        IEnumerable<ISatellite> Satellites { get; }
    }

    public partial class SatelliteUpdateEventArgs : EventArgs
    {
        public SatelliteUpdateEventArgs(ISatelliteContainer satelliteContainer)
        {
            SatelliteContainer = satelliteContainer;
        }

        public ISatelliteContainer SatelliteContainer { get; private set; }
    }

    public enum SatelliteMaskParameterType
    {
        MinElevation,
        TrackGPS,
        TrackGlonass,
        TrackGalileo,
        TrackBeiDou,
        TrackQZSS,
    }

    public partial interface ISatelliteMaskParameter
    {
        SatelliteMaskParameterType Type { get; }
    }

    public partial interface ISatelliteMaskParameterMinElevation : ISatelliteMaskParameter
    {
        /// <summary>Degrees.</summary>
        double MinElevation { get; }
    }

    public partial interface ISatelliteMaskParameterTrackGPS : ISatelliteMaskParameter
    {
        bool TrackGPS { get; }
    }

    public partial interface ISatelliteMaskParameterTrackGlonass : ISatelliteMaskParameter
    {
        bool TrackGlonass { get; }
    }

    public partial interface ISatelliteMaskParameterTrackGalileo : ISatelliteMaskParameter
    {
        bool TrackGalileo { get; }
    }

    public partial interface ISatelliteMaskParameterTrackBeiDou : ISatelliteMaskParameter
    {
        bool TrackBeiDou { get; }
    }

    public partial interface ISatelliteMaskParameterTrackQZSS : ISatelliteMaskParameter
    {
        bool TrackQZSS { get; }
    }

    /// <summary>Lowest elevation (degrees) of the satellites used; the constructor takes the allowed range.</summary>
    public partial class SatelliteMaskParameterMinElevation : ISatelliteMaskParameterMinElevation
    {
        public SatelliteMaskParameterMinElevation(double minimum, double maximum)
        {
        }

        public SatelliteMaskParameterType Type { get { return SatelliteMaskParameterType.MinElevation; } }
        public double MinElevation { get; set; }
    }

    public partial class SatelliteMaskParameterTrackGPS : ISatelliteMaskParameterTrackGPS
    {
        public SatelliteMaskParameterType Type { get { return SatelliteMaskParameterType.TrackGPS; } }
        public bool TrackGPS { get; set; }
    }

    public partial class SatelliteMaskParameterTrackGlonass : ISatelliteMaskParameterTrackGlonass
    {
        public SatelliteMaskParameterType Type { get { return SatelliteMaskParameterType.TrackGlonass; } }
        public bool TrackGlonass { get; set; }
    }

    public partial class SatelliteMaskParameterTrackGalileo : ISatelliteMaskParameterTrackGalileo
    {
        public SatelliteMaskParameterType Type { get { return SatelliteMaskParameterType.TrackGalileo; } }
        public bool TrackGalileo { get; set; }
    }

    public partial class SatelliteMaskParameterTrackBeiDou : ISatelliteMaskParameterTrackBeiDou
    {
        public SatelliteMaskParameterType Type { get { return SatelliteMaskParameterType.TrackBeiDou; } }
        public bool TrackBeiDou { get; set; }
    }

    public partial class SatelliteMaskParameterTrackQZSS : ISatelliteMaskParameterTrackQZSS
    {
        public SatelliteMaskParameterType Type { get { return SatelliteMaskParameterType.TrackQZSS; } }
        public bool TrackQZSS { get; set; }
    }

    public partial class SatelliteMask
    {
        public SatelliteMask(IEnumerable<ISatelliteMaskParameter> parameters)
        {
            Parameters = parameters.ToArray();
        }

        public IEnumerable<ISatelliteMaskParameter> Parameters { get; private set; }
    }
}
