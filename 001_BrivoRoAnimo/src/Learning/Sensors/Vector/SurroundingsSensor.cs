/*
 * Checks the four cells beside the character in its own frame and writes two values for each:
 * whether the ground there is deep water, and whether it can be stepped into (height change within
 * 1 and no occupying object). The values are interleaved per neighbor, water then free, in
 * Vec2Int.UnitDirections order.
 */
using System;
using System.Numerics;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Learning.Sensors.Vector
{
    public class SurroundingsSensor : VectorSensor
    {
        public const string Id = "SurroundingsSensor";

        public override int Length { get; } = 8; // indicators for water, and height occupation for the 4 neighboring cells

        public SurroundingsSensor(SensorConfig sensorConfig) : base(sensorConfig)
        {
        }

        public override void GetObservations(CharacterObject character, Span<float> values)
        {
            values.Clear();

            var i = 0;
            // Length 8 assumes UnitDirections has four entries; more would write past the span.
            foreach (var unitDir in Vec2Int.UnitDirections)
            {
                Vec3Int absoluteNeighboringCell = character.Transform.GetAbsolutePosition(unitDir);

                values[i++] = character.Grid.GetGroundMaterialAt(absoluteNeighboringCell.XZ) == GroundMaterials.DeepWater ? 1 : 0;

                // Both conditions must hold for a 1: the surface height must be a valid step from
                // the character's position and no occupier may stand there.
                values[i++] = MathHelpers.IsValidYDelta(character.Grid.GetSurfacePosition(absoluteNeighboringCell.XZ),
                    character.Position, 1f) &&
                    character.Grid.GetObjectAt<GridObject>(absoluteNeighboringCell.XZ, obj => obj.Info.IsOccupier) == null ? 1 : 0;
            }
        }

    }
}
