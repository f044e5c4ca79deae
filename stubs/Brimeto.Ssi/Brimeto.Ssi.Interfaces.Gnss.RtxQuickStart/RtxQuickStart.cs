// Stands in for Brimeto.Ssi.Interfaces.Gnss.RtxQuickStart (Brimeto sensor SDK): RTX QuickStart states.
namespace Brimeto.Ssi.Interfaces.Gnss.RtxQuickStart
{
    public enum RtxInitializationState
    {
        Initializable,
    }
}
