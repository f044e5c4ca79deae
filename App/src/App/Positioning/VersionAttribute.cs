using System;

namespace App.Positioning
{
    /// <summary>
    /// This attribute is applied to the assemblies so it can be programatically accessed 
    /// for logging and diagnostic purposes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
    internal class VersionAttribute : Attribute
    {
        #region constructors

        /// <summary>
        /// Constructor to create the attribute to be applied to the entire assembly.
        /// </summary>
        /// <param name="version">Entire build version of the assembly in standard .NET
        ///     format, e.g. 1.2.1.5</param>
        public VersionAttribute(string version)
        {
            // A null version is rejected, so Version is never null. An empty string is still
            // accepted.
            if (version == null)
                throw new ArgumentNullException("version");
            Version = version;
        }

        #endregion

        #region private fields

	    /// <summary>
	    /// The backing field is set only by the constructor through the private setter.
	    /// </summary>
	    private string version;

        /// <summary>
        /// Version is the entire build version of this assembly.
        /// </summary>
        public string Version
        {
            get { return version; }
            private set { version = value; }
        }
        
        #endregion
    }
}
