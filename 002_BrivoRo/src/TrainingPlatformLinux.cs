/*
 * Builds Linux process settings for the check-installed, install and train shell scripts in the
 * scripts directory. Each script is set as the executable file itself rather than run through a
 * shell. All three run from the application directory with no window, and standard output and
 * error are redirected so callers can read each line.
 */
using System.Diagnostics;
using System.IO;

internal class TrainingPlatformLinux : TrainingPlatform
{
    public override ProcessStartInfo CheckInstalledStartInfo()
    {
        return new ProcessStartInfo
        {
            FileName = Path.Combine(PlatformUtility.ScriptsDirectory, "check-installed.sh"),
            WorkingDirectory = PlatformUtility.ApplicationDirectory,
            CreateNoWindow = true,
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
    }

    public override ProcessStartInfo InstallStartInfo()
    {
        return new ProcessStartInfo
        {
            FileName = Path.Combine(PlatformUtility.ScriptsDirectory, "install.sh"),
            WorkingDirectory = PlatformUtility.ApplicationDirectory,
            CreateNoWindow = true,
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
    }

    /// <summary>
    /// The initializer path is quoted so spaces survive, and the pid follows unquoted. For example,
    /// a path with a space and pid 42 gives "&lt;path&gt;" 42.
    /// </summary>
    public override ProcessStartInfo TrainStartInfo(string initializerPath, int pid)
    {
        return new ProcessStartInfo
        {
            FileName = Path.Combine(PlatformUtility.ScriptsDirectory, "train.sh"),
            Arguments = $"\"{initializerPath}\" {pid}",
            WorkingDirectory = PlatformUtility.ApplicationDirectory,
            CreateNoWindow = true,
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
    }

}
