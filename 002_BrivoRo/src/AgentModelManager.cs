/*
 * Keeps one inference runner per agent id, built from the model file of the checkpoint each agent
 * has selected. The constructor loads every agent in the database and then listens for table
 * changes. Each change reloads only when the selected checkpoint differs from the one last
 * applied. Four dictionaries keyed by agent id share the state: the cached runner, the applied
 * checkpoint, the requested checkpoint and a reused converter. UpdateModel must always follow the
 * write of the requested checkpoint.
 */
using System;
using System.Collections.Generic;
using Training;
using BrivoRo.Animo.Data;
using BrivoRo.Animo.Data.Database;
using BrivoRo.Animo.Data.Database.Tables;
using BrivoRo.Animo.Learning.Sensors;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.MicroMLAgents.Actuators;
using BrivoRo.MicroMLAgents.Inference;
using BrivoRo.MicroMLAgents.Sensors;
using Unity.Barracuda;
using Unity.Barracuda.ONNX;
using UnityEngine;

public class AgentModelManager : IDisposable
{
    readonly AnimoDatabase _db;
    readonly Dictionary<int, ModelRunner> _runnerCache = new Dictionary<int, ModelRunner>();
    readonly Dictionary<int, CheckpointId> _currentCpId = new Dictionary<int, CheckpointId>();
    readonly Dictionary<int, CheckpointId> _targetCpId = new Dictionary<int, CheckpointId>();
    readonly Dictionary<int, ONNXModelConverter> _converterDictionary = new Dictionary<int, ONNXModelConverter>();

    public AgentModelManager(AnimoDatabase db)
    {
        _db = db;
        foreach (var agent in db.Agents)
            LoadModelIfNeeded(_db, agent);
        // Subscribed only after the initial pass, so agents already in the table are not loaded
        // twice.
        _db.Agents.TableModified += OnAgentTableModified;
    }

    void OnAgentTableModified(AgentData agent, ModificationType modificationType)
    {
        LoadModelIfNeeded(_db, agent);
    }
    void LoadModelIfNeeded(AnimoDatabase db, AgentData agent)
    {
        var agentId = agent.Id;
        var newCheckpointId = agent.SelectedCheckpointId;
        // Re-selecting the checkpoint already applied is a no-op, so repeated table events do not
        // rebuild the runner.
        if (_currentCpId.TryGetValue(agentId, out var currentCheckpointId) && currentCheckpointId == newCheckpointId)
            return;

        // A zero timestamp is treated as no checkpoint: the target is recorded and the cached
        // runner is disposed and removed.
        if (newCheckpointId.Timestamp == 0)
        {
            _targetCpId[agentId] = newCheckpointId;
            UpdateModel(newCheckpointId, null);
            return;
        }

        // One converter per agent is created on first use and reused for later reloads.
        if (!_converterDictionary.TryGetValue(agentId, out var onnxModelConverter) || onnxModelConverter is null)
            _converterDictionary.Add(agentId, onnxModelConverter = new ONNXModelConverter(true, false, true));

        try
        {
            var modelPath = db.Paths.GetAgentModelFilePath(agentId);

            ModelRunner modelRunner = null;

            // Sensors are built from the agent that owns the checkpoint, so the observation specs
            // come from its sensor set.
            var newAgent = db.Agents.Get(newCheckpointId.AgentId);

            var id = agentId.ToString();
            var observationSpecs = new List<ObservationSpec>();
            foreach (var sensor in newAgent.ConstructSensors())
            {
                observationSpecs.Add(sensor.SensorSpec.ToObservationSpec());
            }
            // One discrete branch whose size is the number of CharacterObject.Actions values.
            var actionSpec = ActionSpec.MakeDiscrete(Enum.GetValues(typeof(CharacterObject.Actions)).Length);

            // The target is set before conversion, so if Convert throws, the current checkpoint
            // still differs and the next table event retries the load.
            _targetCpId[agentId] = newCheckpointId;
            var model = onnxModelConverter.Convert(modelPath);
            modelRunner = new ModelRunner(id, model, WorkerFactory.Device.CPU, 0, false, false);
            modelRunner.Initialize(observationSpecs, actionSpec);
            UpdateModel(newCheckpointId, modelRunner);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }
    private void UpdateModel(CheckpointId newCheckpointId, ModelRunner runner)
    {
        int agentId = newCheckpointId.AgentId;
        //We need to know which model is target so that old requested specs
        //that are completed don't overwrite essential updated models.
        //This effectively serializes model applications, preempting and
        //disregarding pending unnecessary updates if a target changes.
        if (!_targetCpId.TryGetValue(agentId, out var target) || newCheckpointId != target)
            throw new Exception("Cannot Update Model without first setting it as target.");

        _currentCpId[agentId] = newCheckpointId;

        // The old runner is disposed before it is replaced or removed, so one agent never keeps
        // two live runners.
        if (_runnerCache.TryGetValue(agentId, out var oldRunner) && oldRunner is not null)
            oldRunner.Dispose();

        if (runner is null)
            _runnerCache.Remove(agentId);
        else
            _runnerCache[agentId] = runner;
    }
    public void Dispose()
    {
        _db.Agents.TableModified -= OnAgentTableModified;
        foreach (var runner in _runnerCache.Values)
            runner.Dispose();
        _converterDictionary.Clear();
        _runnerCache.Clear();
        _currentCpId.Clear();
        _targetCpId.Clear();
    }

    /// <summary>
    /// Removes and disposes only the runner. The applied checkpoint stays recorded, so an event for
    /// the same checkpoint does not reload it.
    /// </summary>
    public bool ClearAgentModel(int characterId)
    {
        if (!_runnerCache.TryGetValue(characterId, out var agentModelRunner))
            return false;
        else if (!_runnerCache.Remove(characterId))
            return false;

        agentModelRunner?.Dispose();
        return true;
    }
    /// <summary>
    /// Returns null for a null id or an agent with no cached runner.
    /// </summary>
    public ModelRunner GetAgentModel(int? characterId)
    {
        if (characterId is int id)
        {
            if (!_runnerCache.TryGetValue(id, out var model))
                return null;
            else
                return model;
        }
        else
            return null;

    }
}
