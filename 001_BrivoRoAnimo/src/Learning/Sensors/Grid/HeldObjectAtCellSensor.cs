/*
 * Looks up an actor at an absolute cell and encodes the object that actor is holding: a type
 * encoding chosen in config, followed by the held object's state observation. No actor, no held
 * object, or an object that is not perceivable leaves all values at zero.
 */
using System;
using BrivoRo.Animo.Learning.Sensors.Encoders;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;

namespace BrivoRo.Animo.Learning.Sensors.Grid
{
    public class HeldObjectAtCellSensor : CellSensor
    {
        public const string Id = "HeldObjectAtCellSensor";

        /// <summary>
        /// Required integer option, cast straight to ObjectObservationEncodings without range
        /// checks.
        /// </summary>
        public const string SensorObservationEncodingProperty = "SensorObservationEncoding";

        private readonly ObjectObservationEncodings _sensorObservationEncoding;
        private readonly int _typeEncodingLength;

        public override int Length { get; }

        public HeldObjectAtCellSensor(SensorConfig sensorConfig) : base(sensorConfig)
        {
            if (!sensorConfig.TryGetIntOption(SensorObservationEncodingProperty, out var observationEncoding))
                throw new Exception("HeldObjectAtCellSensor requires 'SensorObservationEncoding' property");
            _sensorObservationEncoding = (ObjectObservationEncodings)observationEncoding;

            // The type slice length depends on the chosen encoding, so Length is known only after
            // construction.
            _typeEncodingLength = ObservationEncoder.GetObjectTypeObservationLength(_sensorObservationEncoding);

            Length = _typeEncodingLength + GridObject.StateObservationLength; // type encoding + objectState x,z
        }

        public override void GetObservations(CharacterObject character, Vec2Int absoluteCell, Span<float> values)
        {
            values.Clear();

            // GetObjectAt<Actor> picks an Actor at the cell; the held object is read only from
            // that actor.
            var actor = character.Grid.GetObjectAt<Actor>(absoluteCell);
            var heldObject = actor?.HeldObject;

            if (heldObject == null)
                return;

            if (!heldObject.Info.IsPerceivable)
                return;

            // Type encoding first, then state, matching the order Length adds them up.
            var typeEncodingValues = values.Slice(0, _typeEncodingLength);
            var objectStateValues = values.Slice(_typeEncodingLength, GridObject.StateObservationLength);

            ObservationEncoder.AddObjectTypeObservation(heldObject, _sensorObservationEncoding, typeEncodingValues);

            (objectStateValues[0], objectStateValues[1]) = heldObject.StateObservation;
        }
    }
}
