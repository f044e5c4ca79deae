/// <summary>
/// Provides assembly-related information.
/// </summary>
internal static class BuildConstants
{
    internal const string Company = "Brimeto Inc.";
    internal const string Product = "Brimeto Precision SDK";
    internal const string Copyright = "Copyright (c) 2019, Brimeto Inc.";

    /// <summary>
    /// Assembly and file version hold the same string; change both together so they stay equal.
    /// </summary>
    internal const string AssemblyVersion = "2019.0.58.18941";
    internal const string FileVersion = "2019.0.58.18941";
}
