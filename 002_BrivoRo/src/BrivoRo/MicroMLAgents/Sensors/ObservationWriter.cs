using System.Collections.Generic;

namespace BrivoRo.MicroMLAgents.Sensors
{
    /// <summary>
    /// Writes one sensor's observation into a flat buffer, row-major in the order of the sensor's
    /// <see cref="ObservationSpec.Shape"/>.
    /// </summary>
    public class ObservationWriter
    {
        private float[] _data;
        private int _offset;
        private int[] _shape;

        /// <summary>
        /// Points the writer at the part of data that starts at offset and holds an observation of
        /// the given spec.
        /// </summary>
        public void SetTarget(float[] data, ObservationSpec observationSpec, int offset)
        {
            _data = data;
            _shape = observationSpec.Shape;
            _offset = offset;
        }

        /// <summary>
        /// Flat index into the observation.
        /// </summary>
        public float this[int index]
        {
            set => _data[_offset + index] = value;
        }

        /// <summary>
        /// Visual observation element at column w, row h and channel ch; the shape is
        /// [height, width, channels], so the index is (h * width + w) * channels + ch.
        /// </summary>
        public float this[int w, int h, int ch]
        {
            set => _data[_offset + (h * _shape[1] + w) * _shape[2] + ch] = value;
        }

        public void AddList(IList<float> data, int writeOffset = 0)
        {
            for (var i = 0; i < data.Count; i++)
            {
                _data[_offset + writeOffset + i] = data[i];
            }
        }
    }
}
