/*
 * Rewards a character for launching a ball toward a target. It finds the closest matching target
 * to each of the first two cells of the ball's projectile path and succeeds when that target is
 * nearer to the second cell. Only XZ cells are compared, and distances are squared.
 */
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Rewards;

namespace BrivoRo.Animo.Objects.Ball
{
    public class LaunchBallTowardsReward : TargetedReward
    {
        public override RewardTargetTypes[] Targets { get; } = {
            RewardTargetTypes.ObjectType, RewardTargetTypes.Characters
        };

        public LaunchBallTowardsReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
        }
        
        public override bool CanUserTargetSelf => false;

        public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter, RewardTarget target)
        {
            // The path needs at least three points even though only the first two are read.
            // Projectiles whose source is not a ball fail here.
            if (!(intentCausedByCharacter is ProjectileIntent projectileIntent &&
                  projectileIntent.Source.TypeId == TypeIds.Ball &&
                  projectileIntent.Path.Count > 2))
                return false;

            Vec2Int start = projectileIntent.Path[0].Position.XZ;

            // The closest target is looked up separately for each cell, so the two distances may
            // refer to different objects. If no target is found at either cell, there is no
            // reward.
            if (GetTargetGridObjectClosestToCell(character, start, character.Transform.Forward, target, projectileIntent.Source) is not { } firstTarget)
                return false;

            Vec2Int firstTargetDirection = firstTarget.Cell - start;

            int firstTargetDis = firstTargetDirection.SqrMagnitude;

            Vec2Int next = projectileIntent.Path[1].Position.XZ;

            if (GetTargetGridObjectClosestToCell(character, next, character.Transform.Forward, target, projectileIntent.Source) is not { } secondTarget)
                return false;

            Vec2Int secTargetDirection = secondTarget.Cell - next;

            int secTargetDis = secTargetDirection.SqrMagnitude;

            // Example: with a target at (4,0) and a path starting at (0,0) then (1,0), the
            // distances are 16 and 9; 16 > 9, so the ball moved closer. Equal distances give
            // false.
            return firstTargetDis > secTargetDis;
        }
    }
}
