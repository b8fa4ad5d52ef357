/*
 * Rewards a successful push of a large snowball that ends on a cell holding a target object type
 * or a target ground. Object targets must be types that are not occupiers.
 */
using System;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Tools;
using TypeIds = BrivoRo.Animo.Constants.TypeIds;

namespace BrivoRo.Animo.Objects.LargeSnowball
{
    public class PushLargeSnowballOntoReward : TargetedReward
    {
        #region Constructors

        public PushLargeSnowballOntoReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
        }

        #endregion

        #region TargetedReward overrides

        public override bool CanUserTargetSelf => false;
        /// <summary>
        /// Only types that are not occupiers can be chosen as targets here.
        /// </summary>
        public override bool TargetObjectTypeFilter(ObjectInfo obj) => !obj.IsOccupier;

        public override RewardTargetTypes[] Targets { get; } =
            { RewardTargetTypes.ObjectType, RewardTargetTypes.GroundTargets };

        public override bool EvaluateOnIntentExecute(CharacterObject characterObject, Intent intentCausedByCharacter, RewardTarget target)
        {
            // Must be a push intent
            if (!(intentCausedByCharacter is PushIntent pushIntent) || pushIntent.Result != PushIntent.Results.Push ||
                intentCausedByCharacter.Source?.TypeId != TypeIds.LargeSnowball)
                return false;

            // See if target hit
            switch (target.Type)
            {
                case RewardTargetTypes.ObjectType:
                    // Copies the objects at the snowball's cell when this runs; the using block
                    // returns the pooled copy even on the early return.
                    using (var objects = characterObject.Grid.GetObjectsAt(pushIntent.Source.Cell).GetPooledCopy())
                    {
                        // The snowball itself is skipped, so only other objects sharing its cell
                        // can match.
                        foreach (var gridObject in objects.List)
                            if (gridObject != pushIntent.Source && TargetedReward.CheckTarget(gridObject, target))
                                return true;
                    }
                    return false;
                case RewardTargetTypes.GroundTargets:
                    // Ground is checked at the snowball's full position.
                    return TargetedReward.CheckTarget(characterObject.Grid, pushIntent.Source.Position, target);
                default:
                    // Any other target type throws ArgumentOutOfRangeException.
                    throw new ArgumentOutOfRangeException();
            }
        }

        #endregion
    }
}
