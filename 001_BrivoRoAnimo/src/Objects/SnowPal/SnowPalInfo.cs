/*
 * Registered description of the snow pal type: an occupying actor that creates small snowballs, is
 * not usable on the grid, never transforms, is destructible, has a maximum burn amount of 6 and is
 * destroyed in deep or shallow water. Its factory returns a new SnowPalObject on each call.
 */
using System;

namespace BrivoRo.Animo.Objects.SnowPal
{
    using BrivoRo.Animo.Config;
    using BrivoRo.Animo.Constants;
    using BrivoRo.Animo.Intents;
    using BrivoRo.Animo.Numerics;
    using BrivoRo.Animo.Tools;

    

    [Register]
    public record SnowPalInfo : ObjectInfo
    {
       
        /// <summary>
        /// CreatesObjects returns this same array instance on every call, so all callers share it.
        /// </summary>
        private readonly TypeIds[] createdObjects = {TypeIds.SmallSnowball};
       
        public override TypeIds TypeId => TypeIds.SnowPal;

        public override Type Type => typeof(SnowPalObject);
        public override TypeIds[] CreatesObjects => createdObjects;

        public override TypeIds[] TransformsInto => null;
        public override ObjectGroup ObjectGroup => ObjectGroup.Actors;
        public override bool IsOccupier => true;

        public override bool IsUsableOnGrid => false;
        public override bool IsDestructible => true;
        public override int MaximumBurnAmount => 6;
        public override bool IsDestroyedInDeepWater => true;
        public override bool IsDestroyedInShallowWater => true;
        public override float UsePriority => 2;
        /// <summary>
        /// Slash, burn, push, splash, projectile hits and smack are accepted; feed, bounce and
        /// ricochet are rejected, and any other effect value throws InvalidOperationException until
        /// a case is added here.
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
                default:
                    throw new InvalidOperationException();
            }
        }


        public override GridObject CreateObject()
        {
            return new SnowPalObject();
        }
    }
}
