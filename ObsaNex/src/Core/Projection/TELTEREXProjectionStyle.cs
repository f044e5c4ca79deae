/*
 * Describes a map projection by a name, a type and a numeric code, plus an optional custom
 * parameter string. getProjectionString turns it into a Proj4 parameter string through ThinkGeo's
 * lookup helpers, and GetProjectionUnit picks degrees or meters. The Is* checks and getLambertEnum
 * classify the projection by comparing its EPSG code with the constants at the end of the class.
 * Serialize and ToString write out the type and code, and ToShortString cuts a short display label
 * out of the name.
 */
using System;
using System.Linq;

namespace ObsaNex.Core.Projection
{
    public class TELTEREXProjectionStyle
    {
        /// <summary>
        /// String containing the name of projection
        /// </summary>
        public string Name;
        /// <summary>
        /// Decides how ProjCode is looked up; getProjectionString resolves only EPSG and ESRI.
        /// </summary>
        public TELTEREXProjType ProjType;
        public Int32 ProjCode;
        /// <summary>
        /// When set, this replaces the code lookup in getProjectionString, except for the WGS84 and
        /// Google codes, which are checked first.
        /// </summary>
        public string CustomProjectionString;

        //it Has been Implemented for a proper serialize / deserialize.
        //the old method GetNameAndCode should be avoid
        public override string ToString()
        {
            // Adds the name to the type and code; for example, "Lambert 93 (EPSG:2154)".
            return string.Format("{0} ({1}:{2})", Name, ProjType, ProjCode);
        }

        public string ToShortString()
        {
            // Keeps the text after the first "(", then cuts at the first "/" and at the first ")".
            // For example, "Lambert 93 (D93/CC42 Méré/CC42)" becomes "D93/CC42 Méré/CC42)" and
            // then "D93". A name with none of these characters is returned unchanged.
            string result = Name;

            //Lambert 93 (D93/CC42 Méré/CC42)
            if (result.Contains("("))
                result = result.Substring(result.IndexOf("(")+1);

            if (result.Contains("/"))
                result = result.Substring(0, result.IndexOf("/"));

            //Lambert I/II/III/IV Conforme - (échelle carto)
            if (result.Contains(")"))
                result = result.Substring(0, result.IndexOf(")"));

            return result;
        }

        public string Serialize()
        {
            // Writes only type and code, so Name and CustomProjectionString are not carried in
            // this form.
            return string.Format("{0}:{1}", ProjType, ProjCode);
        }     


        //Finaly more usefull
        public string getProjectionString()
        {
            // Falls back to the literal "Unknow" when the chosen source yields an empty or
            // whitespace string, as happens for a type other than EPSG or ESRI that has no custom
            // string.
            string proj4String = "";


            if (IsWGS84())
                return ThinkGeo.MapSuite.Shapes.Proj4Projection.GetWgs84ParametersString();
            if (IsGoogleMap())
                return ThinkGeo.MapSuite.Shapes.Proj4Projection.GetGoogleMapParametersString();

                    if (!string.IsNullOrEmpty(CustomProjectionString))
            {
                proj4String = CustomProjectionString;
            }
            else
            {
                if (ProjType == TELTEREXProjType.EPSG)
                    proj4String = ThinkGeo.MapSuite.Shapes.Proj4Projection.GetEpsgParametersString(ProjCode);
                else if (ProjType == TELTEREXProjType.ESRI)
                    proj4String = ThinkGeo.MapSuite.Shapes.Proj4Projection.GetEsriParametersString(ProjCode);
            }

            if (string.IsNullOrWhiteSpace(proj4String))
                proj4String = "Unknow";

            return proj4String;
        }

        public ThinkGeo.MapSuite.GeographyUnit GetProjectionUnit()
        {
            // Only EPSG 4326 and 4171 count as geographic; every other code, and any projection
            // defined only by a custom string, is treated as meters.
            if (this.IsWGS84() || this.IsRGF83())
                return ThinkGeo.MapSuite.GeographyUnit.DecimalDegree;
            else
                return ThinkGeo.MapSuite.GeographyUnit.Meter;
        }

        internal MapSuite.Projection.Custom.LambertEnum getLambertEnum()
        {
            // Only EPSG codes map to a Lambert grid. Each of the eight Lambert zone codes, plain
            // and Carto, maps to its enum value, and everything else gives none.
            if (ProjType != TELTEREXProjType.EPSG) return MapSuite.Projection.Custom.LambertEnum.none;

            if (ProjCode == LambertI)
                return MapSuite.Projection.Custom.LambertEnum.LambertI;
            if (ProjCode == LambertICarto)
                return MapSuite.Projection.Custom.LambertEnum.LambertICarto;
            if (ProjCode == LambertII)
                return MapSuite.Projection.Custom.LambertEnum.LambertII;
            if (ProjCode == LambertIIe)
                return MapSuite.Projection.Custom.LambertEnum.LambertIIe;
            if (ProjCode == LambertIII)
                return MapSuite.Projection.Custom.LambertEnum.LambertIII;
            if (ProjCode == LambertIIICarto)
                return MapSuite.Projection.Custom.LambertEnum.LambertIIICarto;
            if (ProjCode == LambertIV)
                return MapSuite.Projection.Custom.LambertEnum.LambertIV;
            if (ProjCode == LambertIVCarto)
                return MapSuite.Projection.Custom.LambertEnum.LambertIVCarto;

            return MapSuite.Projection.Custom.LambertEnum.none;
        }

        public bool IsGoogleMap()
        {
            return (ProjType == TELTEREXProjType.EPSG && ProjCode == TELTEREXProjectionStyle.Google);
        }

        public bool IsWGS84()
        {
            return (ProjType == TELTEREXProjType.EPSG && ProjCode == TELTEREXProjectionStyle.WGS84);
        }

        public bool IsLambert93()
        {
            return (ProjType == TELTEREXProjType.EPSG && ProjCode == TELTEREXProjectionStyle.Lambert93);
        }

        public bool IsRGF83()
        {
            return (ProjType == TELTEREXProjType.EPSG && ProjCode == TELTEREXProjectionStyle.RGF83);
        }

        internal bool isLambertGrid()
        {
            return (getLambertEnum() != MapSuite.Projection.Custom.LambertEnum.none);
        }
        /// <summary>
        /// EPSG codes that the Is* checks and getLambertEnum compare against ProjCode.
        /// </summary>
        public const int WGS84 = 4326;
        public const int RGF83 = 4171;
        public const int Google = 3857;
        public const int Lambert93 = 2154;
        public const int LambertI = 27561;
        public const int LambertII = 27562;
        public const int LambertIII = 27563;
        public const int LambertIV = 27564;
        public const int LambertICarto = 27571;
        public const int LambertIIe = 27572;
        public const int LambertIIICarto = 27573;
        public const int LambertIVCarto = 27574;
        public const int CC42 = 3942;
        public const int CC43 = 3943;
        public const int CC44 = 3944;
        public const int CC45 = 3945;
        public const int CC46 = 3946;
        public const int CC47 = 3947;
        public const int CC48 = 3948;
        public const int CC49 = 3949;
        public const int CC50 = 3950;
    }
}
