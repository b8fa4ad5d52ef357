using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

/// <summary>
/// Boots the game as the start (stubs/Player) does, on temporary folders. The game keeps static
/// state for the life of its process; Reset ends the running game and starts each test as a new run.
/// </summary>
internal static class Game
{
    static readonly string Root = Path.Combine(Path.GetTempPath(), "BrivoRoTests-" + Guid.NewGuid().ToString("N"));
    static readonly string Repository = FindRepository();
    public static readonly string StandInScripts = Path.Combine(Repository, "stubs", "trainer");
    /// <summary>One trainer home for the tests that need it installed, so the stand-in trainer is built once.</summary>
    static readonly string InstalledTrainerHome = Folder("trainer");

    static Game()
    {
        // The installer keeps the sessions folder of the first data folder it sees.
        Application.persistentDataPath = Folder("data");
        Resources.Folder = Path.Combine(Repository, "002_BrivoRo", "Resources");
        PlatformUtility.ApplicationDirectory = StandInScripts;
        Environment.SetEnvironmentVariable("BRIVORO_TRAINER_CHECKPOINT_SECONDS", "1");
        // The game's own switch for its cheat chords, read once at the first boot.
        Environment.SetEnvironmentVariable("ANIMO_CHEATS", "on");
        AppDomain.CurrentDomain.ProcessExit += (_, _) => { try { Directory.Delete(Root, true); } catch (IOException) { } };
    }

    public static string Folder(string name) => Directory.CreateDirectory(Path.Combine(Root, name + "-" + Guid.NewGuid().ToString("N"))).FullName;

    /// <summary>Ends the running game and points the next boot at a new data folder and trainer home.</summary>
    public static string Reset(string trainerHome = null)
    {
        Shutdown();
        Application.persistentDataPath = Folder("data");
        Environment.SetEnvironmentVariable("BRIVORO_TRAINER_HOME", trainerHome ?? Folder("trainer"));
        PlatformUtility.ScriptsDirectory = StandInScripts;
        CommonSaveData.Clear();
        return Application.persistentDataPath;
    }

    /// <summary>Stops the sessions and destroys the AnimoSystem object; the folders stay.</summary>
    public static void Shutdown()
    {
        PlayerLoop.RunFrame();
        if (AnimoSystem.Instance != null)
        {
            Wait(TrainingSessionManager.KillAll());
            AnimoSystem.ModelManager?.Dispose();
            UnityEngine.Object.Destroy(AnimoSystem.Instance.gameObject);
            PlayerLoop.RunFrame();
        }
        // The installer keeps its phase, the sound engine its bus volumes and the application its quit request as long as the
        // process runs; a new run starts without them.
        typeof(RuntimeTrainerInstaller).GetProperty(nameof(RuntimeTrainerInstaller.Phase)).SetValue(null, SetupPhase.None);
        typeof(Application).GetProperty(nameof(Application.QuitRequested)).SetValue(null, false);
        ((System.Collections.IDictionary)typeof(FMOD.Studio.Bus).GetField("Volumes", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();
    }

    public static AnimoSystemStates Boot()
    {
        new GameObject("AnimoSystem").AddComponent<AnimoSystem>();
        return Settle();
    }

    /// <summary>Boots on new folders with the trainer installed.</summary>
    public static void BootInstalled()
    {
        Reset(InstalledTrainerHome);
        if (Boot() == AnimoSystemStates.Uninstalled)
            AnimoSystem.Instance.Install();
        Assert.Equal(AnimoSystemStates.Complete, Settle());
    }

    /// <summary>Runs frames until the system leaves its busy states.</summary>
    public static AnimoSystemStates Settle()
    {
        RunUntil(() => AnimoSystem.SystemState is not (AnimoSystemStates.Uninitialized or AnimoSystemStates.InitializingAnalytics or AnimoSystemStates.Installing));
        return AnimoSystem.SystemState;
    }

    public static void RunUntil(Func<bool> done, int seconds = 120)
    {
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        while (!done())
        {
            Assert.True(DateTime.UtcNow < deadline, "Timed out");
            PlayerLoop.RunFrame();
            Thread.Sleep(1);
        }
    }

    public static void Wait(Task task)
    {
        RunUntil(() => task.IsCompleted);
        task.GetAwaiter().GetResult();
    }

    public static T Wait<T>(Task<T> task)
    {
        Wait((Task)task);
        return task.Result;
    }

    static string FindRepository()
    {
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            if (File.Exists(Path.Combine(dir.FullName, "BrivoRo.sln")))
                return dir.FullName;
        throw new DirectoryNotFoundException("BrivoRo.sln");
    }
}
