using System.Diagnostics;
using System.IO;

/// <summary>
/// Runs the .cmd scripts through cmd.exe /c. The script path is quoted to survive spaces.
/// </summary>
internal class TrainingPlatformWindows : TrainingPlatform
{
    public override ProcessStartInfo CheckInstalledStartInfo()
    {
        var startInfo = new ProcessStartInfo
        {
            FileName = "cmd.exe",
            Arguments = "/c \"" + Path.Combine(PlatformUtility.ScriptsDirectory, "check-installed.cmd") + "\"",
            WorkingDirectory = PlatformUtility.ApplicationDirectory,
            CreateNoWindow = true,
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };

        return startInfo;
    }

    public override ProcessStartInfo InstallStartInfo()
    {
        var startInfo = new ProcessStartInfo
        {
            FileName = "cmd.exe",
            Arguments = "/c \"" + Path.Combine(PlatformUtility.ScriptsDirectory, "install.cmd") + "\"",
            WorkingDirectory = PlatformUtility.ApplicationDirectory,
            CreateNoWindow = true,
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };

        return startInfo;
    }

    public override ProcessStartInfo TrainStartInfo(string initializerPath, int pid)
    {
        var startInfo = new ProcessStartInfo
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

        return startInfo;
    }

}
