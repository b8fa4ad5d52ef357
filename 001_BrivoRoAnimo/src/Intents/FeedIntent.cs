/*
 * Feeds the object in the user's front cell that can receive the Feed effect and lies within a
 * valid height difference. The receiver is recorded only when the effect was applied. Success also
 * needs at least one child intent.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Intents
{
	public class FeedIntent : HeldUseIntent
	{
		public override float Priority => IntentPriorities.FeedTreeFruit;

		public override bool DidSucceed => FeedReceiver != null && ChildIntents.Count > 0;

		public GridObject FeedReceiver { get; private set; }
		
		public override GridObject UseTarget => FeedReceiver;

		protected override void OnRecycle()
		{
			base.OnRecycle();
			FeedReceiver = null;
		}

		protected override void OnCalculateAffectedCells(List<Vec2Int> outAffectedCells)
		{
			outAffectedCells.Add(User.Cell);
			outAffectedCells.Add(User.Transform.FrontCell);
		}

		protected override void OnHeldUseExecute(List<Intent> outChildIntents)
		{
			var frontCell = User.Transform.FrontCell;
			var frontObject = Grid.GetObjectAt(frontCell, it => it.Info.CanReceiveEffect(Effects.Feed));
			// Leaving FeedReceiver null also leaves UseTarget null, so no targeted intent follows.
			if (frontObject == null || !MathHelpers.IsValidYDelta(frontObject.Position, User.Position))
			{
				return;
			}
			var effectAdded = frontObject.OnEffect(Effects.Feed, Source, outChildIntents);
			if (effectAdded)
			{
				FeedReceiver = frontObject;
			}
		}
	}
}
