using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BrivoRo.Animo.Data;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.MicroMLAgents.Actuators;
using Newtonsoft.Json;
using Training;
using Debug = UnityEngine.Debug;

/// <summary>
/// One run of the outside trainer on a level's agents. It writes the initializer file into its
/// session folder, starts the train script on it, and reports every checkpoint the trainer writes
/// into that folder.
/// </summary>
public class TrainingSession
{
    public enum States
    {
        Created,
        Training,
        Stopping,
        Stopped,
    }

    private const string InitializerFileName = "initializer.json";

    /// <summary>
    /// How often the session folder is searched for new checkpoints.
    /// </summary>
    private const int CheckpointPollMilliseconds = 500;

    private readonly LevelData _level;
    /// <summary>
    /// The session folder, persistentDataPath/TrainingSessions/&lt;Id&gt;.
    /// </summary>
    private readonly string _directory;
    private readonly List<AgentData> _agents;
    private readonly HashSet<string> _detectedCheckpoints = new HashSet<string>();
    private readonly TaskCompletionSource<bool> _exited = new TaskCompletionSource<bool>();
    private Process _process;

    public string Id { get; }

    public States State { get; private set; } = States.Created;

    public IReadOnlyList<AgentData> Agents => _agents;

    /// <summary>
    /// When the session was made, in UTC ticks.
    /// </summary>
    public long Timestamp { get; }

    /// <summary>
    /// Raised with the base path of a checkpoint once its .json, .pt and .onnx files all exist.
    /// </summary>
    public event Action<string> OnCheckpointDetected;

    public TrainingSession(LevelData level, List<AgentData> agents)
    {
        _level = level;
        _agents = agents;
        Timestamp = DateTime.UtcNow.Ticks;
        Id = Guid.NewGuid().ToString("N");
        _directory = RuntimeTrainerInstaller.GetSessionDirectory(Id);
    }

    /// <summary>
    /// Writes the initializer and starts the train script with it and this process's id. The
    /// session is Training once the script runs.
    /// </summary>
    public async Task Start()
    {
        Directory.CreateDirectory(_directory);
        var initializerPath = Path.Combine(_directory, InitializerFileName);
        await File.WriteAllTextAsync(initializerPath, JsonConvert.SerializeObject(CreateInitializer()));

        var startInfo = TrainingPlatform.Current.TrainStartInfo(initializerPath, Process.GetCurrentProcess().Id);
        try
        {
            _process = startInfo.StartAndGetUpdatesOnSyncContext(output => output.Log($"[Trainer {Id}] ", true), OnExit);
        }
        catch
        {
            // A script that cannot be started leaves the session Stopped, so its cloud can be used
            // again.
            SetStopped();
            throw;
        }

        State = States.Training;
        WatchForCheckpoints();
    }

    /// <summary>
    /// Ends the trainer process and waits until it has exited.
    /// </summary>
    public Task Stop()
    {
        if (_process == null)
        {
            SetStopped();
            return WaitForExit();
        }

        if (State == States.Training)
        {
            State = States.Stopping;
            try
            {
                _process.Kill();
            }
            catch (InvalidOperationException)
            {
                // The process has already exited; OnExit will set the state.
            }
        }

        return WaitForExit();
    }

    /// <summary>
    /// Completes once the trainer process has exited and the session is Stopped.
    /// </summary>
    public Task WaitForExit() => _exited.Task;

    /// <summary>
    /// What the trainer needs: the session, the level, and each agent's reward functions, sensor
    /// configs, and observation and action specs.
    /// </summary>
    private object CreateInitializer()
    {
        var actionSpec = ActionSpec.MakeDiscrete(Enum.GetValues(typeof(CharacterObject.Actions)).Length);
        return new
        {
            SessionId = Id,
            SessionDirectory = _directory,
            Timestamp,
            Level = _level,
            Agents = _agents.Select(agent => new
            {
                agent.Id,
                RewardFunctions = agent.CurrentRewards,
                agent.SensorConfigs,
                ObservationSpecs = agent.ConstructSensors().Select(sensor => sensor.SensorSpec.ToObservationSpec()).ToArray(),
                ActionSpec = actionSpec,
            }).ToArray(),
        };
    }

    private async void WatchForCheckpoints()
    {
        while (State == States.Training)
        {
            DetectCheckpoints();
            await Task.Delay(CheckpointPollMilliseconds);
        }
    }

    /// <summary>
    /// Reports each checkpoint in the session folder whose three files are all there, once. The
    /// watch loop and the exit callback may both call it.
    /// </summary>
    private void DetectCheckpoints()
    {
        lock (_detectedCheckpoints)
        {
            foreach (var jsonPath in Directory.GetFiles(_directory, "*.json"))
            {
                var basePath = jsonPath.Substring(0, jsonPath.Length - ".json".Length);
                if (Path.GetFileName(jsonPath) == InitializerFileName || _detectedCheckpoints.Contains(basePath))
                    continue;

                if (!File.Exists(basePath + ".pt") || !File.Exists(basePath + ".onnx"))
                    continue;

                _detectedCheckpoints.Add(basePath);
                OnCheckpointDetected?.Invoke(basePath);
            }
        }
    }

    private void OnExit(Process process)
    {
        if (State == States.Training)
            Debug.LogWarning($"Trainer {Id} exited with code {process.ExitCode}");

        // Checkpoints finished just before the exit are still reported.
        DetectCheckpoints();
        SetStopped();
    }

    private void SetStopped()
    {
        State = States.Stopped;
        _exited.TrySetResult(true);
    }
}
