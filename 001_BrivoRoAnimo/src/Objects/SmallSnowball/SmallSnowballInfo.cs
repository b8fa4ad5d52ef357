/*
 * Static settings for the small snowball, marked with Register, that tie its type id to
 * SmallSnowballObject. It takes up no cell, cannot be used on the grid, and can be destroyed. It
 * burns for up to 6, is lost in both deep and shallow water, and has a use priority of 3.
 */
using System;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Config;

namespace BrivoRo.Animo.Objects.SmallSnowball
{
    [Register]
    public record SmallSnowballInfo : ObjectInfo
    {
        public override TypeIds TypeId => TypeIds.SmallSnowball;
        public override Type Type => typeof(SmallSnowballObject);
        public override TypeIds[] CreatesObjects => null;
        public override TypeIds[] TransformsInto => null;
        public override ObjectGroup ObjectGroup => ObjectGroup.Regular;
        public override bool IsOccupier => false;
        public override bool IsUsableOnGrid => false;
        public override bool IsDestructible => true;
        public override int MaximumBurnAmount => 6;
        public override bool IsDestroyedInDeepWater => true;
        public override bool IsDestroyedInShallowWater => true;
        public override float UsePriority => 3;

        /// <summary>
        /// Unlike the shovel, Splash is accepted here; SmallSnowballObject handles it by destroying
        /// itself. Feed, HitByProjectile, Bounced and Ricocheted are refused, and any unlisted
        /// value throws.
        /// </summary>
        public override bool CanReceiveEffect(Effects effect)
        {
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
            return new SmallSnowballObject();
        }
    }
}
