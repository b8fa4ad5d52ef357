/*
 * Decides whether a ball's projectile flight passed over a reward target. Only intents whose
 * source is a ball count. Only ProjectileIntent paths are inspected, and any other intent type
 * yields false. Ground targets are matched against the surface cell under each mid-flight path
 * point. Every other target kind is matched against the grid objects at those points, leaving out
 * the ball itself.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Objects.Ball
{
    public class BallFlyOverTargetReward : TargetedReward
    {
        /// <summary>
        /// Self-targeting is allowed, so the acting character is a valid object for the object scan
        /// below.
        /// </summary>
        public override bool CanUserTargetSelf => true;

        public override RewardTargetTypes[] Targets { get; } =
        {
            RewardTargetTypes.Anything,
            RewardTargetTypes.ObjectType,
            RewardTargetTypes.GroundTargets,
            RewardTargetTypes.Characters,
        };

        public BallFlyOverTargetReward(string categoryId, string rewardId) :
            base(categoryId, rewardId)
        {
        }

        public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter, RewardTarget target)
        {
            if (intentCausedByCharacter.Source.TypeId != TypeIds.Ball) return false;

            var grid = intentCausedByCharacter.Grid;

            switch (intentCausedByCharacter)
            {
                case ProjectileIntent projectileIntent:
                {
                    if (target.Type == RewardTargetTypes.GroundTargets)
                    {
                        // Check if ball flies over the ground target position
                        for (var i = 1; i < projectileIntent.Path.Count - 1; i++)
                        {
                            var pathPoint = projectileIntent.Path[i];
                            if (pathPoint.PathPointType != ProjectileIntent.PathPointTypes.Path &&
                                pathPoint.PathPointType != ProjectileIntent.PathPointTypes.Descent)
                                continue;

                            // The point's horizontal position is dropped onto the grid surface
                            // before matching, so the flight height does not matter for ground
                            // targets.
                            if (CheckTarget(grid, pathPoint.Position.XZ.ToSurface(grid), target)) return true;
                        }
                        return false;
                    }

                    // Check objects along the path (after source)
                    for (var i = 1; i < projectileIntent.Path.Count - 1; i++)
                    {
                        var pathPoint = projectileIntent.Path[i];
                        if (pathPoint.PathPointType != ProjectileIntent.PathPointTypes.Path &&
                            pathPoint.PathPointType != ProjectileIntent.PathPointTypes.Descent)
                            continue;

                        using (var objects = grid.GetObjectsAt(pathPoint.Position.XZ).GetPooledCopy())
                        {
                            foreach (var obj in objects.List)
                            {
                                // The ball is excluded so it can never satisfy its own target.
                                if (obj == projectileIntent.Source) continue;
                                if (CheckTarget(obj, target)) return true;
                            }
                        }
                    }
                    break;
                }
            }

            return false;
        }
    }
}
