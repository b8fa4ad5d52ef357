/*
 * Encodes one sensed object as a type code, its state, a held flag and ten location features
 * relative to the observing character. The constructor picks a type encoding from the
 * SensorObservationEncoding option, and that choice fixes the type block's size and thus the total
 * length. GetObservations clears the target span, cuts it into four consecutive blocks and fills
 * each in turn.
 */
using System;
using BrivoRo.Animo.Learning.Sensors.Encoders;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Learning.Sensors.Attention
{
    public class ObjectTypeAndLocationSensor : ObjectEntitySensor
    {
        public const string Id = "ObjectTypeAndLocationAttentionSensor";
        public const string SensorObservationEncodingProperty = "SensorObservationEncoding";
        public override int Length { get; }
        private readonly ObjectObservationEncodings _sensorObservationEncoding;
        private readonly int _typeEncodingLength;
        public const int IsHeldObservationLength = 1;
        public const int LocationObservationLength = 10;
        
        public ObjectTypeAndLocationSensor(SensorConfig sensorConfig) : base(sensorConfig)
        {
            if (!sensorConfig.TryGetIntOption(SensorObservationEncodingProperty, out int sensorObservationEncoding))
                throw new System.Exception($"{Id} requires '{SensorObservationEncodingProperty}' property");
            // The option's integer is cast to the enum unchecked; an unknown value makes
            // GetObjectTypeObservationLength throw ArgumentOutOfRangeException on the next line.
            _sensorObservationEncoding = (ObjectObservationEncodings)sensorObservationEncoding;
            _typeEncodingLength = ObservationEncoder.GetObjectTypeObservationLength(_sensorObservationEncoding);

            // E.g. with the Properties encoding the length is 17 + StateObservationLength + 1 +
            // 10.
            Length = _typeEncodingLength 
                     + GridObject.StateObservationLength 
                     + IsHeldObservationLength
                     + LocationObservationLength;
        }

        public override void GetObservations(CharacterObject character, GridObject sensedObject, Span<float> values)
        {
            // Clearing is required: OneHot writes a single slot and Properties takes the max with
            // existing values, so stale data would otherwise leak through.
            values.Clear();
            
            var i = 0;
            var objectTypeEncodingObservation = values.Slice(i, _typeEncodingLength); i += _typeEncodingLength;
            var objectStateObservation = values.Slice(i, GridObject.StateObservationLength); i += GridObject.StateObservationLength;
            var objectIsBeingHeldObservation = values.Slice(i, IsHeldObservationLength); i++;
            var objectLocationObservation = values.Slice(i, LocationObservationLength);
            
            ObservationEncoder.AddObjectTypeObservation(sensedObject, _sensorObservationEncoding, objectTypeEncodingObservation);
            (objectStateObservation[0], objectStateObservation[1]) = sensedObject.StateObservation;
            objectIsBeingHeldObservation[0] = sensedObject is HoldableObject { IsBeingHeld: true } ? 1 : 0;
            
            var relativePosition = character.Transform.GetRelativePosition(sensedObject.Position);
            // Height is dropped so slots 2, 3, 5, 8 and 9 describe only the horizontal offset;
            // height is carried separately in slots 4, 6 and 7.
            var planarRelativeObjectPosition = new Vec3Int(relativePosition.X, 0, relativePosition.Z);
            var normalizedPlanarObjectPosition = planarRelativeObjectPosition.NormalizedSafe();

            // Slots 0 and 1 hold the object's own facing expressed in the character's frame, not
            // the direction toward the object.
            var relativeDirectionXZ = character.Transform.GetRelativeDirection((Vec2Int)sensedObject.Direction);
            var sign = Math.Sign(relativePosition.Y);
            objectLocationObservation[0] = relativeDirectionXZ.X;
            objectLocationObservation[1] = relativeDirectionXZ.Z;
            objectLocationObservation[2] = normalizedPlanarObjectPosition.X;
            objectLocationObservation[3] = normalizedPlanarObjectPosition.Z;
            // Height offset divided by 5 and clamped: a Y offset of 3 gives 0.6, and one of -8
            // gives -1.
            objectLocationObservation[4] = MathHelpers.Clamp(relativePosition.Y / 5f, -1f, 1f);
            // Planar distance divided by 10 and capped: an offset of (3, 0, 4) gives 0.5, and 10
            // or more cells give 1.
            objectLocationObservation[5] = Math.Min(planarRelativeObjectPosition.Magnitude / 10f, 1f);
            objectLocationObservation[6] = sign;
            // The sign is kept only when the object is more than two cells up or down: a Y offset
            // of 3 gives 1, and one of -2 gives 0.
            objectLocationObservation[7] = Math.Abs(relativePosition.Y) > 2 ? sign : 0;
            // Flags an object at exactly the Vec3Int.Forward offset; slot 9 flags an object in the
            // character's own column.
            objectLocationObservation[8] = planarRelativeObjectPosition == Vec3Int.Forward ? 1 : 0;
            objectLocationObservation[9] = planarRelativeObjectPosition == Vec3Int.Zero ? 1 : 0;
        }
    }
}
