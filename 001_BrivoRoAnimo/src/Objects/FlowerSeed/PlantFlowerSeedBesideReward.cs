/*
 * Rewards a character whose PlantIntent successfully planted a flower seed next to something
 * matching the target. The target can be anything, an object type or characters, and the planting
 * character is never its own target.
 */
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Rewards;

namespace BrivoRo.Animo.Objects.FlowerSeed
{
    public class PlantFlowerSeedBesideReward : TargetedReward
    {
        public override bool CanUserTargetSelf => false;

        public override RewardTargetTypes[] Targets { get; } = { 
            RewardTargetTypes.Anything, 
            RewardTargetTypes.ObjectType,
            RewardTargetTypes.Characters,
        };
        
        public PlantFlowerSeedBesideReward(string categoryId, string rewardId) : base(categoryId, rewardId) { }
        
        public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter, RewardTarget target)
        {
            // Check if the intent that was executed was a PlantIntent and that we are planting a FlowerSeed
            if (!(intentCausedByCharacter is PlantIntent plantIntent))
                return false;
            // Intents that plant other seed types are rejected here, before any position check.
            if (plantIntent.Source.TypeId != TypeIds.FlowerSeed)
                return false;
        
            // Make sure the source intent succeeded
            if (!plantIntent.DidSucceed) 
                return false;
        
            // This line is reached only after the success check. Only the XZ part of the plant
            // position is passed, so height plays no part in deciding what counts as beside.
            return CheckBesideTarget(plantIntent.Grid, plantIntent.PlantPosition.Value.XZ, target);
        }
    }
}
