/*
 * Simulates a ball rolling along one axis on the voxel grid, one cell per step, until it comes to
 * rest or pops. OnExecute runs the step loop. ProcessNextStep classifies each next cell by
 * comparing the ball's height with the collider top from GetColliderTopAtCell, and OnRicochet,
 * OnBounce and DestroyBallAtPos handle the outcomes. Every step appends a path point, and objects
 * hit are recorded with a path index in RicochetedGridObjects or BouncedGridObjects, which the
 * ball rewards read. Result stays null while rolling, and setting it is what ends the loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Objects.Ball
{
    public class BallRollIntent : ProjectileIntent
    {
        /// <summary>
        /// Landed means the ball was moved to its final cell. Popped means it was destroyed on the
        /// way or at the end.
        /// </summary>
        public enum Results
        {
            Landed,
            Popped,
        }

        public BallObject Source => (BallObject)base.Source;
        public Results? Result { get; private set; }
        public Vec2Int OriginalDirection { get; set; }

        public override float Priority => IntentPriorities.BallRoll;
        public int Distance { get; set; }
        /// <summary>
        /// Each ricochet reverses the roll: with an odd RicochetCount the ball moves against
        /// OriginalDirection, and with an even one it moves along it.
        /// </summary>
        public Vec2Int CurrentDirection => RicochetCount % 2 == 0 ? OriginalDirection : -OriginalDirection;
        public int MaxRicochets { get; set; }
        public int MaxBounces { get; set; }

        /// <summary>
        /// Steps still allowed in the current run. It starts at Distance and goes below zero when
        /// the roll runs out.
        /// </summary>
        private int _remainingDistance;

        /// <summary>
        /// Resets every setting and the result so a pooled intent starts from defaults when leased
        /// again.
        /// </summary>
        protected override void OnRecycle()
        {
            base.OnRecycle();
            OriginalDirection = Vec2Int.Zero;
            Distance = 0;
            MaxRicochets = 0;
            MaxBounces = 0;
            Result = null;
            _remainingDistance = 0;
        }

        protected override void OnValidate()
        {
            // Diagonal directions are rejected, and so is a zero Distance.
            if (!OriginalDirection.IsAxisAligned) throw new InvalidIntentException(this, nameof(OriginalDirection), "Can't roll diagonally");
            if (Distance == 0) throw new InvalidIntentException(this, nameof(Distance), null);
        }

        protected override void OnCalculateAffectedCells(List<Vec2Int> outAffectedCells)
        {
            // Lists the cells from the start cell out to Distance cells along OriginalDirection,
            // so Distance 3 gives four cells. Reversals from later ricochets are not added.
            for (var i = 0; i <= Distance; i++)
                outAffectedCells.Add(Source.Cell + OriginalDirection * i);
        }

        protected override void OnExecute(List<Intent> outChildIntents)
        {
            // Worked count: Distance 3 lets the loop step at remaining 2, 1 and 0. On the fourth
            // pass the value is -1, so three cells are rolled before the ball lands or pops.
            _remainingDistance = Distance;
            // The starting position is the first path point, which is why the reward path scans
            // begin at index 1.
            AddPathPoint(new PathPoint(Source.Position, PathPointTypes.None));
            var endPos = Source.Position;
            while (Result == null)
            {
                _remainingDistance -= 1;
                // When the roll runs out, the ball lands where it stopped if the grid accepts it
                // there. Otherwise it pops in place.
                if (_remainingDistance < 0 && Result == null)
                {
                    if (Grid.CanPlace(Source, endPos.XZ))
                    {
                        Result = Results.Landed;
                        Source.TryMove(endPos.XZ, outChildIntents);
                        break;
                    }
                    else
                    {
                        DestroyBallAtPos(endPos, outChildIntents);
                        break;
                    }
                }

                var targetPos = endPos + CurrentDirection;
                var pathPoint = ProcessNextStep(targetPos, outChildIntents);
                AddPathPoint(pathPoint);
                // The next step starts from the returned point, whose height can differ from
                // targetPos after a descent or bounce.
                endPos = pathPoint.Position;
            }
        }

        private PathPoint ProcessNextStep(Vec3Int targetPos, List<Intent> outChildIntents)
        {
            // Leaving the grid counts as hitting a wall. The ball pops at the out-of-range cell
            // with Y set to 0, and that point is still added to the path.
            if (!Grid.IsInRange(targetPos))
            {
                // Did we just hit a wall?
                var wallPos = targetPos.WithY(0);
                DestroyBallAtPos(wallPos, outChildIntents);
                return new PathPoint(wallPos, PathPointTypes.None);
            }

            var colliderTop = GetColliderTopAtCell(targetPos.XZ);
            // A ricochet wall is a cell whose collider top equals the ball's height and comes from
            // the ground surface alone, with no object adding height, yet the cell still refuses
            // the ball.
            var hitRicochetWall = targetPos.Y == colliderTop &&
                                  !Grid.CanPlace(Source, targetPos.XZ) &&
                                  Grid.GetSurfaceHeight(targetPos.XZ) == targetPos.Y; // Difference between ground level and collider

            // Anything taller than the ball, or a ricochet wall, turns the ball back. Example:
            // rolling at Y 0 into a cell whose surface is at 1 gives a collider top of at least 1,
            // so the ball ricochets.
            var isAscended = colliderTop > targetPos.Y | hitRicochetWall;
            if (isAscended)
            {
                return OnRicochet(targetPos, outChildIntents);
            }

            // Reaching here means the collider top is at or below the ball and the cell is no
            // ricochet wall, so this reduces to whether the grid refuses the ball. If it does, the
            // ball hops onto the top of what fills the cell.
            var isOccupied = !hitRicochetWall && targetPos.Y >= colliderTop && !Grid.CanPlace(Source, targetPos.XZ);
            if (isOccupied)
            {
                // Bounce
                targetPos = targetPos.WithY(colliderTop);
                return OnBounce(targetPos, outChildIntents);
            }

            // The cell is free, so the ball drops to the surface. The point is marked Descent only
            // when the collider top is lower than the ball's current height.
            var surfacePos = Grid.GetSurfacePosition(targetPos.XZ);
            return colliderTop < targetPos.Y
                ? new PathPoint(surfacePos, PathPointTypes.Descent)
                : new PathPoint(surfacePos, PathPointTypes.None);
        }

        /// <summary>
        /// Every object in the bounce cell gets an OnTargetedIntent pointing back at this roll and
        /// the projectile hit effect. Each is logged with Path.Count taken before the bounce point
        /// is added.
        /// </summary>
        private PathPoint OnBounce(Vec3Int targetPos, List<Intent> outChildIntents)
        {
            using (var objectsAtPos = Grid.GetObjectsAt(targetPos.XZ).GetPooledCopy())
            {
                foreach (var obj in objectsAtPos.List)
                {
                    var onTargeted = obj.LeaseIntent<OnTargetedIntent>();
                    onTargeted.OriginIntent = this;
                    outChildIntents.Add(onTargeted);
                    BouncedGridObjects.Add((Path.Count, obj));
                    CauseProjectileHitEffect(obj, outChildIntents);
                }
            }

            // Once BounceCount has reached MaxBounces the ball pops on the bounce cell. The Bounce
            // point is returned either way.
            if (BounceCount >= MaxBounces)
            {
                DestroyBallAtPos(targetPos, outChildIntents);
            }
            return new PathPoint(targetPos, PathPointTypes.Bounce);
        }

        private PathPoint OnRicochet(Vec3Int targetPos, List<Intent> outChildIntents)
        {
            using (var objectsAtPos = Grid.GetObjectsAt(targetPos.XZ).GetPooledCopy())
            {
                foreach (var obj in objectsAtPos.List)
                {
                    // Objects whose base sits above the ball's height are passed by, so only what
                    // the ball can reach is hit.
                    if (obj.Position.Y > targetPos.Y) continue;

                    var onTargeted = obj.LeaseIntent<OnTargetedIntent>();
                    onTargeted.OriginIntent = this;
                    outChildIntents.Add(onTargeted);
                    RicochetedGridObjects.Add((Path.Count, obj));
                    CauseProjectileHitEffect(obj, outChildIntents);
                }
            }

            // Once RicochetCount has reached MaxRicochets the ball pops at the wall cell.
            if (RicochetCount >= MaxRicochets)
            {
                DestroyBallAtPos(targetPos, outChildIntents);
            }
            // A ricochet on the last allowed step adds one step back, so the roll doesn't end on
            // the wall cell. Example with Distance 1 and a wall next cell: remaining drops to 0
            // and the ricochet raises it to 1. The next pass drops it to 0 and steps back in the
            // reversed direction, then -1 ends the roll there.
            if (_remainingDistance == 0) _remainingDistance++;
            return new PathPoint(targetPos, PathPointTypes.Ricochet);
        }

        private void DestroyBallAtPos(Vec3Int pos, List<Intent> outChildIntents)
        {
            // Result is set first. This ends the OnExecute loop and lets the ball rewards see a
            // pop.
            Result = Results.Popped;
            Source.RemoveFromGrid(outChildIntents);
            Source.DestroyAtPosition(pos, Grid, outChildIntents);
        }

        /// <summary>
        /// The collider top is the surface height plus the tallest object that occupies the cell,
        /// refuses to overlap this ball type, or can take a projectile hit. Overlappable objects
        /// that ignore projectiles add nothing. Example: surface 1 with a height-2 occupier gives
        /// 3.
        /// </summary>
        private int GetColliderTopAtCell(Vec2Int cell)
        {
            // Callers must range-check first, as ProcessNextStep does before calling this.
            if (!Grid.IsInRange(cell)) throw new Exception("Should not request out of range");

            var height = 0;
            using (var objectsAtPos = Grid.GetObjectsAt(cell).GetPooledCopy())
            {
                foreach (var obj in objectsAtPos.List)
                {
                    if (obj.Info.IsOccupier ||
                        !obj.Info.CanOverlap(Source.TypeId) ||
                        obj.Info.CanReceiveEffect(Effects.HitByProjectile))
                    {
                        height = Math.Max(height, obj.Height);
                    }
                }

                return Grid.GetSurfaceHeight(cell) + height;
            }
        }

        private void CauseProjectileHitEffect(GridObject obj, List<Intent> outChildIntents)
        {
            obj.OnEffect(Effects.HitByProjectile, Source, outChildIntents);
        }
    }
}
