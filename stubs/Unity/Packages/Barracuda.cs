// Stand-in for the Barracuda package: the converter keeps the ONNX file's bytes and the worker hands them to Microsoft.ML.OnnxRuntime.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;

namespace Unity.Barracuda
{
    public class Model
    {
        /// <summary>The ONNX file as read from disk.</summary>
        internal byte[] OnnxBytes;
    }

    /// <summary>
    /// A float tensor: its shape and its values, row-major.
    /// </summary>
    public class Tensor
    {
        public readonly int[] shape;
        public readonly float[] data;

        public Tensor(int[] shape) : this(shape, new float[shape.Aggregate(1, (a, b) => a * b)])
        {
        }

        public Tensor(int[] shape, float[] data)
        {
            this.shape = shape;
            this.data = data;
        }
    }

    public interface IWorker : IDisposable
    {
        /// <summary>
        /// Runs the model on the named inputs.
        /// </summary>
        void Execute(IDictionary<string, Tensor> inputs);

        /// <summary>
        /// The named output of the last Execute.
        /// </summary>
        Tensor PeekOutput(string name);
    }

    public static class WorkerFactory
    {
        public enum Device
        {
            Auto,
            CPU,
            GPU,
        }

        /// <summary>
        /// Every device runs on the CPU here.
        /// </summary>
        public static IWorker CreateWorker(Model model, Device device, bool verbose = false)
        {
            return new OnnxRuntimeWorker(model, verbose);
        }
    }

    /// <summary>
    /// Runs the model with an ONNX Runtime inference session.
    /// </summary>
    internal class OnnxRuntimeWorker : IWorker
    {
        private readonly InferenceSession _session;
        private readonly Dictionary<string, Tensor> _outputs = new Dictionary<string, Tensor>();

        public OnnxRuntimeWorker(Model model, bool verbose)
        {
            _session = new InferenceSession(model.OnnxBytes);
            if (verbose)
                UnityEngine.Debug.Log($"Worker inputs: {string.Join(", ", _session.InputMetadata.Keys)}; outputs: {string.Join(", ", _session.OutputMetadata.Keys)}");
        }

        public void Execute(IDictionary<string, Tensor> inputs)
        {
            var values = inputs.Select(it => NamedOnnxValue.CreateFromTensor(it.Key, new DenseTensor<float>(it.Value.data, it.Value.shape))).ToList();
            _outputs.Clear();
            using var results = _session.Run(values);
            foreach (var result in results)
            {
                var tensor = result.AsTensor<float>();
                _outputs[result.Name] = new Tensor(tensor.Dimensions.ToArray(), tensor.ToArray());
            }
        }

        public Tensor PeekOutput(string name) => _outputs[name];

        public void Dispose() => _session.Dispose();
    }
}

namespace Unity.Barracuda.ONNX
{
    public class ONNXModelConverter
    {
        public ONNXModelConverter(bool optimizeModel, bool treatErrorsAsWarnings, bool forceArbitraryBatchSize)
        {
        }

        public Model Convert(string filePath) => new Model { OnnxBytes = File.ReadAllBytes(filePath) };
    }
}
