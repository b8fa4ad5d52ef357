/*
 * Registered configuration record for tree fruit. It builds TreeFruitObject instances and can
 * transform only into a tree sprout. It does not occupy its cell, has a burn limit of 6, and is
 * destroyed in neither deep nor shallow water.
 */
using System;
using BrivoRo.Animo.Constants;

namespace BrivoRo.Animo.Objects.TreeFruit
{
    [Config.Register]
    public record TreeFruitInfo : ObjectInfo
    {
        /// <inheritdoc />
        public override TypeIds TypeId => TypeIds.TreeFruit;

        /// <inheritdoc />
        public override Type Type => typeof(TreeFruitObject);

        /// <inheritdoc />
        public override TypeIds[] CreatesObjects => null;

        /// <inheritdoc />
        public override TypeIds[] TransformsInto { get; } = new[] { TypeIds.TreeSprout };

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
        public override bool IsDestroyedInDeepWater => false;

        /// <inheritdoc />
        public override bool IsDestroyedInShallowWater => false;

        /// <inheritdoc />
        public override float UsePriority => 3.0f;

        /// <inheritdoc />
        public override bool CanReceiveEffect(Effects effect)
        {
            // Fruit takes slash, burn, push and smack but ignores projectile hits, unlike the
            // torch. Feed must stay false: TreeFruitObject feeds any object in front whose info
            // accepts Feed, so true here would let fruit be fed to other fruit. Unlisted effects
            // throw.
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
                _ => ThrowHelper.ThrowInvalidOperationException<bool>()
            };
        }

        /// <inheritdoc />
        public override GridObject CreateObject()
        {
            // Each call returns a new TreeFruitObject instance.
            return new TreeFruitObject();
        }
    }
}
