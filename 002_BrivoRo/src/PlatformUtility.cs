using System;
using System.IO;

/// <summary>
/// Folders the trainer scripts are run from. The start may point them elsewhere before the first
/// script runs.
/// </summary>
public static class PlatformUtility
{
    /// <summary>
    /// The folder of the running program; scripts run with it as working directory.
    /// </summary>
    public static string ApplicationDirectory { get; set; } = AppContext.BaseDirectory;

    /// <summary>
    /// Holds check-installed, install and train scripts; by default the Scripts folder beside the
    /// program.
    /// </summary>
    public static string ScriptsDirectory { get; set; } = Path.Combine(AppContext.BaseDirectory, "Scripts");
}
