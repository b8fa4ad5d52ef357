/*
 * Registered configuration record for the torch grid object. It builds TorchObject instances and
 * creates or transforms into nothing. It occupies its cell, is destructible, and has a burn limit
 * of int.MaxValue. It is destroyed in deep water but not in shallow water.
 */
using System;
using BrivoRo.Animo.Constants;

namespace BrivoRo.Animo.Objects.Torch
{
    [Config.Register]
    public record TorchInfo : ObjectInfo
    {
        /// <inheritdoc />
        public override TypeIds TypeId => TypeIds.Torch;

        /// <inheritdoc />
        public override Type Type => typeof(TorchObject);

        /// <inheritdoc />
        public override TypeIds[] CreatesObjects => null;

        /// <inheritdoc />
        public override TypeIds[] TransformsInto => null;

        /// <inheritdoc />
        public override ObjectGroup ObjectGroup => ObjectGroup.Regular;

        /// <inheritdoc />
        public override bool IsOccupier => true;

        /// <inheritdoc />
        public override bool IsUsableOnGrid => false;

        /// <inheritdoc />
        public override bool IsDestructible => true;

        /// <inheritdoc />
        public override int MaximumBurnAmount => int.MaxValue;

        /// <inheritdoc />
        public override bool IsDestroyedInDeepWater => true;

        /// <inheritdoc />
        public override bool IsDestroyedInShallowWater => false;

        /// <inheritdoc />
        public override float UsePriority => 3.0f;

        /// <inheritdoc />
        public override bool CanReceiveEffect(Effects effect)
        {
            // Each known effect maps to a fixed answer: the torch takes slash, burn, push,
            // projectile hits and smacks, but not splash, feed, bounce or ricochet. Any Effects
            // value without a case here throws, so a new member of Effects needs a case in this
            // switch and in every other info record's switch.
            return effect switch
            {
                Effects.Splash => false,
                Effects.Slash => true,
                Effects.Burn => true,
                Effects.Push => true,
                Effects.Feed => false,
                Effects.HitByProjectile => true,
                Effects.Bounced => false,
                Effects.Ricocheted => false,
                Effects.Smack => true,
                _ => ThrowHelper.ThrowInvalidOperationException<bool>()
            };
        }

        /// <inheritdoc />
        public override GridObject CreateObject()
        {
            // Each call returns a new TorchObject instance.
            return new TorchObject();
        }
    }
}
