/*
 * Polyline feature that reads its vertices from a node's direct "point" children and writes them
 * back in list order inside a "polyline" element.
 */
using System.Xml;

namespace ObsaNex.file.agi
{
    public class ao_polyline : ao_base
    {

        #region methodes
        public static ao_polyline DeSerialize(XmlNode nPolyline)
        {
            ao_polyline retour = new ao_polyline();

            XmlNodeList pts = nPolyline.SelectNodes("./point");
            foreach (XmlNode pt in pts)
            {
                retour.addSommet(agiPoint.DeSerialize(pt));
            }

            // With no point child, null is returned instead of an empty polyline, so callers must
            // check.
            if (retour.getNbSommet() == 0)
            {
                return null;
            }
            return retour;

        }
        public override void Serialize(XmlTextWriter writer)
        {
            writer.WriteStartElement("polyline");

            foreach (agiPoint ptCoord in this.ListeDesSommets)
            {
                ptCoord.Serialize(writer);
            }

            writer.WriteEndElement();

        }

        #endregion
    }
}
