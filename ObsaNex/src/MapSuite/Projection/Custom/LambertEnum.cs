/*
 * Lists the Lambert projection variants, including the Carto and IIe forms; none is first, so it
 * takes the value 0.
 */
namespace MapSuite.Projection.Custom
{
    public enum LambertEnum
    {
        none,
        LambertI,
        LambertICarto,
        LambertII,
        LambertIIe,
        LambertIII,
        LambertIIICarto,
        LambertIV,
        LambertIVCarto
    }

}
