using System.Diagnostics;
using System.Runtime.InteropServices;

/// <summary>
/// Builds the start info for the trainer's check-installed, install and train scripts in the way
/// the running operating system needs.
/// </summary>
internal abstract class TrainingPlatform
{
    /// <summary>
    /// Chosen once from the operating system the game runs on.
    /// </summary>
    public static TrainingPlatform Current { get; } =
        RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? new TrainingPlatformWindows()
        : RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? new TrainingPlatformOSX()
        : new TrainingPlatformLinux();

    public abstract ProcessStartInfo CheckInstalledStartInfo();

    public abstract ProcessStartInfo InstallStartInfo();

    /// <summary>
    /// The script gets the session's initializer file and the game's process id.
    /// </summary>
    public abstract ProcessStartInfo TrainStartInfo(string initializerPath, int pid);
}
