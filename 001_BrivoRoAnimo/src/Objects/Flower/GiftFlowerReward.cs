/*
 * Rewards a character for handing a flower to another character, then checks the receiver against
 * the chosen reward target.
 */
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Rewards;

namespace BrivoRo.Animo.Objects.Flower
{
    public class GiftFlowerReward : TargetedReward
    {
        public GiftFlowerReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
        }

        #region TargetedReward overrides

        public override RewardTargetTypes[] Targets { get; } =
            { RewardTargetTypes.Characters };

        /// <summary>
        /// With self-targeting off, the giver cannot be picked as its own target.
        /// </summary>
        public override bool CanUserTargetSelf => false;

        /// <summary>
        /// Returns false unless the intent is a GiftIntent that succeeded with a Give or Exchange
        /// result and whose Source is a flower; a gift with any other result earns nothing.
        /// </summary>
        public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter,
            RewardTarget target)
        {
            // Must have given a flower to another character
            if (!(intentCausedByCharacter is GiftIntent giftIntent) ||
                giftIntent.Result is not (GiftIntent.Results.Give or GiftIntent.Results.Exchange) ||
                intentCausedByCharacter.Source.TypeId != TypeIds.Flower ||
                !giftIntent.DidSucceed)
                return false;

            // Only a qualifying gift reaches this check of the receiver against the target.
            return CheckTarget(giftIntent.Receiver, target);
        }

        #endregion
    }
}
