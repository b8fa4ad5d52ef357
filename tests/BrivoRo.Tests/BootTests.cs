/*
 * Boots the game through the Game helper on fresh data folders and checks the state the system
 * settles in. A fresh folder comes up Uninstalled with default save files written, and a malformed
 * common save gives BadDatabase. An install script's output decides whether installing succeeds,
 * and clearing save data restores the defaults. Each test calls Game.Reset or Game.BootInstalled
 * first, because the game keeps static state for the whole test process.
 */
using System.IO;
using BrivoRo.Animo.Data;
using UnityEngine;
using Xunit;
using static AnimoSystemStates;

public class BootTests
{
    [Fact]
    public void FreshFolderBootsUninstalledWithDefaultsAndCompleteOnceInstalled()
    {
        // Reset shuts down any running game and returns a new empty data folder, so the boot below
        // finds no saves.
        var data = Game.Reset();

        Assert.Equal(Uninstalled, Game.Boot());
        // Boot writes the default common save and both island level files even though the trainer
        // is not installed yet.
        Assert.True(File.Exists(Path.Combine(data, "CommonData.json")));
        foreach (var island in new[] { "MainIsland", "TutorialIsland" })
            Assert.True(File.Exists(Path.Combine(data, "Database", "Levels", island + ".json")));

        // Install runs asynchronously; Settle pumps frames until the state leaves Installing and
        // returns where it landed.
        AnimoSystem.Instance.Install();
        Assert.Equal(Complete, Game.Settle());
        // Shutdown leaves the folders in place, so the second boot on the same data finds the
        // install already done and goes straight to Complete.
        Game.Shutdown();
        Assert.Equal(Complete, Game.Boot());
    }

    [Fact]
    public void CorruptCommonSaveFileIsABadDatabase()
    {
        // Only the common save is corrupted; the new folder from Reset holds nothing else yet.
        File.WriteAllText(Path.Combine(Game.Reset(), "CommonData.json"), "{ not json");

        Assert.Equal(BadDatabase, Game.Boot());
    }

    /// <summary>The script's LLMFAIL/LLMSUCCESS line decides, not its exit code; a failed install can be retried.</summary>
    [Fact]
    [System.Runtime.Versioning.UnsupportedOSPlatform("windows")]
    public void InstallFailsWithoutASuccessLineAndCanBeRetried()
    {
        Game.Reset();
        Assert.Equal(Uninstalled, Game.Boot());
        var scripts = PlatformUtility.ScriptsDirectory = Game.Folder("scripts");
        var install = Path.Combine(scripts, "install.sh");
        // The text after the second '::' of the failure line is what LastInstallerOutput ends up
        // holding ("Disk full" below).
        File.WriteAllText(install, "#!/usr/bin/env bash\necho 'LLM::2::Fetching'\necho 'LLMFAIL::3::Disk full'\nexit 1\n");
        // Owner read, write and execute, so the script can be run directly.
        File.SetUnixFileMode(install, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);

        AnimoSystem.Instance.Install();
        Assert.Equal(FailedInitialization, Game.Settle());
        Assert.Equal(SetupPhase.Failed, RuntimeTrainerInstaller.Phase);
        Assert.Equal("Disk full", RuntimeTrainerInstaller.LastInstallerOutput);

        // This script exits 0 but prints no success line, so the retried Initialize still ends
        // Failed.
        File.WriteAllText(install, "#!/usr/bin/env bash\necho 'LLM::1::Done'\nexit 0\n");
        Assert.Equal(SetupPhase.Failed, Game.Wait(RuntimeTrainerInstaller.Initialize()));

        PlatformUtility.ScriptsDirectory = Game.StandInScripts;
        Assert.Equal(SetupPhase.Done, Game.Wait(RuntimeTrainerInstaller.Initialize()));
    }

    [Fact]
    public void ClearSaveDataWipesAndRewritesTheDefaults()
    {
        // Agent 2, a custom level and a name for character 2 are added and a default level
        // deleted, so each part of the wipe can be checked.
        Game.BootInstalled();
        var db = AnimoSystem.Database;
        db.Agents.Update(new AgentData { Id = 2 });
        db.Levels.Update(new LevelData { Id = "Mine", SavedGrid = TestWorld.Flat() });
        db.Levels.Delete("MainIsland");
        CommonSaveData.SetCharacterName(2, "Rex");

        AnimoSystem.ClearSaveData();
        PlayerLoop.RunFrame();

        Assert.Empty(db.Agents);
        Assert.False(Directory.Exists(db.Paths.GetAgentDirectory(2)));
        Assert.Null(db.Levels.Get("Mine"));
        Assert.False(File.Exists(db.Paths.GetLevelFilePath("Mine")));
        // The deleted MainIsland file is written again, and character 2's name returns to the
        // default "Moss" both in memory and in CommonData.json.
        Assert.True(File.Exists(db.Paths.GetLevelFilePath("MainIsland")));
        Assert.Equal("Moss", CommonSaveData.GetCharacterName(2));
        Assert.Contains("Moss", File.ReadAllText(Path.Combine(Application.persistentDataPath, "CommonData.json")));
    }
}
