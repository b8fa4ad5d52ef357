/*
 * Declares the configuration for the blue paint object and the reward category tied to it.
 * BluePaintInfo is a registered record describing a destructible, non-occupying medium that cannot
 * be used on the grid, that only Splash affects, and that shallow or deep water destroys; its
 * CreateObject builds a BluePaintObject. BluePaintRewards groups one destruction reward keyed to
 * the blue paint type id under the category id held in name.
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
    public record BluePaintInfo : ObjectInfo
    {

        public override TypeIds TypeId => TypeIds.BluePaint;

        public override Type Type => typeof(BluePaintObject);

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


            // Only Splash is accepted. Any Effects value without an arm here throws
            // InvalidOperationException, so a new effect needs a new arm.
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
            return new BluePaintObject();
        }
    }

    [RegisterRewards]
    public class BluePaintRewards : RewardCategory
    {
        /// <summary>
        /// Shared by CategoryId and the ObjectDestroyed reward, so both carry the same category id.
        /// </summary>
        public const string name = "BluePaintRewards";
        public static readonly ObjectDestroyedReward ObjectDestroyed =
            new ObjectDestroyedReward(name, "Destroyed", TypeIds.BluePaint);


        public override TypeIds? AssociatedObject => TypeIds.BluePaint;

        public override string CategoryId => name;

        /// <summary>
        /// A reward is supported only if it appears in this array, not merely by being declared as
        /// a static field above.
        /// </summary>
        protected override Reward[] SupportedRewards { get; } = new Reward[]
        {
            ObjectDestroyed
        };
    }
}
