/*
 * Describes the bat object type for registration. A bat creates a BatObject, does not occupy its
 * cell and cannot be used where it lies on the grid, so it is used only while held.
 */
using System;
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;

namespace BrivoRo.Animo.Objects.Bat
{
    [Register]
    public record BatInfo : ObjectInfo
    {
        public override TypeIds TypeId => TypeIds.Bat;
        public override Type Type => typeof(BatObject);
        public override TypeIds[] CreatesObjects => null;
        public override TypeIds[] TransformsInto => null;
        public override ObjectGroup ObjectGroup => ObjectGroup.Regular;
        public override bool IsOccupier => false;
        public override bool IsUsableOnGrid => false;
        public override bool IsDestructible => true;
        public override int MaximumBurnAmount => 30;
        /// <summary>
        /// A bat is destroyed in deep water but survives shallow water.
        /// </summary>
        public override bool IsDestroyedInDeepWater => true;
        public override bool IsDestroyedInShallowWater => false;
        public override float UsePriority => 3f;

        /// <summary>
        /// Unlike the ball, bounce and ricochet are refused. An Effects value with no arm here
        /// makes the switch expression throw at runtime.
        /// </summary>
        public override bool CanReceiveEffect(Effects effect) => effect switch
        {
            Effects.Slash => true,
            Effects.Burn => true,
            Effects.Push => true,
            Effects.Splash => false,
            Effects.Feed => false,
            Effects.HitByProjectile => false,
            Effects.Bounced => false,
            Effects.Ricocheted => false,
            Effects.Smack => true,
        };

        public override GridObject CreateObject() => new BatObject();
    }
}
