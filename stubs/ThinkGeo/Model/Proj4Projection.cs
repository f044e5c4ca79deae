// Stand-in for ThinkGeo MapSuite: ThinkGeo.MapSuite.Shapes.Proj4Projection. The proj4 strings of the internal
// and external systems are turned into ProjNET coordinate systems; conversions go through ProjNET transforms.
// Known EPSG text: 4326 and 3857 only (other systems bring their proj4 text).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;

namespace ThinkGeo.MapSuite.Shapes
{
    public partial class Proj4Projection : Projection
    {
        private MathTransform[] _toExternal;
        private MathTransform[] _toInternal;

        public Proj4Projection() { }

        public Proj4Projection(string internalProjectionParametersString, string externalProjectionParametersString)
        {
            InternalProjectionParametersString = internalProjectionParametersString;
            ExternalProjectionParametersString = externalProjectionParametersString;
        }

        public string InternalProjectionParametersString { get; set; }
        public string ExternalProjectionParametersString { get; set; }

        protected override void OpenCore()
        {
            var inner = Proj4Parser.ToCoordinateSystem(InternalProjectionParametersString);
            var outer = Proj4Parser.ToCoordinateSystem(ExternalProjectionParametersString);
            _toExternal = Steps(inner, outer);
            _toInternal = Steps(outer, inner);
        }

        // As proj4, two datums with the same shift to WGS84 and ellipsoids alike within its tolerance (GRS80 and
        // WGS84) are one datum: no geocentric step, which ProjNET does with millimetres of error each way.
        private static MathTransform[] Steps(CoordinateSystem from, CoordinateSystem to)
        {
            var factory = new CoordinateTransformationFactory();
            GeographicCoordinateSystem g1 = Geographic(from), g2 = Geographic(to);
            if (!Proj4Parser.SameDatum(g1.HorizontalDatum, g2.HorizontalDatum))
                return new[] { factory.CreateFromCoordinateSystems(from, to).MathTransform };
            var between = new CoordinateSystemFactory().CreateGeographicCoordinateSystem("geog", g2.AngularUnit, g1.HorizontalDatum, g2.PrimeMeridian, g2.GetAxis(0), g2.GetAxis(1));
            return new[] { factory.CreateFromCoordinateSystems(from, between).MathTransform, factory.CreateFromCoordinateSystems(g2, to).MathTransform };
        }

        private static GeographicCoordinateSystem Geographic(CoordinateSystem cs)
        {
            return cs as GeographicCoordinateSystem ?? ((ProjectedCoordinateSystem)cs).GeographicCoordinateSystem;
        }

        private static Vertex Transform(MathTransform[] steps, double x, double y)
        {
            if (steps == null) throw new InvalidOperationException("The projection is not open.");
            foreach (var step in steps) (x, y) = step.Transform(x, y);
            return new Vertex(x, y);
        }

        protected override Vertex ToExternal(double x, double y) { return Transform(_toExternal, x, y); }

        protected override Vertex ToInternal(double x, double y) { return Transform(_toInternal, x, y); }

        public static string GetWgs84ParametersString() { return "+proj=longlat +ellps=WGS84 +datum=WGS84 +no_defs"; }

        public static string GetGoogleMapParametersString()
        {
            return "+proj=merc +a=6378137 +b=6378137 +lat_ts=0.0 +lon_0=0.0 +x_0=0.0 +y_0=0 +k=1.0 +units=m +nadgrids=@null +no_defs";
        }

        /// <summary>Only 4326 and 3857 are known here; other codes give "".</summary>
        public static string GetEpsgParametersString(int srid)
        {
            if (srid == 4326) return GetWgs84ParametersString();
            if (srid == 3857) return GetGoogleMapParametersString();
            // MapSuite looks any other code up in its full EPSG table and returns that system's
            // proj4 text.
            return "";
        }

        /// <summary>No ESRI table here: always "".</summary>
        public static string GetEsriParametersString(int srid) { return ""; }

        /// <summary>The WGS84 UTM zone holding the centre of <paramref name="baseShape"/> (given in <paramref name="sourceProjection"/>).</summary>
        public static string GetLocalUtmZoneParametersString(BaseShape baseShape, string sourceProjection)
        {
            var c = baseShape.GetCenterPoint();
            var lonLat = new Vertex(c.X, c.Y);
            if (!Proj4Parser.IsLongLat(sourceProjection))
            {
                var p = new Proj4Projection(sourceProjection, GetWgs84ParametersString());
                p.Open();
                lonLat = p.ConvertToExternalProjection(c.X, c.Y);
            }
            var zone = Math.Max(1, Math.Min(60, (int)Math.Floor((lonLat.X + 180) / 6) + 1));
            return "+proj=utm +zone=" + zone + (lonLat.Y < 0 ? " +south" : "") + " +ellps=WGS84 +datum=WGS84 +units=m +no_defs";
        }
    }

    /// <summary>proj4 text → ProjNET coordinate system (longlat, lcc, tmerc, utm, merc).</summary>
    internal static class Proj4Parser
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        internal static Dictionary<string, string> Parse(string proj4)
        {
            var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var token in (proj4 ?? "").Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var t = token.TrimStart('+');
                var i = t.IndexOf('=');
                d[i < 0 ? t : t.Substring(0, i)] = i < 0 ? "" : t.Substring(i + 1);
            }
            return d;
        }

        internal static bool IsLongLat(string proj4)
        {
            string proj;
            return Parse(proj4).TryGetValue("proj", out proj) && (proj == "longlat" || proj == "latlong" || proj == "lonlat" || proj == "latlon");
        }

        private static double Get(Dictionary<string, string> d, string key, double defaultValue)
        {
            string v;
            return d.TryGetValue(key, out v) && v != "" ? double.Parse(v, Inv) : defaultValue;
        }

        private static string N(double v) { return v.ToString("R", Inv); }

        // proj4's datum comparison: same semi-major axis, eccentricities squared within 5e-11, same shift to WGS84
        internal static bool SameDatum(HorizontalDatum d1, HorizontalDatum d2)
        {
            Func<Ellipsoid, double> es = e => { var f = 1 / e.InverseFlattening; return 2 * f - f * f; };
            Func<HorizontalDatum, Wgs84ConversionInfo> shift = d => d.Wgs84Parameters ?? new Wgs84ConversionInfo();
            return d1.Ellipsoid.SemiMajorAxis == d2.Ellipsoid.SemiMajorAxis && Math.Abs(es(d1.Ellipsoid) - es(d2.Ellipsoid)) < 5e-11
                   && shift(d1).Equals(shift(d2));
        }

        internal static CoordinateSystem ToCoordinateSystem(string proj4)
        {
            var d = Parse(proj4);
            string proj;
            if (!d.TryGetValue("proj", out proj))
                throw new ArgumentException("Not a proj4 string: '" + proj4 + "'");

            // Spherical web mercator keeps WGS84 longitudes and latitudes.
            if (proj == "merc" && Get(d, "a", 0) == 6378137 && Get(d, "b", 0) == 6378137)
                return ProjectedCoordinateSystem.WebMercator;

            double a, rf;
            var geogcs = GeogCs(d, out a, out rf);
            if (IsLongLat(proj4))
                return new CoordinateSystemFactory().CreateFromWkt(geogcs);
            // ProjNET ignores the prime meridian of a projected system: it goes into the central meridian.
            string spm;
            var pm = d.TryGetValue("pm", out spm) ? PrimeMeridian(spm) : 0;
            if (pm != 0) geogcs = geogcs.Replace("PRIMEM[\"pm\"," + N(pm) + "]", "PRIMEM[\"pm\",0]");

            string projection;
            var p = new List<string>();
            var lat0 = Get(d, "lat_0", 0);
            var lon0 = Get(d, "lon_0", 0) + pm;
            var k = Get(d, "k_0", Get(d, "k", 1));
            var x0 = Get(d, "x_0", 0);
            var y0 = Get(d, "y_0", 0);
            switch (proj)
            {
                case "lcc":
                    var lat1 = Get(d, "lat_1", lat0);
                    var lat2 = Get(d, "lat_2", lat1);
                    // One standard parallel with a scale factor: ProjNET has only the 2SP form (without
                    // scale factor), so the two parallels where the scale is 1 are used instead.
                    if (lat1 == lat2 && k != 1)
                    {
                        lat0 = lat1;
                        lat1 = UnitScaleParallel(lat0, k, a, rf, -1);
                        lat2 = UnitScaleParallel(lat0, k, a, rf, +1);
                        k = 1;
                    }
                    projection = "Lambert_Conformal_Conic_2SP";
                    p.Add(Param("standard_parallel_1", lat1));
                    p.Add(Param("standard_parallel_2", lat2));
                    p.Add(Param("latitude_of_origin", lat0));
                    p.Add(Param("central_meridian", lon0));
                    p.Add(Param("scale_factor", k));
                    break;
                case "utm":
                    projection = "Transverse_Mercator";
                    lon0 = Get(d, "zone", 31) * 6 - 183;
                    k = 0.9996;
                    x0 = 500000;
                    y0 = d.ContainsKey("south") ? 10000000 : 0;
                    p.Add(Param("latitude_of_origin", 0));
                    p.Add(Param("central_meridian", lon0));
                    p.Add(Param("scale_factor", k));
                    break;
                case "tmerc":
                    projection = "Transverse_Mercator";
                    p.Add(Param("latitude_of_origin", lat0));
                    p.Add(Param("central_meridian", lon0));
                    p.Add(Param("scale_factor", k));
                    break;
                case "merc":
                    if (d.ContainsKey("lat_ts"))
                    {
                        projection = "Mercator_2SP";
                        p.Add(Param("standard_parallel_1", Get(d, "lat_ts", 0)));
                    }
                    else
                    {
                        projection = "Mercator_1SP";
                        p.Add(Param("scale_factor", k));
                    }
                    p.Add(Param("latitude_of_origin", lat0));
                    p.Add(Param("central_meridian", lon0));
                    break;
                default:
                    // Any proj value other than longlat, merc, lcc, utm and tmerc throws here,
                    // while proj4 itself supports many more projections.
                    throw new NotSupportedException("proj=" + proj);
            }
            p.Add(Param("false_easting", x0));
            p.Add(Param("false_northing", y0));
            var wkt = "PROJCS[\"" + proj + "\"," + geogcs + ",PROJECTION[\"" + projection + "\"]," + string.Join(",", p) + ",UNIT[\"metre\",1]]";
            return new CoordinateSystemFactory().CreateFromWkt(wkt);
        }

        /// <summary>The latitude (south: side -1, north: +1) where a one-parallel Lambert cone of scale k0 at lat0 has scale 1.</summary>
        private static double UnitScaleParallel(double lat0, double k0, double a, double rf, int side)
        {
            var e = rf == 0 ? 0 : Math.Sqrt((2 - 1 / rf) / rf);
            Func<double, double> m = phi => Math.Cos(phi) / Math.Sqrt(1 - e * e * Math.Sin(phi) * Math.Sin(phi));
            Func<double, double> t = phi => Math.Tan(Math.PI / 4 - phi / 2) / Math.Pow((1 - e * Math.Sin(phi)) / (1 + e * Math.Sin(phi)), e / 2);
            var p0 = lat0 * Math.PI / 180;
            var n = Math.Sin(p0);
            Func<double, double> scale = phi => k0 * m(p0) * Math.Pow(t(phi), n) / (m(phi) * Math.Pow(t(p0), n)) - 1;
            double lo = p0, hi = p0 + side * 30 * Math.PI / 180;
            for (var i = 0; i < 200; i++)
            {
                var mid = (lo + hi) / 2;
                if (Math.Sign(scale(mid)) == Math.Sign(scale(lo))) lo = mid; else hi = mid;
            }
            return (lo + hi) / 2 * 180 / Math.PI;
        }

        private static double PrimeMeridian(string pm)
        {
            return pm == "paris" ? 2.337229166667 : pm == "greenwich" ? 0 : double.Parse(pm, Inv);
        }

        private static string Param(string name, double value) { return "PARAMETER[\"" + name + "\"," + N(value) + "]"; }

        private static string GeogCs(Dictionary<string, string> d, out double a, out double rf)
        {
            a = 6378137; rf = 298.257223563;
            double[] towgs84 = null;
            string datum, ellps;
            // Only the WGS84 and NTF datum names are recognised here. Any other +datum value is
            // passed over, so that system gets a zero shift to WGS84 unless it also gives
            // +towgs84. proj4 knows further datum names and their shifts.
            if (d.TryGetValue("datum", out datum))
            {
                if (datum == "WGS84") towgs84 = new double[7];
                else if (datum == "NTF") { ellps = "clrk80ign"; d["ellps"] = ellps; towgs84 = new double[] { -168, -60, 320, 0, 0, 0, 0 }; }
            }
            if (d.TryGetValue("ellps", out ellps))
            {
                switch (ellps)
                {
                    case "WGS84": a = 6378137; rf = 298.257223563; break;
                    case "GRS80": a = 6378137; rf = 298.257222101; break;
                    case "clrk80ign": a = 6378249.2; rf = 293.4660212936269; break;
                    case "clrk80": a = 6378249.145; rf = 293.4663; break;
                    case "intl": a = 6378388; rf = 297; break;
                    case "bessel": a = 6377397.155; rf = 299.1528128; break;
                    // Ellipsoid names other than the six above throw here, while proj4 accepts a
                    // much longer list.
                    default: throw new NotSupportedException("ellps=" + ellps);
                }
            }
            if (d.ContainsKey("a"))
            {
                a = Get(d, "a", a);
                if (d.ContainsKey("rf")) rf = Get(d, "rf", rf);
                else if (d.ContainsKey("b")) { var b = Get(d, "b", a); rf = b == a ? 0 : a / (a - b); }
            }
            string tw;
            if (d.TryGetValue("towgs84", out tw))
            {
                var v = tw.Split(',').Select(s => double.Parse(s, Inv)).ToList();
                while (v.Count < 7) v.Add(0);
                towgs84 = v.ToArray();
            }
            // The +nadgrids key is never read, so a grid named there is not applied. proj4 shifts
            // coordinates through the named grid files.
            if (towgs84 == null) towgs84 = new double[7];
            string spm;
            var pm = d.TryGetValue("pm", out spm) ? PrimeMeridian(spm) : 0;
            return "GEOGCS[\"geog\",DATUM[\"datum\",SPHEROID[\"ellps\"," + N(a) + "," + N(rf) + "],TOWGS84[" +
                   string.Join(",", towgs84.Select(N)) + "]],PRIMEM[\"pm\"," + N(pm) + "],UNIT[\"degree\",0.0174532925199433]]";
        }
    }
}
