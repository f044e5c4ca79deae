using ObsaNex.Core.Projection;

namespace ObsaNex.Core.AltitudeGrid
{
    /// <summary>
    /// Class pour la gestion des alitudes et des grilles
    /// </summary>
    public abstract class GridBase
    {
        /// <summary>
        /// Identifie si la grille est active ou non
        /// Pour désactiver on utilise généralement la classe NullGrid
        /// </summary>
        public abstract bool IsActive();

        /// <summary>
        /// Indique si la grille couvre ce zone
        /// </summary>
        public abstract bool IsCovered(double x, double y, TELTEREXProjectionStyle proj);

        /// <summary>
        /// Get z in MSL from HAE
        /// </summary>
        public abstract double GetGridHae2Msl(double x, double y, double zHae, double zIgnoredMsl, double adjustAltitude,
            TELTEREXProjectionStyle proj);

        /// <summary>
        /// Get z in HAE from MSL
        /// </summary>
        public abstract double GetGridMsl2Hae(double x, double y, double zMsl, double adjustAltitude,
            TELTEREXProjectionStyle projectionSource);

        /// <summary>
        /// Nom de la grille
        /// </summary>
        public string Name { get; protected set; }
    }
}
