/*
 * Grants the kick reward when the intent the character caused is a KickBallIntent whose DidSucceed
 * is true. Failed kicks and all other intent types give false.
 */
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Rewards;

namespace BrivoRo.Animo.Objects.Ball
{
    public class BallKickReward : Reward
    {
        public BallKickReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
        }

        public override bool EvaluateOnIntentExecute(CharacterObject character, Intents.Intent intentCausedByCharacter, RewardTarget? target)
        {
            return intentCausedByCharacter is KickBallIntent kickBallIntent && kickBallIntent.DidSucceed;
        }
    }
}
