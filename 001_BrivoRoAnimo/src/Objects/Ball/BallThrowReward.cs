/*
 * Grants the throw reward when the intent the character caused is a ThrowBallIntent whose
 * DidSucceed is true. Failed throws and all other intent types give false.
 */
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Rewards;

namespace BrivoRo.Animo.Objects.Ball
{
    public class BallThrowReward : Reward
    {
        public BallThrowReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
        }

        public override bool EvaluateOnIntentExecute(CharacterObject character, Intents.Intent intentCausedByCharacter, RewardTarget? target)
        {
            return intentCausedByCharacter is ThrowBallIntent throwBallIntent && throwBallIntent.DidSucceed;
        }
    }
}
