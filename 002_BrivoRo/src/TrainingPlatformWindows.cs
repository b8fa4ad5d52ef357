/*
 * Builds Windows process settings that run the check-installed, install and train .cmd scripts
 * through cmd.exe /c from the application directory. Every setting hides the window and redirects
 * standard output and error so callers can read the script lines. Only the train setting takes
 * arguments, the initializer path and a process id.
 */
using System.Diagnostics;
using System.IO;

internal class TrainingPlatformWindows : TrainingPlatform
{
    /// <summary>
    /// The quoted script path lets a scripts directory containing spaces be run as one command.
    /// </summary>
    public override ProcessStartInfo CheckInstalledStartInfo()
    {
        return new ProcessStartInfo
        {
            FileName = "cmd.exe",
            Arguments = "/c \"" + Path.Combine(PlatformUtility.ScriptsDirectory, "check-installed.cmd") + "\"",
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
            FileName = "cmd.exe",
            Arguments = "/c \"" + Path.Combine(PlatformUtility.ScriptsDirectory, "install.cmd") + "\"",
            WorkingDirectory = PlatformUtility.ApplicationDirectory,
            CreateNoWindow = true,
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
    }

    /// <summary>
    /// When the text after /c starts with a quote, cmd.exe strips the first and last quote
    /// characters. The outer pair is therefore consumed, leaving "&lt;script&gt;"
    /// "&lt;initializer&gt;" "42" with each part still quoted, for pid 42.
    /// </summary>
    public override ProcessStartInfo TrainStartInfo(string initializerPath, int pid)
    {
        return new ProcessStartInfo
        {
            FileName = "cmd.exe",
            // Windows quoting is weird. Use extra quotes.
            Arguments =
                $"/c \"\"{Path.Combine(PlatformUtility.ScriptsDirectory, "train.cmd")}\" \"{initializerPath}\" \"{pid}\"\"",
            WorkingDirectory = PlatformUtility.ApplicationDirectory,
            CreateNoWindow = true,
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
    }

}
