/*
 * Toggles grabbing at the actor's cell. It computes canDrop, which is null when the actor's hands
 * are empty, and canGrab, which is null when there is no target. It maps that pair to a Result and
 * then carries out a grab, a drop, a swap or nothing.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Intents
{
	public class GrabIntent : Intent
	{
		public enum Results
		{
			GrabFail,
			Grab,
			Drop,
			Swap,
			DropFail
		}
		public Results Result { get; private set; }


		public Actor Source => (Actor)base.Source;
		public override float Priority => IntentPriorities.GrabObject;
		public HoldableObject GrabbedObject { get; private set; }
		public HoldableObject DroppedObject { get; private set; }

		protected override void OnRecycle()
		{
			Result = Results.GrabFail;
			GrabbedObject = null;
			DroppedObject = null;
		}

		protected override void OnCalculateAffectedCells(List<Vec2Int> outAffectedCells) => outAffectedCells.Add(Source.Position.XZ);

		protected override void OnExecute(List<Intent> outChildIntents)
		{
			using (var holdableObjects = Grid.LeaseObjectsOfTypeAt<HoldableObject>(Source.Cell))
			{
				// Sorts ascending, so the lowest GrabPriority comes first.
				holdableObjects.List.Sort((a, b) => a.GrabPriority.CompareTo(b.GrabPriority));
				var onTopOfGrabTarget = holdableObjects.List.Count < 1 ? null : holdableObjects.List[0];
				var holdable = Source.HeldObject;
				// Dropping is possible when another holdable is already on the cell, which leads
				// to a swap, or when the held object can be released and placed here.
				var canDrop = holdable == null ? (bool?)null : onTopOfGrabTarget != null || (Source.CanRelease(holdable) && Grid.CanPlace(holdable, Source.Cell));
				var grabTarget = GetGrabTarget();
				var canGrab = grabTarget?.CanBeGrabbed(Source);
				// Example: empty hands with a grabbable target gives Grab; canDrop false, or true
				// with an ungrabbable target, falls through to DropFail.
				Result = (canDrop, canGrab) switch
				{
					(null, true) => Results.Grab,
					(true, true) => Results.Swap,
					(true, null) => Results.Drop,
					(null, _) => Results.GrabFail,
					_ => Results.DropFail
				};
				switch (Result)
				{
					case Results.Grab:
						grabTarget.RemoveFromGrid(outChildIntents);
						Source.Grab(grabTarget, outChildIntents);
						GrabbedObject = grabTarget;
						break;
					case Results.Drop:
						Source.Release(holdable, outChildIntents);
						holdable.TryAddToGrid(Grid, Source.Transform, false, outChildIntents);
						DroppedObject = holdable;
						break;
					case Results.Swap:
						// The target leaves the grid before the held object is placed on the same
						// cell.
						grabTarget.RemoveFromGrid(outChildIntents);
						Source.Release(holdable, outChildIntents);
						holdable.TryAddToGrid(Grid, Source.Transform, false, outChildIntents);
						Source.Grab(grabTarget, outChildIntents);
						GrabbedObject = grabTarget;
						DroppedObject = holdable;
						break;
					case Results.GrabFail:
					case Results.DropFail:
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
		}

		/// <summary>
		/// Returns the lowest-GrabPriority holdable at the actor's cell whose height difference
		/// from the actor is valid, or null if there is none.
		/// </summary>
		private HoldableObject GetGrabTarget()
		{
			using (var holdableObjects = Grid.LeaseObjectsOfTypeAt<HoldableObject>(Source.Position.XZ))
			{
				holdableObjects.List.Sort((a, b) => a.GrabPriority.CompareTo(b.GrabPriority));
				HoldableObject grabTarget = null;
				foreach (var it in holdableObjects.List)
				{
					if (MathHelpers.IsValidYDelta(it.Position, Source.Position) == false) continue;

					grabTarget = it;
					break;
				}

				return grabTarget;
			}
		}
	}
}
