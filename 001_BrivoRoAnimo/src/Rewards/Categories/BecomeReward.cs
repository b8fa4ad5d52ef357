/*
 * Pays at the moment a character's state changes to the target state, by matching the NewState of
 * an OnCharacterStateChangedIntent. Any other intent never pays.
 */
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Character;

namespace BrivoRo.Animo.Rewards.Categories
{
    public class BecomeReward : TargetedReward
    {
        public override RewardTargetTypes[] Targets { get; } =
            { RewardTargetTypes.States };

        public BecomeReward(string categoryId, string rewardId)
        : base(categoryId, rewardId)
        {
        }

        public override bool EvaluateOnIntentExecute(CharacterObject character,
            Intent intentCausedByCharacter, RewardTarget target)
        {
            if (!(intentCausedByCharacter is OnCharacterStateChangedIntent intent)) return false;

            return intent.NewState == target.StateTarget;
        }
    }
}
