/*
 * Exercises AnimoDatabase directly on a temporary folder. Table writes must reach their JSON files
 * before TableModified subscribers run, and a second database opened on the same folder must read
 * back the saved agents, checkpoints and levels. Initialize is called before any table is used.
 */
using System.Collections.Generic;
using System.IO;
using BrivoRo.Animo.Data;
using BrivoRo.Animo.Data.Database;
using Newtonsoft.Json;
using Xunit;

public class DatabaseTests
{
    [Fact]
    public void ChangesReachDiskBeforeSubscribers()
    {
        var db = new AnimoDatabase(Game.Folder("db"));
        db.Initialize();
        var file = db.Paths.GetAgentDataFilePath(3);
        var seen = new List<string>();
        // The handler records the change type and whether the agent file already holds the
        // timestamp 42 when the event fires, or "none" if the file is gone.
        db.Agents.TableModified += (agent, type) => seen.Add($"{type}:{(File.Exists(file) ? File.ReadAllText(file).Contains("\"SelectedCheckpointTimestamp\":42") : "none")}");

        var agent = db.Agents.Update(new AgentData { Id = 3 });
        agent.SelectedCheckpointTimestamp = 42;
        db.Agents.Update(agent);
        db.Agents.Delete(3);

        // Insert sees a file without 42, Update sees 42 already written, and Delete finds the file
        // removed, so each write lands before the event.
        Assert.Equal(new[] { "Insert:False", "Update:True", "Delete:none" }, seen);
    }

    [Fact]
    public void NewDatabaseOnTheFolderReadsWhatWasSaved()
    {
        var folder = Game.Folder("db");
        var db = new AnimoDatabase(folder);
        db.Initialize();
        db.Agents.Update(new AgentData { Id = 3, SelectedCheckpointTimestamp = 42 });
        // Json.NET accepts the unquoted property names and the single-quoted string in this JSON.
        db.Checkpoints.Update(JsonConvert.DeserializeObject<CheckpointData>("{AgentId:3,Timestamp:42,TrainingSessionId:'s1'}"));
        db.Levels.Update(new LevelData { Id = "Mine", SavedGrid = TestWorld.Flat(6) });
        // A level with null EndConditions makes Update throw, and nothing is kept for it in the
        // table.
        Assert.ThrowsAny<System.Exception>(() => db.Levels.Update(new LevelData { Id = "Broken", EndConditions = null }));
        Assert.Null(db.Levels.Get("Broken"));

        // A new instance on the same folder has only the files to read from.
        var reloaded = new AnimoDatabase(folder);
        reloaded.Initialize();

        Assert.Equal(42, reloaded.Agents.Get(3).SelectedCheckpointTimestamp);
        Assert.Equal("s1", reloaded.Checkpoints.Get(3, 42).TrainingSessionId);
        Assert.Equal(6, reloaded.Levels.Get("Mine").SavedGrid.Size.X);
    }
}
