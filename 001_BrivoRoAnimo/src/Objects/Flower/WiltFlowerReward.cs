/*
 * Rewards the character credited with an intent that turns a flower into a wilted flower.
 */
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Rewards;

namespace BrivoRo.Animo.Objects.Flower
{
    public class WiltFlowerReward : Reward
    {
        public WiltFlowerReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
        }

        #region Reward overrides

        /// <summary>
        /// Both checks matter: a transform from a non-flower source, or a flower becoming any other
        /// type, earns nothing. Success of the intent is not checked.
        /// </summary>
        public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter,
            RewardTarget? target)
        {
            // Must have a flower transform into a wilted flower
            return intentCausedByCharacter is TransformObjectIntent transformIntent &&
                   intentCausedByCharacter.Source is FlowerObject && transformIntent.TargetType == TypeIds.WiltedFlower;
        }

        #endregion
    }
}
