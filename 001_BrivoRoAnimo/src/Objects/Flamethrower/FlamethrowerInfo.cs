/*
 * Configuration for the flamethrower object type, registered through the Register attribute. It
 * maps the type id to FlamethrowerObject and lists Fire as the only object type it creates. It
 * declares no transform target, is not an occupier and can be destroyed. It survives shallow water
 * but not deep water, and it builds new flamethrower instances on request.
 */
using System;
using System.Diagnostics;
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;

namespace BrivoRo.Animo.Objects.Flamethrower
{
    [Register]
    public record FlamethrowerInfo : ObjectInfo
    {
        /// <summary>
        /// Keeping the array in a field means CreatesObjects returns the same instance on every
        /// call instead of allocating a new array each time.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TypeIds[] _createsObjects = {
            TypeIds.Fire,
        };

        public override TypeIds TypeId => TypeIds.Flamethrower;
        public override Type Type => typeof(FlamethrowerObject);
        public override TypeIds[] CreatesObjects => _createsObjects;
        public override TypeIds[] TransformsInto => null;
        public override ObjectGroup ObjectGroup => ObjectGroup.Regular;
        public override bool IsOccupier => false;
        public override bool IsUsableOnGrid => false;
        public override bool IsDestructible => true;
        public override int MaximumBurnAmount => 0;
        public override bool IsDestroyedInDeepWater => true;
        public override bool IsDestroyedInShallowWater => false;
        public override float UsePriority => 3f;

        /// <summary>
        /// Only Slash, Push and Smack are accepted; every other listed effect is refused.
        /// </summary>
        public override bool CanReceiveEffect(Effects effect)
        {
            switch (effect)
            {
                case Effects.Splash:
                    return false;
                case Effects.Slash: 
                    return true;
                case Effects.Burn:
                    return false;
                case Effects.Push:
                    return true;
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
            return new FlamethrowerObject();
        }
    }
}
