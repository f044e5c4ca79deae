/*
 * Enumerates the geometry kinds Point, Ligne and Surface, valued 0 to 2.
 */
namespace ObsaNex.file.fdi
{
    public enum ClassType
    {
        Point,
        Ligne,
        Surface,
    }
}
