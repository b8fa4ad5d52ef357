/*
 * Base for sensors that describe one grid cell at a time; GridSensor calls GetObservations once
 * per cell and stacks each child's Length values as channels.
 */
using System;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;

namespace BrivoRo.Animo.Learning.Sensors.Grid
{
    public abstract class CellSensor : Sensor
    {
        public abstract int Length { get; }
        public abstract void GetObservations(CharacterObject character, Vec2Int absoluteCell, Span<float> values);

        public override SensorSpec SensorSpec => SensorSpec.Vector(Length);

        protected CellSensor(SensorConfig sensorConfig) : base(sensorConfig)
        {
        }

        /// <summary>
        /// Writes into the array starting at offset; AsSpan throws when fewer than the vector
        /// length values remain.
        /// </summary>
        public void GetObservations(CharacterObject character, Vec2Int absoluteCell, float[] observations, int offset = 0) =>
            GetObservations(character, absoluteCell, observations.AsSpan(offset, SensorSpec.VectorLength));
    }
}
