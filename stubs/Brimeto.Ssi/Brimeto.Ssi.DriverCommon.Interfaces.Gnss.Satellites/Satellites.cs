// Stands in for Brimeto.Ssi.DriverCommon.Interfaces.Gnss.Satellites (Brimeto sensor SDK): the satellites base class,
// a satellite and a satellite list.
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Ssi.Interfaces;
using Brimeto.Ssi.Interfaces.Gnss.Satellites;

namespace Brimeto.Ssi.DriverCommon.Interfaces.Gnss.Satellites
{
    /// <summary>Satellites feature: satellite lists reach the caller through SatellitesUpdate.</summary>
    public abstract partial class SsiSatellitesBase : ISsiInterface
    {
        public InterfaceType InterfaceType { get { return InterfaceType.Satellites; } }

        public event EventHandler<SatelliteUpdateEventArgs> SatellitesUpdate;

        public StreamingState CurrentStreamingState { get; protected set; }

        public abstract IEnumerable<SatelliteMaskParameterType> ListSupportedSatelliteMaskParameterTypes();

        public abstract ISatelliteMaskParameter CreateSatelliteMaskParameter(SatelliteMaskParameterType satelliteMaskParameterType);

        public abstract SatelliteMask GetSatelliteMask();

        public abstract void SetSatelliteMask(SatelliteMask satelliteMask);

        public abstract void StartSatelliteStreaming();

        public abstract void StopSatelliteStreaming();

        public abstract void SetSatelliteEnabled(ISatellite satellite, bool enabled);

        public abstract IEnumerable<SatelliteType> ListSupportedSatelliteTypes();

        public abstract void ResetSatelliteTracking();

        public bool IsSupported(SatelliteMaskParameterType satelliteMaskParameterType)
        {
            return ListSupportedSatelliteMaskParameterTypes().Contains(satelliteMaskParameterType);
        }

        protected void OnSatellitesUpdate(ISatelliteContainer satelliteContainer)
        {
            SatellitesUpdate?.Invoke(this, new SatelliteUpdateEventArgs(satelliteContainer));
        }
    }

    public partial class Satellite : ISatellite
    {
        public int Number { get; set; }
        public SatelliteType SatelliteType { get; set; }
        public char SatelliteTypeChar { get; set; }
        public double Elevation { get; set; }
        public double Azimuth { get; set; }
        public double SNR1 { get; set; }
        public bool Enabled { get; set; }
        public bool Used { get; set; }
    }

    public partial class SatelliteContainer : ISatelliteContainer
    {
        private readonly List<ISatellite> satellites = new List<ISatellite>();

        public void Add(ISatellite satellite)
        {
            satellites.Add(satellite);
        }

        public IEnumerable<ISatellite> Satellites { get { return satellites; } }
    }
}
