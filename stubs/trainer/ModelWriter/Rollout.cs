// Part of the stand-in trainer: plays and learns. Every agent's linear policy plays the
// initializer's level through the core's own simulation, as the real trainer's environment does;
// a RewardEvaluator counts each agent's rewards, an AgentCheckpointAccumulator builds its
// checkpoint's episodes, step counts and occurrences, and the policy then learns from the rewards
// it earned (REINFORCE: each action's log-probability moves with the discounted reward that
// followed it, less the round's mean).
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
using Newtonsoft.Json.Linq;

/// <summary>
/// One agent of the initializer: its policy, action_logits = Bias + Σᵢ Flatten(obs_i) · Weights[i]
/// (Weights[i] is [length, actions], row-major), which the .onnx model computes too.
/// </summary>
internal sealed class RolloutAgent
{
    private const float LearningRate = 2f;
    private const float Discount = 0.95f;

    public readonly int Id;
    public readonly List<RewardFunction> Rewards;
    public readonly AgentCheckpointAccumulator Accumulator = new AgentCheckpointAccumulator();
    public readonly int[][] Shapes;
    public readonly int ActionCount;
    public readonly float[][] Weights;
    public readonly float[] Bias;
    public RewardEvaluator Evaluator;

    private readonly Sensor[] _sensors;
    private readonly Random _random;
    /// <summary>The round's decisions: observations, probabilities, action, and the reward that followed.</summary>
    private readonly List<(float[][] Observations, double[] Probabilities, int Action, float Reward, int Episode)> _steps = new();

    public RolloutAgent(JToken agent, int seed)
    {
        Id = (int)agent["Id"];
        Rewards = agent["RewardFunctions"]?.ToObject<List<RewardFunction>>() ?? new List<RewardFunction>();
        _sensors = agent["SensorConfigs"].ToObject<List<SensorConfig>>().Select(SensorRegistry.Instance.CreateSensor).ToArray();
        Shapes = agent["ObservationSpecs"].Select(spec => spec["Shape"].ToObject<int[]>()).ToArray();
        ActionCount = agent["ActionSpec"]["BranchSizes"].ToObject<int[]>().Sum();
        Weights = Shapes.Select(shape => new float[Length(shape) * ActionCount]).ToArray();
        Bias = new float[ActionCount];
        _random = new Random(seed);
    }

    public static int Length(int[] shape) => shape.Aggregate(1, (a, b) => a * b);

    /// <summary>
    /// As the game's agent does: the sensors' observations go to the policy, Forward is masked where
    /// the character can't walk, and the action is sampled from the softmax of the other logits.
    /// </summary>
    public CharacterObject.Actions Decide(CharacterObject character, int episode)
    {
        var observations = new float[_sensors.Length][];
        for (var i = 0; i < _sensors.Length; i++)
        {
            var data = observations[i] = new float[Length(Shapes[i])];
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
        }

        var logits = (float[])Bias.Clone();
        for (var i = 0; i < observations.Length; i++)
            for (var j = 0; j < observations[i].Length; j++)
                if (observations[i][j] != 0)
                    for (var a = 0; a < ActionCount; a++)
                        logits[a] += observations[i][j] * Weights[i][j * ActionCount + a];

        var masked = new bool[ActionCount];
        masked[(int)CharacterObject.Actions.Forward] = !character.IsOnGrid || !character.CanWalkForward();
        var max = Enumerable.Range(0, ActionCount).Where(i => !masked[i]).Select(i => logits[i]).DefaultIfEmpty(0).Max();
        var probabilities = Enumerable.Range(0, ActionCount).Select(i => masked[i] ? 0 : Math.Exp(logits[i] - max)).ToArray();
        var total = probabilities.Sum();
        for (var i = 0; i < ActionCount; i++)
            probabilities[i] /= total;
        var pick = _random.NextDouble();
        var action = 0;
        for (var i = 0; i < ActionCount; i++)
        {
            if (probabilities[i] == 0)
                continue;
            action = i;
            pick -= probabilities[i];
            if (pick < 0)
                break;
        }
        _steps.Add((observations, probabilities, action, 0, episode));
        return action <= (int)CharacterObject.Actions.Use ? (CharacterObject.Actions)action : CharacterObject.Actions.Wait;
    }

    /// <summary>Gives the agent's last decision the reward of the step it led to.</summary>
    public void AddReward(float reward)
    {
        if (_steps.Count > 0)
            _steps[^1] = _steps[^1] with { Reward = _steps[^1].Reward + reward };
    }

    /// <summary>One policy-gradient step from the round's decisions, which are then forgotten.</summary>
    public void Learn()
    {
        var returns = new double[_steps.Count];
        for (var t = _steps.Count - 1; t >= 0; t--)
            returns[t] = _steps[t].Reward + (t + 1 < _steps.Count && _steps[t + 1].Episode == _steps[t].Episode ? Discount * returns[t + 1] : 0);
        var mean = returns.DefaultIfEmpty(0).Average();
        var deviation = Math.Sqrt(returns.Select(it => (it - mean) * (it - mean)).DefaultIfEmpty(0).Average());
        for (var t = 0; t < _steps.Count && deviation > 1e-6; t++)
        {
            var (observations, probabilities, action, _, _) = _steps[t];
            var step = (float)(LearningRate * (returns[t] - mean) / deviation / _steps.Count);
            // ∂ log p(action) / ∂ logit a = [a = action] − p(a)
            var gradient = new float[ActionCount];
            for (var a = 0; a < ActionCount; a++)
            {
                gradient[a] = step * ((a == action ? 1 : 0) - (float)probabilities[a]);
                Bias[a] += gradient[a];
            }
            for (var i = 0; i < observations.Length; i++)
                for (var j = 0; j < observations[i].Length; j++)
                    if (observations[i][j] != 0)
                        for (var a = 0; a < ActionCount; a++)
                            Weights[i][j * ActionCount + a] += gradient[a] * observations[i][j];
        }
        _steps.Clear();
    }
}

internal static class Rollout
{
    public const int Episodes = 16;
    /// <summary>Length of an episode on a level without a step limit, as the tutorials set it.</summary>
    public const int DefaultEpisodeSteps = 100;
    /// <summary>Keeps a round short whatever the level's step limit.</summary>
    public const int MaxStepsPerRound = 3200;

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
                        character.NextAction = agent.Decide(character, episode);
                    agent.Evaluator.ClearExecutionCounts();
                }
                grid.SimulationRunner.Simulate();
                step++;
                stepsLeft--;
                foreach (var agent in agents)
                    for (var i = 0; i < agent.Rewards.Count; i++)
                        for (var n = agent.Evaluator.GetExecutionCount(i); n > 0; n--)
                        {
                            agent.Accumulator.AddReward(i, step);
                            agent.AddReward(agent.Rewards[i].Scale);
                        }
                if (level.EndConditions.IsMet(grid, step))
                    break;
            }
            foreach (var agent in agents)
                agent.Accumulator.OnEpisodeEnded(step);
        }
    }
}
