/*
 * Base description of a form attribute. It holds the name, description and display options, which
 * are edited through a property grid with localised labels, and it writes and reads them as XML
 * attributes of an AFS node. Subclasses supply the type and the other save format, and extend
 * SaveAFS by adding their own attributes after the base ones.
 */
using System;
using System.Drawing;
using System.IO;
using System.Xml;
using ObsaNex.Core;
using ObsaNex.Tools;

namespace ObsaNex.file.fdi
{
    /// <summary>
    /// Description de l'élément de type attribut
    /// </summary>
    public abstract class fdiAttribute
    {
        private string _name = "Sans nom";

        [System.ComponentModel.Browsable(true)]
        [MultiLang.ml_Category(1, "Attribut")]
        [MultiLang.ml_DisplayName(2, "Nom")]
        [MultiLang.ml_Description(3, "Défini le nom de l'attribut")]
        public string Name
        {
            get { return _name; }
            // The limit is applied in the setter, so names read by LoadAFS also go through
            // Truncate with attrNameMax.
            set { _name = value.Truncate(attrNameMax); }
        }

        [System.ComponentModel.Browsable(true)]
        [MultiLang.ml_Category(1, "Attribut")]
        [MultiLang.ml_DisplayName(4, "Description")]
        [MultiLang.ml_Description(5, "Description de l'attribut")]
        public string Description { get; set; } = "";

        /// <summary>
        /// Limit of 10 passed to Truncate in the Name setter.
        /// </summary>
        public const int attrNameMax = 10;

        [System.ComponentModel.Browsable(true)]
        [MultiLang.ml_Category(40, "Propriété")]
        [MultiLang.ml_DisplayName(7, "Option")]
        [System.ComponentModel.DefaultValue(mandatoryEnum.Normal)]
        [MultiLang.ml_Description(8, "Défini si l'attribut est obligatoire ou non")]
        public mandatoryEnum Option { get; set; }

        [System.ComponentModel.Browsable(true)]
        [MultiLang.ml_Category(40, "Propriété")]
        [MultiLang.ml_DisplayName(9, "Visible")]
        [System.ComponentModel.DefaultValue(true)]
        [MultiLang.ml_Description(10, "Défini si l'attribut est visible ou non")]
        public bool Visible { get; set; } = true;

        [System.ComponentModel.Browsable(true)]
        [MultiLang.ml_Category(40, "Propriété")]
        [MultiLang.ml_DisplayName(49, "Répéter attributs")]
        [System.ComponentModel.DefaultValue(true)]
        [MultiLang.ml_Description(50, "Défini si l'attribut doit être répété lors de l'utilisation de la fonction 'répéter attributs' dans ObsaNex-Android (vrai par défaut).")]
        public bool Repeatable { get; set; } = true;

        [System.ComponentModel.Browsable(true)]
        [MultiLang.ml_Category(40, "Propriété")]
        [MultiLang.ml_DisplayName(47, "Couleur du texte")]
        [MultiLang.ml_Description(48, "Défini la couleur par défaut du texte de l'attribut")]
        public Color DefaultTextColor { get; set; } = Color.Black;


        [System.ComponentModel.Browsable(true)]
        [MultiLang.ml_Category(40, "Propriété")]
        [MultiLang.ml_DisplayName(51, "Couleur de l'objet si non renseigné")]
        [MultiLang.ml_Description(52, "Utiliser une couleur si l'attribut n'est pas renseigné")]
        public bool UseNullColor { get; set; }


        [System.ComponentModel.Browsable(true)]
        [MultiLang.ml_Category(40, "Propriété")]
        [MultiLang.ml_DisplayName(51, "Couleur de l'objet si non renseigné")]
        [MultiLang.ml_Description(53, "Défini la couleur de l'objet si l'attribut n'est pas renseigné")]
        public Color NullColor { get; set; } = Color.Black;


        [System.ComponentModel.Browsable(true)]
        [MultiLang.ml_Category(40, "Propriété")]
        [MultiLang.ml_DisplayName(54, "Afficher en étiquette (AA)")]
        [MultiLang.ml_Description(55, "Défini si l'attribut est affiché dans la liste des objets (AA)")]
        public bool DisplayedInObjectList { get; set; }

        [System.ComponentModel.Browsable(true)]
        [MultiLang.ml_Category(40, "Propriété")]
        [MultiLang.ml_DisplayName(56, "Afficher dans la popup (AA)")]
        [MultiLang.ml_Description(57, "Défini si l'attribut est affiché dans la popup d'attributs (AA)")]
        public bool DisplayedInPopupList { get; set; } = true;

        public override string ToString()
        {
            // Gives "Name - Description", or just Name when Description is null or empty; for
            // example "Nom" and "Desc" give "Nom - Desc".
            var r = Name;
            if (!string.IsNullOrEmpty(Description))
            {
                r = r + " - " + Description;
            }
            return r;
        }

        public abstract void Save(StreamWriter w);

        public abstract AttribType getType();


        #region AFS

        public virtual void SaveAFS(XmlTextWriter w)
        {
            w.WriteAttributeString("name", fdiUtil.NormaliseEntry(Name));
            w.WriteAttributeString("description", fdiUtil.NormaliseEntry(Description));
            // Booleans are written with bool.ToString, which gives "True" or "False".
            w.WriteAttributeString("DisplayedInObjectList", DisplayedInObjectList.ToString());
            w.WriteAttributeString("DisplayedInPopupList", DisplayedInPopupList.ToString());
            w.WriteAttributeString("UseColorIfNull", UseNullColor.ToString());
            // Colours are written as "R;G;B" in decimal, dropping alpha; Color.Black gives
            // "0;0;0".
            w.WriteAttributeString("ColorIfNull", String.Format("{0};{1};{2}",
                NullColor.R, NullColor.G, NullColor.B));
            w.WriteAttributeString("mandatory", getmandatoryString(Option));
            // Visibility is written as "normal" or "invisible", and Option through
            // getmandatoryString.
            w.WriteAttributeString("visible", Visible ? "normal" : "invisible");
            w.WriteAttributeString("textcolor", String.Format("{0};{1};{2}",
                DefaultTextColor.R, DefaultTextColor.G, DefaultTextColor.B));
            w.WriteAttributeString("repeatable", Repeatable.ToString());
        }

        public virtual void LoadAFS(XmlNode n)
        {
            // name, description, UseColorIfNull, ColorIfNull, mandatory, visible and textcolor
            // must all be present, since a missing attribute makes the indexer return null. The
            // three values read through XmlHelper default to true.
            Name = n.Attributes["name"].InnerText;
            Description = n.Attributes["description"].InnerText;


            DisplayedInObjectList = XmlHelper.GetSafeAttributeAsBool(n, "DisplayedInObjectList", true);
            DisplayedInPopupList = XmlHelper.GetSafeAttributeAsBool(n, "DisplayedInPopupList", true);
            Repeatable = XmlHelper.GetSafeAttributeAsBool(n, "repeatable", true);
            // Matches the "True" written by SaveAFS regardless of case; any other text means
            // false.
            UseNullColor = n.Attributes["UseColorIfNull"].InnerText.Equals("true", StringComparison.OrdinalIgnoreCase);
            var s = n.Attributes["ColorIfNull"].InnerText;
            var items = s.Split(';');
            // Colours are rebuilt as opaque. Fewer than three parts, non-numeric text, or a
            // component outside 0 to 255 makes this throw.
            NullColor = Color.FromArgb(int.Parse(items[0]), int.Parse(items[1]), int.Parse(items[2]));
            Option = getmandatoryEnum(n.Attributes["mandatory"].InnerText);
            // Any text other than "normal" makes the attribute invisible.
            Visible = n.Attributes["visible"].InnerText.Equals("normal", StringComparison.OrdinalIgnoreCase);
            s = n.Attributes["textcolor"].InnerText;
            items = s.Split(';');
            DefaultTextColor = Color.FromArgb(int.Parse(items[0]), int.Parse(items[1]), int.Parse(items[2]));
        }

        protected static mandatoryEnum getmandatoryEnum(string s)
        {
            // Matching is exact and case-sensitive; unknown text throws with a localised message.
            switch (s)
            {
                case "normal":
                    return mandatoryEnum.Normal;
                case "not_permitted":
                    return mandatoryEnum.Forbidden;
                case "required":
                    return mandatoryEnum.Required;
                default:
                    throw new ApplicationException(MultiLang.ml.ml_string(58, "Entrée 'Attribut' incorrecte."));
            }
        }

        protected string getmandatoryString(mandatoryEnum e)
        {
            switch (e)
            {
                case mandatoryEnum.Normal:
                    return "normal";
                case mandatoryEnum.Forbidden:
                    return "not_permitted";
                case mandatoryEnum.Required:
                    return "required";
                default:
                    // Any other enum value is saved as "normal", so writing never fails here.
                    return "normal";
            }
        }

        #endregion
    }

}
