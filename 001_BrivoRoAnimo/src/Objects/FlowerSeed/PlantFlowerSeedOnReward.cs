using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;

namespace BrivoRo.Animo.Objects.FlowerSeed
{
    /// <summary>
    /// Rewards planting a flower seed on a target, either anything at all or a ground target.
    /// </summary>
    public class PlantFlowerSeedOnReward : TargetedReward
    {
        public override RewardTargetTypes[] Targets { get; } = { 
            RewardTargetTypes.Anything, 
            RewardTargetTypes.GroundTargets
        };

        public PlantFlowerSeedOnReward(string categoryId, string rewardId) : base(categoryId, rewardId) { }
        
        public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter, RewardTarget target)
        {
            // Check if the intent that was executed was a PlantIntent and that we are planting a FlowerSeed
            if (!(intentCausedByCharacter is PlantIntent plantIntent))
                return false;
            // Only flower seeds count. Planting any other held object gives no reward here.
            if (!(plantIntent.Source.TypeId == TypeIds.FlowerSeed))
                return false;
        
            // Make sure the source intent succeeded
            if (!plantIntent.DidSucceed) 
                return false;
        
            // PlantPosition.Value is read only after DidSucceed is true. The full 3D position is
            // checked, while the beside reward uses only XZ.
            return CheckTarget(plantIntent.Grid, plantIntent.PlantPosition.Value, target);
        }
    }
}
