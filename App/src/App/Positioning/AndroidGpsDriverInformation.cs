/*
 * Supplies fixed identity metadata for the Android internal GPS driver: every property returns a
 * constant, so repeated reads always give equal values.
 */
namespace App.Positioning
{
    using System;
    using Brimeto.Ssi;

    internal class AndroidGpsDriverInformation : IDriverInformation
    {
        #region IDriverInformation

        /// <summary>
        /// A new Guid is parsed from the literal on each read, but every result compares equal.
        /// </summary>
        public Guid UniqueId
        {
            get { return new Guid("B2F617B8-1C82-441D-BC5D-8B82344B66E4"); }    // Unique driver ID.
        }

        public string DisplayName
        {
            get { return "Brimeto Controller GPS"; }
        }

        public string Version
        {
            get { return "2019.0.58.18941"; }
        }

        public string Copyright
        {
            get { return "Copyright (c) 2019, Brimeto Inc."; }
        }

        public string LicenseName
        {
            get { return "AndroidInternalGPS"; }	// Name of the license
        }
        #endregion
    }
}
