/*
 * Rewards a SmackIntent that executed without recording any smacked object, for example because
 * the front cell was empty or held only objects at the wrong height.
 */
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Rewards;

namespace BrivoRo.Animo.Objects.Bat
{
    public class SmackMissReward : Reward
    {
        public SmackMissReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
        }

        public override bool EvaluateOnIntentExecute(CharacterObject character, Intents.Intent intentCausedByCharacter, RewardTarget? target)
        {
            return intentCausedByCharacter is SmackIntent smackIntent && !smackIntent.DidSucceed;
        }
    }
}
