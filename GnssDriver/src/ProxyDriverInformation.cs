using Brimeto.Ssi.Core;

namespace Gnss.Driver
{
    /// <summary>
    /// Driver information used by the driver installer.
    /// </summary>
    internal class ProxyDriverInformation : Brimeto.Ssi.IDriverInformation
    {
        /// <summary>
        /// DesignID used instead of Id field in native ESD files.
        /// </summary>
        public System.Guid UniqueId
        {
            get
            {
                // The identifier must stay the same across builds, because the installer uses it
                // to recognise this driver. A new Guid instance is built on every read, but it
                // always holds the same value.
                return new System.Guid("41628196-9740-423F-9643-2A5902D4A5AD");
            }
        }
        /// <summary>
        /// Name used in new driver installer.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return "C++ Brimeto SP80 Proxy Driver";
            }
        }

        /// <summary>
        /// Version of driver.
        /// </summary>
        public string Version
        {
            get
            {
                // The reported version comes from SdkConstants.FileVersion, so installer metadata
                // and file version only change together. ProductVersion is not used here.
                return SdkConstants.FileVersion;
            }
        }

        /// <summary>
        /// Driver copyright.
        /// </summary>
        public string Copyright
        {
            get
            {
                return SdkConstants.CopyrightNotice;
            }
        }

        /// <summary>
        /// Driver license.
        /// </summary>
        public string LicenseName
        {
            get
            {
                return "GarviRoGNSS";
            }
        }
    }
}
