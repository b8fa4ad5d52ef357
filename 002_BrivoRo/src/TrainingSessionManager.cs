/*
 * Tracks training sessions in a fixed array with one slot per cloud index, behind a lazily created
 * singleton that Initialize can replace. CreateSession checks that the slot is free, that the
 * system has started, and that each level character is in the database and not already training,
 * then starts the session. If starting fails it frees the slot again. After a successful start, a
 * background wait frees the slot and records analytics when the session exits, and checkpoint
 * events load the model files into the database. Lookups scan every slot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BrivoRo.Animo.Data;
using BrivoRo.Animo.Data.Database;
using BrivoRo.Animo.Serialization;
using UnityEngine;


public class TrainingSessionManager
{
    private static TrainingSessionManager _Instance;

    /// <summary>
    /// Defaults to four slots if Initialize has not been called first. Initialize replaces any
    /// existing instance, and the replaced one's sessions are no longer tracked here.
    /// </summary>
    public static TrainingSessionManager Instance => _Instance ??= new TrainingSessionManager(4);

    public static void Initialize(int cloudCount)
    {
        _Instance = new TrainingSessionManager(cloudCount);
    }

    private readonly TrainingSession[] _sessions;

    private TrainingSessionManager(int cloudCount)
    {
        _sessions = new TrainingSession[cloudCount];
    }

    public int CloudCount => _sessions.Length;

    public async Task CreateSession(LevelData level, int cloudIndex)
    {
        // A slot may be reused only when it is empty or holds a Stopped session. An index beyond
        // the array throws IndexOutOfRangeException.
        if (_sessions[cloudIndex]?.State is { } state and not TrainingSession.States.Stopped)
            throw new System.InvalidOperationException("Cloud already in session.");

        if (AnimoSystem.SystemState != AnimoSystemStates.Complete)
            throw new System.InvalidOperationException("System Not Started");

        var agents = new List<AgentData>();
        foreach (var character in level.SavedGrid.Characters)
        {
            var characterId = character.CharacterId;
            // Ids below 1 mark characters that are not agents and are skipped.
            if (characterId < 1) continue;

            if (IsAgentTraining(characterId))
                throw new System.InvalidOperationException("Agent already Training");

            var agent = AnimoSystem.Database.Agents.Get(character.CharacterId);
            if (agent == null) throw new ArgumentException("Agents in level not present in database");
            agents.Add(agent);
        }

        var session = new TrainingSession(level, agents);
        session.OnCheckpointDetected += ProcessCheckpointPath;
        _sessions[cloudIndex] = session;
        try
        {
            await session.Start();
        }
        catch
        {
            // Cleared only if the slot still holds this session, so a session placed there
            // meanwhile is kept.
            if (_sessions[cloudIndex] == session) _sessions[cloudIndex] = null;
            throw;
        }
        Analytics.TrainingStarted(cloudIndex);
        // Not awaited: CreateSession returns once the session has started, and this keeps running
        // until the session exits.
        MonitorSessionEnd(session);
    }

    private async void ProcessCheckpointPath(string path)
    {
        // A checkpoint is three sibling files sharing one base path: base.json with metadata,
        // base.pt and base.onnx.
        string ptPath = path + ".pt";
        string onnxPath = path + ".onnx";
        string jsonContent = await File.ReadAllTextAsync(path + ".json");
        var checkpointData = AnimoSerializer.FromJson<CheckpointData>(jsonContent);
        var ptBytes = await File.ReadAllBytesAsync(ptPath);
        var onnxBytes = await File.ReadAllBytesAsync(onnxPath);

        var database = AnimoSystem.Database;
        try
        {
            Debug.Log($"Read agent model from {path}");
            // Only the database update is guarded; its errors are logged rather than rethrown.
            await database.UpdateAgentModel(checkpointData, ptBytes, onnxBytes);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    private async void MonitorSessionEnd(TrainingSession session)
    {
        await session.WaitForExit();
        // The slot is found by reference, since the session may not be at its original index.
        var index = Array.IndexOf(_sessions, session);
        _sessions[index] = null;
        // The session's Timestamp is read as ticks, and the duration runs from there to the
        // current UTC time.
        var startTime = new DateTime(session.Timestamp);
        var endTime = DateTime.UtcNow;
        Analytics.TrainingEnded(index, endTime - startTime);
    }

    public bool IsAgentTraining(int? charId)
    {
        // Null and 0 both mean no character, so neither counts as training.
        if (charId is null or 0) return false;
        foreach (var session in _sessions)
        {
            if (session == null) continue;
            foreach (var agentData in session.Agents)
            {
                if (agentData.Id == charId)
                    return true;
            }
        }

        return false;
    }

    public TrainingSession GetSessionOnCloud(int cloudIndex)
    {
        // Returns null for an index past the last slot instead of throwing.
        return _sessions.Length > cloudIndex ? _sessions[cloudIndex] : null;
    }
    public TrainingSession GetSession(string sessionId)
    {
        return Array.Find(_sessions, session => session?.Id == sessionId);
    }

    public static Task KillAll()
    {
        // Stops every occupied slot concurrently. Reading Instance creates the default manager if
        // none exists yet.
        return Task.WhenAll(Instance._sessions.Where(it => it != null).Select(it => it.Stop()).ToArray());
    }

    public string GetSessionWithAgent(int? charId)
    {
        // Returns the id of the first session containing the agent. Unlike IsAgentTraining, only
        // null is excluded here, not 0.
        if (charId == null) return null;
        foreach (var session in _sessions)
        {
            if (session == null) continue;
            foreach (var agentData in session.Agents)
            {
                if (agentData.Id == charId)
                    return session.Id;
            }
        }
        return null;
    }
}
