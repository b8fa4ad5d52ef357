/*
 * Grants the reward whenever the executed intent is a TransformObjectIntent whose source is a
 * FlowerSproutObject. The target argument, which may be null, is never consulted.
 */
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Rewards;

namespace BrivoRo.Animo.Objects.FlowerSprout
{
    public class MakeFlowerSproutGrowReward : Reward
    {
        public MakeFlowerSproutGrowReward(string categoryId, string rewardId) : base(categoryId, rewardId) { }
        
        public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter, RewardTarget? target)
        {
            return intentCausedByCharacter is TransformObjectIntent && intentCausedByCharacter.Source is FlowerSproutObject;
        }
    }
}
