/*
 * Carries out a dog's turn of up to two steps as intents, and settles clashes between dogs. Each
 * intent holds both actions, and IntentIndex picks which one it performs. After a Walk, Turn or
 * Wait at index 0, Execute leases a second intent at index 1 and emits it as a child.
 * ResolveDogWalk cancels intents that share a target cell. It runs at once those whose target is
 * free or is their own cell. The rest are ranked by how long their chain of blockers is, and
 * chains that loop are cancelled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Objects.Dog;
using BrivoRo.Animo.Tools;


namespace BrivoRo.Animo.Intents
{
	public class DogMoveIntent : Intent
	{
		public enum DogMoveResults
		{
			Fail,
			Walk,
			JumpUp,
			JumpDown,
			Turn,
			Waited
		}

		public new Actor Source => (Actor)base.Source;
		public override float Priority => IntentIndex == 0 ? IntentPriorities.DogAction1 : IntentPriorities.DogAction2;

		public DogObject.Actions FirstAction;
		public DogObject.Actions SecondAction;
		/// <summary>
		/// Both actions are copied into each intent in the chain, so the index alone decides what
		/// this one does.
		/// </summary>
		public DogObject.Actions EffectiveAction => IntentIndex == 0 ? FirstAction : SecondAction;

		public int IntentIndex;

		public Vec3Int StartPosition { get; private set; }
		public Vec3Int EndPosition { get; private set; }

		public Vec3Int MoveDelta => EndPosition - StartPosition;

		public Vec2Int moveTargetCell;
		public DogMoveIntent nextMoveIntent;

		public DogMoveResults MoveResult { get; private set; }

		/// <summary>
		/// A pooled instance is reused, so every per-turn field goes back to Wait/Fail/zero to
		/// avoid leaking the previous turn.
		/// </summary>
		protected override void OnRecycle()
		{
			base.OnRecycle();
			MoveResult = DogMoveResults.Fail;
			FirstAction = DogObject.Actions.Wait;
			SecondAction = DogObject.Actions.Wait;
			nextMoveIntent = null;

			StartPosition = Vec3Int.Zero;
			EndPosition = Vec3Int.Zero;
			IntentIndex = 0;
		}

		protected override void OnValidate()
		{
			base.OnValidate();
			if (IntentIndex == 0 && FirstAction is DogObject.Actions.Grab or DogObject.Actions.Drop)
				throw new InvalidIntentException(this, nameof(FirstAction));
			if (IntentIndex == 1 && SecondAction is DogObject.Actions.Grab or DogObject.Actions.Drop)
				throw new InvalidIntentException(this, nameof(SecondAction));
			// Waits and turns claim the dog's own cell. So a dog walking into a waiting dog's cell
			// clashes with it during resolution.
			moveTargetCell = EffectiveAction == DogObject.Actions.MoveForward ? Source.Transform.FrontCell : Source.Cell;
		}

		protected override void OnCalculateAffectedCells(List<Vec2Int> outAffectedCells)
		{
			outAffectedCells.Add(Source.Cell);
			if (EffectiveAction == DogObject.Actions.MoveForward)
			{
				outAffectedCells.Add(Source.Transform.FrontCell);
			}
		}

		protected override void OnCancel()
		{
			base.OnCancel();
			// A cancelled move records equal start and end, so MoveDelta is zero.
			StartPosition = Source.Position;
			EndPosition = Source.Position;
		}

		protected override void OnExecute(List<Intent> outChildIntents)
		{
			StartPosition = Source.Position;
			switch (EffectiveAction)
			{
				case DogObject.Actions.Wait:
					MoveResult = DogMoveResults.Waited;
					break;

				case DogObject.Actions.MoveForward:
					// A second forward step is allowed only onto a surface at the start height.
					// Otherwise the break leaves MoveResult unset here.
					var moveSurface = GridUtils.ToSurface(Source.Transform.FrontCell, Grid).Y;
					if (IntentIndex == 1 && moveSurface != StartPosition.Y)
					{
						break;
					}
					OnExecuteMoveForward(outChildIntents);
					break;

				case DogObject.Actions.TurnRight:
					OnExecuteTurn(Directions.Right, outChildIntents);
					break;

				case DogObject.Actions.TurnLeft:
					OnExecuteTurn(Directions.Left, outChildIntents);
					break;

				case DogObject.Actions.TurnAround:
					OnExecuteTurn(Directions.Back, outChildIntents);
					break;

				default:
					// Grab and Drop were rejected in OnValidate, so only an unknown action reaches
					// this.
					throw new ArgumentOutOfRangeException();
			}
			EndPosition = Source.Position;

			// Only index 0 spawns a follow-up, so a turn has at most two steps. A jump or a
			// failure ends it.
			if (CanDoSecondAction(MoveResult) && IntentIndex == 0)
			{
				var secondMoveIntent = LeaseFromPool<DogMoveIntent>(Grid, Source);
				secondMoveIntent.FirstAction = FirstAction;
				secondMoveIntent.SecondAction = SecondAction;
				secondMoveIntent.IntentIndex = IntentIndex + 1;
				nextMoveIntent = secondMoveIntent;
				outChildIntents.Add(secondMoveIntent);
			}
		}

		static bool CanDoSecondAction(DogMoveResults moveResult)
		{
			return moveResult == DogMoveResults.Walk || moveResult == DogMoveResults.Turn || moveResult == DogMoveResults.Waited;
		}

		void OnExecuteMoveForward(List<Intent> outChildIntents)
		{
			if (!Source.CanWalkForward())
			{
				MoveResult = DogMoveResults.Fail;
			}
			else
			{
				var targetSurface = GridUtils.ToSurface(Source.Transform.FrontCell, Grid);
				if (IntentIndex == 1 && targetSurface.Y != StartPosition.Y)
				{
					MoveResult = DogMoveResults.Fail;
				}
				else
				{
					// The result comes from the height change. For example, Y 2 before and Y 3
					// after gives JumpUp, and an unchanged Y gives Walk.
					MoveResult = Source.TryMove(targetSurface.XZ, outChildIntents) switch
					{
						false => DogMoveResults.Fail,
						_ => (Source.Position.Y - StartPosition.Y) switch
						{
							< 0 => MoveResult = DogMoveResults.JumpDown,
							0 => MoveResult = DogMoveResults.Walk,
							> 0 => MoveResult = DogMoveResults.JumpUp
						}
					};
				}
			}
		}

		void OnExecuteTurn(Directions relativeDirection, List<Intent> outChildIntents)
		{
			// The relative turn is turned into an absolute direction from the dog's current
			// facing.
			var turnSuccess = Source.TryRotate(Source.Direction.GetAbsoluteDirection(relativeDirection), outChildIntents);
			MoveResult = turnSuccess ? DogMoveResults.Turn : DogMoveResults.Fail;
		}

		#region ConflictResolution

		/// <summary>
		/// Static and cleared at each resolution. Intents are sorted by the costs DependencyCost
		/// stores in its CostDict.
		/// </summary>
		static readonly DictionaryComparer<DogMoveIntent, int> CostComparer
			= new DictionaryComparer<DogMoveIntent, int>(new Dictionary<DogMoveIntent, int>(), int.MaxValue);

		public static void ResolveDogWalk(List<Intent> originalIntents)
		{
			using var _1 = PooledSet<DogMoveIntent>.Acquire(out var moveIntents);

			foreach (var intent in originalIntents)
			{
				// Any intent of another type in this group is cancelled rather than executed.
				if (intent is not DogMoveIntent dogMoveIntent)
				{
					intent.Cancel();
					continue;
				}

				moveIntents.Add(dogMoveIntent);
			}

			using var _2 = PooledSet<DogMoveIntent>.Acquire(out var cancelledIntents);

			using var _0 = PooledDict<Vec2Int, DogMoveIntent>.Acquire(out var targetCellToIntentDict);

			// With three intents A, B, C on one cell, A stays in the map. B cancels itself and A,
			// then C cancels itself and A again, so all three are cancelled.
			foreach (var moveIntent in moveIntents)
			{
				if (targetCellToIntentDict.TryGetValue(moveIntent.moveTargetCell, out var anotherIntent))
				{
					cancelledIntents.Add(moveIntent);
					cancelledIntents.Add(anotherIntent);
				}
				else
				{
					targetCellToIntentDict[moveIntent.moveTargetCell] = moveIntent;
				}
			}

			foreach (var cancelledIntent in cancelledIntents)
				cancelledIntent.Cancel();

			moveIntents.RemoveWhere(it => it.IntentState == States.Cancelled);

			using var _ = PooledDict<DogMoveIntent, DogMoveIntent>.Acquire(out var keyDependencyDict);

			// The map is rebuilt keyed by the cell each dog stands on. Add throws if two remaining
			// dogs share a cell.
			targetCellToIntentDict.Clear();
			foreach (var moveIntent in moveIntents)
				targetCellToIntentDict.Add(moveIntent.Source.Cell, moveIntent);
			foreach (var moveIntent in moveIntents)
			{
				// No moving dog in the target cell, or a target that is the dog's own cell, means
				// nothing blocks it. Otherwise it waits on the dog standing there.
				if (!targetCellToIntentDict.TryGetValue(moveIntent.moveTargetCell, out var neighbourIntent) || neighbourIntent == moveIntent)
					moveIntent.Execute();
				else
					keyDependencyDict.Add(moveIntent, neighbourIntent);
			}

			using var _3 = PooledSet<DogMoveIntent>.Acquire(out var visitedSet);
			using var _4 = PooledSet<DogMoveIntent>.Acquire(out var loopSet);

			CostComparer.CostDict.Clear();
			foreach (var keyIntent in keyDependencyDict.Keys)
			{
				visitedSet.Clear();
				// A chain that returns to an intent already on the path puts every intent on it,
				// this one too, into loopSet.
				DependencyCost(keyIntent, keyDependencyDict, CostComparer.CostDict, visitedSet, loopSet);
			}
			// Every intent in or chained into a loop is cancelled once all chains have been walked.
			foreach (var loopIntent in loopSet)
				loopIntent.Cancel();

			// Ascending cost runs the front of each chain first. For example, if C already ran and
			// B targets C's cell while A targets B's, then B has cost 0 and A cost 1, so B moves
			// before A.
			using var intentList = CostComparer.CostDict.Keys.GetPooledCopy();
			intentList.List.Sort(CostComparer);
			foreach (var intent in intentList.List)
			{
				intent.Execute();
			}

			// Every intent should now be executed or cancelled, and a leftover means the
			// dependency walk missed one.
			moveIntents.RemoveWhere(it =>
				it.IntentState is States.Executed or States.Cancelled);

			if (moveIntents.Count > 0)
			{
				throw new Exception("There should not be any remaining intents after conflict resolved");
			}
		}

		/// <summary>
		/// Returns the number of links to a settled intent, or null if the chain loops. Costs are
		/// memoized, so a chain already measured is not walked again.
		/// </summary>
		static int? DependencyCost(
			DogMoveIntent dogMoveIntent,
			Dictionary<DogMoveIntent, DogMoveIntent> keyDepDict,
			Dictionary<DogMoveIntent, int> depCostDict,
			HashSet<DogMoveIntent> visitedSet,
			HashSet<DogMoveIntent> loopSet)
		{
			if (depCostDict.TryGetValue(dogMoveIntent, out var intentCost))
			{
				return intentCost;
			}

			// Meeting an intent again in the same walk closes a loop. For A→B→A, A is added here,
			// then B and the outer A as the nulls unwind.
			if (visitedSet.Contains(dogMoveIntent))
			{
				loopSet.Add(dogMoveIntent);
				return null;
			}

			visitedSet.Add(dogMoveIntent);
			var neighbourIntent = keyDepDict[dogMoveIntent];
			int cost;
			// Every unsettled neighbour was made a key by ResolveDogWalk, so the recursive lookup
			// finds it.
			if (neighbourIntent.IntentState is States.Cancelled or States.Executed)
			{
				cost = 0;
			}
			else
			{
				var depCost = DependencyCost(neighbourIntent, keyDepDict, depCostDict, visitedSet, loopSet);
				if (depCost == null)
				{
					loopSet.Add(dogMoveIntent);
					return null;
				}
				cost = (int)depCost + 1;
			}
			depCostDict[dogMoveIntent] = cost;
			return cost;
		}

		#endregion
	}
}
