/*
 * Registered configuration record for the tree sprout. It builds TreeSproutObject instances and
 * can transform only into a tree. It does not occupy its cell, has a burn limit of 6, and is
 * destroyed in deep water but not in shallow water.
 */
using System;
using BrivoRo.Animo.Constants;

namespace BrivoRo.Animo.Objects.TreeSprout
{
    [Config.Register]
    public record TreeSproutInfo : ObjectInfo
    {
        /// <inheritdoc />
        public override TypeIds TypeId => TypeIds.TreeSprout;

        /// <inheritdoc />
        public override Type Type => typeof(TreeSproutObject);

        /// <inheritdoc />
        public override TypeIds[] CreatesObjects => null;

        /// <inheritdoc />
        public override TypeIds[] TransformsInto { get; } = new[] { TypeIds.Tree };

        /// <inheritdoc />
        public override ObjectGroup ObjectGroup => ObjectGroup.Regular;

        /// <inheritdoc />
        public override bool IsOccupier => false;

        /// <inheritdoc />
        public override bool IsUsableOnGrid => false;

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
            // Splash returns true here, unlike for fruit and fruiting trees. This matches
            // TreeSproutObject, which turns a splash into a transform into a tree. Every other
            // case matches the fruit record, and unlisted effects throw.
            return effect switch
            {
                Effects.Slash => true,
                Effects.Burn => true,
                Effects.Push => true,
                Effects.Splash => true,
                Effects.Feed => false,
                Effects.HitByProjectile => false,
                Effects.Bounced => false,
                Effects.Ricocheted => false,
                Effects.Smack => true,
                _ => ThrowHelper.ThrowInvalidOperationException<bool>()
            };
        }

        /// <inheritdoc />
        public override GridObject CreateObject()
        {
            // Each call returns a new TreeSproutObject instance.
            return new TreeSproutObject();
        }
    }
}
