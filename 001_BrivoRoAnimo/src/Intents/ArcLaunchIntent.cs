/*
 * Moves a thrown object cell by cell along a profile of heights and decides at each step whether
 * it flies over, lands, bounces, ricochets, is caught or is destroyed. Execution fills a queue of
 * 3D arc positions from ThrowArcHeights. It then takes one position at a time, checks it against
 * the top of the collider in that cell, and appends a path point for each step. Bounces and
 * ricochets replace the queue with a new arc that starts at the hit point. The loop stops once a
 * handler for landing, catching or popping sets Result.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Ball;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Intents
{
	public class ArcLaunchIntent : ProjectileIntent
	{
		public enum Results
		{
			Landed,
			Caught,
			Popped
		}

		/// <summary>
		/// A single zero height, used when a ricochet happens on the last step of an arc: the
		/// object moves one cell back at the ricochet height.
		/// </summary>
		public static readonly int[] EmptyRicochetArc = new int[1];
		/// <summary>
		/// Two-cell bounce profile, one up and then back at the bounce height, which OnValidate
		/// assigns when no bounce profile was set.
		/// </summary>
		public static readonly int[] DefaultBounceArc = {1, 0};
		public override float Priority => IntentPriorities.ArcLaunch;
		public Vec2Int OriginalDirection { get; set; }
		/// <summary>
		/// Set by SetCurrentArc, reversed on each ricochet, and compared with a potential catcher's
		/// facing.
		/// </summary>
		public Vec2Int CurrentDirection;

		public int MaxRicochets { get; set; }

		public int MaxBounces { get; set; }

		public bool CanLand { get; set; }
		public bool CanBeCaught { get; set; }

		public int[] ThrowArcHeights { get; set; }
		public int[] BounceArcHeights { get; set; }
		private Vec3Int _currentArcOrigin;
		/// <summary>
		/// Remaining positions of the current arc, consumed from the front; an empty queue means
		/// the position just taken was the arc's last.
		/// </summary>
		private readonly List<Vec3Int> _currentArcPositions = new List<Vec3Int>();
		/// <summary>
		/// Null while the object is in flight; OnExecute keeps stepping until a handler assigns it.
		/// </summary>
		public Results? Result { get; private set; }
		public Actor Catcher { get; private set; }

		protected override void OnRecycle()
		{
			base.OnRecycle();
			CurrentDirection = Vec2Int.Zero;
			_currentArcOrigin = Vec3Int.Zero;
			OriginalDirection = Vec2Int.Zero;
			ThrowArcHeights = null;
			BounceArcHeights = null;
			Result = null;
			Catcher = null;
			MaxRicochets = 0;
			MaxBounces = 0;
			CanLand = false;
			CanBeCaught = false;

			_currentArcPositions.Clear();
		}

		protected override void OnValidate()
		{
			base.OnValidate();
			// Only one-cell axis steps pass, because a diagonal such as (1,1) has a squared
			// magnitude of 2.
			if (OriginalDirection.SqrMagnitude != 1) throw new InvalidIntentException(this, nameof(OriginalDirection), "Direction must be normalized");
			if (ThrowArcHeights == null) throw new InvalidIntentException(this, nameof(ThrowArcHeights));
			if (BounceArcHeights == null) BounceArcHeights = DefaultBounceArc;
		}

		protected override void OnCancel()
		{
			base.OnCancel();
			AnimoLogger.LogWarning($"Arc launch intent was cancelled - ball released into the ether");
		}


		protected override void OnCalculateAffectedCells(List<Vec2Int> outAffectedCells)
		{
			// Example: 4 throw heights, 2 bounce heights and MaxBounces 3 give a reach of 4 + 2*3
			// = 10, so cells from 10 behind to 10 ahead of the source are rasterized.
			var start = Source.Cell + Vec2Int.RoundToInt(OriginalDirection * (ThrowArcHeights.Length + (BounceArcHeights.Length * MaxBounces)));
			var end = Source.Cell + Vec2Int.RoundToInt(-OriginalDirection * (ThrowArcHeights.Length + (BounceArcHeights.Length * MaxBounces)));
			LineHelpers.RasterizeLine(end, start, outAffectedCells);
		}

		protected override void OnExecute(List<Intent> outChildIntents)
		{
			// Seeds the path with the source position so that ProcessArcPosition always has a
			// previous point to read.
			AddPathPoint(new PathPoint(Source.Position, PathPointTypes.None));
			SetCurrentArc(Source.Position, ThrowArcHeights, OriginalDirection);
			while (!Result.HasValue)
			{
				// Throws instead of looping forever if an arc runs out without any handler setting
				// Result.
				if (_currentArcPositions.Count <= 0) throw new Exception("Arc was not completed in an expected way");
				var position = _currentArcPositions[0];
				_currentArcPositions.RemoveAt(0);
				var pathPoint = ProcessArcPosition(position, outChildIntents);
				AddPathPoint(pathPoint);
			}
		}

		private PathPoint ProcessArcPosition(Vec3Int arcPosition, List<Intent> outChildIntents)
		{
			// On the last position of an arc, flying over is not allowed, so the object must
			// resolve against whatever is below it.
			var isOnLastArc = _currentArcPositions.Count == 0;
			var topY = GetColliderTopAtCell(arcPosition.XZ);
			var previousArcPosition = Path[Path.Count - 1].Position;
			var isFlyingOver = arcPosition.Y > topY && isOnLastArc == false;
			if (isFlyingOver) return OnFlyOver(arcPosition);
			// A side hit requires the position to be below the top and the top to be at least as
			// high as the previous point; otherwise the object settles on the top. Example:
			// previous Y 3, position Y 1, top 2 gives a top collision at Y 2.
			var isColliding = arcPosition.Y < topY && topY >= previousArcPosition.Y;
			if (!isColliding) return OnTopCollision(arcPosition.WithY(topY), outChildIntents);
			var previousTopY = GetColliderTopAtCell(previousArcPosition.XZ);
			// Raises the side-hit height to at least one above the top of the previous cell.
			arcPosition.Y = Math.Max(previousTopY + 1, arcPosition.Y);
			return OnSideCollision(arcPosition, outChildIntents);
		}

		private PathPoint OnFlyOver(Vec3Int flyOverPos)
		{
			return new PathPoint(flyOverPos, PathPointTypes.Path);
		}

		private PathPoint OnTopCollision(Vec3Int landPos, List<Intent> outChildIntents)
		{
			var canBounceUpOnObject = Grid.GetObjectAt(landPos.XZ, it => it.Info.CanReceiveEffect(Constants.Effects.HitByProjectile)) != null;
			// The object bounces when it cannot be placed here or when an object here accepts a
			// projectile hit.
			if (!Grid.CanPlace(Source, landPos.XZ) || canBounceUpOnObject)
			{
				return OnBounceForward(landPos, outChildIntents);
			}

			// Landing needs both CanLand and a successful placement; anything else destroys the
			// object at this point.
			var landed = CanLand && Source.TryAddToGrid(Grid, landPos.XZ, false, outChildIntents);

			if (landed == false)
			{
				return OnPopped(landPos, PathPointTypes.Bounce, outChildIntents);
			}

			return OnLand(landPos);
		}

		private PathPoint OnLand(Vec3Int landPos)
		{
			Result = Results.Landed;
			return new PathPoint(landPos, PathPointTypes.None);
		}

		private PathPoint OnBounceForward(Vec3Int bouncePos, List<Intent> outChildIntents)
		{
			using (var objectsAtPos = Grid.GetObjectsAt(bouncePos.XZ).GetPooledCopy())
			{
				foreach (var obj in objectsAtPos.List)
				{
					var targetedIntent = obj.LeaseIntent<OnTargetedIntent>();
					targetedIntent.OriginIntent = this;
					outChildIntents.Add(targetedIntent);
					CauseProjectileHitEffect(obj, outChildIntents);
					// Path.Count is the index the returned bounce point will take in the path.
					BouncedGridObjects.Add((Path.Count, obj));
				}
				// The new arc keeps CurrentDirection, so a bounce carries the object forward.
				var bounced = BounceCount < MaxBounces;
				if (!bounced) return OnPopped(bouncePos, PathPointTypes.Bounce, outChildIntents);
				SetCurrentArc(bouncePos, BounceArcHeights, CurrentDirection);
				return new PathPoint(bouncePos, PathPointTypes.Bounce);
			}
		}
		private void CauseProjectileHitEffect(GridObject obj, List<Intent> outChildIntents)
		{
			obj.OnEffect(Constants.Effects.HitByProjectile, Source, outChildIntents);
		}

		private PathPoint OnSideCollision(Vec3Int collisionPos, List<Intent> outChildIntents)
		{
			var occupier = Grid.GetObjectAt(collisionPos.XZ, it => it.Info.IsOccupier);
			// The occupier blocks only when the hit height lies in [occupier Y, occupier Y +
			// Height).
			var occupierCollides = occupier != null &&
				collisionPos.Y >= occupier.Position.Y &&
				collisionPos.Y < occupier.Position.Y + occupier.Height;
			if (occupierCollides &&
				occupier is Actor actor &&
				WillCatch(actor))
			{
				return OnCaught(actor, outChildIntents);
			}
			return OnRicochet(collisionPos, occupier, outChildIntents);
		}

		private PathPoint OnRicochet(Vec3Int ricochetPos, GridObject occupier, List<Intent> outChildIntents)
		{
			if (occupier != null)
			{
				var targetedIntent = occupier.LeaseIntent<OnTargetedIntent>();
				targetedIntent.OriginIntent = this;
				outChildIntents.Add(targetedIntent);
				CauseProjectileHitEffect(occupier, outChildIntents);
				RicochetedGridObjects.Add((Path.Count, occupier));
			}
			var ricocheted = RicochetCount < MaxRicochets;
			if (!ricocheted) return OnPopped(ricochetPos, PathPointTypes.Ricochet, outChildIntents);
			// With positions still queued, the remaining heights are kept relative to the ricochet
			// point and replayed in the reverse direction. Example: ricochet at Y 3 with remaining
			// Ys 4 and 2 gives deltas 1 and -1.
			if (_currentArcPositions.Count == 0)
			{
				SetCurrentArc(ricochetPos, EmptyRicochetArc, -CurrentDirection);
			}
			else
			{
				using (var arcYDeltas = PooledList<int>.Acquire(out var arcYDeltasList))
				{
					foreach (var arcPosition in _currentArcPositions) arcYDeltasList.Add(arcPosition.Y - ricochetPos.Y);
					SetCurrentArc(ricochetPos, arcYDeltasList, -CurrentDirection);
				}
			}
			return new PathPoint(ricochetPos, PathPointTypes.Ricochet);
		}

		private PathPoint OnCaught(Actor catcher, List<Intent> outChildIntents)
		{
			if (!(Source is HoldableObject heldObj)) throw new Exception("Caught non-holdable object");
			var catchIntent = catcher.LeaseIntent<OnCatchIntent>();
			catchIntent.CaughtObject = Source;
			outChildIntents.Add(catchIntent);
			// The catch intent replaces the catcher's main intent before the grab.
			catcher.OverrideMainIntent(catchIntent);
			catcher.Grab(heldObj, outChildIntents);
			Result = Results.Caught;
			Catcher = catcher;
			// The path ends at the catcher's position, not at the collision point.
			return new PathPoint(catcher.Position, PathPointTypes.None);
		}

		private PathPoint OnPopped(Vec3Int popPosition, PathPointTypes type, List<Intent> outChildIntents)
		{
			Source.DestroyAtPosition(popPosition, Grid, outChildIntents);
			Result = Results.Popped;
			return new PathPoint(popPosition, type);
		}

		/// <summary>
		/// Rasterizes from the origin to origin + direction * count, drops the origin cell, and
		/// requires exactly one cell per height. Example: origin x0 z0 y5, direction (1,0), heights
		/// {1,0} give x1 y6 and then x2 y5.
		/// </summary>
		private void SetCurrentArc(Vec3Int newOrigin, IReadOnlyList<int> throwArcHeights, Vec2Int newDirection)
		{
			CurrentDirection = newDirection;
			_currentArcOrigin = newOrigin;
			var endCell = _currentArcOrigin.XZ + Vec2Int.RoundToInt(CurrentDirection * throwArcHeights.Count);
			using (var cellsOfArc = PooledList<Vec2Int>.Acquire(out var cellsOfArcList))
			{
				LineHelpers.RasterizeLine(_currentArcOrigin.XZ, endCell, cellsOfArcList);
				cellsOfArcList.RemoveAt(0);
				if (cellsOfArcList.Count != throwArcHeights.Count) throw new Exception("Arc cells length does not match the length of arc height");
				_currentArcPositions.Clear();
				for (int i = 0; i < throwArcHeights.Count; i++)
				{
					var height = throwArcHeights[i];
					var position = cellsOfArcList[i].WithY(_currentArcOrigin.Y + height);
					_currentArcPositions.Add(position);
				}
			}
		}

		private int GetColliderTopAtCell(Vec2Int cell)
		{
			// Cells outside the grid report a top of 0.
			if (Grid.IsInRange(cell) == false) return 0;
			var colliderObject = Grid.GetObjectAt(cell, obj => obj.Info.IsOccupier);
			// With no occupier, the top is the grid's surface height; with one, it is the
			// occupier's Y plus its Height.
			if (colliderObject == null) return Grid.GetSurfaceHeight(cell);
			return colliderObject.Transform.Position.Y + colliderObject.Height;
		}

		/// <summary>
		/// A catch needs CanBeCaught, a catcher whose main intent is neither executed nor
		/// cancelled, a holdable source, a catcher facing opposite to the flight direction, and a
		/// catcher able to grab the object.
		/// </summary>
		private bool WillCatch(Actor potentialCatcher)
		{
			if (CanBeCaught == false) return false;
			var catcherIntentState = potentialCatcher.MainIntent?.IntentState;
			if (catcherIntentState == States.Executed || catcherIntentState == States.Cancelled) return false;
			if (!(Source is HoldableObject heldObj)) return false;
			if (potentialCatcher.Transform.Forward != -CurrentDirection) return false;
			if (!potentialCatcher.CanGrab(heldObj)) return false;
			return true;
		}
	}
}
