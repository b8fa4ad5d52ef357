/*
 * Reads the grid cell given in absolute coordinates and describes the perceivable actor standing
 * there, if any, as a fixed-length float vector: a 4-value actor type code, a 4-value variant
 * number, 2 values for the actor's facing relative to the observing character, and the actor's
 * state observation. An empty cell, or one whose actor is not perceivable, leaves the whole vector
 * at zero.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Learning.Sensors.Encoders;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Learning.Sensors.Grid
{
    public class ActorAtCellSensor : CellSensor
    {
        /// <summary>
        /// Key under which this sensor is looked up, as opposed to the class name.
        /// </summary>
        public const string Id = "ActorAtCellSensor";

        public const int ActorLength = 4;
        public const int VariantLength = 4; // 4 bits to encode which variant (if any) the actor is.
        public const int RotationLength = 2; // 2 bits to encode which facing the actor is facing (as a result of terrain, current action and its previous actions)
        /// <summary>
        /// Used for TypeIds.None and for any actor type missing from the table below.
        /// </summary>
        public const int UnknownActorCode = 0b1111; // Unknown

        /// <summary>
        /// Maps actor types to 4-bit codes that each set a single bit (1, 2, 4, 8), so known types
        /// never share a bit, while the unknown code sets all four.
        /// </summary>
        private static Dictionary<TypeIds, int> ActorTypeIds { get; } = new Dictionary<TypeIds, int>
        {
            { TypeIds.Character,  0b0001 },
            { TypeIds.SnowPal ,   0b0010 },
            { TypeIds.Dog,        0b0100 },
            { TypeIds.Salamander, 0b1000 },
            { TypeIds.None,       UnknownActorCode },
        };
        /// <summary>
        /// 4 + 4 + 2 + GridObject.StateObservationLength; GridSensor adds this to its channel
        /// count, so it must match the slices cut in GetObservations.
        /// </summary>
        public override int Length => ActorLength + VariantLength + RotationLength + GridObject.StateObservationLength;

        public ActorAtCellSensor(SensorConfig sensorConfig) : base(sensorConfig)
        {

        }

        public override void GetObservations(CharacterObject character, Vec2Int absoluteCell, Span<float> values)
        {
            // Clearing first is what makes the early returns below report an all-zero cell.
            values.Clear();

            // Only objects in the Actors group are considered; when a cell holds several, the one
            // chosen is whatever Grid.GetObjectAt returns.
            var actor = character.Grid.GetObjectAt<GridObject>(absoluteCell, obj => obj.Info.ObjectGroup == ObjectGroup.Actors);
            if (actor == null)
                return;

            if (!actor.Info.IsPerceivable)
                return;

            // Example: a Dog gives 0b0100, which AddBinaryNumberObservation writes into the 4
            // actor slots; a type absent from the table gives 0b1111.
            int actorCode = ActorTypeIds.TryGetValue(actor.TypeId, out var code) ? code : UnknownActorCode;

            // The slices are cut in the same order Length adds the parts up: actor, variant,
            // rotation, then state.
            var index = 0;
            var actorValues = values.Slice(index, ActorLength);
            index += ActorLength;

            var variantValues = values.Slice(index, VariantLength);
            index += VariantLength;

            var rotationValues = values.Slice(index, RotationLength);
            index += RotationLength;

            var stateValues = values.Slice(index, GridObject.StateObservationLength);

            ObservationEncoder.AddBinaryNumberObservation(actorCode, actorValues);
            // A negative VariantId is written as 0, the same as variant 0; a variant needing more
            // than 4 bits would not fit VariantLength.
            if (actor.VariantId < 0)
                ObservationEncoder.AddBinaryNumberObservation(0, variantValues);
            else
                ObservationEncoder.AddBinaryNumberObservation(actor.VariantId, variantValues);

            (rotationValues[0], rotationValues[1]) = character.Transform.GetRelativeDirection((Vec2Int)actor.Direction);

            (stateValues[0], stateValues[1]) = actor.StateObservation;
        }
    }
}
