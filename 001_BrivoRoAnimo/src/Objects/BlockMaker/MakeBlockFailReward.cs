/*
 * Rewards a MakeBlockIntent that produced no new floor: the front cell was out of range, too high
 * or held an obstacle, or the grid refused the block.
 */
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Rewards;

namespace BrivoRo.Animo.Objects.BlockMaker
{
    public class MakeBlockFailReward : Reward
    {
        public MakeBlockFailReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
        }

        public override bool EvaluateOnIntentExecute(CharacterObject character, Intents.Intent intentCausedByCharacter, RewardTarget? target)
        {
            return intentCausedByCharacter is MakeBlockIntent makeBlockIntent && !makeBlockIntent.DidSucceed;
        }
    }
}
