using System;
using System.Globalization;
using ObsaNex.Droid;

namespace ObsaNex.tools.gnss.NMEA
{
    /// <summary>
    /// Fills a GpsInfo from NMEA 0183 sentences (GGA position, RMC speed/course/date, GSA PDOP, GST accuracies).
    /// A fix carries the GSA and GST values of its own epoch (the time of the timed sentences; a GSA belongs to
    /// the last one), or none: it is handed on once its GGA, GSA and GST have come, else at the next epoch.
    /// </summary>
    public class NmeaParser
    {
        private readonly GpsInfo _info;
        private DateTime _date = DateTime.UtcNow.Date;
        // the epoch of the last timed sentence; its GSA/GST values, whether they came, and its GGA's fields
        private TimeSpan _epoch = TimeSpan.MinValue;
        private double _pdop;
        private float _accuracyH, _accuracyV;
        private bool _gsa, _gst;
        private string[] _gga;

        public NmeaParser(GpsInfo info)
        {
            _info = info;
        }

        /// <summary>
        /// Reads one sentence; true when it handed on a new position (a GGA with a fix).
        /// </summary>
        public bool Parse(string sentence)
        {
            sentence = sentence.Trim();
            int star = sentence.IndexOf('*');
            if (!sentence.StartsWith("$") || star < 0) return false;
            string body = sentence.Substring(1, star - 1);
            int sum = 0;
            foreach (char c in body) sum ^= c;
            if (!int.TryParse(sentence.Substring(star + 1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int check) || check != sum) return false;
            string[] f = body.Split(',');
            if (f[0].Length < 5) return false;
            bool handed = false;
            switch (f[0].Substring(f[0].Length - 3))
            {
                case "GGA":
                    if (f.Length < 12 || Int(f[6]) == 0 || f[2] == "" || f[4] == "") return false;
                    handed = Epoch(f[1]);
                    _gga = f;
                    break;
                case "RMC":
                    if (f.Length < 10) return false;
                    handed = Epoch(f[1]);
                    _info.Speed = (float)(Num(f[7]) * 1852 / 3600);
                    _info.Bearing = (float)Num(f[8]);
                    if (f[9].Length == 6) _date = DateTime.ParseExact(f[9], "ddMMyy", CultureInfo.InvariantCulture);
                    break;
                case "GSA":
                    if (f.Length > 15) _pdop = Num(f[15]);
                    _gsa = true;
                    break;
                case "GST":
                    if (f.Length < 9) return false;
                    handed = Epoch(f[1]);
                    _accuracyH = (float)Math.Sqrt(Num(f[6]) * Num(f[6]) + Num(f[7]) * Num(f[7]));
                    _accuracyV = (float)Num(f[8]);
                    _gst = true;
                    break;
                default:
                    return false;
            }
            return handed || (_gsa && _gst && HandOn());
        }

        // a sentence with another time starts an epoch: the previous one's fix is handed on, its values dropped
        private bool Epoch(string time)
        {
            var epoch = Time(time);
            if (epoch == _epoch) return false;
            bool handed = HandOn();
            _epoch = epoch;
            _pdop = 0;
            _accuracyH = _accuracyV = 0;
            _gsa = _gst = false;
            return handed;
        }

        // the epoch's GGA fix goes to the GpsInfo with the epoch's values; false when it has none (or it went)
        private bool HandOn()
        {
            if (_gga == null) return false;
            string[] f = _gga;
            _gga = null;
            _info.Latitude = Angle(f[2], f[3] == "S");
            _info.Longitude = Angle(f[4], f[5] == "W");
            _info.DGps = Int(f[6]);
            _info.NbSatUsed = Int(f[7]);
            _info.AltHae = (float)(Num(f[9]) + Num(f[11]));
            _info.DtTime = _date + Time(f[1]);
            _info.PDop = _pdop;
            _info.AccuracyH = _accuracyH;
            _info.AccuracyV = _accuracyV;
            return true;
        }

        private static double Num(string s)
        {
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : 0;
        }

        private static int Int(string s)
        {
            return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : 0;
        }

        // ddmm.mmmm or dddmm.mmmm to degrees
        private static double Angle(string s, bool negative)
        {
            double v = Num(s);
            double deg = Math.Floor(v / 100) + (v % 100) / 60;
            return negative ? -deg : deg;
        }

        // hhmmss.ss to a time of day
        private static TimeSpan Time(string s)
        {
            double v = Num(s);
            return new TimeSpan(0, (int)(v / 10000), (int)(v / 100 % 100), 0).Add(TimeSpan.FromSeconds(v % 100));
        }
    }
}
