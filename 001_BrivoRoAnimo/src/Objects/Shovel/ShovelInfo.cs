/*
 * Static settings for the shovel, marked with Register, that tie the Shovel type id to
 * ShovelObject. The shovel takes up no cell, cannot be used on the grid, and can be destroyed. It
 * burns for up to 30, is lost in deep water but survives shallow water, and has a use priority of
 * 3. The settings also decide which effects it accepts.
 */
using System;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Config;

namespace BrivoRo.Animo.Objects.Shovel
{
    [Register]
    public record ShovelInfo : ObjectInfo
    {
        public override TypeIds TypeId => TypeIds.Shovel;
        public override Type Type => typeof(ShovelObject);
        public override TypeIds[] CreatesObjects => null;
        public override TypeIds[] TransformsInto => null;
        public override ObjectGroup ObjectGroup => ObjectGroup.Regular;
        public override bool IsOccupier => false;
        public override bool IsUsableOnGrid => false;
        public override bool IsDestructible => true;
        public override int MaximumBurnAmount => 30;
        public override bool IsDestroyedInDeepWater => true;
        public override bool IsDestroyedInShallowWater => false;
        public override float UsePriority => 3;

        public override bool CanReceiveEffect(Effects effect)
        {
            // Splash, Feed, HitByProjectile, Bounced and Ricocheted are refused, and the other
            // listed effects are accepted. Any Effects value not named here throws, so a new
            // effect must get its own case.
            return effect switch
            {
                Effects.Splash => false,
                Effects.Slash => true,
                Effects.Burn => true, 
                Effects.Push => true,
                Effects.Feed => false,
                Effects.HitByProjectile => false,
                Effects.Bounced => false,
                Effects.Ricocheted => false,
                Effects.Smack => true,
                _ => throw new InvalidOperationException()
            };
        }

        /// <summary>
        /// Each call builds a new ShovelObject instead of returning a shared one.
        /// </summary>
        public override GridObject CreateObject()
        {
            return new ShovelObject();
        }
    }
}
