/*
 * Rewards any successful push of a large snowball, wherever it goes.
 */
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Rewards;

namespace BrivoRo.Animo.Objects.LargeSnowball
{
    public class PushLargeSnowballReward : Reward
    {
        #region Constructors

        public PushLargeSnowballReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
        }

        #endregion

        #region Reward overrides

        /// <summary>
        /// True only for a PushIntent with a Push result whose Source is a large snowball; a null
        /// Source fails the type check.
        /// </summary>
        public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter,
            RewardTarget? target)
        {
            // Must be a push intent
            return intentCausedByCharacter is Intents.PushIntent pushIntent &&
                   pushIntent.Result == Intents.PushIntent.Results.Push &&
                   intentCausedByCharacter.Source?.TypeId == TypeIds.LargeSnowball;
        }

        #endregion
    }
}
