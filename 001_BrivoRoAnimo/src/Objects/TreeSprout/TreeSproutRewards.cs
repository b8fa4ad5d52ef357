/*
 * Reward category tied to the tree sprout, with a reward for making a sprout grow and one for
 * destroying it.
 */
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;
using Outcomes = BrivoRo.Animo.Rewards.ObjectDestroyedReward;

namespace BrivoRo.Animo.Objects.TreeSprout
{
    [Config.RegisterRewards]
    public class TreeSproutRewards : RewardCategory
    {
        public const string name = nameof(TreeSproutRewards);

        public static readonly MakeTreeSproutGrowReward MakeTreeSproutGrow = new MakeTreeSproutGrowReward(name, nameof(MakeTreeSproutGrow));

        /// <summary>
        /// The id string is written out rather than taken from nameof, so it reads
        /// DestroyTreeSprout while the field is named Destroy.
        /// </summary>
        public static readonly Outcomes Destroy = new Outcomes(name, "DestroyTreeSprout", TypeIds.TreeSprout);
        
        public override TypeIds? AssociatedObject => TypeIds.TreeSprout;
        
        public override string CategoryId => name;

        protected override Reward[] SupportedRewards { get; } = { MakeTreeSproutGrow, Destroy };
    }
    
    public class MakeTreeSproutGrowReward : Reward
    {
        public MakeTreeSproutGrowReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {}

        /// <summary>
        /// Passes for any TransformObjectIntent whose source is a sprout. It reads neither the
        /// transform's target type nor the target argument. Since the sprout's own transform
        /// targets Tree, this is the reward for making it grow.
        /// </summary>
        public override bool EvaluateOnIntentExecute(CharacterObject character, Intents.Intent intentCausedByCharacter, RewardTarget? target)
        {
            if (intentCausedByCharacter is not TransformObjectIntent)
            {
                return false;
            }

            if (intentCausedByCharacter.Source is not TreeSproutObject)
            {
                return false;
            }

            return true;
        }
    }
}
