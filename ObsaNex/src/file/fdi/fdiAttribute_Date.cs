/*
 * Defines a date attribute that round-trips through two forms: a comma-separated positional text
 * line, read by Load from split fields and written by Save in the same order, and XML attributes
 * written by SaveAFS and read back by LoadAFS on top of the base class's attributes. The Format
 * value drives the stored code ("ymd", "mdy" or "dmy") through getDateEnum and getDateString. It
 * also drives the slash-separated pattern that FormatDate and ParseDate use. Auto, Format and Type
 * carry localized property-grid labels.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;

namespace ObsaNex.file.fdi
{
    public class fdiAttribute_Date : fdiAttribute
    {
        /// <summary>
        /// Only "FR" selects day-first; any other value, including the empty default, gives
        /// year-first.
        /// </summary>
        public fdiAttribute_Date(string lang = "")
        {
            if (lang.Equals("FR", StringComparison.OrdinalIgnoreCase))
                Format = DateEnum.dd_mm_yyyy;
            else
                Format = DateEnum.yyyy_mm_dd;
        }

        /// <summary>
        /// Defaults to true, so a text line with three or fewer fields loads as automatic.
        /// </summary>
        [System.ComponentModel.Browsable(true)]
        [MultiLang.ml_Category(40, "Propriété")]
        [MultiLang.ml_DisplayName(12, "Auto (date GPS)")]
        [MultiLang.ml_Description(13, "Enregistrer automatiquement la date du GPS")]
        public bool Auto { get; set; } = true;

        /// <summary>
        /// DefaultValue only tells the property grid what counts as the default; the actual
        /// starting value is set by the constructor.
        /// </summary>
        [System.ComponentModel.Browsable(true)]
        [MultiLang.ml_Category(40, "Propriété")]
        [MultiLang.ml_DisplayName(14, "Format")]
        [System.ComponentModel.DefaultValue(DateEnum.yyyy_mm_dd)]
        [MultiLang.ml_Description(15, "Format de la date")]
        public DateEnum Format { get; set; }

        [System.ComponentModel.Browsable(true)]
        [MultiLang.ml_Category(1, "Attribut")]
        [MultiLang.ml_DisplayName(6, "Type")]
        [MultiLang.ml_Description(16, "Type de l'attribut")]
        public AttribType Type { get; set; } = AttribType.Date;


        /// <summary>
        /// Returns the settable Type property rather than a constant, so changing Type changes what
        /// this attribute reports.
        /// </summary>
        public override AttribType getType()
        {
            return this.Type;
        }


        /// <summary>
        /// Fields are positional: 0 name, 2 auto/manual, 3 date format, 5 mandatory, 6 description,
        /// 7 visibility, 8 colour. Field 1 (type) and 4 are not read; missing trailing fields keep
        /// defaults.
        /// </summary>
        public static fdiAttribute_Date Load(string[] LineElem)
        {
            var attr = new fdiAttribute_Date();
            // The constructor runs with no language, so Format starts year-first until field 3
            // overrides it.
            attr.Name = LineElem[0];

            if (LineElem.Length > 2)
            {
                // Any value other than "auto", such as "manual" written by Save, makes the
                // attribute manual.
                attr.Auto = LineElem[2].Equals("auto", StringComparison.OrdinalIgnoreCase);
            }
            if (LineElem.Length > 3)
            {
                // An unrecognised code makes getDateEnum throw, which aborts the whole load of
                // this line.
                attr.Format = getDateEnum(LineElem[3]);
            }
            if (LineElem.Length > 5)
            {
                attr.Option = getmandatoryEnum(LineElem[5]);
            }
            if (LineElem.Length > 6)
            {
                attr.Description = LineElem[6];
            }
            if (LineElem.Length > 7)
            {
                // Anything other than "normal", such as "invisible" from Save, hides the
                // attribute.
                attr.Visible = LineElem[7].Equals("normal", StringComparison.OrdinalIgnoreCase);
            }
            if (LineElem.Length > 8)
            {
                // Example: "color: 255;0;0" gives red; a field that does not match keeps the
                // default colour, and a component above 255 makes FromArgb throw.
                var m = System.Text.RegularExpressions.Regex.Match(LineElem[8], @"color:\s*(\d+);(\d+);(\d+)");
                if (m.Success)
                {
                    attr.DefaultTextColor = System.Drawing.Color.FromArgb(int.Parse(m.Groups[1].Value),
                        int.Parse(m.Groups[2].Value), int.Parse(m.Groups[3].Value));
                }
            }
            return attr;
        }

        public override void Save(StreamWriter w)
        {
            // Writes the same positional layout Load reads; field 4 is always "auto" and is
            // ignored when reading.
            w.WriteLine("   \"{0}\", {1}, {2}, {3}, {4}, {5}, \"{6}\", {7}, color: {8};{9};{10}",
                fdiUtil.NormaliseEntry(Name),
                "date",
                Auto ? "auto" : "manual",
                getDateString(Format),
                "auto",
                getmandatoryString(Option),
                fdiUtil.NormaliseEntry(Description),
                Visible ? "normal" : "invisible",
                DefaultTextColor.R, DefaultTextColor.G, DefaultTextColor.B);
        }

        public override void SaveAFS(XmlTextWriter w)
        {
            // The type-specific attributes follow the base ones; LoadAFS reads these same names
            // back after its own base call.
            base.SaveAFS(w);
            w.WriteAttributeString("type", "date");
            // bool.ToString writes "True" or "False", the values LoadAFS compares against.
            w.WriteAttributeString("auto", Auto.ToString());
            w.WriteAttributeString("format", getDateString(Format));
        }

        public override void LoadAFS(XmlNode n)
        {
            base.LoadAFS(n);
            // Compared against "True" as written by bool.ToString in SaveAFS.
            Auto = n.Attributes["auto"].InnerText.Equals("True", StringComparison.OrdinalIgnoreCase);
            // An unknown format code throws, as in the text-line load.
            Format = getDateEnum(n.Attributes["format"].InnerText);
        }

        public string FormatDate(DateTime value)
        {
            switch (Format)
            {
                case DateEnum.dd_mm_yyyy:
                    // InvariantCulture keeps "/" as the separator whatever the machine's culture,
                    // so saved text parses the same everywhere.
                    return value.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                case DateEnum.yyyy_mm_dd:
                    return value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
                case DateEnum.mm_dd_yyyy:
                    return value.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);

                default:
                    // An enum value outside the three handled cases yields an empty string.
                    return "";
            }
        }

        public DateTime ParseDate(string value)
        {
            // Empty input yields the current local time rather than failing.
            if (string.IsNullOrEmpty(value))
                return DateTime.Now;
            switch (Format)
            {
                case DateEnum.dd_mm_yyyy:
                    // ParseExact throws FormatException on text not matching the selected format.
                    return DateTime.ParseExact(value, "dd/MM/yyyy", CultureInfo.InvariantCulture);
                case DateEnum.yyyy_mm_dd:
                    return DateTime.ParseExact(value, "yyyy/MM/dd", CultureInfo.InvariantCulture);
                case DateEnum.mm_dd_yyyy:
                    return DateTime.ParseExact(value, "MM/dd/yyyy", CultureInfo.InvariantCulture);

                default:
                    // An unhandled Format falls back to the current local time, like empty input.
                    return DateTime.Now;
            }
        }


        protected static DateEnum getDateEnum(string s)
        {
            // Matching is exact and case-sensitive, so "YMD" is rejected.
            switch (s)
            {
                // An empty format string is accepted as year-first so older lines without a format
                // load.
                case "":
                case "ymd":
                    return DateEnum.yyyy_mm_dd;

                case "mdy":
                    return DateEnum.mm_dd_yyyy;
                case "dmy":
                    return DateEnum.dd_mm_yyyy;
                default:
                    throw new ApplicationException(MultiLang.ml.ml_string(58, "Entrée 'Attribut' incorrecte."));
            }
        }

        protected string getDateString(DateEnum e)
        {
            switch (e)
            {
                case DateEnum.yyyy_mm_dd:
                    return "ymd";
                case DateEnum.mm_dd_yyyy:
                    return ("mdy");
                case DateEnum.dd_mm_yyyy:
                    return ("dmy");
                default:
                    // Unknown values are written as "ymd", which getDateEnum reads back as
                    // year-first.
                    return "ymd";
            }
        }
    }
}
