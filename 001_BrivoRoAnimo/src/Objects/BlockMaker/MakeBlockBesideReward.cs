/*
 * Rewards a successful block placement next to a chosen target, or next to nothing. The XZ cell of
 * the new floor position is passed to CheckBesideTarget on the intent's grid.
 */
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Rewards;

namespace BrivoRo.Animo.Objects.BlockMaker
{
    public class MakeBlockBesideReward : TargetedReward
    {
        public override bool CanUserTargetSelf => false;
        
        public override RewardTargetTypes[] Targets { get; } = {
            RewardTargetTypes.Anything, RewardTargetTypes.Characters, RewardTargetTypes.ObjectType, RewardTargetTypes.Nothing
        };

        public MakeBlockBesideReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
        }
        
        public override bool EvaluateOnIntentExecute(CharacterObject character, Intents.Intent intentCausedByCharacter, RewardTarget target)
        {
            // DidSucceed already implies NewFloorPosition has a value; testing HasValue as well
            // guards the Value read below.
            if (!(intentCausedByCharacter is MakeBlockIntent makeBlockIntent && makeBlockIntent.DidSucceed &&
                  makeBlockIntent.NewFloorPosition.HasValue))
                return false;

            Vec3Int floorPosition = makeBlockIntent.NewFloorPosition.Value;
            
            return CheckBesideTarget(intentCausedByCharacter.Grid, floorPosition.XZ, target);
        }
    }
}
