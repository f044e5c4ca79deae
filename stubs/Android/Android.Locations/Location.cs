// Stands in for Android.Locations (Mono.Android): fixes, listeners, GPS status and satellites.
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Runtime;

namespace Android.Locations
{
    public partial class Location : Java.Lang.Object
    {
        /// <summary>
        /// The provider name is dropped, while an Android Location keeps it as the provider of the
        /// fix.
        /// </summary>
        public Location(string provider) { }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public bool HasAltitude { get; set; }
        public double Altitude { get; set; }
        /// <summary>Milliseconds since 1970-01-01 UTC.</summary>
        public long Time { get; set; }
        /// <summary>
        /// A new Location starts with an empty bundle here, while on Android its extras are null
        /// until set.
        /// </summary>
        public Bundle Extras { get; set; } = new Bundle();
    }

    public partial interface ILocationListener
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras);
    }

    public enum Availability
    {
        OutOfService = 0,
        TemporarilyUnavailable = 1,
        Available = 2,
    }

    public enum GpsEvent
    {
        Started = 1,
        Stopped = 2,
        FirstFix = 3,
        SatelliteStatus = 4,
    }

    public partial class GpsSatellite : Java.Lang.Object
    {
        public int Prn { get; set; }
        public float Azimuth { get; set; }
        public float Elevation { get; set; }
        public float Snr { get; set; }
        internal bool Used;
        public bool UsedInFix() => Used;
    }

    public partial class GpsStatus : Java.Lang.Object
    {
        public partial interface IListener
        {
            void OnGpsStatusChanged([GeneratedEnum] GpsEvent e);
        }

        internal readonly List<GpsSatellite> SatelliteList = new List<GpsSatellite>();

        public Java.Lang.IIterable Satellites => new Iterable(SatelliteList.ToArray());

        sealed class Iterable : Java.Lang.Object, Java.Lang.IIterable
        {
            readonly System.Collections.IEnumerable _items;
            public Iterable(System.Collections.IEnumerable items) { _items = items; }
            public System.Collections.IEnumerator Iterator() => _items.GetEnumerator();
        }
    }
}
