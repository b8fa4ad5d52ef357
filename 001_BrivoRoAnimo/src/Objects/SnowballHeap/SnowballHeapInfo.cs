/*
 * Static settings for the snowball heap, marked with Register, that tie its type id to
 * SnowballHeapObject. It occupies its cell, is used directly on the grid, and is listed as
 * creating small snowballs. It can be destroyed, burns for up to 6, and is lost in both deep and
 * shallow water.
 */
using System;
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Objects.SmallSnowball;

namespace BrivoRo.Animo.Objects.SnowballHeap
{
    [Register]
    public record SnowballHeapInfo : ObjectInfo
    {
        public override TypeIds TypeId => TypeIds.SnowballHeap;
        public override Type Type => typeof(SnowballHeapObject);
        /// <summary>
        /// Returns the same private array on each call; its single entry states that a heap
        /// produces SmallSnowball objects, matching what GrabSnowballIntent creates.
        /// </summary>
        public override TypeIds[] CreatesObjects => _createsObjects;
        public override TypeIds[] TransformsInto => null;
        public override ObjectGroup ObjectGroup => ObjectGroup.Regular;
        public override bool IsOccupier => true;
        public override bool IsUsableOnGrid => true;
        public override bool IsDestructible => true;
        public override int MaximumBurnAmount => 6;
        public override bool IsDestroyedInDeepWater => true;
        public override bool IsDestroyedInShallowWater => true;
        public override float UsePriority => 3;

        public override bool CanReceiveEffect(Effects effect)
        {
            // Splash is accepted, and SnowballHeapObject answers it by destroying the heap. Feed,
            // HitByProjectile, Bounced and Ricocheted are refused, and any unlisted value throws.
            return effect switch
            {
                Effects.Slash => true,
                Effects.Burn => true,
                Effects.Push => true,
                Effects.Splash => true,
                Effects.Feed => false,
                Effects.HitByProjectile => false,
                Effects.Bounced => false,
                Effects.Ricocheted => false,
                Effects.Smack => true,
                _ => throw new InvalidOperationException()
            };
        }

        public override GridObject CreateObject()
        {
            return new SnowballHeapObject();
        }
        
        private readonly TypeIds[] _createsObjects = { TypeIds.SmallSnowball };
    }
}
