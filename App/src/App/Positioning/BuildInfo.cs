namespace App.Positioning
{
    /// <summary>
    /// This class is used to hold build information in the assembly regardless of the 
    /// build process. It provides the assembly with information that can be used to know
    /// what builds is currently deployed on the device.
    /// </summary>
    internal static class BuildInfo
    {
        #region constants

        /// <summary>
        /// These constants are compile-time values, so each referencing assembly copies them in
        /// when it is built and keeps that copy until it is rebuilt.
        /// </summary>
        internal const string Company = "Brimeto Inc.";
        internal const string Product = "Brimeto Precision SDK";
        internal const string Copyright = "Copyright (c) 2019, Brimeto Inc.";
        /// <summary>
        /// Version and FileVersion must be changed together so both values stay the same.
        /// </summary>
        internal const string Version = "2019.0.58.18941";
        internal const string FileVersion = "2019.0.58.18941";

        #endregion
    }
}
