/*
 * An attribute whose Type defaults to AttribType.Croquis. getType returns that settable property,
 * and SaveAFS adds type "croquis" after the base attributes.
 */
using System.IO;
using System.Xml;

namespace ObsaNex.file.fdi
{
    public class fdiAttribute_Croquis : fdiAttribute
    {
        [System.ComponentModel.Browsable(true)]
        [MultiLang.ml_Category(1, "Attribut")]
        [MultiLang.ml_DisplayName(6, "Type")]
        [MultiLang.ml_Description(16, "Type de l'attribut")]
        public AttribType Type { get; set; } = AttribType.Croquis;

        public override void Save(StreamWriter w)
        {
        }

        public override void SaveAFS(XmlTextWriter w)
        {
            base.SaveAFS(w);
            w.WriteAttributeString("type", "croquis");
        }

        public override AttribType getType()
        {
            return this.Type;
        }
    }
}
