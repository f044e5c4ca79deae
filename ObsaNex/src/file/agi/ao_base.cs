using System;
using System.Xml;

namespace ObsaNex.file.agi
{
    /// <summary>
    /// Classe parente pour les AO
    /// </summary>
    public abstract class ao_base : ICloneable
    {
        #region constructeur
        /// <summary>
        /// Every derived object starts with an empty vertex list, so counts and enumeration work
        /// before any vertex is added.
        /// </summary>
        public ao_base()
        {

            ListeDesSommets = new agiPoints();
        }
        #endregion

        #region methodes abstraites

        /// <summary>
        /// Methode parente d'un AO.
        /// 
        ///      Le lieu d'enregistrement et les sources seront écrites sous chaque méthode par type d'AO
        /// 
        /// </summary>
        /// <param name="writer"></param>
        public abstract void Serialize(XmlTextWriter writer);

        #endregion
        #region methodes
        /// <summary>
        /// Calcul de la moyenne des  points
        /// </summary>
        public agiPoint MoyenneDesSommets
        {
            // Depends on ListeDesSommets being non-null, unlike getNbSommet, which tolerates null.
            get { return ListeDesSommets.CalcMoyenne(); }
        }
        internal DateTime Date
        {
            get
            {
                // With no vertices, the date is DateTime.MinValue rather than an exception;
                // otherwise it is the first vertex's date.
                if (ListeDesSommets == null || getNbSommet() == 0)
                    return DateTime.MinValue;

                return ListeDesSommets[0].getDateTime();
            }

        }

        /// <summary>
        /// The identifiers live on the vertex list, so replacing ListeDesSommets also replaces the
        /// id and GUID.
        /// </summary>
        public int FeatureId
        {
            get { return ListeDesSommets.featureId; }
            set
            {
                ListeDesSommets.featureId = value;
            }
        }
        public string FeatureGuid
        {
            get { return ListeDesSommets.featureGUID; }
            set
            {
                ListeDesSommets.featureGUID = value;
            }
        }

        public agiPoints ListeDesSommets { get; set; }

        /// <summary>
        /// methode de clonage
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // Shallow copy: the clone shares the same vertex list, and therefore the same feature
            // id and GUID, as the source. Use CloneDeep for an independent copy.
            return MemberwiseClone();
        }

        /// <summary>
        /// Chaque ao a son ensemble de sommets
        ///  retourne le nombre de sommets du AO
        /// </summary>
        /// <returns></returns>
        public int getNbSommet()
        {
            return ListeDesSommets?.Count ?? 0;
        }
        /// <summary>
        /// Récuperer  un sommet par sa position contenu dans un ao.
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public agiPoint getSommetAt(int position)
        {
            return ListeDesSommets[position];
        }
        /// <summary>
        /// Supprimer un sommet par sa position
        /// </summary>
        /// <param name="position"></param>
        public void removeSommetAt(int position)
        {
            // Takes a 0-based position, as getSommetAt does: removeSommetAt(0) removes the first
            // vertex.
            ListeDesSommets.RemoveAt(position);
        }
        /// <summary>
        /// Ajouter un sommet au fin de la liste
        /// </summary>
        /// <param name="point"></param>
        public void addSommet(agiPoint point)
        {
            ListeDesSommets.Add(point);
        }

        /// <summary>
        /// Supprimer le contenu de la liste des sommets
        /// </summary>
        public void clearSommet()
        {
            ListeDesSommets.Clear();
        }
        public int getFeatureId()
        {
            return ListeDesSommets.featureId;
        }

        public string getFeatureGUID()
        {
            return ListeDesSommets.featureGUID;
        }
        /// <summary>
        /// effectue l'opération de cloner en entier
        /// et pas seulement le alias
        /// </summary>
        /// <returns></returns>
        public ao_base CloneDeep()
        {
            ao_base clone = Clone() as ao_base;
            // Replacing the shared list with a deep copy means that edits to the clone's vertices,
            // id or GUID do not touch the source.
            clone.ListeDesSommets = ListeDesSommets.CloneDeep();

            return clone;
        }
        #endregion
    }
}
