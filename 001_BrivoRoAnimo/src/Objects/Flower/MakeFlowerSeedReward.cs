/*
 * Rewards a character whose intent successfully made a flower seed.
 */
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Rewards;

namespace BrivoRo.Animo.Objects.Flower
{
    public class MakeFlowerSeedReward : Reward
    {
        public MakeFlowerSeedReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
        }

        #region Reward overrides

        /// <summary>
        /// The property pattern also rejects a null intent, other intent types and failed attempts.
        /// </summary>
        public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter,
            RewardTarget? target)
        {
            // Must have a character successfully make a flower seed
            return intentCausedByCharacter is MakeFlowerSeedIntent { DidSucceed: true};
        }

        #endregion
    }
}
