/*
 * Rewards a ball coming to rest on a target. Only a BallRollIntent or ArcLaunchIntent whose Result
 * is Landed qualifies, and the check uses the ball's own position rather than any path cell.
 * Popped balls and all other intents give false.
 */
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Rewards;

namespace BrivoRo.Animo.Objects.Ball
{
    public class BallLandOnReward : TargetedReward
    {
        /// <summary>
        /// Object-type targets are limited to objects whose group is Mediums.
        /// </summary>
        public override bool TargetObjectTypeFilter(ObjectInfo obj) => obj.ObjectGroup == ObjectGroup.Mediums;

        public override RewardTargetTypes[] Targets { get; } =
        {
            RewardTargetTypes.ObjectType,
            RewardTargetTypes.GroundTargets,
            RewardTargetTypes.Block,
            RewardTargetTypes.Heights,
        };

        public BallLandOnReward(string categoryId, string rewardId) :
            base(categoryId, rewardId)
        {
        }

        public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter, RewardTarget target)
        {
            if (intentCausedByCharacter.Source.TypeId != TypeIds.Ball) return false;

            switch (intentCausedByCharacter)
            {
                case BallRollIntent rollBallIntent
                    when (rollBallIntent.Result == BallRollIntent.Results.Landed):
                    return CheckTarget(rollBallIntent.Grid, rollBallIntent.Source.Position, target);
                case ArcLaunchIntent arcIntent
                    when arcIntent.Result == ArcLaunchIntent.Results.Landed:
                    return CheckTarget(arcIntent.Grid, arcIntent.Source.Position, target);
            }
            return false;
        }
    }
}
