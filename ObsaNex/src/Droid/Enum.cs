/*
 * Defines three enumerations: comparison operators (equal, different, contains, not contains,
 * greater, less, their inclusive forms and between X and Y), background map sources, and
 * world-versus-screen coordinates.
 */
using System.ComponentModel;

namespace ObsaNex.Droid
{
    public enum Comparaison
    {
        /// <summary>
        /// Only this member carries a Description attribute.
        /// </summary>
        [Description("Egal")]
        Egal = 0,
        Different = 1,
        Contient = 2,
        NeContientPas = 3,
        Superieur = 4,
        Inferieur = 5,
        SuperieurEgal = 6,
        InferieurEgal = 7,
        EntreXetY = 8,
    }

    public enum BackgroundEnumStyle
    {
        None = 0,
        OpenStreetMap = 1,
        GoogleMapRoad = 2,
        GoogleMapAerien = 3,
        UserDefined = 4,
        Geoportail = 5
    }

    public enum ToleranceCoordinates
    {
        World = 0,
        Screen = 1
    }
}
