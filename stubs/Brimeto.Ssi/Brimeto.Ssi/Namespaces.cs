// Stands in for namespaces of the Brimeto sensor SDK that the drivers (and the app) import but use nothing from.
// A namespace only exists with a type in it, so each gets one empty internal class.
namespace Brimeto.Ssi.Core
{
    internal static class NamespaceMarker { }
}

namespace Brimeto.Ssi.Interfaces.Sensor
{
    internal static class NamespaceMarker { }
}

namespace Brimeto.Ssi.Interfaces.Incremental
{
    internal static class NamespaceMarker { }
}

namespace Brimeto.Ssi.Interfaces.Incremental.GnssSatelliteParameters
{
    internal static class NamespaceMarker { }
}

namespace Brimeto.Ssi.Interfaces.Gnss.Portable
{
    internal static class NamespaceMarker { }
}
