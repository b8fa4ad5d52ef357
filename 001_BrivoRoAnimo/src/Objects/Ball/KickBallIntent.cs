/*
 * Turns a character's kick into a ball roll. A single kick's OnExecute checks that ball and user
 * are at most one level apart, then leases a three-cell BallRollIntent in the user's facing
 * direction. ResolveKick handles a group of competing intents together. It cancels them and
 * requires every kick to target the same ball on the same grid. It then finds which axis
 * directions the ball could roll into and attaches one shared roll to every kick, or destroys the
 * ball if no direction is open.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Objects.Ball
{
    public class KickBallIntent : UseIntent
    {
        /// <summary>
        /// Used both by a single kick and by the resolved roll, so either way the ball rolls three
        /// cells.
        /// </summary>
        public const int KickDistance = 3;
        public override float Priority => IntentPriorities.KickBall;

        public BallObject Source => (BallObject)base.Source;
        /// <summary>
        /// Success means a roll was set up. After ResolveKick every kick of the group holds the
        /// same roll, so all of them succeed.
        /// </summary>
        public override bool DidSucceed => RollBallIntent != null;
        public BallRollIntent RollBallIntent { get; private set; }

        /// <summary>
        /// Cleared so a pooled kick does not report success from an earlier use.
        /// </summary>
        protected override void OnRecycle() => RollBallIntent = null;

        protected override void OnCalculateAffectedCells(List<Vec2Int> outAffectedCells)
        {
            outAffectedCells.Add(Source.Cell);
            outAffectedCells.Add(User.Cell);
        }

        protected override void OnExecute(List<Intent> outChildIntents)
        {
            // Check Y delta.
            if (!MathHelpers.IsValidYDelta(User.Position, Source.Position, 1)) return;
            // The roll follows the user's facing, cast to the horizontal plane, with at most three
            // bounces and three ricochets before the ball pops.
            RollBallIntent = LeaseFromPool<BallRollIntent>(Grid, Source);
            RollBallIntent.OriginalDirection = (Vec2Int)User.Direction;
            RollBallIntent.Distance = KickDistance;
            RollBallIntent.MaxBounces = 3;
            RollBallIntent.MaxRicochets = 3;
            outChildIntents.Add(RollBallIntent);
        }

        // Potentially, multiple intents could be causing the ball to roll, and we need to make sure that all of these intents refer to the same ball. If the subintents somehow referenced different balls, the simulation would still continue running (all actions happening on one ball, with the other ball(s) untouched) :( So this step here is really important to make sure the balls being moved are the same. Important for rewards and all that!
        public static void ResolveKick(List<Intent> originalIntents)
        {
            BallObject ball = null;
            VoxelGrid grid = null;

            using (PooledSet<KickBallIntent>.Acquire(out var kickIntents))
            {
                foreach (var intent in originalIntents)
                {
                    // Non-kick intents are cancelled and left out of the checks. Their
                    // ChildIntents only gain entries if the ball ends up destroyed.
                    var kick = intent as KickBallIntent;
                    if (kick == null)
                    {
                        intent.Cancel();
                        continue;
                    }

                    // A wrong source type, a second ball or a second grid is treated as an invalid
                    // state and throws instead of resolving.
                    if (kick.Source.TypeId != TypeIds.Ball)
                    {
                        throw new Exception("Unexpected kick ball intent source typeId");
                    }

                    var intentBall = kick.Source;
                    var intentGrid = kick.Grid;

                    if (ball == null)
                    {
                        ball = intentBall;
                    }
                    else if (ball != intentBall)
                    {
                        throw new Exception("Kicking different balls");
                    }

                    if (grid == null)
                    {
                        grid = intentGrid;
                    }
                    else if (grid != intentGrid)
                    {
                        throw new Exception("Intents on diff grids");
                    }

                    kickIntents.Add(kick);
                }

                // All kicks are cancelled before the roll is built, and the roll is attached to
                // them afterwards as a child.
                foreach (var kickIntent in kickIntents)
                {
                    kickIntent.Cancel();
                }

                using (PooledList<Vec2Int>.Acquire(out var validDirs))
                {
                    // Each axis direction is tried. An out-of-range direction is skipped, and the
                    // scan goes on to the rest.
                    foreach (var dir in Vec2Int.UnitDirections)
                    {
                        // The neighbouring cell keeps the ball's own height, so the tests below
                        // compare the neighbour's collider top with the ball's Y.
                        var targetCell = ball.Position + (Vec3Int)dir;
                        if (!grid.IsInRange(targetCell.XZ))
                        {
                            continue;
                        }

                        // Repeats the collider-top rule of BallRollIntent: surface height plus the
                        // tallest object that occupies the cell, won't overlap a ball, or takes
                        // projectile hits.
                        var bottomHeight = 0;
                        using (var objectsAtPos = grid.GetObjectsAt(targetCell.XZ).GetPooledCopy())
                        {
                            foreach (var obj in objectsAtPos.List)
                            {
                                if (obj.Info.IsOccupier ||
                                    !obj.Info.CanOverlap(TypeIds.Ball) ||
                                    obj.Info.CanReceiveEffect(Effects.HitByProjectile))
                                {
                                    bottomHeight = Math.Max(bottomHeight, obj.Height);
                                }
                            }

                            bottomHeight += grid.GetSurfaceHeight(targetCell.XZ);
                            var hitRicochetWall = targetCell.Y == bottomHeight &&
                                                  !grid.CanPlace(ball, targetCell.XZ) &&
                                                  grid.GetSurfaceHeight(targetCell.XZ) == targetCell.Y;

                            var isOccupied = !hitRicochetWall && targetCell.Y >= bottomHeight && !grid.CanPlace(ball, targetCell.XZ);
                            // A direction is kept when the collider top is not above the ball and
                            // the cell is not occupied. That leaves cells the grid accepts the
                            // ball in, plus cells that pass the ricochet-wall test. Example: with
                            // the ball at Y 1, an empty placeable neighbour at surface 1 gives 1
                            // <= 1 and is kept, while one at surface 2 is dropped.
                            if (!isOccupied & bottomHeight <= targetCell.Y)
                            {
                                validDirs.Add(dir);
                            }
                        }
                    }

                    // With every direction blocked, the ball is destroyed and the resulting
                    // intents go to every original intent as children, kicks and non-kicks alike.
                    if (validDirs.Count <= 0)
                    {
                        using (PooledList<Intent>.Acquire(out var destructIntents))
                        {
                            ball.Destroy(destructIntents);
                            foreach (var originalIntent in originalIntents)
                            foreach (var destructIntent in destructIntents)
                            {
                                originalIntent.ChildIntents.Add(destructIntent);
                            }
                        }

                        return;
                    }

                    // The list is non-empty at this point, so the result's Value is read without a
                    // check.
                    var pickedDir = validDirs.Pick();
                    // One roll is leased from the ball and shared by all kicks. It carries the
                    // same distance and limits as a single kick, but its direction comes from the
                    // open ones rather than from a user's facing.
                    var ballRoll = ball.LeaseIntent<BallRollIntent>();
                    ballRoll.OriginalDirection = pickedDir.Value;
                    ballRoll.Distance = KickDistance;
                    ballRoll.MaxBounces = 3;
                    ballRoll.MaxRicochets = 3;
                    foreach (var kickIntent in kickIntents)
                    {
                        kickIntent.ChildIntents.Add(ballRoll);
                        kickIntent.RollBallIntent = ballRoll;
                    }
                }
            }
        }
    }
}
