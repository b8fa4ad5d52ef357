using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;

namespace BrivoRo.Animo.Objects.Flamethrower
{
    /// <summary>
    /// Rewards a successful spray when any sprayed object matches the target, or a Nothing target
    /// when the cell held nothing. The sprayer never counts as its own target.
    /// </summary>
    public class SprayFireOnReward : TargetedReward
    {
        public override bool CanUserTargetSelf => false;
        public override RewardTargetTypes[] Targets { get; } = {
            RewardTargetTypes.Anything, 
            RewardTargetTypes.ObjectType,
            RewardTargetTypes.Characters,
            RewardTargetTypes.Nothing
        };

        public SprayFireOnReward(string categoryId, string rewardId) : base(categoryId, rewardId) { }
        
        public override bool EvaluateOnIntentExecute(CharacterObject characterObject, Intent intentCausedByCharacter, RewardTarget target)
        {
            if (!(intentCausedByCharacter is SprayFireIntent sprayFireIntent && sprayFireIntent.DidSucceed))
                return false;

            // One matching object is enough, and the loop stops at the first one.
            foreach (var sprayedObject in sprayFireIntent.SprayedObjects)
            {
                if (CheckTarget(sprayedObject, target))
                {
                    return true;
                }
            }

            return target.Type == RewardTargetTypes.Nothing && sprayFireIntent.SprayedObjects.Count == 0;
        }
    }
}
