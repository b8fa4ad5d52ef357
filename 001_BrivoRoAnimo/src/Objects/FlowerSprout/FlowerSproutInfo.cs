/*
 * Configuration for the flower sprout object type. It maps the type id to FlowerSproutObject and
 * lists Flower as its only transform target. The sprout is not an occupier, can be destroyed and
 * has a burn amount of 6. It is lost in deep water but survives shallow water.
 */
using System;
using System.Diagnostics;
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;

namespace BrivoRo.Animo.Objects.FlowerSprout
{
    [Register]
    public record FlowerSproutInfo : ObjectInfo
    {
        /// <summary>
        /// The array is kept in a field so TransformsInto returns one shared instance on each call.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TypeIds[] _transformsInto = { TypeIds.Flower };

        public override TypeIds TypeId => TypeIds.FlowerSprout;
        public override Type Type => typeof(FlowerSproutObject);
        public override TypeIds[] CreatesObjects => null;
        public override TypeIds[] TransformsInto => _transformsInto;
        public override ObjectGroup ObjectGroup => ObjectGroup.Regular;
        public override bool IsOccupier => false;
        public override bool IsUsableOnGrid => false;
        public override bool IsDestructible => true;
        public override int MaximumBurnAmount => 6;
        public override bool IsDestroyedInDeepWater => true;
        public override bool IsDestroyedInShallowWater => false;
        public override float UsePriority => 3f;

        /// <summary>
        /// Unlike the seed, the sprout also accepts Splash and HitByProjectile. Feed, Bounced and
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
                    // Accepting Splash here lets FlowerSproutObject's Splash handling take place.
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
                default:
                    // An Effects value with no case here throws, so each new member of Effects
                    // needs a case in this switch.
                    throw new InvalidOperationException();
            }
        }

        public override GridObject CreateObject()
        {
            return new FlowerSproutObject();
        }
    }
}
