/*
 * Declares the destructible prop's fixed traits. It is a DestructiblePropObject in the Regular
 * group that occupies its cell, cannot be used on the grid and can be destroyed. It has a maximum
 * burn amount of 30 and is destroyed by deep water but not by shallow water.
 */
using System;
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;

namespace BrivoRo.Animo.Objects.DestructibleProp
{
    [Register]
    public record DestructiblePropInfo : ObjectInfo
    {
        // --------------------------------------------------
        // PROPERTIES
        // --------------------------------------------------
        
        public override TypeIds TypeId => TypeIds.DestructibleProp;
        
        public override Type Type => typeof(DestructiblePropObject);
        
        public override TypeIds[] CreatesObjects => null;
        
        public override TypeIds[] TransformsInto => null;
        
        public override ObjectGroup ObjectGroup => ObjectGroup.Regular;

        public override bool IsOccupier => true;

        public override bool IsUsableOnGrid => false;

        public override bool IsDestructible => true;

        public override int MaximumBurnAmount => 30;

        /// <summary>
        /// Deep water removes the prop while shallow water leaves it standing, unlike the character
        /// and crystal, which survive both.
        /// </summary>
        public override bool IsDestroyedInDeepWater => true;

        public override bool IsDestroyedInShallowWater => false;

        public override float UsePriority => 3.0f;

        // --------------------------------------------------
        // FUNCTIONS
        // --------------------------------------------------

        public override bool CanReceiveEffect(Effects effect)
        {
            // Slash, Burn, Push and Smack reach the prop, while projectiles, splashes, feeding,
            // bouncing and ricochets do not. An unlisted Effects value throws.
            return effect switch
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
                _ => throw new InvalidOperationException(),
            };
        }

        public override GridObject CreateObject() => new DestructiblePropObject();
    }
}
