using System;
using Brimeto.Ssi.Core;

namespace Gnss.Driver
{
    /// <summary>
    /// Attribute that carries the driver build version on the assembly.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
    internal class VersionAttribute : Attribute
    {
        /// <summary>
        /// Backing field for Version; it is set only by the constructor, so the attribute value is
        /// fixed once the assembly is loaded.
        /// </summary>
        private string version;
        /// <summary>
        /// Constructor to output the driver metadata based on the driver build version.
        /// </summary>
        /// <param name="version"></param>
        public VersionAttribute(string version)
        {
            // A null version is rejected up front, so Version is never null when read from the
            // attribute. An empty string is still accepted.
            if (ReferenceEquals(version, null))
                throw new System.ArgumentNullException("version");
            this.Version = version;
        }

        /// <summary>
        /// Driver build version.
        /// </summary>
        public string Version
        {
            get
            {
                return version;
            }
            // The private setter keeps the version read-only outside the attribute.
            private set
            {
                version = value;
            }
        }
    }


    /// <summary>
    /// This class holds the constant variables.
    /// </summary>
    internal static class SdkConstants
    {
        /// <summary>
        /// Driver copyright.
        /// </summary>
        internal const string CopyrightNotice = "Copyright (c) 2019, Brimeto Inc.";

        /// <summary>
        /// Product name.
        /// </summary>
        internal const string Product = "Brimeto Precision SDK";

        /// <summary>
        /// Assembly Company.
        /// </summary>
        internal const string Company = "Brimeto Inc.";

        /// <summary>
        /// Driver build version.
        /// </summary>
        internal const string FileVersion = "2019.0.58.18941";


        /// <summary>
        /// Driver product version.
        /// </summary>
        internal const string ProductVersion = "2019.0.58.18941";

    }
}
