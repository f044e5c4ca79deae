/*
 * Lists four lengths, each member's numeric value equal to its suffix (15, 20, 25, 30).
 */
namespace ObsaNex.Core
{
    public enum SNKeyLength
    {
        SN15 = 15,
        SN20 = 20,
        SN25 = 25,
        SN30 = 30
    }
}
