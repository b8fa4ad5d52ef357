/*
 * Keeps agents, their checkpoints and levels in in-memory tables and mirrors them to JSON files
 * under one root directory. Table changes are queued through a shared DatabaseNotifier. When it
 * flushes, each queued change is first written to or deleted from disk according to the item's
 * type, and then the owning table's listeners are told. Reading runs the other way: Initialize
 * scans the agent and level folders and feeds each file through the tables' Update, and per-file
 * write times let files that have not changed be skipped. Call Initialize before use so the
 * directory tree exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using BrivoRo.Animo.Data.Database.Internal;
using BrivoRo.Animo.Data.Database.Tables;
using BrivoRo.Animo.Tools;
using UnityEngine;

namespace BrivoRo.Animo.Data.Database
{
    public class AnimoDatabase
    {
        public const int MaximumSavedBrainCount = 10;

        public readonly AnimoFilePaths Paths;
        public CheckpointTable Checkpoints { get; }
        public AgentTable Agents { get; }
        public LevelTable Levels { get; }

        private readonly DatabaseNotifier _notifier;

        private string DatabaseDirectory => Paths.DatabaseDirectory;

        /// <summary>
        /// Whole seconds since the Unix epoch, in UTC.
        /// </summary>
        public static long NowTimestamp => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        public AnimoDatabase(string basePath) : this(new AnimoFilePaths(basePath)) { }

        /// <summary>
        /// Replace makes PopulateObject build new collections and objects instead of merging into
        /// the existing ones. For example, a list holding 3 entries that is re-read from a file
        /// listing 2 ends with 2 entries, not 5.
        /// </summary>
        private static readonly JsonSerializerSettings SerializerSettings = new() { ObjectCreationHandling = ObjectCreationHandling.Replace };

        //timestamp index for each file (ticks)
        private readonly Dictionary<int, long> _agentModTimes = new();
        /// <summary>
        /// Both maps hold the last write time this class saw or produced for each file. A read is
        /// skipped while that time is unchanged, and a key that is not present reads as 0.
        /// </summary>
        private readonly Dictionary<string, long> _levelModTimes = new();

        /// <summary>
        /// The notifier exists before the tables are built. Each table receives this instance and
        /// reaches its sibling tables lazily through the properties, so construction order does not
        /// matter to them.
        /// </summary>
        public AnimoDatabase(AnimoFilePaths paths)
        {
            _notifier = new DatabaseNotifier(this);

            Paths = paths;
            Agents = new AgentTable(this);
            Checkpoints = new CheckpointTable(this);
            Levels = new LevelTable(this);
        }

        // PRIVATE NON-STATIC METHODS //

        internal ModificationNotifier GetNotifier(ITable table = null)
        {
            // With a null table the scope belongs to the database itself, as in ReadAgentFromDisk,
            // rather than to one table.
            return new(_notifier, table);
        }

        /// <summary>
        /// Receives the queued batch when the DatabaseNotifier flushes; the notifier clears its own
        /// pending list after this returns.
        /// </summary>
        internal void OnNotifierFlushed(List<Modification> modifications)
        {
            OnModification(modifications);
        }

        /// <summary>
        /// Runs in two passes, so that every disk write and delete in the batch finishes before any
        /// listener runs.
        /// </summary>
        private void OnModification(List<Modification> pendingNotifications)
        {
            foreach (var notification in pendingNotifications)
            {
                // Catching per item means a failed write is logged and does not stop the rest of
                // the batch from reaching disk.
                try { OnModification(notification); }
                catch (Exception e) { AnimoLogger.LogException(e); }
            }

            foreach (var notification in pendingNotifications)
            {
                // Listener exceptions are not caught here. Table rethrows them, so one failing
                // listener ends this loop for the remaining modifications.
                notification.Table?.OnModification(notification.Item, notification.ModificationType);
            }
        }

        private void OnModification(Modification modification)
        {
            // Insert, Update and Replace all rewrite the whole file for the item, because each
            // file holds one complete serialized record.
            switch (modification.ModificationType)
            {
                case ModificationType.Insert:
                case ModificationType.Update:
                case ModificationType.Replace:
                    Write(this, modification.Item);
                    break;
                case ModificationType.Delete:
                    Delete(this, modification.Item);
                    break;
                default:
                    // This throw, and the ones for unknown item types below, is caught and logged
                    // by the first loop of the batch overload.
                    throw new ArgumentOutOfRangeException(nameof(ModificationType), modification.ModificationType, null);
            }

            // Dispatches on the runtime type of the item, since a Modification carries it as a
            // plain object.
            static void Write(AnimoDatabase self, object item)
            {
                switch (item)
                {
                    case AgentData agentData:
                        self.WriteAgentToDisk(agentData);
                        break;
                    case CheckpointData data:
                        self.WriteCheckpointToDisk(data);
                        break;
                    case LevelData levelData:
                        self.WriteLevelToDisk(levelData);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(item));
                }
            }

            // Mirrors Write for removals. Each delete helper first checks for existence, so
            // deleting something already gone from disk does not throw.
            static void Delete(AnimoDatabase self, object item)
            {
                switch (item)
                {
                    case AgentData agentData:
                        self.DeleteAgentFromDisk(agentData);
                        break;
                    case CheckpointData data:
                        self.DeleteCheckpointFromDisk(data);
                        break;
                    case LevelData levelData:
                        self.DeleteLevelFromDisk(levelData);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(item));
                }
            }
        }

        /// <summary>
        /// Loads every agent and level found on disk into the tables. It must run before the tables
        /// are used, because write paths such as WriteLevelToDisk expect the folders to exist.
        /// </summary>
        public void Initialize()
        {
            AnimoLogger.Log("Initializing agent database from: " + Paths.DatabaseDirectory);

            Paths.Initialize();

            DirectoryInfo agentsInfo = new(Paths.AgentsDirectory);
            DirectoryInfo levelsInfo = new(Paths.LevelsDirectory);
            // enumerate all of the agents
            foreach (var agentDirectory in agentsInfo.EnumerateDirectories())
            {
                // discard any non-agent paths
                if (int.TryParse(agentDirectory.Name, out var agentId))
                {
                    ReadAgentFromDisk(agentId);
                }
            }

            // Every file in the Levels folder is loaded, whatever its extension, using the file
            // name without its extension as the level id.
            foreach (var levelFile in levelsInfo.EnumerateFiles())
            {
                var levelId = Path.GetFileNameWithoutExtension(levelFile.FullName);
                ReadLevelFromDisk(levelId);
            }
        }

        /// <summary>
        /// Wipes both disk and memory, then leaves an empty directory tree ready for use.
        /// </summary>
        public void Clear()
        {
            // Directory.Delete throws if the root does not exist, so this relies on Initialize
            // having created it.
            Directory.Delete(DatabaseDirectory, true);
            // Clearing each table emits a Delete notification for every item. The matching disk
            // deletes then find nothing to remove, and their existence checks let them pass.
            Checkpoints.Clear();
            Agents.Clear();
            Levels.Clear();
            // Recreates the root, Agents and Levels folders that the recursive delete removed.
            Paths.Initialize();
        }

        // AGENTS //
        private void DeleteAgentFromDisk(AgentData agent)
        {
            // Removing the agent folder recursively also takes its model, checkpoint file,
            // checkpoint history and saved brains.
            var agentDir = new DirectoryInfo(Paths.GetAgentDirectory(agent.Id));
            if (agentDir.Exists)
                agentDir.Delete(true);
            // Forgets the recorded write time, so a later read of a recreated agent with this id
            // is not skipped.
            _agentModTimes.Remove(agent.Id);
        }

        private void WriteAgentToDisk(AgentData agent)
        {
            if (agent == null)
                throw new Exception("Could not find agent to write.");
            
            // Creates the agent folder for a newly inserted agent; this does nothing if the folder
            // already exists.
            Directory.CreateDirectory(Paths.GetAgentDirectory(agent.Id));
            var filepath = Paths.GetAgentDataFilePath(agent.Id);
            var json = JsonConvert.SerializeObject(agent, SerializerSettings);
            File.WriteAllText(filepath, json);
            
            // Recording the time of this process's own write means the next ReadAgentFromDisk
            // treats the file as unchanged and skips it.
            _agentModTimes[agent.Id] = File.GetLastWriteTimeUtc(filepath).Ticks;
        }

        private void ReadAgentFromDisk(int agentId)
        {
            var agentFile = Paths.GetAgentDataFilePath(agentId);
            _agentModTimes.TryGetValue(agentId, out var recordedWriteTime);
            var lastWrite = File.GetLastWriteTimeUtc(agentFile).Ticks;
            // Skips the read when the file's write time equals the one last recorded.
            if (lastWrite == recordedWriteTime)
                return;

            // Places the agent update and all of its checkpoint updates inside one notifier scope,
            // which is released when the method returns.
            using var _ = GetNotifier();
            
            _agentModTimes[agentId] = lastWrite;
            var json = File.ReadAllText(agentFile);

            // An agent already in the table is filled in place, so existing references to it stay
            // valid, and Table.Update classifies the change as Update rather than Replace.
            var agent = Agents.Get(agentId);
            if (agent == null)
            {
                agent = JsonConvert.DeserializeObject<AgentData>(json, SerializerSettings);
            }
            else
            {
                JsonConvert.PopulateObject(json, agent, SerializerSettings);
            }

            // The JSON text "null" deserializes to null, in which case nothing is stored.
            if (agent == null)
                return;
            // The resulting notification is written back to disk through OnModification, which
            // records the new write time.
            Agents.Update(agent);

            // now read checkpoints
            var cpFolder = Paths.GetAgentCheckpointsDirectory(agentId);
            // An agent with no CheckpointHistory folder simply has no checkpoints to load.
            if (!Directory.Exists(cpFolder)) return;
            foreach (var f in Directory.EnumerateFiles(cpFolder))
            {
                // Only files named by a whole number, such as 1700.json, are read as checkpoints;
                // any other file is ignored.
                if (long.TryParse(Path.GetFileNameWithoutExtension(f), out long ts))
                    ReadCheckpoint(this, agentId, ts);
            }
            
            // Checkpoints already in the table are skipped, because CheckpointTable.Update throws
            // for an id that already exists.
            static void ReadCheckpoint(AnimoDatabase self, int agentId, long timestamp)
            {
                if (self.Checkpoints.Get(agentId, timestamp) != null)
                    return;
                var cp = self.ReadCheckpointFromDisk(agentId, timestamp);
                if (cp == null) return;
                self.Checkpoints.Update(cp);
            }
        }

        // CHECKPOINTS //
        private CheckpointData ReadCheckpointFromDisk(int agentId, long timestamp)
        {
            //File exists?
            var file = Paths.GetCheckpointDataPath(agentId, timestamp);
            // Returns null when the file is absent, so callers can skip it rather than fail.
            if (!File.Exists(file))
                return null;

            var json = File.ReadAllText(file);
            return JsonConvert.DeserializeObject<CheckpointData>(json, SerializerSettings);
        }

        private void WriteCheckpointToDisk(CheckpointData cp)
        {
            if (cp == null)
                throw new Exception("Could not find agent to write.");

            var file = Paths.GetCheckpointDataPath(cp.AgentId, cp.Timestamp);
            //This directory doesn't neccessarily exist
            Directory.CreateDirectory(Directory.GetParent(file).FullName);
            var json = JsonConvert.SerializeObject(cp, SerializerSettings);
            // Checkpoint write times are not tracked. Checkpoints are re-read only when they are
            // absent from the table.
            File.WriteAllText(file, json);
        }

        private void DeleteCheckpointFromDisk(CheckpointData cp)
        {
            var file = Paths.GetCheckpointDataPath(cp.AgentId, cp.Timestamp);
            if (File.Exists(file))
                File.Delete(file);
        }
        
        // LEVELS //
        private void ReadLevelFromDisk(string levelId)
        {
            // Follows the same change check as ReadAgentFromDisk but without a notifier scope or
            // any child records.
            var levelFile = Paths.GetLevelFilePath(levelId);
            _levelModTimes.TryGetValue(levelId, out var recordedWriteTime);
            var lastWrite = File.GetLastWriteTimeUtc(levelFile).Ticks;
            if (lastWrite == recordedWriteTime)
                return;

            // The time is recorded before the file is parsed.
            _levelModTimes[levelId] = lastWrite;
            var json = File.ReadAllText(levelFile);
            var levelData = Levels.Get(levelId);
            if (levelData == null)
            {
                levelData = JsonConvert.DeserializeObject<LevelData>(json, SerializerSettings);
            }
            else
            {
                // Fills the existing LevelData in place, so the Update below is an in-place Update
                // and the table's map is left alone.
                JsonConvert.PopulateObject(json, levelData, SerializerSettings);
            }

            if (levelData == null)
                return;
            Levels.Update(levelData);
        }

        private void WriteLevelToDisk(LevelData levelData)
        {
            if (levelData == null)
                throw new Exception("Could not find agent to write.");
            
            // Unlike the agent writer, this does not create a folder and relies on the Levels
            // directory made by Initialize.
            var filepath = Paths.GetLevelFilePath(levelData.Id);
            var json = JsonConvert.SerializeObject(levelData, SerializerSettings);
            File.WriteAllText(filepath, json);
            _levelModTimes[levelData.Id] = File.GetLastWriteTimeUtc(filepath).Ticks;
        }

        private void DeleteLevelFromDisk(LevelData level)
        {
            var path = Paths.GetLevelFilePath(level.Id);
            if (File.Exists(path))
                File.Delete(path);
        }

        //*********PUBLIC METHODS***********
        // For Agent Brain Management //
        public byte[] LoadRawModel(int agentId)
        {
            //File exists?
            var path = Paths.GetAgentModelFilePath(agentId);
            if (path == null)
                return null;

            if (File.Exists(path))
            {
                return File.ReadAllBytes(path);
            }

            // A missing file is logged as a warning and reported as null rather than thrown.
            AnimoLogger.LogWarning("Missing Checkpoint for agent: " + agentId);
            return null;
        }
        
        public byte[] LoadRawCheckpoint(int agentId)
        {
            //File exists?
            var path = Paths.GetAgentCheckpointFilePath(agentId);
            if (path == null)
                return null;

            if (File.Exists(path))
            {
                return File.ReadAllBytes(path);
            }

            AnimoLogger.LogWarning("Missing Checkpoint for agent: " + agentId);
            return null;
        }

        /// <summary>
        /// Both binaries are stored at fixed per-agent paths, so each call overwrites the previous
        /// model and checkpoint file. The agent must already be in the table.
        /// </summary>
        public async Task UpdateAgentModel(CheckpointData checkpointData, byte[] cpBytes, byte[] modelBytes)
        {
            var agentData = Agents.Get(checkpointData.AgentId);
            if (agentData == null)
                throw new Exception("Agent Not Found");
            var modelPath = Paths.GetAgentModelFilePath(agentData.Id);
            await File.WriteAllBytesAsync(Paths.GetAgentCheckpointFilePath(agentData.Id), cpBytes);
            await File.WriteAllBytesAsync(modelPath, modelBytes);
            // The checkpoint is attached to the agent before the table updates, so the agent
            // written to disk already refers to it.
            agentData.AddAndSelectCheckpoint(checkpointData);
            // Checkpoints.Update throws if this checkpoint id is already stored, and it requires
            // the agent to be in the agent table.
            Checkpoints.Update(checkpointData);
            Agents.Update(agentData);
        
            Debug.Log("Wrote agent model to " + modelPath);
        }

        /// <summary>
        /// Copies the agent's current model and checkpoint file into the SavedBrains folder of the
        /// training session that produced its selected checkpoint.
        /// </summary>
        public void SaveHistoricModelIfNecessary(int agentId)
        {
            //Copy brain to saved checkpoints folder
            var agent = Agents.Get(agentId);
            if (agent == null)
                throw new Exception("Agent Not found");
            //check for default
            if (agent.SelectedCheckpointTimestamp == 0)
                return;

            var sessionId = Checkpoints.Get(agentId, agent.SelectedCheckpointTimestamp).TrainingSessionId;
            var saveDir = Paths.GetSessionSavedBrainsDirectory(agentId, sessionId);
            if (!Directory.Exists(saveDir))
                Directory.CreateDirectory(saveDir); 

            // This literal matches AnimoFilePaths.ModelFileName.
            var savedBrainModelPath = Path.Combine(saveDir, "model.onnx");
            var savedBrainCheckpointPath = Path.Combine(saveDir, AnimoFilePaths.CheckpointFileName);

            var modelPath = Paths.GetAgentModelFilePath(agentId);
            var checkpointpath = Paths.GetAgentCheckpointFilePath(agentId);
            
            // Replaces any brain already saved in this session's folder.
            File.Copy(modelPath, savedBrainModelPath, true);
            File.Copy(checkpointpath, savedBrainCheckpointPath, true);
        }

        /// <summary>
        /// Resets the agent to its default sensors with no selected checkpoint, removes its model
        /// and checkpoint binaries, and then saves the agent.
        /// </summary>
        public void DeleteAgentBrain(int agentId)
        {
            var modelPath = Paths.GetAgentModelFilePath(agentId);
            var checkpointpath = Paths.GetAgentCheckpointFilePath(agentId);
            // The agent is saved as a new one is: default sensors and no selected checkpoint.
            var agent = Agents.Get(agentId);
            agent.SensorConfigs = DefaultAnimoSensorConfigs.GetDefaultSensorConfigs(agentId);
            agent.SelectedCheckpointTimestamp = 0;
            // File.Delete does not throw when the file itself is missing.
            File.Delete(modelPath);
            File.Delete(checkpointpath);
            // The same object is already stored, so this is an in-place Update, which rewrites
            // AgentData.json.
            Agents.Update(agent);
        }
    }
}
