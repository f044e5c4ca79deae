/*
 * Declares a signature attribute that has no text-line form. Save writes nothing, so it appears
 * only in the XML form, which adds the type marker after the base fields.
 */
using System;
using System.IO;
using System.Xml;
using MultiLang;

namespace ObsaNex.file.fdi
{
    public class fdiAttribute_Signature : fdiAttribute
    {
        [ml_Category(1, "Attribut")]
        [ml_DisplayName(6, "Type")]
        [ml_Description(16, "Type de l'attribut")]
        [System.ComponentModel.Browsable(true)]
        public AttribType Type { get; set; } = AttribType.Signature;

        /// <summary>
        /// Leaving this empty means a signature attribute adds no line to the text output.
        /// </summary>
        public override void Save(StreamWriter w)
        {
        }

        public override void SaveAFS(XmlTextWriter w)
        {
            base.SaveAFS(w);

            w.WriteAttributeString("type", "signature");

        }

        public override AttribType getType()
        {
            return this.Type;
        }
    }
}
