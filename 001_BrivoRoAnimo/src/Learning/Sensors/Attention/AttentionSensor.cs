/*
 * Builds an attention observation: a matrix with one row per perceived object and one column per
 * value that the child entity sensors produce for that object. The constructor reads the row cap
 * from the MaxNumEntities option and creates each child through the sensor registry, requiring it
 * to be an ObjectEntitySensor; the children's lengths add up to the row width. At observation
 * time, objects from the character's cached sorted list are picked round-robin by type into the
 * cache's PerceivedAttentionObjects list. Each picked object's row is then filled by running the
 * children in constructor order, side by side.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Learning.Sensors.Attention
{
    public class AttentionSensor : Sensor
    {
        public const string Id = "AttentionSensor";
        public const string MaxNumEntitiesProperty = "MaxNumEntities";

        /// <summary>
        /// Shape reported to the learner: MaxNumObjects rows by NumValuesPerObject columns, both
        /// fixed at construction.
        /// </summary>
        public override SensorSpec SensorSpec => SensorSpec.Attention(AttentionSensorShape.MaxNumObjects, AttentionSensorShape.NumValuesPerObject);
        public AttentionSensorShape AttentionSensorShape { get; }
        /// <summary>
        /// Child sensors in config order; this order fixes the column layout inside each row.
        /// </summary>
        private readonly List<ObjectEntitySensor> _objectEntityAttentionSensors = new();
        private DistanceToPositionComparer _comparer = new();
        
        public AttentionSensor(SensorConfig sensorConfig) : base(sensorConfig)
        {
            if (!sensorConfig.TryGetIntOption(MaxNumEntitiesProperty, out int maxNumberOfPerceivableObjects))
                throw new Exception($"{nameof(AttentionSensor)} requires '{MaxNumEntitiesProperty}' property");

            // Running sum of child lengths; e.g. children of length 30 and 12 give rows of 42
            // values.
            var lengthOfOnePerceivableEntity = 0;
            
            foreach (var childSensorConfig in sensorConfig.ChildSensorConfigs)
            {
                // A config that yields a sensor of another type, or none, fails the cast and
                // throws below, so construction stops at the first bad child.
                var reusedObjectSensor = SensorRegistry.Instance.CreateSensor(childSensorConfig) as ObjectEntitySensor;
                if (reusedObjectSensor is null)
                    throw new Exception($"{nameof(AttentionSensor)} child is not '{nameof(ObjectEntitySensor)}' or not set");
                
                lengthOfOnePerceivableEntity += reusedObjectSensor.Length;
                _objectEntityAttentionSensors.Add(reusedObjectSensor);
            }
            
            AttentionSensorShape = new AttentionSensorShape(maxNumberOfPerceivableObjects, lengthOfOnePerceivableEntity);
        }

        public void GetAttentionObservations(Objects.Character.CharacterObject character, float[,] numObjNumValsObservations)
        { 
            var characterCache = character.GetOrGenerateSensorData();
            
            // The set goes back to the pool when the method exits; it records which types were
            // picked during the current pass.
            using var _ = PooledSet<TypeIds>.Acquire(out var addedTypeIdsInThisDepthLevel);
            
            // Populate PerceivedAttentionObjects
            {
                var hasReachedMaxPerceivableObjects = false;
                var isDeepenSearchNeeded = true;
                // Each pass walks the sorted objects and takes at most one new object per TypeId;
                // passes repeat until a pass adds nothing or the cap is hit. E.g. with sorted
                // objects A1, A2, B1 and a cap of 3: pass one takes A1 and B1, and pass two takes
                // A2, reaching the cap. This interleaves types instead of letting one common type
                // fill every row.
                while (isDeepenSearchNeeded && !hasReachedMaxPerceivableObjects)
                {
                    // Cleared on every pass so each type may contribute one more object in the
                    // next pass.
                    addedTypeIdsInThisDepthLevel.Clear();
                    foreach (var obj in characterCache.SortedObjects)
                    {
                        // Skip self
                        if (ReferenceEquals(obj, character)) continue;
                        
                        // Cannot perceive Objects
                        if (!obj.Info.IsPerceivable) continue;
                        
                        // Already Added by Attention
                        if (characterCache.PerceivedAttentionObjects.Contains(obj)) continue;
                        
                        // Another instance of an already attentioned type should not be added, but we should keep going
                        if (addedTypeIdsInThisDepthLevel.Contains(obj.TypeId)) continue;
                        
                        characterCache.PerceivedAttentionObjects.Add(obj);
                        addedTypeIdsInThisDepthLevel.Add(obj.TypeId);

                        hasReachedMaxPerceivableObjects = characterCache.PerceivedAttentionObjects.Count >= AttentionSensorShape.MaxNumObjects;
                        if (hasReachedMaxPerceivableObjects) break;
                    }
                    
                    // A pass that added nothing means every remaining object was self, not
                    // perceivable or already picked, so a further pass would add nothing either.
                    isDeepenSearchNeeded = addedTypeIdsInThisDepthLevel.Count > 0;
                }
            }
            
            // Rows past the number of picked objects are not written here, so they keep whatever
            // the caller's array held.
            for (var perceivedObjectIndex = 0; perceivedObjectIndex < characterCache.PerceivedAttentionObjects.Count; perceivedObjectIndex++)
            {
                var perceivedObject = characterCache.PerceivedAttentionObjects[perceivedObjectIndex];
                // The column offset restarts at 0 for each object and advances by each child's
                // length, so the children's values sit back to back within the row.
                var firstIndex = 0;
                foreach (var reusedObjectSensor in _objectEntityAttentionSensors)
                {
                    CopyEntityObservations(character, numObjNumValsObservations, reusedObjectSensor, perceivedObject, perceivedObjectIndex, firstIndex);
                    firstIndex += reusedObjectSensor.Length;
                }
            }
        }

        /// <summary>
        /// This function copies observations in <paramref name="reusedObjectSensor"/> to <paramref name="numObjNumValsObservations"/> at index [perceivedObjectIndex, firstIndex->lastIndex], where numPerceivedValues = (lastIndex - firstIndex + 1).
        /// </summary>
        private static void CopyEntityObservations(Objects.Character.CharacterObject character, float[,] numObjNumValsObservations, ObjectEntitySensor reusedObjectSensor, GridObject perceivedObject, int perceivedObjectIndex, int firstIndex)
        {
            // Scratch buffer on the stack, sized to the child's length, so each copy allocates no
            // heap memory.
            Span<float> observations = stackalloc float[reusedObjectSensor.Length];
            reusedObjectSensor.GetObservations(character, perceivedObject, observations);

            for (int i = 0; i < reusedObjectSensor.Length; i++)
                numObjNumValsObservations[perceivedObjectIndex, firstIndex + i] = observations[i];
        }
    }
}
