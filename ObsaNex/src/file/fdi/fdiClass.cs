/*
 * Defines form classes of geographic features. The base holds a name, a description, a colour, an
 * auto-validation interval and an ordered list of attributes. The point, area and line subclasses
 * each set the geometry kind in their constructor. Type has a protected setter, so outside code
 * cannot change it, and a plain fdiClass keeps the enum's default value. Browsable marks which
 * properties an object grid shows and hides the attribute list from it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using ObsaNex.Core;
using System.ComponentModel;
using ObsaNex.Tools;
using MultiLang;

namespace ObsaNex.file.fdi
{
    /** \brief The fdiClass class defines a class (of geofeature) that contains a name, a type and attributes. */
    public class fdiClass
    {
        #region Constants
        /// <summary>
        /// Upper limit for Name; the setter passes each assigned value through Truncate with this
        /// length.
        /// </summary>
        public const int classNameMax = 100;
        #endregion

        #region Attributes
        /// <summary>
        /// Used as the name until one is assigned.
        /// </summary>
        private string _name = "Sans nom";
        #endregion

        #region Properties
        /** \brief This property contains the class's name. */
        [ml_Category(37, " Objet")]
        [ml_DisplayName(2, "Nom")]
        [ml_Description(38, "Défini le Nom de l'objet")]
        [System.ComponentModel.Browsable(true)]
        public string Name
        {
            get { return _name; }
            set { _name = value.Truncate(classNameMax); }
        }
        /** \brief This property contains the class's description. */
        [ml_Category(37, " Objet")]
        [ml_DisplayName(4, "Description")]
        [ml_Description(39, "Description de l'objet")]
        [System.ComponentModel.Browsable(true)]
        public string Description { get; set; } = "";
        /** \brief This property contains the class's type. */
        [ml_Category(37, " Objet")]
        [ml_DisplayName(6, "Type")]
        [ml_Description(41, "Défini la forme géographique de l'objet")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.ReadOnly(true)]
        public ClassType Type { get; protected set; }
        /** \brief This property contains the class's color. */
        [ml_Category(40, "Propriété")]
        [ml_DisplayName(42, "Couleur")]
        [ml_Description(43, "Défini la couleur par défaut de l'objet")]
        [System.ComponentModel.Browsable(true)]
        public Color DefaultColor { get; set; } = Color.Black;
        /** \brief This property contains the class's save interval position. */
        [ml_Category(40, "Propriété")]
        [ml_DisplayName(44, "Validation auto")]
        [ml_Description(45, "Défini une validation automatique tous les x positions")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DefaultValue(0)]
        public int AutoSave { get; set; }
        /** \brief This property contains the class's attribute list. */
        [System.ComponentModel.Browsable(false)]
        public List<fdiAttribute> Attributes { get; set; } = new List<fdiAttribute>();
        #endregion


        /// <summary>
        /// Returns "Name - Description", or just Name when the description is null or empty. For
        /// example, Tree with Isolated gives "Tree - Isolated".
        /// </summary>
        public override string ToString()
        {
            var s = Name;
          
            if (!string .IsNullOrEmpty(Description))
            {
                s += " - " + Description;
            }

            return s;
        }
    }

    public class fdiClass_Point : fdiClass
    {
        [ml_Category(40, "Propriété")]
        [ml_DisplayName(59, "Symbole")]
        [System.ComponentModel.Browsable(true)]
        public GeoSymbol Symbole { get; set; }

        public fdiClass_Point()
        {
            Type = ClassType.Point;
            // Each point class gets its own GeoSymbol instance instead of sharing one.
            Symbole = new GeoSymbol();
        }

    }

    public class fdiClass_Area : fdiClass
    {
        public fdiClass_Area() : base() 
        {
            Type = ClassType.Surface;
        }

        /// <summary>
        /// Area and Line each declare their own Buffer rather than inheriting one, so code that
        /// handles both must reach each subclass type separately.
        /// </summary>
        [Browsable(true)]
        [CategoryAttribute("Propriété")]
        [DisplayName("Epaisseur en m")]
        [DescriptionAttribute("Défini la largeur de l'objet")]
        public float Buffer { get; set; }
    }

    public class fdiClass_Line : fdiClass
    {
        public fdiClass_Line() : base()
        {
            Type = ClassType.Ligne;
        }

        [Browsable(true)]
        [CategoryAttribute("Propriété")]
        [DisplayName("Epaisseur en m")]
        [DescriptionAttribute("Défini la largeur de l'objet")]
        public float Buffer { get; set; }
    }
}
