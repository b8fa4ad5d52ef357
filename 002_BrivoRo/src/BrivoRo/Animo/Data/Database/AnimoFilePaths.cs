/*
 * Computes every path in the database's on-disk layout from one root. Under Agents, each agent id
 * has a folder holding AgentData.json, model.onnx, checkpoint.pt, a CheckpointHistory folder of
 * timestamp-named JSON files, and SavedBrains subfolders per session. Under Levels, each level id
 * has one JSON file. Only Initialize touches the disk; every other method just combines strings,
 * so a returned path may not exist yet.
 */
using System.IO;

namespace BrivoRo.Animo.Data.Database
{
    public class AnimoFilePaths
    {
        public const string ModelFileName = "model.onnx";
        public const string CheckpointFileName = "checkpoint.pt";
        const string AgentDataFileName = "AgentData.json";
        
        public readonly string DatabaseDirectory;
        public readonly string AgentsDirectory;
        public readonly string LevelsDirectory;

        public AnimoFilePaths(string databaseDirectory)
        {
            // GetFullPath resolves a relative root against the current directory at construction,
            // so later changes to the working directory do not move the database.
            this.DatabaseDirectory  = Path.GetFullPath(databaseDirectory);
            this.AgentsDirectory    = Path.Combine(DatabaseDirectory, "Agents");
            this.LevelsDirectory    = Path.Combine(DatabaseDirectory, "Levels");
        }

        public void Initialize()
        {
            // CreateDirectory does nothing for folders that already exist and creates any missing
            // parents, so repeated calls leave the tree unchanged.
            Directory.CreateDirectory(DatabaseDirectory);
            Directory.CreateDirectory(AgentsDirectory);
            Directory.CreateDirectory(LevelsDirectory);
        }

        public string GetAgentDirectory(int agentId)
        {
            // Agent ids become folder names in their default string form; for example, 42 gives
            // Agents/42. AnimoDatabase.Initialize parses these names back to ints.
            return Path.Combine(AgentsDirectory, agentId.ToString());
        }

        public string GetAgentDataFilePath(int agentId)
        {
            return Path.Combine(GetAgentDirectory(agentId), AgentDataFileName);
        }

        public string GetAgentCheckpointFilePath(int agentId)
        {
            return Path.Combine(GetAgentDirectory(agentId), CheckpointFileName);
        }

        public string GetAgentModelFilePath(int agentId)
        {
            return Path.Combine(GetAgentDirectory(agentId), ModelFileName);
        }

        public string GetAgentCheckpointsDirectory(int agentId)
        {
            return Path.Combine(GetAgentDirectory(agentId), "CheckpointHistory");
        }

        public string GetSavedBrainsDirectory(int agentId)
        {
            return Path.Combine(GetAgentDirectory(agentId), "SavedBrains");
        }
        
        public string GetSessionSavedBrainsDirectory(int agentId, string sessionId)
        {
            return Path.Combine(GetSavedBrainsDirectory(agentId), sessionId);
        }

        public string GetCheckpointDataPath(int agentId, long timestamp)
        {
            // ReadAgentFromDisk parses these file names back with long.TryParse to find each
            // checkpoint.
            return Path.Combine(GetAgentCheckpointsDirectory(agentId), $"{timestamp}.json");
        }

        public string GetLevelFilePath(string levelId)
        {
            // The level id is used verbatim as the file name with .json appended; Initialize
            // reverses this by stripping the extension.
            return Path.Combine(LevelsDirectory, levelId + ".json");
        }
    }
}
