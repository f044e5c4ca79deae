/*
 * Keeps a process-wide list of projection styles loaded from a text file and builds coordinate
 * transformations between them. Load must run before any lookup, because lookups throw
 * NullReferenceException while the list is empty. Styles are found by type and numeric code; the
 * three common styles are looked up as EPSG codes and kept in static fields once found.
 * GetProjection uses a Lambert-grid transformation when either side is a Lambert grid and a Proj4
 * one otherwise, and opens it before returning.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ThinkGeo.MapSuite.Shapes;

namespace ObsaNex.Core.Projection
{
    public static class ProjectionManager
    {
        /// <summary>
        /// List of supported projection
        /// </summary>
        public static readonly List<TELTEREXProjectionStyle> Projections = new List<TELTEREXProjectionStyle>();

        private static TELTEREXProjectionStyle _cachedWGS84;

        /// <summary>
        /// Projection en WGS84
        /// </summary>
        public static TELTEREXProjectionStyle ProjectionStyleWgs84
        {
            // A null lookup result is not stored, so the lookup is repeated on each access until a
            // style is found.
            get { return _cachedWGS84 ?? (_cachedWGS84 = GetProjectionStyle(TELTEREXProjectionStyle.WGS84)); }
        }

        private static TELTEREXProjectionStyle _cachedLambert93;

        public static TELTEREXProjectionStyle ProjectionStyleLambert93
        {
            get { return _cachedLambert93 ?? (_cachedLambert93 = GetProjectionStyle(TELTEREXProjectionStyle.Lambert93)); }
        }

        private static TELTEREXProjectionStyle _cachedGoogle;

        public static TELTEREXProjectionStyle ProjectionStyleGoogle
        {
            get { return _cachedGoogle ?? (_cachedGoogle = GetProjectionStyle(TELTEREXProjectionStyle.Google)); }
        }

        public static void Load(string fSource)
        {
            // Lines are read as Latin-1; lines that Parse rejects are skipped without error.
            using (var r = new StreamReader(fSource, Encoding.GetEncoding("iso-8859-1")))
            {
                string l;
                while ((l = r.ReadLine()) != null)
                {
                    var projection = Parse(l);
                    if (projection != null)
                    {
                        Projections.Add(projection);
                    }
                }
            }
        }

        public static TELTEREXProjectionStyle Deserialize(string value)
        {
            return DeserializeOrDefault(value, null);
        }

        public static TELTEREXProjectionStyle DeserializeOrDefault(string value, TELTEREXProjectionStyle _default)
        {
            // An empty list is signalled by throwing rather than by returning the default.
            if (Projections.Count == 0)
                throw new NullReferenceException();

            // Finds the first "LETTERS:digits" anywhere in the value, for example "EPSG:1234"
            // gives EPSG and 1234. Other letters map to None. If the pattern matches but no style
            // has that code, the result is null rather than _default; _default is returned only
            // when there is no match at all.
            var m = Regex.Match(value, @"([A-Z]+):(\d+)");
            if (m.Success)
            {
                var sType = m.Groups[1].Value.Trim();
                var scode = m.Groups[2].Value.Trim();

                var pType = TELTEREXProjType.None;
                if (sType == "EPSG")
                    pType = TELTEREXProjType.EPSG;
                else if (sType == "ESRI")
                    pType = TELTEREXProjType.ESRI;
                var code = int.Parse(scode);

                return GetProjectionStyle(pType, code);
            }
            return _default;
        }

        /// <summary>
        /// Get projection from internal to WGS84
        /// </summary>
        /// <param name="internalProjection">Projection origin</param>
        /// <returns>ProjectinTo84</returns>
        public static Proj4Projection GetProjectionToWGS84(TELTEREXProjectionStyle internalProjection)
        {
            return GetProjection(internalProjection, ProjectionStyleWgs84);
        }

        /// <summary>
        /// Get projection from WGS84 to external
        /// </summary>
        /// <param name="externalProjection">Projection destination</param>
        /// <returns>ProjectionFromWGS84</returns>
        public static Proj4Projection GetProjectionFromWGS84(TELTEREXProjectionStyle externalProjection)
        {
            return GetProjection(ProjectionStyleWgs84, externalProjection);
        }

        /// <summary>
        /// Give projection from Style1 style to Style2 style
        /// </summary>
        public static Proj4Projection GetProjection(TELTEREXProjectionStyle internalProjection,
            TELTEREXProjectionStyle externalProjection)
        {
            // Equal styles need no conversion; callers such as MntGrid.Projette treat the null
            // result as the identity.
            if (internalProjection == externalProjection)
                return null;

            Proj4Projection res;

            // A Lambert-grid side is passed as its enum and the other side as its projection
            // string.
            if (internalProjection.isLambertGrid() && externalProjection.isLambertGrid())
            {
                res = new MapSuite.Projection.Custom.LambertGrid_Projection(internalProjection.getLambertEnum(),
                    externalProjection.getLambertEnum());
            }
            else if (internalProjection.isLambertGrid())
            {
                res = new MapSuite.Projection.Custom.LambertGrid_Projection(internalProjection.getLambertEnum(),
                    externalProjection.getProjectionString());
            }
            else if (externalProjection.isLambertGrid())
            {
                res = new MapSuite.Projection.Custom.LambertGrid_Projection(internalProjection.getProjectionString(),
                    externalProjection.getLambertEnum());
            }
            else
            {
                res = new Proj4Projection(internalProjection.getProjectionString(),
                    externalProjection.getProjectionString());
            }

            // Open the projection
            res.Open();

            return res;
        }


        public static TELTEREXProjectionStyle GetProjectionStyle(int value)
        {
            return GetProjectionStyle(TELTEREXProjType.EPSG, value);
        }

        private static TELTEREXProjectionStyle Parse(string value)
        {
            // Expects "name (TYPE:code)", optionally followed by "(custom)"; for example "Mon
            // système (EPSG:1234) (+proj=x)" gives Name "Mon système", EPSG, code 1234 and custom
            // "+proj=x". Without the last group, custom is "".
            var m = Regex.Match(value, @"(.+)\(([A-Z]+):(\d+)\)(\s*\((.+)\))?");
            if (m.Success)
            {
                var customName = m.Groups[1].Value.Trim();
                var sType = m.Groups[2].Value.Trim();
                var scode = m.Groups[3].Value.Trim();
                var custom = m.Groups[5].Value.Trim();

                var pType = TELTEREXProjType.None;
                if (sType == "EPSG")
                    pType = TELTEREXProjType.EPSG;
                else if (sType == "ESRI")
                    pType = TELTEREXProjType.ESRI;

                var code = int.Parse(scode);
                return new TELTEREXProjectionStyle
                {
                    Name = customName,
                    ProjCode = code,
                    ProjType = pType,
                    CustomProjectionString = custom,
                };
            }
            return null;
        }

        private static TELTEREXProjectionStyle GetProjectionStyle(TELTEREXProjType pType, int value)
        {
            if (Projections.Count == 0)
                throw new NullReferenceException();
            // The first style with the same type and code wins; the result is null when there is
            // none.
            return Projections.FirstOrDefault(
                style => style.ProjType == pType && style.ProjCode == value);
        }
    }
}
