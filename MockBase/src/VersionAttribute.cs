using System;

/// <summary>
/// Attribute defining a version of the assembly.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
internal class VersionAttribute : Attribute
{
    public VersionAttribute(string version)
    {
        // Null is rejected, but an empty string is accepted as a version.
        if (version == null)
        {
            throw new ArgumentNullException("version");
        }

        this.Version = version;
    }

    /// <summary>
    /// Gets the assembly version.
    /// </summary>
    public string Version { get; private set; }
}
