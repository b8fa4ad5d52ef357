/*
 * Registers the invalid-cell type as an occupier that IsPerceivable marks as not perceivable,
 * cannot be destroyed, cannot burn and reacts to no listed effect. CreateObject builds an
 * InvalidCellObject, and the other overrides are fixed values read by the registry.
 */
using System;
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Numerics;

namespace BrivoRo.Animo.Objects.InvalidCell
{
    [Register]
    public record InvalidCellInfo : ObjectInfo
    {
        #region ObjectInfo overrides

        public override TypeIds TypeId => TypeIds.InvalidCell; 
        public override Type Type => typeof(InvalidCellObject);
        /// <summary>
        /// Null rather than empty arrays, so code reading CreatesObjects or TransformsInto for this
        /// type has to handle null.
        /// </summary>
        public override TypeIds[] CreatesObjects => null;
        public override TypeIds[] TransformsInto => null;
        public override ObjectGroup ObjectGroup => ObjectGroup.Regular;
        public override bool IsPerceivable => false;
        /// <summary>
        /// It fills its cell as an occupier even though IsPerceivable is false.
        /// </summary>
        public override bool IsOccupier => true;
        public override bool IsUsableOnGrid => false;
        public override bool IsDestructible => false;
        public override int MaximumBurnAmount => 0;
        public override bool IsDestroyedInDeepWater => true;
        public override bool IsDestroyedInShallowWater => false;
        public override float UsePriority => 3;

        /// <summary>
        /// Every listed effect returns false.
        /// </summary>
        public override bool CanReceiveEffect(Effects effect)
        {
            switch (effect)
            {
                case Effects.Slash:
                    return false;
                case Effects.Burn:
                    return false;
                case Effects.Push:
                    return false;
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
                    return false;
            }

            // An Effects value with no case still throws InvalidOperationException instead of
            // returning false.
            throw new InvalidOperationException();
        }

        public override GridObject CreateObject() => new InvalidCellObject();

        #endregion
    }
}
