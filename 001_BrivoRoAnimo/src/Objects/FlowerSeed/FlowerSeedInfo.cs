/*
 * Configuration for the flower seed object type. It maps the type id to FlowerSeedObject and lists
 * FlowerSprout as its only transform target. The seed is not an occupier, can be destroyed, has a
 * burn amount of 3 and survives both shallow and deep water.
 */
using System;
using System.Diagnostics;
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;

namespace BrivoRo.Animo.Objects.FlowerSeed
{
    [Register]
    public record FlowerSeedInfo : ObjectInfo
    {
        /// <summary>
        /// The array is kept in a field so TransformsInto returns one shared instance without
        /// allocating.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TypeIds[] _transformsInto = { TypeIds.FlowerSprout };

        public override TypeIds TypeId => TypeIds.FlowerSeed;
        public override Type Type => typeof(FlowerSeedObject);
        public override TypeIds[] CreatesObjects => null;
        public override TypeIds[] TransformsInto => _transformsInto;
        public override ObjectGroup ObjectGroup => ObjectGroup.Regular;

        public override bool IsOccupier => false;
        public override bool IsUsableOnGrid => false;
        public override bool IsDestructible => true;
        public override int MaximumBurnAmount => 3;
        public override bool IsDestroyedInDeepWater => false;
        public override bool IsDestroyedInShallowWater => false;
        public override float UsePriority => 3;
        
        /// <summary>
        /// Slash, Burn, Push and Smack are accepted. Splash, Feed, HitByProjectile, Bounced and
        /// Ricocheted are refused.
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
                    return false;
                case Effects.Feed:
                    return false;
                case Effects.HitByProjectile:
                    return false;
                case Effects.Bounced:
                    return false;
                case Effects.Ricocheted:
                    return false;
                case Effects.Smack:
                    return true;
                default:
                    // An Effects value with no case here throws, so each new member of Effects
                    // needs a case in this switch.
                    throw new InvalidOperationException();
            }
        }

        public override GridObject CreateObject()
        {
            return new FlowerSeedObject();
        }
    }
}
