/*
 * Converts coordinates between an old French NTF Lambert zone and another system, or between two
 * such zones. Each side is first turned into geographic coordinates: NTF ones for a Lambert zone,
 * WGS84 ones otherwise. Only when exactly one side is Lambert does the code change datum itself,
 * using a translation in Earth-centred coordinates. That translation is interpolated from the grid
 * file, or is the fixed mean one when the file is missing or the point lies outside it. OpenCore
 * must run before any conversion, because it builds both sides and loads the grid; the loaded
 * grids are cached by path for all instances.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ThinkGeo.MapSuite.Shapes;

namespace MapSuite.Projection.Custom
{
    /// <summary>
    /// Projection to or from the old French NTF Lambert zones. The NTF datum is tied to WGS84
    /// (RGF93) through the IGN grid gr3df97a.txt when that file is present, otherwise through the
    /// mean translation -168, -60, 320 m.
    /// </summary>
    public class LambertGrid_Projection : Proj4Projection
    {
        /// <summary>NTF → RGF93 grid (same path as Global.GetGridsFile).</summary>
        public static string GridsFile = "/mnt/sdcard/ObsaNex/Grids/gr3df97a.txt";

        /// <summary>
        /// No +pm here, so longitudes from the Paris-meridian zones come out relative to Greenwich,
        /// the same reference as the WGS84 side.
        /// </summary>
        private const string NtfGeographic = "+proj=longlat +a=6378249.2 +b=6356515 +no_defs";
        /// <summary>
        /// Appended only to the strings handed to the base class; the overrides below do the actual
        /// conversion and apply the grid.
        /// </summary>
        private const string MeanShift = " +towgs84=-168,-60,320,0,0,0,0";
        /// <summary>
        /// Fallback translation in metres, added to NTF Cartesian coordinates to reach RGF93/WGS84
        /// ones; it holds the same numbers as MeanShift.
        /// </summary>
        private static readonly double[] T0 = { -168, -60, 320 };

        private readonly LambertEnum _internalZone;
        /// <summary>
        /// LambertEnum.none marks a side that is given as a plain proj4 string rather than as a
        /// zone.
        /// </summary>
        private readonly LambertEnum _externalZone;
        private Proj4Projection _internalSide;
        private Proj4Projection _externalSide;
        private NtfGrid _grid;

        public LambertGrid_Projection(LambertEnum internalZone, LambertEnum externalZone)
            : base(ZoneString(internalZone) + MeanShift, ZoneString(externalZone) + MeanShift)
        {
            _internalZone = internalZone;
            _externalZone = externalZone;
        }

        public LambertGrid_Projection(LambertEnum internalZone, string externalProjectionParametersString)
            : base(ZoneString(internalZone) + MeanShift, externalProjectionParametersString)
        {
            _internalZone = internalZone;
            _externalZone = LambertEnum.none;
        }

        public LambertGrid_Projection(string internalProjectionParametersString, LambertEnum externalZone)
            : base(internalProjectionParametersString, ZoneString(externalZone) + MeanShift)
        {
            _internalZone = LambertEnum.none;
            _externalZone = externalZone;
        }

        /// <summary>
        /// proj4 text of a zone on the NTF datum (Clarke 1880 IGN, Paris meridian), without datum shift.
        /// </summary>
        private static string ZoneString(LambertEnum zone)
        {
            // Zones share one pattern; the Carto variants differ only by the false northing, e.g.
            // LambertIIe gives "+lat_1=46.8 +lat_0=46.8 +k_0=0.99987742 +x_0=600000 +y_0=2200000".
            // The invariant culture keeps a '.' decimal separator whatever the device locale.
            // LambertEnum.none reaches the default branch and throws, which is why callers test
            // for none first.
            double lat0, k0, x0, y0;
            switch (zone)
            {
                case LambertEnum.LambertI: lat0 = 49.5; k0 = 0.99987734; x0 = 600000; y0 = 200000; break;
                case LambertEnum.LambertICarto: lat0 = 49.5; k0 = 0.99987734; x0 = 600000; y0 = 1200000; break;
                case LambertEnum.LambertII: lat0 = 46.8; k0 = 0.99987742; x0 = 600000; y0 = 200000; break;
                case LambertEnum.LambertIIe: lat0 = 46.8; k0 = 0.99987742; x0 = 600000; y0 = 2200000; break;
                case LambertEnum.LambertIII: lat0 = 44.1; k0 = 0.9998775; x0 = 600000; y0 = 200000; break;
                case LambertEnum.LambertIIICarto: lat0 = 44.1; k0 = 0.9998775; x0 = 600000; y0 = 3200000; break;
                case LambertEnum.LambertIV: lat0 = 42.165; k0 = 0.99994471; x0 = 234.358; y0 = 185861.369; break;
                case LambertEnum.LambertIVCarto: lat0 = 42.165; k0 = 0.99994471; x0 = 234.358; y0 = 4185861.369; break;
                default: throw new ArgumentException("No Lambert zone");
            }
            return string.Format(CultureInfo.InvariantCulture,
                "+proj=lcc +lat_1={0} +lat_0={0} +lon_0=0 +k_0={1} +x_0={2} +y_0={3} +a=6378249.2 +b=6356515 +pm=paris +units=m +no_defs",
                lat0, k0, x0, y0);
        }

        /// <summary>
        /// If the grid file is missing or unreadable, _grid stays null and every datum change falls
        /// back to T0.
        /// </summary>
        protected override void OpenCore()
        {
            _internalSide = Side(_internalZone, InternalProjectionParametersString);
            _externalSide = Side(_externalZone, ExternalProjectionParametersString);
            _grid = NtfGrid.Load(GridsFile);
        }

        /// <summary>System → NTF geographic (Lambert zone) or → WGS84 geographic (any other system).</summary>
        private static Proj4Projection Side(LambertEnum zone, string proj4)
        {
            // A Lambert side stops at NTF geographic with no datum shift; any other side reaches
            // WGS84 geographic through its own proj4 datum.
            var p = zone != LambertEnum.none
                ? new Proj4Projection(ZoneString(zone), NtfGeographic)
                : new Proj4Projection(proj4, GetWgs84ParametersString());
            p.Open();
            return p;
        }

        protected override Vertex ToExternal(double x, double y)
        {
            return Convert(_internalSide, _internalZone, _externalSide, _externalZone, x, y);
        }

        protected override Vertex ToInternal(double x, double y)
        {
            return Convert(_externalSide, _externalZone, _internalSide, _internalZone, x, y);
        }

        /// <summary>
        /// Step one takes x, y to geographic coordinates on the source side's datum. The datum is
        /// then changed only when exactly one side is Lambert: two zones stay on NTF, and two
        /// non-Lambert sides are both already WGS84. Finally, the target side's inverse maps the
        /// geographic point into the target system.
        /// </summary>
        private Vertex Convert(Proj4Projection from, LambertEnum fromZone, Proj4Projection to, LambertEnum toZone, double x, double y)
        {
            var geo = from.ConvertToExternalProjection(x, y);
            if (fromZone != LambertEnum.none && toZone == LambertEnum.none)
                geo = NtfToWgs84(geo);
            else if (fromZone == LambertEnum.none && toZone != LambertEnum.none)
                geo = Wgs84ToNtf(geo);
            return to.ConvertToInternalProjection(geo.X, geo.Y);
        }

        // Clarke 1880 IGN (NTF) and GRS80 (RGF93 / WGS84).
        private const double ClarkeA = 6378249.2, ClarkeB = 6356515;
        private const double Grs80A = 6378137, Grs80F = 1 / 298.257222101;

        /// <summary>
        /// Heights are taken as zero in ToCartesian and dropped by ToGeographic, so only longitude
        /// and latitude are carried across.
        /// </summary>
        private Vertex NtfToWgs84(Vertex ntf)
        {
            var xyz = ToCartesian(ntf.X, ntf.Y, ClarkeA, 1 - ClarkeB / ClarkeA);
            // The grid is indexed by RGF93 positions: first place the point with the mean shift.
            var approx = ToGeographic(xyz[0] + T0[0], xyz[1] + T0[1], xyz[2] + T0[2], Grs80A, Grs80F);
            var t = Shift(approx);
            return ToGeographic(xyz[0] + t[0], xyz[1] + t[1], xyz[2] + t[2], Grs80A, Grs80F);
        }

        private Vertex Wgs84ToNtf(Vertex wgs)
        {
            // Here the point is already in RGF93/WGS84, so the grid is read at it directly and the
            // translation is subtracted.
            var t = Shift(wgs);
            var xyz = ToCartesian(wgs.X, wgs.Y, Grs80A, Grs80F);
            return ToGeographic(xyz[0] - t[0], xyz[1] - t[1], xyz[2] - t[2], ClarkeA, 1 - ClarkeB / ClarkeA);
        }

        private double[] Shift(Vertex rgf)
        {
            // Null means either no grid at all or a point outside the grid's complete cells; both
            // give the mean translation.
            return (_grid == null ? null : _grid.Interpolate(rgf.X, rgf.Y)) ?? T0;
        }

        private static double[] ToCartesian(double lon, double lat, double a, double f)
        {
            // N is the prime-vertical radius of curvature; with height zero, lon 0, lat 0 gives
            // (a, 0, 0).
            double e2 = f * (2 - f), l = lon * Math.PI / 180, p = lat * Math.PI / 180;
            var n = a / Math.Sqrt(1 - e2 * Math.Sin(p) * Math.Sin(p));
            return new[] { n * Math.Cos(p) * Math.Cos(l), n * Math.Cos(p) * Math.Sin(l), n * (1 - e2) * Math.Sin(p) };
        }

        private static Vertex ToGeographic(double x, double y, double z, double a, double f)
        {
            double e2 = f * (2 - f), r = Math.Sqrt(x * x + y * y);
            // The starting latitude is the one a point on the surface would have; ten fixed rounds
            // of the usual fixed-point update then refine it, and no convergence test is made.
            var lat = Math.Atan2(z, r * (1 - e2));
            for (var i = 0; i < 10; i++)
            {
                var n = a / Math.Sqrt(1 - e2 * Math.Sin(lat) * Math.Sin(lat));
                lat = Math.Atan2(z + e2 * n * Math.Sin(lat), r);
            }
            return new Vertex(Math.Atan2(y, x) * 180 / Math.PI, lat * 180 / Math.PI);
        }

        /// <summary>
        /// IGN grid of NTF → RGF93 translations (TX TY TZ in metres) at lon/lat nodes in degrees.
        /// Lines starting with GR3D are the header; each other line holds (after an optional node
        /// number) lon lat TX TY TZ.
        /// </summary>
        private class NtfGrid
        {
            /// <summary>
            /// Shared by all instances and guarded by the lock. A null result from Read is stored
            /// as well, so that path is not read again in this process.
            /// </summary>
            private static readonly Dictionary<string, NtfGrid> Cache = new Dictionary<string, NtfGrid>();
            private readonly Dictionary<long, double[]> _nodes = new Dictionary<long, double[]>();
            private double _lonMin, _latMin, _step;

            internal static NtfGrid Load(string path)
            {
                // A missing file returns before the cache is touched, so a file copied in later is
                // still found by the next OpenCore.
                if (string.IsNullOrEmpty(path) || !File.Exists(path))
                    return null;
                lock (Cache)
                {
                    NtfGrid grid;
                    if (!Cache.TryGetValue(path, out grid))
                        Cache[path] = grid = Read(path);
                    return grid;
                }
            }

            private static NtfGrid Read(string path)
            {
                var rows = new List<double[]>();
                foreach (var line in File.ReadLines(path))
                {
                    if (line.TrimStart().StartsWith("GR3D")) continue;
                    var t = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    // The first token containing a '.' is taken as the longitude, which skips an
                    // integer node number in front of it. For example, "12 -5.5 41.0 -165.3 -67.1
                    // 316.0" takes the values from -5.5 onwards. Columns after the fifth value are
                    // ignored.
                    var i = Array.FindIndex(t, s => s.Contains("."));
                    if (i < 0 || t.Length < i + 5) continue;
                    rows.Add(Enumerable.Range(i, 5).Select(k => double.Parse(t[k], CultureInfo.InvariantCulture)).ToArray());
                }
                // The step is the gap between the two smallest distinct longitudes and is used for
                // latitude too; fewer than two longitudes gives no grid.
                var lons = rows.Select(r => r[0]).Distinct().OrderBy(v => v).ToList();
                if (lons.Count < 2) return null;
                var grid = new NtfGrid { _lonMin = lons[0], _latMin = rows.Min(r => r[1]), _step = lons[1] - lons[0] };
                foreach (var r in rows)
                    grid._nodes[grid.Key(grid.Index(r[0], grid._lonMin), grid.Index(r[1], grid._latMin))] = new[] { r[2], r[3], r[4] };
                return grid;
            }

            private long Index(double v, double min) { return (long)Math.Round((v - min) / _step); }
            /// <summary>
            /// Keys stay distinct as long as the latitude index j lies between 0 and 99999.
            /// </summary>
            private long Key(long i, long j) { return i * 100000 + j; }

            /// <summary>Bilinear translation at lon/lat, or null outside the grid.</summary>
            internal double[] Interpolate(double lon, double lat)
            {
                // u and v are fractional node indices; the cell's lower-left node is (floor u,
                // floor v). All four corners must exist, so a point on the grid edge or next to a
                // gap gives null. For example, with step 0.1, x = 0.7 and y = 0.2, the corner
                // weights are 0.24, 0.56, 0.06 and 0.14, which sum to 1.
                double u = (lon - _lonMin) / _step, v = (lat - _latMin) / _step;
                long i = (long)Math.Floor(u), j = (long)Math.Floor(v);
                double[] a, b, c, d;
                if (!_nodes.TryGetValue(Key(i, j), out a) || !_nodes.TryGetValue(Key(i + 1, j), out b) ||
                    !_nodes.TryGetValue(Key(i, j + 1), out c) || !_nodes.TryGetValue(Key(i + 1, j + 1), out d))
                    return null;
                double x = u - i, y = v - j;
                return Enumerable.Range(0, 3).Select(k => (1 - x) * (1 - y) * a[k] + x * (1 - y) * b[k] + (1 - x) * y * c[k] + x * y * d[k]).ToArray();
            }
        }
    }
}
