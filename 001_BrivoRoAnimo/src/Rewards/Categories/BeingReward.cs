/*
 * Returns true after every step in which the character's current state equals the target state,
 * rather than only at the change as BecomeReward does.
 */
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Objects.Character;

namespace BrivoRo.Animo.Rewards.Categories
{
    public class BeingReward : TargetedReward
    {
        public override RewardTargetTypes[] Targets { get; } =
            { RewardTargetTypes.States};

        public BeingReward(string categoryId, string rewardId)
        : base(categoryId, rewardId)
        {
        }

        public override bool EvaluateAfterStep(CharacterObject character, RewardTarget target)
        {
            return character.State == target.StateTarget;
        }
    }
}
