/*
 * Point feature whose vertices live in the ao_base list. The constructors add one agiPoint,
 * DeSerialize rebuilds the list from XML, and Serialize writes each vertex inside a "data"
 * element.
 */
using System;
using System.Xml;

namespace ObsaNex.file.agi
{
    public class ao_point : ao_base, ICloneable
    {

        #region constructeurs
        public ao_point()
        {

        }

        /// <summary>
        /// A call with exactly three arguments binds here rather than to the optional-parameter
        /// overload, since C# prefers the candidate needing no defaults.
        /// </summary>
        public ao_point(double x, double y, float z)
        {

            addSommet(new agiPoint(x, y, z));
        }

        /// <summary>
        /// With x and y only, both heights default to 0.
        /// </summary>
        public ao_point(double x, double y, float z_hae = 0, float z_msl = 0)
        {
            addSommet(new agiPoint(x, y, z_hae, z_msl));

        }


        #endregion


        #region methodes publics

        public static ao_point DeSerialize(XmlNode nData)
        {
            ao_point retour = new ao_point();

            // Only direct "point" children are read; deeper ones are ignored.
            XmlNodeList pts = nData.SelectNodes("./point");
            foreach (XmlNode pt in pts)
            {
                retour.addSommet(agiPoint.DeSerialize(pt));
            }

            // A node without any point yields null, not an empty ao_point, so callers must test
            // for null.
            if (retour.getNbSommet() <= 0)
            {
                return null;
            }
            return retour;

        }

        public override void Serialize(XmlTextWriter writer)
        {
            writer.WriteStartElement("data");

            foreach (agiPoint ptCoord in ListeDesSommets)
            {
                ptCoord.Serialize(writer);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// effectue l'opération de cloner en entier
        /// et pas seulement le alias
        /// </summary>
        /// <returns></returns>
        public new ao_point CloneDeep()
        {
            // MemberwiseClone shares the vertex list; swapping in a deep copy keeps edits to the
            // clone off the original.
            ao_point clone = Clone() as ao_point;
            clone.ListeDesSommets = ListeDesSommets.CloneDeep();

            return clone;
        }
        #endregion
    }
}
