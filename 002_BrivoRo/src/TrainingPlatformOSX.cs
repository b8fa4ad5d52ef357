/*
 * Builds macOS process settings for the check-installed, install and train scripts. Each one is
 * launched through /bin/bash, with the quoted script path as bash's first argument, so the script
 * file itself need not be executable. Every setting runs from the application directory with no
 * window, and output and error are redirected for callers to read.
 */
using System.Diagnostics;
using System.IO;

internal class TrainingPlatformOSX : TrainingPlatform
{
    /// <summary>
    /// The quotes around the script path keep a scripts directory containing spaces as a single
    /// argument to bash.
    /// </summary>
    public override ProcessStartInfo CheckInstalledStartInfo()
    {
        return new ProcessStartInfo
        {
            FileName = "/bin/bash",
            Arguments = "\"" + Path.Combine(PlatformUtility.ScriptsDirectory, "check-installed.sh") + "\"",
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
            FileName = "/bin/bash",
            Arguments = "\"" + Path.Combine(PlatformUtility.ScriptsDirectory, "install.sh") + "\"",
            WorkingDirectory = PlatformUtility.ApplicationDirectory,
            CreateNoWindow = true,
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
    }

    /// <summary>
    /// The script path and the initializer path are each quoted, and the pid is last. For example,
    /// pid 42 yields "&lt;script&gt;" "&lt;initializer&gt;" 42 after the bash file name.
    /// </summary>
    public override ProcessStartInfo TrainStartInfo(string initializerPath, int pid)
    {
        return new ProcessStartInfo
        {
            FileName = "/bin/bash",
            Arguments = $"\"{Path.Combine(PlatformUtility.ScriptsDirectory, "train.sh")}\" \"{initializerPath}\" {pid}",
            WorkingDirectory = PlatformUtility.ApplicationDirectory,
            CreateNoWindow = true,
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
    }

}
