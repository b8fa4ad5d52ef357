/*
 * Describes the flower type to the object registry: the FlowerObject class built for it, the seed
 * it can create, the wilted flower it can become, and its fixed grid, burn and water settings. The
 * registry reads these overrides as plain values. CanReceiveEffect answers, effect by effect,
 * whether a flower reacts, and CreateObject builds a fresh FlowerObject with its default state.
 */
using System;
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;

namespace BrivoRo.Animo.Objects.Flower
{
    [Register]
    public record FlowerInfo : ObjectInfo
    {
        #region Private methods

        /// <summary>
        /// These arrays are stored in fields, so CreatesObjects and TransformsInto return the same
        /// instance on every read.
        /// </summary>
        private readonly TypeIds[] createsObjects = { TypeIds.FlowerSeed };
        private readonly TypeIds[] transformsInto = { TypeIds.WiltedFlower };

        #endregion

        #region ObjectInfo overrides
        
        public override TypeIds TypeId => TypeIds.Flower; 
        public override Type Type => typeof(FlowerObject);
        public override TypeIds[] CreatesObjects => createsObjects;
        public override TypeIds[] TransformsInto => transformsInto;
        public override ObjectGroup ObjectGroup => ObjectGroup.Regular;
        public override bool IsOccupier => false;
        public override bool IsUsableOnGrid => false;
        public override bool IsDestructible => true;
        public override int MaximumBurnAmount => 6;
        public override bool IsDestroyedInDeepWater => true;
        public override bool IsDestroyedInShallowWater => false;
        public override float UsePriority => 3;
        
        /// <summary>
        /// Feed, Bounced and Ricocheted are refused and the other listed effects are accepted.
        /// </summary>
        public override bool CanReceiveEffect(Effects effect)
        {
            switch (effect)
            {
                case Effects.Slash:
                    return true;
                case Effects.Burn:
                    return true;
                case Effects.Push:
                    return true;
                case Effects.Splash:
                    return true;
                case Effects.Feed:
                    return false;
                case Effects.HitByProjectile:
                    return true;
                case Effects.Bounced:
                    return false;
                case Effects.Ricocheted:
                    return false;
                case Effects.Smack:
                    return true;
            }

            // Any Effects value without a case lands here, so a new enum member needs a case or
            // this throws InvalidOperationException.
            throw new InvalidOperationException();
        }

        public override GridObject CreateObject() => new FlowerObject();

        #endregion
    }
}
