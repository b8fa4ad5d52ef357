/*
 * Base for sensors that describe one sensed object, relative to a character, as a fixed-length
 * vector; the attention sensor places each one's values in a segment of an object's row.
 */
using System;
using BrivoRo.Animo.Objects.Character;

namespace BrivoRo.Animo.Learning.Sensors.Attention
{
    public abstract class ObjectEntitySensor : Sensor
    {
        /// Number of observations for one object
        public abstract int Length { get; }
        public abstract void GetObservations(CharacterObject character, GridObject sensedObject, Span<float> values);
        public override SensorSpec SensorSpec => SensorSpec.Vector(Length);
        
        protected ObjectEntitySensor(SensorConfig sensorConfig) : base(sensorConfig) { }
        
        /// <summary>
        /// Wraps the slice starting at offset, whose length comes from SensorSpec, and delegates to
        /// the span method; a slice running past the array's end makes AsSpan throw.
        /// </summary>
        public void GetObservations(CharacterObject character, GridObject sensedObject, float[] observations, int offset = 0)
        {
            var span = observations.AsSpan(offset, SensorSpec.VectorLength);
            GetObservations(character, sensedObject, span);
        }
    }
}
