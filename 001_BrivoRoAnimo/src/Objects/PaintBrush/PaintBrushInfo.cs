/*
 * Declares the configuration and the reward category for the blue paint brush. BluePaintBrushInfo
 * describes a regular destructible object that cannot be used on the grid and creates blue paint.
 * It burns up to 6, is destroyed in deep water but not shallow water, and accepts Slash, Burn,
 * Push and Smack. BluePaintBrushRewards defines six rewards: painting on a cell, under an object,
 * at a height and beside something, a failed paint, and the brush being destroyed. All six are
 * listed as supported.
 */
using System;
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Paint;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;

namespace BrivoRo.Animo.Objects.PaintBrush
{
    [Register]
    public record BluePaintBrushInfo : ObjectInfo
    {

        public override TypeIds TypeId => TypeIds.BluePaintBrush;

        public override Type Type => typeof(BluePaintBrushObject);

        /// <summary>
        /// Matches the paint type that BluePaintBrushObject returns from GetPaintTypeId. Because
        /// the getter is expression-bodied, each read allocates a new array.
        /// </summary>
        public override TypeIds[]? CreatesObjects => new TypeIds[] { TypeIds.BluePaint };

        public override TypeIds[]? TransformsInto => null;

        public override ObjectGroup ObjectGroup => ObjectGroup.Regular;

        public override bool IsOccupier => false;

        public override bool IsUsableOnGrid => false;

        public override bool IsDestructible => true;

        public override int MaximumBurnAmount => 6;

        public override bool IsDestroyedInDeepWater => true;

        /// <summary>
        /// Unlike the paint pots, the brush survives shallow water and is removed only in deep
        /// water.
        /// </summary>
        public override bool IsDestroyedInShallowWater => false;

        public override float UsePriority => 3f;

        public override bool CanReceiveEffect(Effects effect)
        {


            // Four effects are accepted: Slash, Burn, Push and Smack. Splash is refused, so the
            // splash that destroys paint objects does not apply to the brush. Any Effects value
            // without an arm throws InvalidOperationException.
            return effect switch
            {
                Effects.Splash => false,
                Effects.Slash => true,
                Effects.Burn => true,
                Effects.Push => true,
                Effects.Feed => false,
                Effects.HitByProjectile => false,
                Effects.Bounced => false,
                Effects.Ricocheted => false,
                Effects.Smack => true,
                _ => throw new InvalidOperationException(),
            };
        }
        public override GridObject CreateObject()
        {
            return new BluePaintBrushObject();
        }
    }

    [RegisterRewards]
    public class BluePaintBrushRewards : RewardCategory
    {
        public const string name = "BluePaintBrushRewards";
        /// <summary>
        /// The four paint rewards below pass the brush's own type id, BluePaintBrush, rather than
        /// the paint's type id.
        /// </summary>
        public static readonly PaintOnCellReward PaintBlueOnCell =
            new PaintOnCellReward(name, "PaintOnCell", TypeIds.BluePaintBrush);


        public static readonly PaintUnderObjectReward PaintBlueUnderObject =
            new PaintUnderObjectReward(name, "PaintUnder", TypeIds.BluePaintBrush);


        public static readonly PaintAtHeightReward PaintBlueAtHeight =
            new PaintAtHeightReward(name, "PaintAtHeight", TypeIds.BluePaintBrush);


        public static readonly PaintBesideReward PaintBlueBeside =
            new PaintBesideReward(name, "PaintBeside", TypeIds.BluePaintBrush);

        /// <summary>
        /// This is the only reward here built without a type id.
        /// </summary>
        public static readonly PaintFailReward PaintFail =
            new PaintFailReward(name, "PaintFail");

        public static readonly ObjectDestroyedReward ObjectDestroyed =
            new ObjectDestroyedReward(name, "Destroyed", TypeIds.BluePaintBrush);


        public override TypeIds? AssociatedObject => TypeIds.BluePaintBrush;

        public override string CategoryId => name;

        /// <summary>
        /// Six rewards are supported; a reward field left out of this array is not.
        /// </summary>
        protected override Reward[] SupportedRewards { get; } = new Reward[]
        {
            PaintBlueOnCell,
            PaintBlueUnderObject,
            PaintBlueAtHeight,
            PaintBlueBeside,
            PaintFail,
            ObjectDestroyed
        };
    }
}
