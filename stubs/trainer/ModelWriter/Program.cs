// Stand-in for the outside trainer: small linear policies that learn from the rewards they earn.
// Until it is killed or the game's process is gone, it writes a checkpoint for every agent of the
// initializer at a fixed interval: a .pt holding the weights, an .onnx model whose logits are the
// same linear map of the observations, and a .json that CheckpointData reads, with the episodes and
// reward occurrences that this model earned on the initializer's level; then the policy learns
// from those rewards (see Rollout).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BrivoRo.Animo.Data;
using BrivoRo.Animo.Tools;
using Onnx;

internal static class Program
{
    /// <summary>
    /// Names the game's ModelRunner looks for.
    /// </summary>
    private const string ObservationInputPrefix = "obs_";
    private const string ActionLogitsOutputName = "action_logits";

    /// <summary>
    /// Arguments: the initializer file, the game's process id, and the seconds between checkpoints.
    /// </summary>
    private static int Main(string[] args)
    {
        var initializerPath = args[0];
        var gamePid = int.Parse(args[1]);
        var interval = TimeSpan.FromSeconds(double.Parse(args[2], System.Globalization.CultureInfo.InvariantCulture));

        var initializer = JObject.Parse(File.ReadAllText(initializerPath));
        var sessionId = (string)initializer["SessionId"];
        var sessionDirectory = Path.GetDirectoryName(Path.GetFullPath(initializerPath));
        var agents = (JArray)initializer["Agents"];
        var level = initializer["Level"].ToObject<LevelData>();
        AnimoLogger.RegisterLogger(AnimoLogger.StandardLogger);
        Console.WriteLine($"Stand-in trainer for session {sessionId}: {agents.Count} agents, a checkpoint every {interval.TotalSeconds} s");

        // Each agent keeps its policy for the whole session; every round plays it, writes it as
        // that round's checkpoint with what it earned, and then learns from those rewards.
        var players = agents.Select(agent => new RolloutAgent(agent, (int)agent["Id"] * 7919)).ToList();
        var lastTimestamp = 0L;
        while (true)
        {
            var due = DateTime.UtcNow + interval;
            Rollout.Run(level, players);
            while (true)
            {
                if (!IsRunning(gamePid))
                {
                    Console.WriteLine($"Game process {gamePid} is gone; stopping");
                    return 0;
                }
                if (DateTime.UtcNow >= due)
                    break;
                Thread.Sleep(200);
            }

            foreach (var agent in players)
            {
                // Timestamps are UTC ticks, strictly increasing so no two checkpoints share a name.
                var timestamp = lastTimestamp = Math.Max(DateTime.UtcNow.Ticks, lastTimestamp + 1);
                var basePath = Path.Combine(sessionDirectory, $"{agent.Id}-{timestamp}");
                WriteModel(basePath, agent);
                // The .json comes last, once the model it measures is in place.
                var checkpoint = agent.Accumulator.OnCheckpointCreated(timestamp, agent.Id, sessionId, agent.Rewards);
                WriteAtomically(basePath + ".json", path => File.WriteAllText(path, JsonConvert.SerializeObject(checkpoint, Formatting.Indented)));
                Console.WriteLine($"Checkpoint {basePath}: {checkpoint.EpisodeCount} episodes, occurrences [{string.Join(", ", checkpoint.OccurrencesByIndex)}]");
                agent.Learn();
            }
        }
    }

    private static bool IsRunning(int pid)
    {
        try
        {
            using var process = Process.GetProcessById(pid);
            return !process.HasExited;
        }
        catch (ArgumentException)
        {
            return false;
        }
    }

    /// <summary>
    /// Writes the .pt, then the .onnx, each under a temporary name that is moved into place, so a
    /// file is never seen half written.
    /// </summary>
    private static void WriteModel(string basePath, RolloutAgent agent)
    {
        var (observationShapes, actionCount, weights, bias) = (agent.Shapes, agent.ActionCount, agent.Weights, agent.Bias);

        // The .pt holds the same weights as raw little-endian floats, weights then bias.
        WriteAtomically(basePath + ".pt", path =>
        {
            using var writer = new BinaryWriter(File.Create(path));
            foreach (var value in weights.SelectMany(it => it).Concat(bias))
                writer.Write(value);
        });
        WriteAtomically(basePath + ".onnx", path => CreateModel(observationShapes, actionCount, weights, bias).WriteToFile(path));

    }

    private static void WriteAtomically(string path, Action<string> write)
    {
        var temporaryPath = path + ".tmp";
        write(temporaryPath);
        File.Move(temporaryPath, path, true);
    }

    /// <summary>
    /// action_logits = bias + Σᵢ Flatten(obs_i) · Wᵢ, each obs_i shaped [1, ..shape].
    /// </summary>
    private static ModelProto CreateModel(int[][] observationShapes, int actionCount, float[][] weights, float[] bias)
    {
        var graph = new GraphProto { Name = "stand_in_linear_policy" };
        var sum = "bias";
        graph.Initializer.Add(FloatTensor("bias", new long[] { actionCount }, bias));
        for (var i = 0; i < observationShapes.Length; i++)
        {
            var input = ObservationInputPrefix + i;
            var length = observationShapes[i].Aggregate(1, (a, b) => a * b);
            graph.Input.Add(FloatValueInfo(input, new long[] { 1 }.Concat(observationShapes[i].Select(it => (long)it)).ToArray()));
            graph.Initializer.Add(FloatTensor($"w_{i}", new long[] { length, actionCount }, weights[i]));

            var flat = new NodeProto { Name = $"flatten_{i}", OpType = "Flatten", Input = { input }, Output = { $"flat_{i}" } };
            flat.Attribute.Add(new AttributeProto { Name = "axis", Type = AttributeProto.Types.AttributeType.Int, I = 1 });
            graph.Node.Add(flat);
            graph.Node.Add(new NodeProto { Name = $"matmul_{i}", OpType = "MatMul", Input = { $"flat_{i}", $"w_{i}" }, Output = { $"logits_{i}" } });

            var next = i == observationShapes.Length - 1 ? ActionLogitsOutputName : $"sum_{i}";
            graph.Node.Add(new NodeProto { Name = $"add_{i}", OpType = "Add", Input = { sum, $"logits_{i}" }, Output = { next } });
            sum = next;
        }

        // With no observation at all the logits are the bias alone.
        if (observationShapes.Length == 0)
            graph.Node.Add(new NodeProto { Name = "identity", OpType = "Identity", Input = { sum }, Output = { ActionLogitsOutputName } });

        graph.Output.Add(FloatValueInfo(ActionLogitsOutputName, new long[] { 1, actionCount }));

        var model = new ModelProto { IrVersion = 8, ProducerName = "BrivoRo stand-in trainer", Graph = graph };
        model.OpsetImport.Add(new OperatorSetIdProto { Domain = "", Version = 13 });
        return model;
    }

    private static TensorProto FloatTensor(string name, long[] dims, float[] values)
    {
        var tensor = new TensorProto { Name = name, DataType = (int)TensorProto.Types.DataType.Float };
        tensor.Dims.Add(dims);
        tensor.FloatData.Add(values);
        return tensor;
    }

    private static ValueInfoProto FloatValueInfo(string name, long[] dims)
    {
        var shape = new TensorShapeProto();
        foreach (var dim in dims)
            shape.Dim.Add(new TensorShapeProto.Types.Dimension { DimValue = dim });
        return new ValueInfoProto
        {
            Name = name,
            Type = new TypeProto { TensorType = new TypeProto.Types.Tensor { ElemType = (int)TensorProto.Types.DataType.Float, Shape = shape } },
        };
    }
}
