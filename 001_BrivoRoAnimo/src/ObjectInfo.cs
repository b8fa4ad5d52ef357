/*
 * Describes one kind of grid object through abstract properties that each concrete record fills
 * in: its type id, the object group, which types it creates or transforms into, and flags for
 * destruction, burning, use and occupancy. CanOverlap and GetAccessSet also look up other types'
 * metadata through ObjectRegistry.GetInfo. CreateObject builds an instance of the described kind.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Tools;

#pragma warning disable 660,661

namespace BrivoRo.Animo
{
    /// <summary>
    /// This record contains all the metadata for a specific object type.
    /// </summary>
    public abstract record ObjectInfo
    {
        public abstract TypeIds TypeId { get; }

        public abstract Type Type { get; }

        public virtual string LabelName => TypeId.ToString();

        public abstract TypeIds[] CreatesObjects { get; }

        public abstract TypeIds[] TransformsInto { get; }

        public abstract ObjectGroup ObjectGroup { get; }

        /// <summary>
        /// These defaults come from the runtime Type: an Actor or any subclass can step on objects,
        /// and a HoldableObject or any subclass is grabbable.
        /// </summary>
        public virtual bool CanStepOnObjects => typeof(Actor).IsAssignableFrom(Type);
        public virtual bool IsGrabbable => typeof(HoldableObject).IsAssignableFrom(Type);
        public virtual bool IsPerceivable => true;
        public abstract bool IsOccupier { get; }

        public virtual bool CanOverlap(TypeIds b)
        {
            // The checks run in order, so two objects of the same type never overlap, even two
            // objects in the Mediums group. An actor type against a non-occupier returns true from
            // either side, so the answer does not depend on which info it is called on unless an
            // override changes that.
            var a = TypeId;
            // Can't overlap with something of the same type
            if (a == b) return false;

            var aInfo = this;
            var bInfo = ObjectRegistry.GetInfo(b);

            // Water and steam objects overlap with everything
            if (aInfo.ObjectGroup == ObjectGroup.Mediums || bInfo.ObjectGroup == ObjectGroup.Mediums) return true;

            // An actor and an object can overlap if the actor is not on the object
            if (aInfo.CanStepOnObjects && !bInfo.IsOccupier) return true;
            if (bInfo.CanStepOnObjects && !aInfo.IsOccupier) return true;

            // All other combinations are not allowed to overlap
            return false;
        }

        public abstract bool IsUsableOnGrid { get; }

        /// <summary>
        /// A null array is treated as empty, so these return false instead of throwing.
        /// </summary>
        public bool DoesTransformInto(TypeIds typeIds) => TransformsInto != null && Array.IndexOf(TransformsInto, typeIds) >= 0;
        public bool DoesCreate(TypeIds typeIds) => CreatesObjects != null && Array.IndexOf(CreatesObjects, typeIds) >= 0;

        public abstract bool IsDestructible { get; }

        public abstract int MaximumBurnAmount { get; }

        public abstract bool IsDestroyedInDeepWater { get; }

        public abstract bool IsDestroyedInShallowWater { get; }

        public abstract float UsePriority { get; }

        public abstract bool CanReceiveEffect(Effects effect);

        /// <summary>
        /// Does a breadth-first walk over everything reachable through CreatesObjects and
        /// TransformsInto and adds it to the caller's set. set.Add doubles as the visited check, so
        /// cycles end: if A creates B and B transforms into A, the result is {A, B}. Types already
        /// in the set before the call, other than this one, are not expanded.
        /// </summary>
        public void GetAccessSet(HashSet<TypeIds> set)
        {
            using var _ = PooledList<TypeIds>.Acquire(out var queue);
            queue.Add(TypeId);
            set.Add(TypeId);

            while (queue.Count > 0)
            {
                var type = queue[0];
                // Taking from the front makes the list act as a FIFO queue.
                queue.RemoveAt(0);

                var createsObjects = ObjectRegistry.GetInfo(type).CreatesObjects;
                if (createsObjects != null)
                {
                    foreach (var typeId in createsObjects)
                        if (set.Add(typeId))
                            queue.Add(typeId);
                }

                var transformsInto = ObjectRegistry.GetInfo(type).TransformsInto;
                if (transformsInto != null)
                {
                    foreach (var typeId in transformsInto)
                        if (set.Add(typeId))
                            queue.Add(typeId);
                }
            }
        }

        public abstract GridObject CreateObject();

        /// <summary>
        /// Returns null by default, meaning no resolvers are registered.
        /// </summary>
        public virtual List<(float priority, IntentConflictResolver resolver)> RegisterConflictResolvers() => null;
    }
}
