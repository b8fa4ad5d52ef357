/*
 * Makes an actor put down its held object, or OverrideObject, which skips the release. It tries
 * the actor's own transform first, then the adjacent cells in random order. If every cell fails,
 * it destroys the object. Result records which of these happened, or NoHeld when there was nothing
 * to drop.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Intents
{
	public class ForceDropIntent : Intent
	{
		public enum Results
		{
			Drop,
			DestroyHeldObject,
			NoHeld
		}
		public Actor Source => (Actor)base.Source;
		public override float Priority => IntentPriorities.ForceDrop;
		public Results Result { get; private set; }
		public HoldableObject DroppedObject { get; private set; }
		public GridObject OverrideObject { get; set; }

		protected override void OnRecycle()
		{
			// Drop is the default after recycling.
			Result = Results.Drop;
			DroppedObject = null;
			OverrideObject = null;
		}

		protected override void OnCalculateAffectedCells(List<Vec2Int> outAffectedCells)
		{
			var cell = Source.Transform.Cell;
			// Marks the adjacent cells, not the actor's own cell.
			foreach (var dir in Vec2Int.AdjacentDirections) outAffectedCells.Add(dir + cell);
		}

		protected override void OnExecute(List<Intent> outChildIntents)
		{
			GridObject levitated;
			if (OverrideObject == null)
			{
				if (Source.HeldObject == null)
				{
					Result = Results.NoHeld;
					return;
				}
				levitated = Source.HeldObject;
				// The held object must point back to this actor before it is released.
				if (Source.HeldObject.Holder != Source) throw new System.Exception("Unexpected held object holder");
				Source.Release(Source.HeldObject, outChildIntents);
			}
			else
			{
				levitated = OverrideObject;
			}
			var placed = levitated.TryAddToGrid(Grid, Source.Transform, false, outChildIntents);
			if (placed)
			{
				Result = Results.Drop;
				return;
			}
			using (PooledList<Vec2Int>.Acquire(out var checkList))
			{
				foreach (var dir in Vec2Int.AdjacentDirections) checkList.Add(Source.Transform.Cell + dir);
				// The shuffle makes the fallback cell random among the adjacent ones.
				RandomUtils.Shuffle(checkList);
				foreach (var gridCell in checkList)
				{
					var dropped = levitated.TryAddToGrid(Grid, gridCell, false, outChildIntents);
					if (dropped == false) continue;
					Result = Results.Drop;
					return;
				}
				levitated.Destroy(outChildIntents, Grid);
				Result = Results.DestroyHeldObject;
			}
		}
	}
}
