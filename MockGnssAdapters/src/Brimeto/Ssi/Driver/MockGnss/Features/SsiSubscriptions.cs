namespace Brimeto.Ssi.Driver.MockGnss.Features
{
    /// <summary>
    /// Subscriptions feature of the mock GNSS sensor. The mock has no subscriptions to report.
    /// </summary>
    public class SsiSubscriptions : ISsiInterface
    {
        public InterfaceType InterfaceType
        {
            get { return InterfaceType.Subscriptions; }
        }
    }
}
