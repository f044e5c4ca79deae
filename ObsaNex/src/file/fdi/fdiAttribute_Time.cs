/*
 * Describes a time attribute: whether the GPS time is recorded automatically, and whether times
 * show on a 12 or 24 hour clock. Load and Save move it through a comma-separated line by field
 * position. SaveAFS and LoadAFS move it through an XML element after the base class handles the
 * shared fields. In both forms the format is kept as the integer value of TimeEnum. FormatTime
 * turns a DateTime into display text in the chosen format, and ParseTime turns text back into a
 * DateTime.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using MultiLang;

namespace ObsaNex.file.fdi
{
    public class fdiAttribute_Time : fdiAttribute
    {
        [ml_Category(40, "Propriété")]
        [ml_DisplayName(34, "Auto (heure GPS)")]
        [ml_Description(35, "Enregistrer automatiquement l'heure du GPS")]
        [System.ComponentModel.Browsable(true)]
        public bool Auto { get; set; } = true;
        [ml_Category(40, "Propriété")]
        [ml_DisplayName(14, "Format")]
        [ml_Description(36, "Format 12/24 heures")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DefaultValue(TimeEnum.H_24)]
        public TimeEnum Format { get; set; } = TimeEnum.H_24;

        [ml_Category(1, "Attribut")]
        [ml_DisplayName(6, "Type")]
        [ml_Description(16, "Type de l'attribut")]
        [System.ComponentModel.Browsable(true)]
        public AttribType Type { get; set; } = AttribType.Heure;

        public override AttribType getType()
        {
            return this.Type;
        }

        public static fdiAttribute_Time Load(string[] LineElem)
        {
            fdiAttribute_Time attr = new fdiAttribute_Time();
            attr.Name = LineElem[0];
            // Only the exact word "auto", in any case, turns automatic GPS time on; any other
            // value turns it off.
            if (LineElem.Length > 2)
                attr.Auto = LineElem[2].Equals("auto", StringComparison.InvariantCultureIgnoreCase);
            if (LineElem.Length > 3)
                attr.Format = (TimeEnum)int.Parse(LineElem[3]);
            // Field 4 is skipped; Save always writes "auto" there.
            if (LineElem.Length > 5)
                attr.Option = getmandatoryEnum(LineElem[5]);
            if (LineElem.Length > 6)
                attr.Description = LineElem[6];
            if (LineElem.Length > 7)
                attr.Visible = LineElem[7].Equals("normal", StringComparison.InvariantCultureIgnoreCase);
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
            // Auto is written as "auto" or "manual", and Load reads anything but "auto" as off, so
            // the flag survives a save and reload.
            w.WriteLine("   \"{0}\", {1}, {2}, {3}, {4}, {5}, \"{6}\", {7}, color: {8};{9};{10}", fdiUtil.NormaliseEntry(Name), "time", Auto ? "auto" : "manual", (int)Format, "auto", getmandatoryString(Option), fdiUtil.NormaliseEntry(Description), Visible ? "normal" : "invisible", DefaultTextColor.R, DefaultTextColor.G, DefaultTextColor.B);
        }

        public override void SaveAFS(XmlTextWriter w)
        {
            base.SaveAFS(w);

            w.WriteAttributeString("type", "time");
            // bool.ToString writes "True" or "False", which matches the case-insensitive "True"
            // test in LoadAFS.
            w.WriteAttributeString("auto", Auto.ToString());
            w.WriteAttributeString("format", ((int)Format).ToString());

        }
        public override void LoadAFS(XmlNode n)
        {
            base.LoadAFS(n);
            // Both attributes are required here; a missing one throws instead of keeping the
            // default.
            Auto = (n.Attributes["auto"]).InnerText.Equals("True", StringComparison.InvariantCultureIgnoreCase);
            // int.Parse throws on non-numeric format text, so a malformed attribute fails the load
            // just as a missing one does.
            Format = (TimeEnum)int.Parse((n.Attributes["format"]).InnerText);
        }
        public string FormatTime(DateTime value)
        {
            switch (Format)
            {
                case TimeEnum.H_12:
                    // "hh" gives a 12-hour clock, "tt" the AM/PM marker: 14:30 is "02:30 PM".
                    return value.ToString("hh:mm tt", System.Globalization.CultureInfo.InvariantCulture);

                case TimeEnum.H_24:
                    // This case uses the current culture, unlike the 12-hour case, and ":" in a
                    // custom format is the culture's time separator; with the usual colon, 14:30
                    // stays "14:30".
                    return value.ToString("HH:mm");

                default:
                    return "";
            }
        }
        /// <summary>
        /// Text holding only a time, such as "14:30", gives today's date at that time.
        /// </summary>
        public DateTime ParseTime(string value)
        {
            // An empty value gives the current time instead of failing to parse.
            if (string.IsNullOrEmpty(value))
                return DateTime.Now;

            // Parsed with the current culture and throws on text that is not a date or time.
            return DateTime.Parse(value);
        }
    }
}
