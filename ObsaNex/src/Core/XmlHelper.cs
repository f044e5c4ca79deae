/*
 * Reads text, attributes and typed attribute values from XmlNode trees. When a node or attribute
 * is missing or cannot be parsed, each method returns an empty string, zero or a default instead
 * of throwing.
 */
using System;
using System.Linq;
using System.Xml;
using System.Globalization;

namespace ObsaNex.Core
{
    public static class XmlHelper
    {
        public static string GetSureXmlNodeText(XmlNode nRoot, string xpath = "")
        {
            // A null root or an xpath with no match gives "". An empty xpath reads the root
            // itself. Line breaks are stripped and the result is trimmed.
            if (nRoot == null)
                return "";

            if (string.IsNullOrEmpty(xpath))
                return nRoot.InnerText.Replace("\r", "").Replace("\n", "").Trim();

            var n = nRoot.SelectSingleNode(xpath);
            if (n == null)
                return "";

            return n.InnerText.Replace("\r", "").Replace("\n", "").Trim();
        }

        public static string GetSureXmlNodeAttribute(XmlNode nRoot, string xpath, string attribute)
        {
            if (nRoot == null)
                return "";

            // An empty xpath reads the attribute from the root; otherwise the first node that
            // matches xpath is used.
            if (string.IsNullOrEmpty(xpath))
                if (nRoot.Attributes[attribute] != null)
                    return (nRoot.Attributes[attribute].Value);
                else
                    return "";
            
            var node = nRoot.SelectSingleNode(xpath);
            if (node == null)
                return ""; 
            
            if (node.Attributes[attribute] != null)
                return (node.Attributes[attribute].Value);
            else
                return "";
        }

        public static int GetSafeAttributeAsInt(this XmlNode xmlNode, string attrib)
        {
            // xmlNode must not be null. A missing attribute gives null, which TryParse rejects, so
            // the method returns 0; parsing uses the current culture.
            var strResult = xmlNode.Attributes[attrib]?.InnerText;

            int result;
            if (int.TryParse(strResult, out result))
                return result;

            return 0;
        }

        public static decimal GetSafeAttributeAsDecimal(XmlNode xmlNode, string attrib)
        {
            var strResult = xmlNode.Attributes[attrib]?.InnerText;

            decimal result;
            // Parses with the invariant culture and NumberStyles.Any, so "1.5" reads as 1.5
            // whatever the machine locale. A parse failure gives 0.
            if (decimal.TryParse(strResult, NumberStyles.Any, CultureInfo.InvariantCulture, out result))
                return result;

            return decimal.Zero;
        }

        public static string GetSafeAttributeAsText(XmlNode xmlNode, string attrib)
        {
            var strResult = xmlNode.Attributes[attrib]?.InnerText;

            return strResult ?? "";
        }

        public static bool GetSafeAttributeAsBool(XmlNode xmlNode, string attrib, bool defaultValue = false)
        {
            var strResult = GetSafeAttributeAsText(xmlNode, attrib);

            // A missing or empty attribute gives defaultValue. Any other text is true only if it
            // equals "true", ignoring case, so "1" or "yes" give false.
            if (string.IsNullOrEmpty(strResult))
                return defaultValue;

            return GetSafeAttributeAsText(xmlNode, attrib).Equals("true", StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
