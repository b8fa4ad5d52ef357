/*
 * Points the character toward one target of a configured type, and optionally variant, taken from
 * the character's cached sensor data. It writes four values: direction X and Z on the horizontal
 * plane, distance scaled to 0 to 1, and whether the target is being held. The first matching
 * object in the cache's SortedObjects order wins and is recorded in PerceivedCompassObjects, so
 * later reads of the same cache skip it. UpdateCompass can retarget the sensor while it runs.
 */
using System;
using System.Numerics;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;

namespace BrivoRo.Animo.Learning.Sensors.Vector
{
    public class CompassSensor : VectorSensor
    {
        public const string Id = "CompassSensor";

        /// <summary>
        /// Read from the required CompassIndex option and returned by GetCompassParameters; nothing
        /// here changes it after construction.
        /// </summary>
        public int CompassIndex;

        public const string CompassTypeIdProperty = "CompassTypeId";
        public const string CompassVariantIdProperty = "CompassVariantId";
        public const string CompassIgnoreVariantIdProperty = "IgnoreCompassVariantId";
        public const string CompassIndexProperty = "CompassIndex";

        /// <summary>
        /// Distance at and past which the distance value saturates at 1.
        /// </summary>
        public const float MaxCompassDistance = 10f;
        private TypeIds _compassTypeId;
        /// <summary>
        /// Stays 0 when CompassVariantId is not configured, and is compared only when variants are
        /// not ignored.
        /// </summary>
        private int _compassVariantId;
        private bool _ignoreCompassVariantId;

        public override int Length => 4;

        public CompassSensor(SensorConfig sensorConfig) : base(sensorConfig)
        {
            if (!sensorConfig.TryGetIntOption(CompassTypeIdProperty, out var typeIdInt))
                throw new Exception("CompassSensor requires 'CompassTypeId' property");
            _compassTypeId = (TypeIds)typeIdInt;
            if (!sensorConfig.TryGetIntOption(CompassIndexProperty, out var compIndex))
                throw new Exception("CompassSensor requires 'CompassIndex' property");
            CompassIndex = compIndex;
            if (sensorConfig.TryGetIntOption(CompassVariantIdProperty, out var variantInt))
                _compassVariantId = variantInt;
            sensorConfig.TryGetBoolOption(CompassIgnoreVariantIdProperty, out var ignoreVariant, true);
            _ignoreCompassVariantId = ignoreVariant;
        }

        public override void GetObservations(CharacterObject character, Span<float> values)
        {
            values.Clear();
            var cache = character.GetOrGenerateSensorData();
            // Skips the character itself, other types, wrong variants when variants count, and
            // objects already claimed through the cache.
            foreach (var gridObject in cache.SortedObjects)
            {
                if (gridObject == character || gridObject.TypeId != _compassTypeId)
                    continue;

                if (!_ignoreCompassVariantId && gridObject.VariantId != _compassVariantId)
                    continue;

                if (cache.PerceivedCompassObjects.Contains(gridObject))
                    continue;

                var relativePos = character.Transform.GetRelativePosition(gridObject.Position);
                // Height is dropped, so direction and distance are measured on the horizontal
                // plane only.
                var horizontalDistanceVector = new Vec3Int(relativePos.X, 0, relativePos.Z);

                var observationDir = horizontalDistanceVector.NormalizedSafe();
                values[0] = observationDir.X;
                values[1] = observationDir.Z;
                // Example: a target 4 cells away gives 0.4; 15 cells away gives 1.
                values[2] = Math.Min(horizontalDistanceVector.Magnitude / MaxCompassDistance, 1);
                values[3] = (gridObject as HoldableObject)?.IsBeingHeld == true ? 1 : 0;
                // Marks the object as taken so a later compass reading the same cache points
                // somewhere else.
                cache.PerceivedCompassObjects.Add(gridObject);
                // Only the first match is reported; with none, all four values stay zero.
                break;
            }
        }

        /// <summary>
        /// Changes the target without touching CompassIndex.
        /// </summary>
        public void UpdateCompass(TypeIds typeId, int variantId, bool ignoreVariantId)
        {
            _compassTypeId = typeId;
            _compassVariantId = variantId;
            _ignoreCompassVariantId = ignoreVariantId;
        }

        public (int CompIndex, TypeIds TypeId, int VariantId, bool IgnoreVariantId) GetCompassParameters() =>
            (CompassIndex, _compassTypeId, _compassVariantId, _ignoreCompassVariantId);
    }
}
