// Stands in for Android.Locations.LocationManager (Mono.Android). The "gps" provider plays back ANDROID_GPS_FILE:
// one fix per second from lines `lat lon alt accuracy [key=value ...]` (key=value as location extras, a list comma
// separated; a line without any gives a fix whose Extras is null, as a device does; blank and # lines skipped), in a
// loop, delivered on the UI thread; without the variable (or file) the provider is disabled. The satellites of the
// GPS status are those of the last fix's satellitesId/Elv/Azm/Snr/Use extras.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Android.OS;

namespace Android.Locations
{
    public partial class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";

        internal static readonly LocationManager Instance = new LocationManager();

        readonly object _lock = new object();
        readonly List<ILocationListener> _listeners = new List<ILocationListener>();
        readonly List<GpsStatus.IListener> _statusListeners = new List<GpsStatus.IListener>();
        readonly GpsStatus _status = new GpsStatus();
        Timer _timer;
        string[] _lines;
        int _next;

        static string GpsFile
        {
            get
            {
                var f = System.Environment.GetEnvironmentVariable("ANDROID_GPS_FILE");
                return string.IsNullOrEmpty(f) || !File.Exists(f) ? null : f;
            }
        }

        public bool IsProviderEnabled(string provider) => provider == GpsProvider && GpsFile != null;

        /// <summary>
        /// The minTime and minDistance arguments are not read: fixes always come once a second,
        /// whereas Android takes them as limits on how often updates are sent.
        /// </summary>
        public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
        {
            if (provider != GpsProvider) return;
            lock (_lock)
            {
                if (!_listeners.Contains(listener)) _listeners.Add(listener);
                if (_timer == null && GpsFile != null)
                {
                    _lines = File.ReadAllLines(GpsFile).Where(l => l.Trim().Length > 0 && !l.TrimStart().StartsWith("#")).ToArray();
                    _next = 0;
                    if (_lines.Length > 0) _timer = new Timer(_ => Tick(), null, 0, 1000);
                }
            }
        }

        public void RemoveUpdates(ILocationListener listener)
        {
            lock (_lock)
            {
                _listeners.Remove(listener);
                StopIfIdle();
            }
        }

        public bool AddGpsStatusListener(GpsStatus.IListener listener)
        {
            lock (_lock) if (!_statusListeners.Contains(listener)) _statusListeners.Add(listener);
            return true;
        }

        public void RemoveGpsStatusListener(GpsStatus.IListener listener)
        {
            lock (_lock) _statusListeners.Remove(listener);
        }

        public GpsStatus GetGpsStatus(GpsStatus status)
        {
            var result = status ?? new GpsStatus();
            lock (_lock)
            {
                result.SatelliteList.Clear();
                result.SatelliteList.AddRange(_status.SatelliteList);
            }
            return result;
        }

        /// <summary>Forgets listeners and the playback (the app's process ends).</summary>
        internal void Reset()
        {
            lock (_lock)
            {
                _listeners.Clear();
                _statusListeners.Clear();
                _timer?.Dispose();
                _timer = null;
            }
        }

        void StopIfIdle()
        {
            if (_listeners.Count == 0 && _timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
        }

        void Tick()
        {
            Location fix;
            ILocationListener[] listeners;
            GpsStatus.IListener[] statusListeners;
            lock (_lock)
            {
                if (_timer == null) return;
                fix = Parse(_lines[_next]);
                _next = (_next + 1) % _lines.Length;
                UpdateSatellites(fix.Extras);
                listeners = _listeners.ToArray();
                statusListeners = _statusListeners.ToArray();
            }
            // Fixes always go to the main looper here, while Android delivers them on the looper
            // of the thread that asked for updates.
            var handler = new Handler(Looper.MainLooper);
            handler.Post(() =>
            {
                foreach (var l in listeners) l.OnLocationChanged(fix);
                // Status listeners only ever get SatelliteStatus, once per fix; Android also sends
                // Started, Stopped and FirstFix.
                foreach (var l in statusListeners) l.OnGpsStatusChanged(GpsEvent.SatelliteStatus);
            });
        }

        internal static Location Parse(string line)
        {
            var parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            var loc = new Location(GpsProvider)
            {
                Latitude = double.Parse(parts[0], CultureInfo.InvariantCulture),
                Longitude = double.Parse(parts[1], CultureInfo.InvariantCulture),
                Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            };
            if (parts.Length > 2)
            {
                loc.HasAltitude = true;
                loc.Altitude = double.Parse(parts[2], CultureInfo.InvariantCulture);
            }
            foreach (var p in parts.Skip(4))
            {
                var eq = p.IndexOf('=');
                if (eq > 0) loc.Extras.PutString(p.Substring(0, eq), p.Substring(eq + 1));
            }
            // `time=` (ISO 8601) is the time of the fix; without it, now
            var time = loc.Extras.GetString("time");
            if (time != null) loc.Time = DateTimeOffset.Parse(time, CultureInfo.InvariantCulture).ToUnixTimeMilliseconds();
            if (loc.Extras.IsEmpty) loc.Extras = null;
            return loc;
        }

        void UpdateSatellites(Bundle extras)
        {
            _status.SatelliteList.Clear();
            var ids = extras?.GetIntArray("satellitesId");
            if (ids == null) return;
            var elv = extras.GetIntArray("satellitesElv");
            var azm = extras.GetIntArray("satellitesAzm");
            var snr = extras.GetIntArray("satellitesSnr");
            var use = extras.GetBooleanArray("satellitesUse");
            for (int i = 0; i < ids.Length; i++)
            {
                _status.SatelliteList.Add(new GpsSatellite
                {
                    Prn = ids[i],
                    Elevation = elv != null && i < elv.Length ? elv[i] : 0,
                    Azimuth = azm != null && i < azm.Length ? azm[i] : 0,
                    Snr = snr != null && i < snr.Length ? snr[i] : 0,
                    Used = use != null && i < use.Length && use[i],
                });
            }
        }
    }
}
