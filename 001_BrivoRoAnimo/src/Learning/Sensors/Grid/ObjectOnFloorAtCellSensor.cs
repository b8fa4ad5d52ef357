/*
 * Encodes what lies on a cell, drawing only from object groups switched on in config and
 * preferring actors, then regular objects, then mediums. Config picks the type encoding, whether
 * several objects are summed into the same slots (additive) or only the first one counts, and
 * whether an actor's held object is sensed. Each call sorts the cell's objects by group priority,
 * skips groups not sensed and objects not perceivable, and writes type and state into two fixed
 * slices. State values keep the maximum seen across the objects written.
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
    public class ObjectOnFloorAtCellSensor : CellSensor
    {
        public const string Id = "ObjectOnFloorAtCellSensor";

        public const string SensorObservationEncodingProperty = "SensorObservationEncoding";
        public const string AdditiveObservationEncodingProperty = "AdditiveObservationEncoding";
        public const string SensesActorsObjectGroupsProperty = "SensesActorsObjectGroups";
        public const string SensesRegularObjectGroupsProperty = "SensesRegularObjectGroups";
        public const string SensesMediumsObjectGroupsProperty = "SensesMediumsObjectGroups";
        public const string SensesHeldObjectProperty = "SensesHeldObject";

        /// <summary>
        /// Orders objects by their group's position in the list: Actors first, then Regular, then
        /// Mediums.
        /// </summary>
        public class ObjectGroupPriorityComparer : IComparer<GridObject>
        {
            private readonly List<ObjectGroup> _descendingPriorityObjectGroups = new List<ObjectGroup>
            {
                ObjectGroup.Actors,
                ObjectGroup.Regular,
                ObjectGroup.Mediums
            };

            /// <summary>
            /// Nulls sort before everything; a group not in the list gets index -1 and so sorts
            /// ahead of Actors.
            /// </summary>
            public int Compare(GridObject a, GridObject b)
            {
                if (a == null)
                {
                    if (b == null)
                        return 0;
                    return -1;
                }

                if (b == null)
                    return 1;

                // First argument's object group is before second one's, and hence has higher priority.
                return _descendingPriorityObjectGroups.IndexOf(a.Info.ObjectGroup).CompareTo(_descendingPriorityObjectGroups.IndexOf(b.Info.ObjectGroup));
            }
        }

        private readonly ObjectObservationEncodings _sensorObservationEncoding;
        private readonly bool _additiveSensorObservationEncoding;
        private readonly bool _sensesHeldObject;
        private readonly int _typeEncodingLength;

        public override int Length { get; }

        private readonly List<ObjectGroup> _sensedObjectGroups = new List<ObjectGroup>();
        private readonly ObjectGroupPriorityComparer _comparer = new ObjectGroupPriorityComparer();
        public ObjectOnFloorAtCellSensor(SensorConfig sensorConfig) : base(sensorConfig)
        {
            if (!sensorConfig.TryGetIntOption(SensorObservationEncodingProperty, out var observationEncoding))
                throw new Exception("ObjectOnFloorAtCellSensor requires 'SensorObservationEncoding' property");
            _sensorObservationEncoding = (ObjectObservationEncodings)observationEncoding;

            sensorConfig.TryGetBoolOption(AdditiveObservationEncodingProperty, out var additiveEncoding);
            _additiveSensorObservationEncoding = additiveEncoding;
            // Additive encoding is allowed only with Properties or OneHot; any other encoding plus
            // the flag throws.
            if (!(_sensorObservationEncoding is ObjectObservationEncodings.Properties || _sensorObservationEncoding == ObjectObservationEncodings.OneHot) && _additiveSensorObservationEncoding)
                throw new Exception($"{Id} is unable to use {AdditiveObservationEncodingProperty} with {_sensorObservationEncoding}");

            // The three group flags are optional and default to off; at least one must be on.
            sensorConfig.TryGetBoolOption(SensesActorsObjectGroupsProperty, out var sensesActorObjects);
            if (sensesActorObjects) _sensedObjectGroups.Add(ObjectGroup.Actors);

            sensorConfig.TryGetBoolOption(SensesRegularObjectGroupsProperty, out var sensesRegularObjects);
            if (sensesRegularObjects) _sensedObjectGroups.Add(ObjectGroup.Regular);

            sensorConfig.TryGetBoolOption(SensesMediumsObjectGroupsProperty, out var sensesMediumsObjects);
            if (sensesMediumsObjects) _sensedObjectGroups.Add(ObjectGroup.Mediums);

            sensorConfig.TryGetBoolOption(SensesHeldObjectProperty, out var sensesHeldObject);
            // Sensing held objects needs actors sensed, since held objects are reached only
            // through an actor in the cell.
            if (sensesHeldObject)
            {
                if(!_sensedObjectGroups.Contains(ObjectGroup.Actors))
                    throw new Exception("ObjectOnFloorAtCellSensor is has SensesHeldObject without SensesActorsObjectGroups");
                _sensesHeldObject = true;
            }

            if (_sensedObjectGroups.Count < 1)
                throw new Exception("ObjectOnFloorAtCellSensor requires at least one sensed object group to be configured");

            // Computed after all checks, so a failing config throws before any length is set.
            _typeEncodingLength = ObservationEncoder.GetObjectTypeObservationLength(_sensorObservationEncoding);

            Length = _typeEncodingLength + GridObject.StateObservationLength; // type encoding + objectState x,z
        }

        public override void GetObservations(CharacterObject character, Vec2Int absoluteCell, Span<float> values)
        {
            // Cleared first, so a cell with nothing sensed reads as all zeros and the Math.Max
            // below starts from 0.
            values.Clear();

            var typeEncodingValues = values.Slice(0, _typeEncodingLength);
            var objectStateValues = values.Slice(_typeEncodingLength, GridObject.StateObservationLength);

            // Declared outside the loop so it can be assigned inside the condition below.
            Actor actor;
            using var groundObjectsDisposable = character.Grid.LeaseObjectsOfTypeAt<GridObject>(absoluteCell);
            // Sorting makes the non-additive first pick follow group priority: an actor wins over
            // a regular object on the same cell.
            groundObjectsDisposable.List.Sort(_comparer);
            foreach (var groundObject in groundObjectsDisposable.List)
            {
                // Filtering happens after sorting, so unsensed groups never take the single
                // non-additive slot.
                if (!_sensedObjectGroups.Contains(groundObject.Info.ObjectGroup))
                    continue;

                if (!groundObject.Info.IsPerceivable)
                    continue;

                // With additive encoding, a holding actor adds both its held object's type and its
                // own type.
                if (_sensesHeldObject && (actor = groundObject as Actor) != null && actor.HeldObject != null)
                {
                    ObservationEncoder.AddObjectTypeObservation(actor.HeldObject, _sensorObservationEncoding, typeEncodingValues);
                    // The state written with the held object is the actor's own state, not the
                    // held object's.
                    var newStateX = Math.Max(objectStateValues[0], groundObject.StateObservation.Item1);
                    var newStateZ = Math.Max(objectStateValues[1], groundObject.StateObservation.Item2);
                    (objectStateValues[0], objectStateValues[1]) = (newStateX, newStateZ);

                    // Without additive encoding only the held object is written for this actor.
                    if (!_additiveSensorObservationEncoding)
                        break;
                }

                ObservationEncoder.AddObjectTypeObservation(groundObject, _sensorObservationEncoding, typeEncodingValues);

                // Example: states 0.2 then 0.7 in additive mode leave 0.7; values below zero never
                // win because the slice starts at zero.
                var stateX = Math.Max(objectStateValues[0], groundObject.StateObservation.Item1);
                var stateZ = Math.Max(objectStateValues[1], groundObject.StateObservation.Item2);
                (objectStateValues[0], objectStateValues[1]) = (stateX, stateZ);

                // In non-additive mode only the highest-priority sensed, perceivable object is
                // encoded.
                if(!_additiveSensorObservationEncoding)
                    break;
            }
        }
    }
}
