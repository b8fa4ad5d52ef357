using System;
using System.Collections.Generic;
using System.Linq;
using BrivoRo.MicroMLAgents.Actuators;
using BrivoRo.MicroMLAgents.Sensors;
using Unity.Barracuda;
using UnityEngine;

namespace BrivoRo.MicroMLAgents.Inference
{
    /// <summary>
    /// Runs a trained model for one agent. The model takes one input for each sensor, named
    /// obs_0, obs_1… and shaped [1, ..Shape], and gives the logits of every discrete choice as
    /// action_logits, shaped [1, SumOfDiscreteBranchSizes].
    /// </summary>
    public class ModelRunner : IDisposable
    {
        public const string ObservationInputPrefix = "obs_";
        public const string ActionLogitsOutputName = "action_logits";

        private readonly string _name;
        private readonly Model _model;
        private readonly WorkerFactory.Device _device;
        private readonly System.Random _random;
        private readonly bool _deterministicInference;
        private readonly bool _verbose;

        private readonly ObservationWriter _writer = new ObservationWriter();
        private readonly Dictionary<string, Tensor> _inputs = new Dictionary<string, Tensor>();
        private ObservationSpec[] _observationSpecs;
        private ActionSpec _actionSpec;
        private IWorker _worker;

        /// <param name="name">Names the runner in log messages.</param>
        /// <param name="seed">Seeds the sampling of actions when inference is not deterministic.</param>
        /// <param name="deterministicInference">Take the most likely choice instead of sampling one.</param>
        /// <param name="verbose">Log the model's inputs and outputs when the worker is made.</param>
        public ModelRunner(string name, Model model, WorkerFactory.Device device, int seed, bool deterministicInference, bool verbose)
        {
            _name = name;
            _model = model;
            _device = device;
            _random = new System.Random(seed);
            _deterministicInference = deterministicInference;
            _verbose = verbose;
        }

        /// <summary>
        /// Makes the worker and the input tensors for agents with these observation and action
        /// specs.
        /// </summary>
        public void Initialize(IList<ObservationSpec> observationSpecs, ActionSpec actionSpec)
        {
            _observationSpecs = observationSpecs.ToArray();
            _actionSpec = actionSpec;
            _worker = WorkerFactory.CreateWorker(_model, _device, _verbose);
            for (var i = 0; i < _observationSpecs.Length; i++)
            {
                var shape = new[] { 1 }.Concat(_observationSpecs[i].Shape).ToArray();
                _inputs[ObservationInputPrefix + i] = new Tensor(shape);
            }

            if (_verbose)
                Debug.Log($"Model runner {_name}: {_observationSpecs.Length} observations, {_actionSpec.SumOfDiscreteBranchSizes} discrete choices");
        }

        /// <summary>
        /// Runs the model on the agent's observations and sets the agent's action buffer to one
        /// choice per branch. Masked choices are never taken; a branch with every choice masked
        /// takes its first.
        /// </summary>
        public void Decide(IAgent agent)
        {
            for (var i = 0; i < _observationSpecs.Length; i++)
            {
                var tensor = _inputs[ObservationInputPrefix + i];
                Array.Clear(tensor.data, 0, tensor.data.Length);
                _writer.SetTarget(tensor.data, _observationSpecs[i], 0);
                agent.WriteObservation(_writer, i);
            }

            _worker.Execute(_inputs);
            var logits = _worker.PeekOutput(ActionLogitsOutputName).data;
            var masks = agent.DiscreteActionMasks;

            var actions = new int[_actionSpec.NumDiscreteActions];
            var start = 0;
            for (var branch = 0; branch < actions.Length; branch++)
            {
                var size = _actionSpec.BranchSizes[branch];
                actions[branch] = _deterministicInference
                    ? ArgMax(logits, masks, start, size)
                    : Sample(logits, masks, start, size);
                start += size;
            }

            agent.ActionBuffer = new ActionBuffers(actions);
        }

        private static int ArgMax(float[] logits, bool[] masks, int start, int size)
        {
            var best = 0;
            var bestLogit = float.NegativeInfinity;
            for (var i = 0; i < size; i++)
            {
                if (masks[start + i] || logits[start + i] <= bestLogit)
                    continue;

                best = i;
                bestLogit = logits[start + i];
            }

            return best;
        }

        /// <summary>
        /// Samples from the softmax of the unmasked logits.
        /// </summary>
        private int Sample(float[] logits, bool[] masks, int start, int size)
        {
            var max = float.NegativeInfinity;
            for (var i = 0; i < size; i++)
            {
                if (!masks[start + i])
                    max = Math.Max(max, logits[start + i]);
            }

            if (float.IsNegativeInfinity(max))
                return 0;

            var weights = new double[size];
            var total = 0.0;
            for (var i = 0; i < size; i++)
            {
                weights[i] = masks[start + i] ? 0 : Math.Exp(logits[start + i] - max);
                total += weights[i];
            }

            var pick = _random.NextDouble() * total;
            var last = 0;
            for (var i = 0; i < size; i++)
            {
                if (weights[i] == 0)
                    continue;

                last = i;
                pick -= weights[i];
                if (pick < 0)
                    return i;
            }

            return last;
        }

        public void Dispose()
        {
            _worker?.Dispose();
            _worker = null;
        }
    }
}
