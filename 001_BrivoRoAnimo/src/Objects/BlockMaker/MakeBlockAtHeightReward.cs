/*
 * Rewards a successful block placement based on what the front cell held before the block went in:
 * its previous ground material or its previous floor height, depending on the target type.
 */
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Rewards;

namespace BrivoRo.Animo.Objects.BlockMaker
{
    public class MakeBlockAtHeightReward : TargetedReward
    {
        /// <summary>
        /// Only heights above zero are offered as height targets.
        /// </summary>
        public override bool TargetHeightsFilter(int h) => h > 0;
        
        public override RewardTargetTypes[] Targets { get; } = {
            RewardTargetTypes.Heights, RewardTargetTypes.GroundTargets
        };

        public MakeBlockAtHeightReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
        }

        public override bool EvaluateOnIntentExecute(CharacterObject character, Intents.Intent intentCausedByCharacter, RewardTarget target)
        {
            if (!(intentCausedByCharacter is MakeBlockIntent makeBlockIntent && makeBlockIntent.DidSucceed))
                return false;

            // Each target type compares one recorded value; any other target type throws
            // ArgumentOutOfRangeException.
            switch (target.Type)
            {
                case RewardTargetTypes.GroundTargets:
                    // The DidSucceed check above ensures these recorded values were written by
                    // this execution.
                    if (makeBlockIntent.PreviousGroundMaterial != target.GroundTarget)
                        return false;
                    break;
                case RewardTargetTypes.Heights:
                    if (makeBlockIntent.PreviousHeight != target.HeightTarget)
                        return false;
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
            
            return true;
        }
    }
}
