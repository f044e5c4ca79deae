/*
 * Holds the font and character drawn for a map symbol, or the flag that the default symbol is
 * used, and writes it to and reads it back from a geosymbol XML element. The character is stored
 * as its decimal code, so 'e' is written as symbol="101".
 */
using System;
using System.Xml;

namespace ObsaNex.Core
{
    public class GeoSymbol
    {
        public string Font { get; set; } = "ObsaNex";
        public char Symbol { get; set; } = 'e';
        public bool UseDefault { get; set; } = true;

        public override string ToString()
        {
            if (UseDefault)
                return "Défaut";
            else
            {
                string unicodeCaractereInDec = Convert.ToInt32(Symbol).ToString();
                return Font + " #" + unicodeCaractereInDec;
            }
        }
        public void SerializeXml(XmlTextWriter w)
        {
            w.WriteStartElement("geosymbol");
            w.WriteAttributeString("font", Font);
            System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.InvariantCulture;

            w.WriteAttributeString("symbol", Convert.ToInt32(Symbol).ToString(ci));
            // The enabled attribute is the inverse of UseDefault: True means the font symbol is
            // used instead of the default.
            w.WriteAttributeString("enabled", UseDefault ? "False" : "True");
            w.WriteEndElement();
        }

        public static GeoSymbol DeserializeXml(XmlNode node)
        {
            GeoSymbol result = new GeoSymbol();

            var nRoot = node.SelectSingleNode("./geosymbol");
            if (nRoot != null)
            {
                result.Font = XmlHelper.GetSafeAttributeAsText(nRoot, "font");
                // Only the text false, in any case, restores UseDefault; every other value gives
                // false.
                result.UseDefault = string.Equals(XmlHelper.GetSafeAttributeAsText(nRoot, "enabled"), "false", StringComparison.InvariantCultureIgnoreCase);
                var symbol = XmlHelper.GetSafeAttributeAsText(nRoot, "symbol");
                // A non-numeric symbol value makes int.Parse throw. When the node has no geosymbol
                // child, the defaults are returned.
                int charCode = int.Parse(symbol);
                result.Symbol = Convert.ToChar(charCode);
            }

            return result;
        }
    }
}
