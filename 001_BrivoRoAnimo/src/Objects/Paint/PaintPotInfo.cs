/*
 * Declares the configuration for the red paint object and its reward category. RedPaintInfo is a
 * registered record for a destructible, non-occupying medium that cannot be used on the grid,
 * reacts only to Splash, and is destroyed by shallow and deep water; its CreateObject builds a
 * RedPaintObject. RedPaintRewards exposes a single destruction reward keyed to the red paint type
 * id, under the category id held in name.
 */
using System;
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;

namespace BrivoRo.Animo.Objects.Paint
{
    [Register]
    public record RedPaintInfo : ObjectInfo
    {

        public override TypeIds TypeId => TypeIds.RedPaint;

        public override Type Type => typeof(RedPaintObject);

        public override TypeIds[]? CreatesObjects => null;

        public override TypeIds[]? TransformsInto => null;

        public override ObjectGroup ObjectGroup => ObjectGroup.Mediums;

        public override bool IsOccupier => false;

        public override bool IsUsableOnGrid => false;

        public override bool IsDestructible => true;

        public override int MaximumBurnAmount => 0;

        public override bool IsDestroyedInDeepWater => true;

        public override bool IsDestroyedInShallowWater => true;

        public override float UsePriority => 4f;

        public override bool CanReceiveEffect(Effects effect)
        {


            // Splash is the only accepted effect. An Effects value with no arm here throws
            // InvalidOperationException instead of returning false.
            return effect switch
            {
                Effects.Splash => true,
                Effects.Slash => false,
                Effects.Burn => false,
                Effects.Push => false,
                Effects.Feed => false,
                Effects.HitByProjectile => false,
                Effects.Bounced => false,
                Effects.Ricocheted => false,
                Effects.Smack => false,
                _ => throw new InvalidOperationException(),
            };
        }
        public override GridObject CreateObject()
        {
            return new RedPaintObject();
        }
    }

    [RegisterRewards]
    public class RedPaintRewards : RewardCategory
    {
        /// <summary>
        /// Used both as CategoryId and as the category passed to the destruction reward, which
        /// keeps the two in step.
        /// </summary>
        public const string name = "RedPaintRewards";
        public static readonly ObjectDestroyedReward ObjectDestroyed =
            new ObjectDestroyedReward(name, "Destroyed", TypeIds.RedPaint);


        public override TypeIds? AssociatedObject => TypeIds.RedPaint;

        public override string CategoryId => name;

        /// <summary>
        /// Only rewards listed here count as supported; this category lists one.
        /// </summary>
        protected override Reward[] SupportedRewards { get; } = new Reward[]
        {
            ObjectDestroyed
        };
    }
}
