/*
 * Registered configuration record for a tree bearing fruit. It builds TreeWithFruitsObject
 * instances, creates tree fruit, and transforms into a plain tree. It occupies its cell and,
 * unlike the other plant records, can be used on the grid.
 */
using System;
using System.Runtime.CompilerServices;
using BrivoRo.Animo.Constants;

namespace BrivoRo.Animo.Objects.TreeWithFruits
{
    [Config.Register]
    public record TreeWithFruitsInfo : ObjectInfo
    {
        /// <inheritdoc />
        public override TypeIds TypeId => TypeIds.TreeWithFruits;

        /// <inheritdoc />
        public override Type Type => typeof(TreeWithFruitsObject);

        /// <inheritdoc />
        public override TypeIds[] CreatesObjects { get; } = new[] { TypeIds.TreeFruit };

        /// <inheritdoc />
        public override TypeIds[] TransformsInto { get; } = new[] { TypeIds.Tree };

        /// <inheritdoc />
        public override ObjectGroup ObjectGroup => ObjectGroup.Regular;

        /// <inheritdoc />
        public override bool IsOccupier => true;

        /// <inheritdoc />
        public override bool IsUsableOnGrid => true;

        /// <inheritdoc />
        public override bool IsDestructible => true;

        /// <inheritdoc />
        public override int MaximumBurnAmount => 6;


        /// <inheritdoc />
        public override bool IsDestroyedInDeepWater => true;

        /// <inheritdoc />
        public override bool IsDestroyedInShallowWater => false;

        /// <inheritdoc />
        public override float UsePriority => 3.0f;

        /// <inheritdoc />
        public override bool CanReceiveEffect(Effects effect)
        {
            // The fruiting tree takes slash, burn, push, projectile hits and smacks; splash, feed,
            // bounce and ricochet are refused. Unlisted effects throw, as in the other records.
            return effect switch
            {
                Effects.Slash => true,
                Effects.Burn => true,
                Effects.Push => true,
                Effects.Splash => false,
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
            // Each call returns a new TreeWithFruitsObject instance.
            return new TreeWithFruitsObject();
        }
    }
}
