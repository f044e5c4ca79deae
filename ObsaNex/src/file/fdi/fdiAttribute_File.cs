/*
 * Reads and writes a filename attribute of a form in two formats: a comma-separated text line and
 * an XML element. Load builds the attribute from a line that has already been split into fields,
 * and Save writes a line with the fields in the same order. SaveAFS and LoadAFS rely on the base
 * class and only add the type marker when writing.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using MultiLang;

namespace ObsaNex.file.fdi
{
    public class fdiAttribute_File : fdiAttribute
    {
        [ml_Category(1, "Attribut")]
        [ml_DisplayName(6, "Type")]
        [ml_Description(16, "Type de l'attribut")]
        [System.ComponentModel.Browsable(true)]
        public AttribType Type { get; set; } = AttribType.Fichier;

        public override AttribType getType()
        {
            return this.Type;
        }

        public static fdiAttribute_File Load(string[] LineElem)
        {
            fdiAttribute_File attr = new fdiAttribute_File();
            attr.Name = LineElem[0];
            // Field 1 holds the type keyword and is skipped. Each later field is optional, so a
            // short line leaves the remaining properties at their defaults.
            if (LineElem.Length > 2)
                attr.Option = getmandatoryEnum(LineElem[2]);
            if (LineElem.Length > 3)
                attr.Visible = LineElem[3].Equals("normal", StringComparison.InvariantCultureIgnoreCase);
            if (LineElem.Length > 4)
                attr.Description = LineElem[4];
            if (LineElem.Length > 5)
            {
                // Takes R, G and B from text such as "color: 10;20;30". If the field does not
                // match, DefaultTextColor is left unchanged. Color.FromArgb throws if any
                // component is above 255.
                Regex r =
                    new Regex(
                        "color:\\s*(\\d+);(\\d+);(\\d+)");
                var m = r.Match(LineElem[5]);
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
            // The field order mirrors Load: name, type keyword, option, visibility ("normal" or
            // "invisible"), description, then the colour as R;G;B.
            w.WriteLine("   \"{0}\", {1}, {2}, {3}, \"{4}\", color: {5};{6};{7}", fdiUtil.NormaliseEntry(Name), "filename", getmandatoryString(Option), Visible ? "normal" : "invisible", fdiUtil.NormaliseEntry(Description), this.DefaultTextColor.R, this.DefaultTextColor.G, this.DefaultTextColor.B);
        }

        public override void SaveAFS(XmlTextWriter w)
        {
            base.SaveAFS(w);

            // All other XML fields come from base.SaveAFS, so this type marker is the only thing
            // that tells this element apart.
            w.WriteAttributeString("type", "filename");

        }
        public override void LoadAFS(XmlNode n)
        {
            base.LoadAFS(n);
        }
    }
}
