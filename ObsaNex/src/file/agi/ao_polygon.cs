/*
 * Polygon feature that reads its vertices from a node's direct "point" children and writes them
 * back in list order inside a "polygon" element.
 */
using System.Xml;

namespace ObsaNex.file.agi
{
    public class ao_polygon : ao_base
    {
        #region methodes

        public static ao_polygon DeSerialize(XmlNode nPolygon)
        {
            ao_polygon retour = new ao_polygon();

            XmlNodeList pts = nPolygon.SelectNodes("./point");
            foreach (XmlNode pt in pts)
            {
                retour.addSommet(agiPoint.DeSerialize(pt));
            }

            // With no point child, null is returned instead of an empty polygon, so callers must
            // check.
            if (retour.getNbSommet() == 0)
            {
                return null;
            }
            return retour;

        }
        public override void Serialize(XmlTextWriter writer)
        {
            writer.WriteStartElement("polygon");

            foreach (agiPoint ptCoord in this.ListeDesSommets)
            {
                ptCoord.Serialize(writer);
            }

            writer.WriteEndElement();

        }

        #endregion
    }
}
