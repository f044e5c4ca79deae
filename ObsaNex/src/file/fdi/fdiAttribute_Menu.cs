/*
 * Models a menu attribute whose entries each have display text and an optional code. fdiMenuItem
 * is one entry, fdiMenuItems is the list, and fdiAttribute_Menu holds that list plus a default
 * entry. Both loaders store the default only as text, because the items may not exist yet when it
 * is read. The Default getter later turns that text into an item by a case-insensitive match. Save
 * writes a header line followed by one indented line per item. SaveAFS writes attributes plus a
 * values element with one child per item.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using ObsaNex.Core;
using MultiLang;

namespace ObsaNex.file.fdi
{
    public class fdiMenuItem
    {
        public string Item = "";
        public string Code = "";

        /// <summary>
        /// Null arguments become empty strings, so a newly built item never starts with null text
        /// or code.
        /// </summary>
        public fdiMenuItem(string item, string code)
        {
            Item = item ?? "";
            Code = code ?? "";
        }

        public override string ToString()
        {
            return Item;
        }
    }

    public class fdiMenuItems : List<fdiMenuItem>
    {
        public override string ToString()
        {
            // For example, 3 items give "3 éléments". Both 0 and 1 use the singular, which matches
            // the grid default "0 élément".
            return string.Format("{0} élément{1}", Count, Count > 1 ? "s" : "");
        }
    }
    public class fdiAttribute_Menu : fdiAttribute
    {
        [ml_Category(17, "Paramètres")]
        [ml_DisplayName(18, "Eléments")]
        [ml_DefaultValue(19, "0 élément")]
        [ml_Description(20, "Eléments du menu")]
        [System.ComponentModel.Browsable(true)]
        public fdiMenuItems Items { get; set; } = new fdiMenuItems();

        /// <summary>
        /// Holds the resolved default item. It stays null until it is set or found by matching
        /// sTmpDefault.
        /// </summary>
        private fdiMenuItem m_defaut = null;

        private string sTmpDefault = null;  // to keep a copy of "default" for delayed init of element
        [ml_Category(40, "Propriété")]
        [ml_DisplayName(21, "Défaut")]
        [System.ComponentModel.Browsable(true)]
        public fdiMenuItem Default
        {
            get
            {
                // Matching runs only while no item is resolved and a pending name exists. If
                // several items match, the last one wins. If none match, the pending name is kept
                // and a later read tries again.
                if (m_defaut == null && !string.IsNullOrEmpty(sTmpDefault))
                {
                    foreach (var item in Items)
                    {
                        if (item.Item.Equals(sTmpDefault, StringComparison.InvariantCultureIgnoreCase))
                            m_defaut = item;
                    }
                }
                return m_defaut;
            }
            set
            {
                // Clearing the pending name stops an explicit value, including null, from being
                // replaced by a later lookup.
                m_defaut = value;
                sTmpDefault = null;
            }
        }

        [ml_Category(40, "Propriété")]
        [System.ComponentModel.DisplayName("Cases à cocher")]
        [System.ComponentModel.Browsable(true)]
        public bool Checkable { get; set; } = false;

        [ml_Category(1, "Attribut")]
        [ml_DisplayName(6, "Type")]
        [ml_Description(16, "Type de l'attribut")]
        [System.ComponentModel.Browsable(true)]
        public AttribType Type { get; set; } = AttribType.Menu;

        public override AttribType getType()
        {
            return this.Type;
        }

        public static fdiAttribute_Menu Load(string[] LineElem)
        {
            fdiAttribute_Menu attr = new fdiAttribute_Menu();
            attr.Name = LineElem[0];
            // The field layout here differs from the filename attribute: 2 option, 3 description,
            // 4 visibility, 5 default item text, 6 colour.
            if (LineElem.Length > 2)
                attr.Option =getmandatoryEnum(LineElem[2]);
            if (LineElem.Length > 3)
                attr.Description = LineElem[3];

            if (LineElem.Length > 4)
                attr.Visible = LineElem[4].Equals("normal", StringComparison.InvariantCultureIgnoreCase);

            if (LineElem.Length > 5)
                attr.sTmpDefault = LineElem[5]; // will init attr.Defaut later on since cannot ensure item exists yet

            if (LineElem.Length > 6)
            {
                Regex r =
                    new Regex(
                        "color:\\s*(\\d+);(\\d+);(\\d+)");
                var m = r.Match(LineElem[6]);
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
            // Reading Default here resolves any pending name. With no default, an empty quoted
            // field is written.
            w.WriteLine("   \"{0}\", {1}, {2}, \"{3}\", {4}, \"{5}\", color: {6};{7};{8}", fdiUtil.NormaliseEntry(Name), "menu", getmandatoryString(Option), fdiUtil.NormaliseEntry(Description), Visible ? "normal" : "invisible", Default == null ? "" : Default.Item, DefaultTextColor.R, DefaultTextColor.G, DefaultTextColor.B);
            foreach (var o in Items)
            {
                // Each item goes on its own indented line. For example, item Oui with code " 1 "
                // is written as "Oui",[1], with the code trimmed and in brackets.
                string sVal = "      \"" + o.Item + "\"";
                if (!string.IsNullOrEmpty(o.Code))
                    sVal += ",[" + o.Code.Trim() + "]";
              
                w.WriteLine(sVal);
            }
        }
        public override void SaveAFS(XmlTextWriter w)
        {
            base.SaveAFS(w);

            w.WriteAttributeString("type", "menu");
            w.WriteAttributeString("default", Default?.Item);
            w.WriteAttributeString("checkable", Checkable.ToString());
            w.WriteStartElement("values");

            foreach (var o in Items)
            {
                w.WriteStartElement("value");
                // The code is written only when it is not blank. Save checks only for empty, so a
                // whitespace-only code appears as [] in the text line but is left out here.
                if (!string.IsNullOrWhiteSpace(o.Code))
                {
                    w.WriteAttributeString("code", o.Code);
                }
                w.WriteString(o.Item);
                w.WriteEndElement();
            }
            w.WriteEndElement();
        }
        public override void LoadAFS(XmlNode n)
        {
            base.LoadAFS(n);
            // Only the name is kept here. The items are added below, and the Default getter
            // matches the name against them later.
            sTmpDefault = (n.Attributes["default"])?.InnerText;

            Checkable = XmlHelper.GetSafeAttributeAsBool(n, "checkable", false);

            // Items are appended, not replaced, so loading into a list that already has entries
            // keeps those entries.
            foreach (XmlNode no in n.SelectNodes("./values/value"))
            {
                // A value with no code attribute gives null, which the fdiMenuItem constructor
                // turns into an empty string.
                string code = (no.Attributes["code"])?.Value;
                Items.Add(new fdiMenuItem(no.InnerText, code));
            }
        }
    }
}
