/*
 * Describes a numeric form attribute with a digit count, a range, a default and an auto-increment
 * step. It converts the attribute to and from a comma-separated text line and XML attributes. Min,
 * Max and Default are always parsed and written with invariant number formatting, so 12.5 uses a
 * dot under any locale. Load and Save use the same field order, and LoadAFS reads the same
 * attribute names that SaveAFS writes.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using ObsaNex.Core;
using MultiLang;

namespace ObsaNex.file.fdi
{
    public class fdiAttribute_Numeric : fdiAttribute
    {
        [ml_Category(40, "Propriété")]
        [ml_DisplayName(22, "Nb digit")]
        [ml_Description(23, "Nombre de chiffres significatifs")]
        [System.ComponentModel.Browsable(true)]
        public int NbDigit { get; set; }
        [ml_Category(40, "Propriété")]
        [ml_DisplayName(24, "Incrément")]
        [ml_Description(25, "Incrément automatique")]
        [System.ComponentModel.Browsable(true)]
        public int Increment { get; set; }
        [ml_Category(40, "Propriété")]
        [ml_DisplayName(21, "Défaut")]
        [ml_Description(26, "Valeur par défaut")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DefaultValue(0)]
        public decimal Default { get; set; }
        /// <summary>
        /// With no text field or XML attribute applied, the range starts at 0 to 1000 and the
        /// default at 0.
        /// </summary>
        [ml_Category(40, "Propriété")]
        [ml_DisplayName(27, "Maximum")]
        [ml_Description(28, "Valeur maximum")]
        [System.ComponentModel.Browsable(true)]
        public decimal Max { get; set; } = 1000;
        [ml_Category(40, "Propriété")]
        [ml_DisplayName(29, "Minimum")]
        [ml_Description(30, "Valeur minimum")]
        [System.ComponentModel.Browsable(true)]
        public decimal Min { get; set; }

        [ml_Category(1, "Attribut")]
        [ml_DisplayName(6, "Type")]
        [ml_Description(16, "Type de l'attribut")]
        [System.ComponentModel.Browsable(true)]
        public AttribType Type { get; set; } = AttribType.Numerique;

        public override AttribType getType()
        {
            return this.Type;
        }

        public static fdiAttribute_Numeric Load(string[] LineElem)
        {
            fdiAttribute_Numeric attr = new fdiAttribute_Numeric();
            attr.Name = LineElem[0];
            // Field positions are: 2 digit count, 3 min, 4 max, 5 default, 6 option, 7
            // description, 8 visibility, 9 increment, 10 colour. A field that is present but not
            // numeric makes Parse throw, and no attribute is returned.
            if (LineElem.Length > 2)
                attr.NbDigit = int.Parse(LineElem[2]);
            if (LineElem.Length > 3)
                attr.Min = decimal.Parse(LineElem[3], NumberFormatInfo.InvariantInfo);
            if (LineElem.Length > 4)
                attr.Max = decimal.Parse(LineElem[4], NumberFormatInfo.InvariantInfo);


            if (LineElem.Length > 5)
                attr.Default = decimal.Parse(LineElem[5], NumberFormatInfo.InvariantInfo);
            if (LineElem.Length > 6)
                attr.Option =  getmandatoryEnum(LineElem[6]);
            if (LineElem.Length > 7)
                attr.Description = LineElem[7];
            if (LineElem.Length > 8)
                attr.Visible = LineElem[8].Equals("normal", StringComparison.InvariantCultureIgnoreCase);
            // Increment sits after the visibility field, so a line without it keeps Increment at
            // 0.
            if (LineElem.Length > 9)
            {
                attr.Increment = int.Parse(LineElem[9]);
            }
            if (LineElem.Length > 10)
            {
                // Matches text such as "color: 0;128;255". A non-matching field keeps the existing
                // colour.
                Regex r =
                    new Regex(
                        "color:\\s*(\\d+);(\\d+);(\\d+)");
                var m = r.Match(LineElem[10]);
                if (m.Success)
                {
                    attr.DefaultTextColor = Color.FromArgb(int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value),
                        int.Parse(m.Groups[3].Value));
                }
            }
            
            return attr;
        }
        public override void Save(StreamWriter w)
        {
            // For example, a field named Prof with 2 digits, range 0 to 1000, default 0 and
            // increment 1 writes "Prof", numeric, 2, 0, 1000, 0, then option, quoted description,
            // normal, 1 and the colour.
            w.WriteLine("   \"{0}\", {1}, {2}, {3}, {4}, {5}, {6}, \"{7}\", {8}, {9}, color: {10};{11};{12}", fdiUtil.NormaliseEntry(Name), "numeric", NbDigit.ToString(NumberFormatInfo.InvariantInfo), Min.ToString(NumberFormatInfo.InvariantInfo), Max.ToString(NumberFormatInfo.InvariantInfo), Default.ToString(NumberFormatInfo.InvariantInfo), getmandatoryString(Option), fdiUtil.NormaliseEntry(Description), Visible ? "normal" : "invisible", Increment, DefaultTextColor.R, DefaultTextColor.G, DefaultTextColor.B);
        }

        public override void SaveAFS(XmlTextWriter w)
        {
            base.SaveAFS(w);

            w.WriteAttributeString("type", "numeric");
            w.WriteAttributeString("nbdigits", NbDigit.ToString(CultureInfo.InvariantCulture));
            w.WriteAttributeString("min", Min.ToString(NumberFormatInfo.InvariantInfo));
            w.WriteAttributeString("max", Max.ToString(NumberFormatInfo.InvariantInfo));
            w.WriteAttributeString("default", Default.ToString(NumberFormatInfo.InvariantInfo));
            w.WriteAttributeString("increment", Increment.ToString(NumberFormatInfo.InvariantInfo));

        }

        public override void LoadAFS(XmlNode n)
        {
            base.LoadAFS(n);
            // The values are read with the same attribute names SaveAFS writes: nbdigits, min,
            // max, default and increment.
            NbDigit = XmlHelper.GetSafeAttributeAsInt(n, "nbdigits");
            Min = XmlHelper.GetSafeAttributeAsDecimal(n, "min");
            Max = XmlHelper.GetSafeAttributeAsDecimal(n, "max");
            Default = XmlHelper.GetSafeAttributeAsDecimal(n, "default");
            Increment = XmlHelper.GetSafeAttributeAsInt(n, "increment");
        }
    }
}
