/*
 * Base for sensors that emit one flat float vector per character, with Length fixing its size.
 */
using System;
using BrivoRo.Animo.Objects.Character;

namespace BrivoRo.Animo.Learning.Sensors.Vector
{
    public abstract class VectorSensor : Sensor
    {
        public abstract int Length { get; }

        public abstract void GetObservations(CharacterObject character, Span<float> values);

        public override SensorSpec SensorSpec => SensorSpec.Vector(Length);

        protected VectorSensor(SensorConfig sensorConfig) : base(sensorConfig)
        {

        }

        /// <summary>
        /// Writes Length values starting at offset; AsSpan throws when the array is too short.
        /// </summary>
        public void GetObservations(CharacterObject character, float[] observations, int offset = 0) =>
            GetObservations(character, observations.AsSpan(offset, SensorSpec.VectorLength));
    }
}
