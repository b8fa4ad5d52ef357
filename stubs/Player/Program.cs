// The start: a stand-in for the engine's loading scene. It sets the data folder, points the
// scripts and Resources folders into this repository, creates the AnimoSystem object, runs the
// player loop until the boot settles and prints the state it reached.
// Usage: Player [data-folder] [--install]
using System;
using System.IO;
using System.Linq;
using UnityEngine;

static class Program
{
    static int Main(string[] args)
    {
        var root = FindRepositoryRoot();
        var dataFolder = args.FirstOrDefault(a => !a.StartsWith("--"))
                         ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BrivoRo");
        Directory.CreateDirectory(dataFolder);
        Application.persistentDataPath = Path.GetFullPath(dataFolder);
        Resources.Folder = Path.Combine(root, "002_BrivoRo", "Resources");
        PlatformUtility.ScriptsDirectory = Path.Combine(root, "stubs", "trainer");
        PlatformUtility.ApplicationDirectory = Path.Combine(root, "stubs", "trainer");

        new GameObject("AnimoSystem").AddComponent<AnimoSystem>();
        var state = RunUntilSettled();
        Console.WriteLine($"AnimoSystem: {state}");

        if (args.Contains("--install") && state == AnimoSystemStates.Uninstalled)
        {
            AnimoSystem.Instance.Install();
            state = RunUntilSettled();
            Console.WriteLine($"AnimoSystem: {state}");
        }

        PlayerLoop.Quit();
        return state is AnimoSystemStates.Complete or AnimoSystemStates.Uninstalled ? 0 : 1;
    }

    /// <summary>Runs frames until the system leaves its busy states, or two minutes pass.</summary>
    static AnimoSystemStates RunUntilSettled()
    {
        var deadline = DateTime.UtcNow.AddMinutes(2);
        do
        {
            PlayerLoop.RunFrame();
            System.Threading.Thread.Sleep(1);
        } while (AnimoSystem.SystemState is AnimoSystemStates.Uninitialized or AnimoSystemStates.InitializingAnalytics
                     or AnimoSystemStates.Installing
                 && DateTime.UtcNow < deadline);
        return AnimoSystem.SystemState;
    }

    /// <summary>The folder holding BrivoRo.sln, above the program or else above the working folder.</summary>
    static string FindRepositoryRoot()
    {
        foreach (var start in new[] { AppContext.BaseDirectory, Environment.CurrentDirectory })
        {
            for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                if (File.Exists(Path.Combine(dir.FullName, "BrivoRo.sln")))
                    return dir.FullName;
        }
        throw new DirectoryNotFoundException("BrivoRo.sln not found above " + AppContext.BaseDirectory);
    }
}
