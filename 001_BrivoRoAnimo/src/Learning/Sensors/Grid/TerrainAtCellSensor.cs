/*
 * Encodes the terrain properties of one cell, with a Length taken from
 * ObservationEncoder.NumTerrainProperties so both sides agree on the slot count.
 */
using System;
using System.Runtime.CompilerServices;
using BrivoRo.Animo.Learning.Sensors.Encoders;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;

namespace BrivoRo.Animo.Learning.Sensors.Grid
{
    public class TerrainAtCellSensor : CellSensor
    {
        public const string Id = "TerrainAtCellSensor";

        public override int Length => ObservationEncoder.NumTerrainProperties;

        public TerrainAtCellSensor(SensorConfig sensorConfig) : base(sensorConfig)
        {

        }

        public override void GetObservations(CharacterObject character, Vec2Int absoluteCell, Span<float> values)
        {
            // Cleared first so slots the encoder does not set stay zero.
            values.Clear();

            ObservationEncoder.AddTerrainPropertiesObservation(character, absoluteCell, values);
        }
    }
}
