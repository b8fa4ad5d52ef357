// Part of the stand-in trainer: measures a round's models. Every agent's model plays the
// initializer's level through the core's own simulation, as the real trainer's environment does;
// a RewardEvaluator counts each agent's rewards and an AgentCheckpointAccumulator builds its
// checkpoint's episodes, step counts and occurrences.
using System;
using System.Collections.Generic;
using System.Linq;
using BrivoRo.Animo.Data;
using BrivoRo.Animo.Learning.Sensors;
using BrivoRo.Animo.Learning.Sensors.Attention;
using BrivoRo.Animo.Learning.Sensors.Grid;
using BrivoRo.Animo.Learning.Sensors.Vector;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Tools;
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;
using Newtonsoft.Json.Linq;

/// <summary>
/// One agent of the initializer with the model of this round.
/// </summary>
internal sealed class RolloutAgent : IDisposable
{
    public readonly int Id;
    public readonly List<RewardFunction> Rewards;
    public readonly AgentCheckpointAccumulator Accumulator = new AgentCheckpointAccumulator();
    public RewardEvaluator Evaluator;

    private readonly Sensor[] _sensors;
    private readonly int[][] _shapes;
    private readonly int _actionCount;
    private readonly InferenceSession _session;
    private readonly Random _random;

    public RolloutAgent(JToken agent, string modelPath, int seed)
    {
        Id = (int)agent["Id"];
        Rewards = agent["RewardFunctions"]?.ToObject<List<RewardFunction>>() ?? new List<RewardFunction>();
        _sensors = agent["SensorConfigs"].ToObject<List<SensorConfig>>().Select(SensorRegistry.Instance.CreateSensor).ToArray();
        _shapes = agent["ObservationSpecs"].Select(spec => spec["Shape"].ToObject<int[]>()).ToArray();
        _actionCount = agent["ActionSpec"]["BranchSizes"].ToObject<int[]>().Sum();
        _session = new InferenceSession(modelPath);
        _random = new Random(seed);
    }

    /// <summary>
    /// As the game's agent does: the sensors' observations go to the model, Forward is masked where
    /// the character can't walk, and the action is sampled from the softmax of the other logits.
    /// </summary>
    public CharacterObject.Actions Decide(CharacterObject character)
    {
        var inputs = new List<NamedOnnxValue>();
        for (var i = 0; i < _sensors.Length; i++)
        {
            var shape = _shapes[i];
            var data = new float[shape.Aggregate(1, (a, b) => a * b)];
            switch (_sensors[i])
            {
                case VectorSensor vector:
                    vector.GetObservations(character, data);
                    break;
                case AttentionSensor attention:
                {
                    var attentionShape = attention.SensorSpec.AttentionShape;
                    var values = new float[attentionShape.MaxNumObjects, attentionShape.NumValuesPerObject];
                    attention.GetAttentionObservations(character, values);
                    Buffer.BlockCopy(values, 0, data, 0, data.Length * sizeof(float));
                    break;
                }
                case GridSensor gridSensor:
                {
                    // Cell (x, z) channel c sits at (z * X + x) * C + c, as the game's writer puts it.
                    var gridShape = gridSensor.GridShape;
                    var values = new float[gridShape.XLength, gridShape.ZLength, gridShape.ChannelsLength];
                    gridSensor.GetGridObservations(character, values);
                    for (var x = 0; x < gridShape.XLength; x++)
                    for (var z = 0; z < gridShape.ZLength; z++)
                    for (var c = 0; c < gridShape.ChannelsLength; c++)
                        data[(z * gridShape.XLength + x) * gridShape.ChannelsLength + c] = values[x, z, c];
                    break;
                }
            }
            inputs.Add(NamedOnnxValue.CreateFromTensor("obs_" + i, new DenseTensor<float>(data, new[] { 1 }.Concat(shape).ToArray())));
        }

        float[] logits;
        using (var results = _session.Run(inputs))
            logits = results.First(it => it.Name == "action_logits").AsTensor<float>().ToArray();

        var masked = new bool[_actionCount];
        masked[(int)CharacterObject.Actions.Forward] = !character.IsOnGrid || !character.CanWalkForward();
        var max = Enumerable.Range(0, _actionCount).Where(i => !masked[i]).Select(i => logits[i]).DefaultIfEmpty(0).Max();
        var weights = Enumerable.Range(0, _actionCount).Select(i => masked[i] ? 0 : Math.Exp(logits[i] - max)).ToArray();
        var pick = _random.NextDouble() * weights.Sum();
        var action = 0;
        for (var i = 0; i < weights.Length; i++)
        {
            if (weights[i] == 0)
                continue;
            action = i;
            pick -= weights[i];
            if (pick < 0)
                break;
        }
        return action <= (int)CharacterObject.Actions.Use ? (CharacterObject.Actions)action : CharacterObject.Actions.Wait;
    }

    public void Dispose() => _session.Dispose();
}

internal static class Rollout
{
    public const int Episodes = 4;
    /// <summary>Length of an episode on a level without a step limit, as the tutorials set it.</summary>
    public const int DefaultEpisodeSteps = 100;
    /// <summary>Keeps a round short whatever the level's step limit.</summary>
    public const int MaxStepsPerRound = 400;

    /// <summary>
    /// Plays episodes of the level, reset and wiggled as the game's cloud does, with all the agents
    /// acting together; each agent's accumulator then holds the finished episodes.
    /// </summary>
    public static void Run(LevelData level, IList<RolloutAgent> agents)
    {
        var stepsLeft = MaxStepsPerRound;
        var episodeSteps = Math.Max(1, level.EndConditions.StepLimit ?? DefaultEpisodeSteps);
        for (var episode = 0; episode < Episodes && stepsLeft > 0; episode++)
        {
            var grid = level.SavedGrid.Copy();
            level.ObjectWiggle.WiggleObjects(grid);
            level.CharacterWiggle.WiggleCharacters(grid);
            level.BlockWiggle.WiggleBlocks(grid);
            foreach (var agent in agents)
            {
                agent.Evaluator = new RewardEvaluator(agent.Id, agent.Rewards);
                grid.SimulationRunner.observers.Add(agent.Evaluator);
            }

            var step = 0;
            while (step < episodeSteps && stepsLeft > 0)
            {
                foreach (var agent in agents)
                {
                    var character = grid.GetCharacter(agent.Id);
                    if (character != null && !character.ForceHeuristicBehaviour)
                        character.NextAction = agent.Decide(character);
                    agent.Evaluator.ClearExecutionCounts();
                }
                grid.SimulationRunner.Simulate();
                step++;
                stepsLeft--;
                foreach (var agent in agents)
                    for (var i = 0; i < agent.Rewards.Count; i++)
                        for (var n = agent.Evaluator.GetExecutionCount(i); n > 0; n--)
                            agent.Accumulator.AddReward(i, step);
                if (level.EndConditions.IsMet(grid, step))
                    break;
            }
            foreach (var agent in agents)
                agent.Accumulator.OnEpisodeEnded(step);
        }
    }
}
