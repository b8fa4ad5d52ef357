namespace BrivoRo.MicroMLAgents.Sensors
{
    /// <summary>
    /// The shape of one sensor's observation, without the batch dimension.
    /// </summary>
    public struct ObservationSpec
    {
        /// <summary>
        /// [numElements] for a vector, [height, width, channels] for a visual observation and
        /// [numObjects, objectSize] for a variable length one.
        /// </summary>
        public int[] Shape { get; }

        private ObservationSpec(int[] shape)
        {
            Shape = shape;
        }

        public static ObservationSpec Vector(int numElements)
        {
            return new ObservationSpec(new[] { numElements });
        }

        public static ObservationSpec Visual(int observationHeight, int observationWidth, int numChannels)
        {
            return new ObservationSpec(new[] { observationHeight, observationWidth, numChannels });
        }

        public static ObservationSpec VariableLength(int numObjects, int objectSize)
        {
            return new ObservationSpec(new[] { numObjects, objectSize });
        }
    }
}
