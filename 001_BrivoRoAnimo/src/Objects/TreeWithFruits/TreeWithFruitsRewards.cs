/*
 * Reward category tied to the fruiting tree, with a reward for shaking it and one for destroying
 * it.
 */
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;
using Outcomes = BrivoRo.Animo.Rewards.ObjectDestroyedReward;

namespace BrivoRo.Animo.Objects.TreeWithFruits
{
    [Config.RegisterRewards()]
    public class TreeWithFruitsRewards : RewardCategory
    {
        public const string name = nameof(TreeWithFruitsRewards);

        public static readonly ShakeTreeWithFruitsReward ShakeTreeWithFruits = new ShakeTreeWithFruitsReward(name, nameof(ShakeTreeWithFruits));

        /// <summary>
        /// Unlike the fruit and sprout categories, this destroy reward takes its id from nameof, so
        /// the id is simply Destroy.
        /// </summary>
        public static readonly Outcomes Destroy = new Outcomes(name, nameof(Destroy), TypeIds.TreeWithFruits);
        
        public override TypeIds? AssociatedObject => TypeIds.TreeWithFruits;
        
        public override string CategoryId => name;

        protected override Reward[] SupportedRewards { get; } = { ShakeTreeWithFruits, Destroy };
    }

    public class ShakeTreeWithFruitsReward : Reward
    {
        public ShakeTreeWithFruitsReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {}

        /// <summary>
        /// Both checks must hold: the intent is a shake and its source is a fruiting tree. The
        /// target argument is not read.
        /// </summary>
        public override bool EvaluateOnIntentExecute(CharacterObject character, Intents.Intent intentCausedByCharacter, RewardTarget? target)
        {
            if (intentCausedByCharacter is not ShakeTreeWithFruitsIntent)
            {
                return false;
            }

            if (intentCausedByCharacter.Source is not TreeWithFruitsObject)
            {
                return false;
            }

            return true;
        }
    }
}
