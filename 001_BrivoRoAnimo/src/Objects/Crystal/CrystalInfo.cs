/*
 * Declares the crystal type's fixed traits. It is a CrystalObject in the Regular group that does
 * not occupy its cell and is not usable on the grid. It is indestructible, has a maximum burn
 * amount of 0 and survives both deep and shallow water. Its UsePriority of 3 is higher than the
 * character's 1.
 */
using System;
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;

namespace BrivoRo.Animo.Objects.Crystal
{
    [Register]
    public record CrystalInfo : ObjectInfo
    {
        // --------------------------------------------------
        // PROPERTIES
        // --------------------------------------------------
        
        public override TypeIds TypeId => TypeIds.Crystal;
        
        public override Type Type => typeof(CrystalObject);
        
        public override TypeIds[] CreatesObjects => null;
        
        public override TypeIds[] TransformsInto => null;
        
        public override ObjectGroup ObjectGroup => ObjectGroup.Regular;
        
        public override bool IsOccupier => false;

        public override bool IsUsableOnGrid => false;

        public override bool IsDestructible => false;

        /// <summary>
        /// A maximum burn amount of 0 fits Burn being refused in CanReceiveEffect below.
        /// </summary>
        public override int MaximumBurnAmount => 0;

        public override bool IsDestroyedInDeepWater => false;

        public override bool IsDestroyedInShallowWater => false;
        
        public override float UsePriority => 3.0f;

        // --------------------------------------------------
        // FUNCTIONS
        // --------------------------------------------------

        public override bool CanReceiveEffect(Effects effect)
        {
            // Only Slash, Push and Smack reach a crystal, and every other listed effect is
            // refused. An unlisted Effects value throws InvalidOperationException.
            return effect switch
            {
                Effects.Splash => false,
                Effects.Slash => true,
                Effects.Burn => false,
                Effects.Push => true,
                Effects.Feed => false,
                Effects.HitByProjectile => false,
                Effects.Bounced => false,
                Effects.Ricocheted => false,
                Effects.Smack => true,
                _ => throw new InvalidOperationException()
            };
        }

        public override GridObject CreateObject() => new CrystalObject();
    }
}
