using System;
using System.ComponentModel;

using ThinkGeo.MapSuite.Layers;
using CatalystFacade.Portable.Network;
using CatalystFacade.Portable.Data;
using CatalystFacade.Portable.IO;
using CatalystFacade.Portable.Feature.Editor;

using ThinkGeo.MapSuite.Core;
using CatalystFacade.Portable.Standard.Feature.TextStyle;
using ThinkGeo.MapSuite.Styles;
using CatalystFacade.Portable.Standard.Feature;

using CatalystFacade.Portable;

namespace ObsaNex.@file.fdi
{
    public class fdiClass_Area : fdiClass
    {
        public fdiClass_Area() : base() 
        {
            // Assigned after the base constructor runs, so it replaces any type the base sets.
            Type = ClassType.Surface;
        }

        /// <summary>
        /// Shown in property grids; the width is in metres and stays 0 until set.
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
            // Assigned after the base constructor, replacing any type it sets.
            Type = ClassType.Ligne;
        }

        [Browsable(true)]
        [CategoryAttribute("Propriété")]
        [DisplayName("Epaisseur en m")]
        [DescriptionAttribute("Défini la largeur de l'objet")]
        public float Buffer { get; set; }
    }
}
