/*
 * Marks which kinds of perceivable medium objects lie on a cell, one slot per kind, as an 8-slot
 * multi-hot vector. Several mediums on one cell set several slots.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;

namespace BrivoRo.Animo.Learning.Sensors.Grid
{
    public class MediumAtCellOneHotSensor : CellSensor
    {
        public const string Id = "MediumAtCellSensor";
        /// <summary>
        /// Slots 0 to 2 are the listed mediums; index 7 is the unknown slot, and slots 3 to 6 are
        /// never set by this code.
        /// </summary>
        public override int Length => 8;

        public static Dictionary<TypeIds, int> MediumTypeIds { get; } = new Dictionary<TypeIds, int>
        {
            { TypeIds.Fire,     0b000},
            { TypeIds.BluePaint,0b001},
            { TypeIds.RedPaint, 0b010},
            { TypeIds.None,     UnknownMediumIndex },
        };
        /// <summary>
        /// Used for TypeIds.None and for any medium type missing from MediumTypeIds.
        /// </summary>
        public const int UnknownMediumIndex = 0b111;
        public MediumAtCellOneHotSensor(SensorConfig sensorConfig) : base(sensorConfig)
        {

        }

        public override void GetObservations(CharacterObject character, Vec2Int absoluteCell, Span<float> values)
        {
            values.Clear();

            // The leased list is returned when the using scope ends, so it must not be kept past
            // this method.
            using var groundObjectsDisposable = character.Grid.LeaseObjectsOfTypeAt<GridObject>(absoluteCell, obj => obj.Info.ObjectGroup == ObjectGroup.Mediums);
            foreach (var groundObject in groundObjectsDisposable.List)
            {
                if (!groundObject.Info.IsPerceivable)
                    continue;

                int mediumIndex = MediumTypeIds.TryGetValue(groundObject.TypeId, out var index) ? index : UnknownMediumIndex;

                // Setting rather than adding means two fires on one cell still give 1.
                values[mediumIndex] = 1;
            }
        }
    }
}
