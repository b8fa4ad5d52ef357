/*
 * Rewards a successful push of a large snowball that leaves it nearer the chosen target than it
 * started. This mirrors the away reward with the comparison reversed.
 */
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Rewards;

namespace BrivoRo.Animo.Objects.LargeSnowball
{
    public class PushLargeSnowballTowardsReward : TargetedReward
    {
        #region Constructors

        public PushLargeSnowballTowardsReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
        }

        #endregion

        #region TargetedReward overrides

        /// <summary>
        /// The pusher cannot be its own target.
        /// </summary>
        public override bool CanUserTargetSelf => false;
        public override RewardTargetTypes[] Targets { get; } =
            { RewardTargetTypes.ObjectType, RewardTargetTypes.Characters };

        /// <summary>
        /// Only a PushIntent with a Push result whose Source is a large snowball passes the first
        /// check.
        /// </summary>
        public override bool EvaluateOnIntentExecute(CharacterObject characterObject, Intent intentCausedByCharacter,
            RewardTarget target)
        {
            // Must be a push intent
            if (!(intentCausedByCharacter is Intents.PushIntent pushIntent) || pushIntent.Result != Intents.PushIntent.Results.Push ||
                intentCausedByCharacter.Source?.TypeId != TypeIds.LargeSnowball)
                return false;

            // Get origin object distance from target
            var originPos = pushIntent.OriginPosition.XZ;
            // Finds the target object nearest the cell the snowball was pushed from, leaving out
            // the snowball itself.
            var originObject =
                GetTargetGridObjectClosestToCell(characterObject, originPos,
                    characterObject.Transform.Forward,
                    target, pushIntent.Source);
            // No matching target means no reward.
            if (originObject == null)
                return false;
            // Squared length avoids a square root; order is the same as for true distances.
            var originDistFromTarget = (originObject.Cell - originPos).SqrMagnitude;

            // Get destination object distance from target, ignoring the object that's being pushed
            var destinationPos = pushIntent.OriginPosition.XZ + pushIntent.PushDirection;
            // The nearest target is searched again for the destination, so it can differ from the
            // one near the origin.
            var destinationObject =
                GetTargetGridObjectClosestToCell(characterObject, destinationPos,
                    characterObject.Transform.Forward,
                    target, pushIntent.Source);
            if (destinationObject == null)
                return false;
            // Example: origin (0,0) with target at (3,0) gives 9; a push of (1,0) reaches (1,0),
            // giving 4, and 9 > 4 earns the reward. Equal distances earn nothing.
            var newDistFromTarget = (destinationObject.Cell - destinationPos).SqrMagnitude;

            // See if the object was moved towards the target
            return originDistFromTarget > newDistFromTarget;
        }

        #endregion
    }
}
