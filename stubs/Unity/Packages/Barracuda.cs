// Stand-in for the Barracuda package's model loading: the converter keeps the ONNX file's bytes for a later worker; nothing is evaluated here yet.
using System.IO;

namespace Unity.Barracuda
{
    public class Model
    {
        /// <summary>The ONNX file as read from disk.</summary>
        internal byte[] OnnxBytes;
    }

    public static class WorkerFactory
    {
        public enum Device
        {
            Auto,
            CPU,
            GPU,
        }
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
