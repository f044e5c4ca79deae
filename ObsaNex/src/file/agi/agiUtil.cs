using ObsaNex.Core;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml;

namespace ObsaNex.file.agi
{
    /// <summary>
    /// Attribute names and element tags in this class are file-format literals, so they must not be
    /// translated by localization tools.
    /// </summary>
    [Localizable(false)]
    public class agiUtil
    {
        /// <summary>
        /// File extension of the survey format, including the leading dot.
        /// </summary>
        public const string Extension = ".agi";

        #region ReadAttributes

        // Les méthodes ci_dessous, sont anologues à celles de XMLHelper, mais attendent un XMLReader en param

        /// <summary>
        /// Recupération d'un attribute d'un XMLReader.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="Attribute"></param>
        /// <returns>'' en cas d'échec</returns>
        public static string ReadAttributeNotNull(XmlReader reader, string Attribute)
        {
            // Any reader failure is swallowed and mapped to an empty string, so callers can never
            // tell a missing attribute from an empty one.
            try
            {

                string retour = reader.GetAttribute(Attribute);
                if (string.IsNullOrEmpty(retour))
                {
                    return "";
                }
                return retour;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Recupération d'un attribute d'un XMLReader.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="Attribute"></param>
        /// <returns>0 en cas d'echec</returns>
        public static int ReadIntAttribute(XmlReader reader, string Attribute)
        {
            // Missing, empty or unparsable values, and values outside the Int32 range, all come
            // back as 0, which is indistinguishable from a real zero.
            try
            {

                string retour = reader.GetAttribute(Attribute);
                if (String.IsNullOrEmpty(retour))
                {
                    return 0;
                }
                // Invariant culture makes "12" parse the same on every device locale; a thousands
                // separator such as "1,200" fails and yields 0.
                return Int32.Parse(retour, CultureInfo.InvariantCulture);
            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// Recupération d'un attribute d'un XMLReader.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="Attribute"></param>
        /// <returns>NaN en cas d'échec</returns>
        public static double ReadDoubleAttribute(XmlReader reader, string Attribute)
        {
            // Unlike the int and float readers, failure yields NaN, so a real 0.0 coordinate stays
            // distinguishable from a missing one; callers must test with double.IsNaN, not ==.
            try
            {

                string retour = reader.GetAttribute(Attribute);
                if (String.IsNullOrEmpty(retour))
                {
                    return Double.NaN;
                }
                // Invariant culture requires a dot decimal separator: "46.5" reads as 46.5 even on
                // a French device, where "46,5" would fail and give NaN.
                return Double.Parse(retour, CultureInfo.InvariantCulture);
            }
            catch
            {
                return Double.NaN;
            }
        }

        /// <summary>
        /// Recupération d'un attribute d'un XMLReader.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="Attribute"></param>
        /// <returns>0 en cas d'échec</returns>
        public static float ReadFloatAttribute(XmlReader reader, string Attribute)
        {
            // Failure yields 0 rather than NaN, so a missing float value reads the same as a
            // measured zero.
            try
            {

                string retour = reader.GetAttribute(Attribute);
                if (String.IsNullOrEmpty(retour))
                {
                    return 0;
                }
                // Single precision keeps about 7 significant digits, so "1234.56789" comes back as
                // roughly 1234.568.
                return Single.Parse(retour, CultureInfo.InvariantCulture);
            }
            catch
            {
                return 0;
            }
        }




        /// <summary>
        /// Recupération d'un attribute d'un XMLNode.
        /// </summary>
        /// <param name="nRoot"></param>
        /// <param name="Attribute"></param>
        /// <returns>'' en cas d'échec</returns>
        public static string ReadAttributeNotNull(XmlNode nRoot, string Attribute)
        {
            // Same empty-string-on-failure rule as the XmlReader overload, for callers working on
            // a loaded XmlNode.
            try
            {
                return XmlHelper.GetSureXmlNodeAttribute(nRoot, "", Attribute);
            }
            catch
            {
                return "";
            }

        }
        /// <summary>
        /// Recupération d'un attribute d'un XMLNode.
        /// </summary>
        /// <param name="nRoot"></param>
        /// <param name="Attribute"></param>
        /// <returns>0 en cas d'échec</returns>
        public static int ReadIntAttribute(XmlNode nRoot, string Attribute)
        {
            // Same fallbacks as the XmlReader overload: 0 for missing, malformed or overflowing
            // values.
            try
            {
                string retour = XmlHelper.GetSureXmlNodeAttribute(nRoot, "", Attribute);
                if (String.IsNullOrEmpty(retour))
                {
                    return 0;
                }
                return Int32.Parse(retour, CultureInfo.InvariantCulture);
            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// Recupération d'un attribute d'un XMLNode.
        /// </summary>
        /// <param name="nRoot"></param>
        /// <param name="Attribute"></param>
        /// <returns>NaN en cas d'échec</returns>
        public static double ReadDoubleAttribute(XmlNode nRoot, string Attribute)
        {
            // NaN on failure, matching the XmlReader overload, so both reading paths give the same
            // result for the same file.
            try
            {
                string retour = XmlHelper.GetSureXmlNodeAttribute(nRoot, "", Attribute);
                if (String.IsNullOrEmpty(retour))
                {
                    return Double.NaN;
                }
                return Double.Parse(retour, CultureInfo.InvariantCulture);
            }
            catch
            {
                return Double.NaN;
            }
        }
        /// <summary>
        /// Recupération d'un attribute d'un XMLNode.
        /// </summary>
        /// <param name="nRoot"></param>
        /// <param name="Attribute"></param>
        /// <returns>0 en cas d'échec</returns>
        public static float ReadFloatAttribute(XmlNode nRoot, string Attribute)
        {
            // 0 on failure, matching the XmlReader overload.
            try
            {
                string retour = XmlHelper.GetSureXmlNodeAttribute(nRoot, "", Attribute);
                if (String.IsNullOrEmpty(retour))
                {
                    return 0;
                }
                return Single.Parse(retour, CultureInfo.InvariantCulture);
            }
            catch
            {
                return 0;
            }
        }
        #endregion



        #region WriteAttributes
        /// <summary>
        /// adapte la valeur du double avec un format specifique pour les AGI
        /// </summary>
        /// <param name="writer">parametre principal</param>
        /// <param name="attr">nom de l'attribut</param>
        /// <param name="value">valeur a ecrire</param>
        internal static void WriteDouble8DigitsAttribute(XmlTextWriter writer, string attr, double value)
        {

            // At most 8 decimals and no trailing zeros: 6.123456789 is written as "6.12345679" and
            // 2.5 as "2.5". Invariant culture keeps the dot so the readers above can parse it
            // back.
            writer.WriteAttributeString(attr, value.ToString("0.########", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// At most 3 decimals and no trailing zeros: 412.34567 is written as "412.346" and 12.0 as
        /// "12".
        /// </summary>
        internal static void WriteDouble3DigitsAttribute(XmlTextWriter writer, string attr, double value)
        {

            writer.WriteAttributeString(attr, value.ToString("0.###", CultureInfo.InvariantCulture));

        }
        #endregion
    }
}
