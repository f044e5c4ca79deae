namespace Brimeto.Ssi.Driver.MockBase.Utils
{
    /// <summary>
    /// Messages of the mock drivers.
    /// </summary>
    internal static class LocalizedMessageStrings
    {
        internal const string OP_CANCELED = "The operation was canceled.";
    }
}
