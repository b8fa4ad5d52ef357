/*
 * Rewards a successful smack that hit a chosen target. Each object recorded in the SmackIntent is
 * tested against the target, and the first match returns true.
 */
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Rewards;

namespace BrivoRo.Animo.Objects.Bat
{
    public class SmackTargetReward : TargetedReward
    {
        /// <summary>
        /// Target choices are limited to object types that accept the Smack effect, and the user
        /// may not pick itself.
        /// </summary>
        public override bool TargetObjectTypeFilter(ObjectInfo obj) => obj.CanReceiveEffect(Constants.Effects.Smack);

        public override bool CanUserTargetSelf => false;

        public override RewardTargetTypes[] Targets { get; } = {
            RewardTargetTypes.Anything, RewardTargetTypes.ObjectType, RewardTargetTypes.Characters
        };

        public SmackTargetReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
        }

        public override bool EvaluateOnIntentExecute(CharacterObject characterObject, Intents.Intent intentCausedByCharacter, RewardTarget target)
        {
            // A failed smack recorded no objects, so it is rejected before the loop.
            if (!(intentCausedByCharacter is SmackIntent smackIntent && smackIntent.DidSucceed))
                return false;

            foreach (var smackedObject in smackIntent.SmackedObjects)
            {
                if (CheckTarget(smackedObject, target))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
