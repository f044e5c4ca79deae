/*
 * Describes a text attribute with a maximum length and a default value, and moves it between two
 * forms. The first is a comma-separated line that Load reads by field position and Save writes
 * back in the same positions. The second is an XML element that SaveAFS writes and LoadAFS reads,
 * each calling the base class first for the shared fields. Fields missing from a short line keep
 * the initializer values.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using ObsaNex.Core;
using MultiLang;

namespace ObsaNex.file.fdi
{
    public class fdiAttribute_Text : fdiAttribute
    {
        /// <summary>
        /// Also the default shown by the property editor for the maximum length.
        /// </summary>
        private const int DefaultMaxLength = 80;
        [ml_Category(40, "Propriété")]
        [ml_DisplayName(31, "Longueur")]
        [ml_Description(32, "Longueur maximum de la chaine de caractères")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DefaultValue(DefaultMaxLength)]
        public int MaxLength { get; set; } = DefaultMaxLength;
        [ml_Category(40, "Propriété")]
        [ml_DisplayName(21, "Défaut")]
        [ml_Description(33, "Valeur par défaut de la chaine de caractères")]
        [System.ComponentModel.Browsable(true)]
        public string DefaultValue { get; set; } = "";

        /// <summary>
        /// It has no initializer and none of the methods here set it, so it starts as the
        /// AttribType value 0.
        /// </summary>
        [ml_Category(1, "Attribut")]
        [ml_DisplayName(6, "Type")]
        [ml_Description(16, "Type de l'attribut")]
        [System.ComponentModel.Browsable(true)]
        public AttribType Type { get; set; }

        public override AttribType getType()
        {
            return this.Type;
        }

        public static fdiAttribute_Text Load(string[] LineElem)
        {
            fdiAttribute_Text attr = new fdiAttribute_Text();
            attr.Name = LineElem[0];
            if (LineElem.Length > 2)
                attr.MaxLength = int.Parse(LineElem[2]);
            if (LineElem.Length > 3)
                attr.Option = getmandatoryEnum(LineElem[3]);
            if (LineElem.Length > 4)
                attr.Description = LineElem[4];
            if (LineElem.Length > 5)
                attr.Visible = LineElem[5].Equals("normal", StringComparison.InvariantCultureIgnoreCase);
            if (LineElem.Length > 6)
                attr.DefaultValue = LineElem[6];
            // Field 7 is skipped: Save always writes it empty, and the colour is in field 8.
            if (LineElem.Length > 8)
            {
                Regex r =
                    new Regex(
                        "color:\\s*(\\d+);(\\d+);(\\d+)");
                var m = r.Match(LineElem[8]);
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
            // The field order must match Load: name, "text", length, option, description,
            // visibility, default, an empty field 7, then the colour. The ?? "" covers the null
            // that LoadAFS can leave in DefaultValue.
            w.WriteLine("   \"{0}\", {1}, {2}, {3}, \"{4}\", {5}, \"{6}\", {7}, color: {8};{9};{10}", fdiUtil.NormaliseEntry(Name), "text", MaxLength, getmandatoryString(Option), fdiUtil.NormaliseEntry(Description), Visible ? "normal" : "invisible", fdiUtil.NormaliseEntry(DefaultValue ?? ""), "", DefaultTextColor.R, DefaultTextColor.G, DefaultTextColor.B);
        }

        public override void SaveAFS(XmlTextWriter w)
        {
            base.SaveAFS(w);

            w.WriteAttributeString("type", "text");
            // The attribute name must stay exactly as LoadAFS reads it, or saved lengths are lost
            // on reload.
            w.WriteAttributeString("maxlenght", MaxLength.ToString());
            // A null DefaultValue is written as an empty attribute, so it loads back as an empty
            // string.
            w.WriteAttributeString("default", DefaultValue);
        }
        public override void LoadAFS(XmlNode n)
        {
            base.LoadAFS(n);
            MaxLength = XmlHelper.GetSafeAttributeAsInt(n, "maxlenght");
            // A missing default attribute leaves DefaultValue null, not the empty string the
            // initializer gives.
            DefaultValue = (n.Attributes["default"])?.InnerText ;
        }
    }
}
