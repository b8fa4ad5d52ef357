using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Objects.Character;

namespace BrivoRo.Animo.Intents
{
	/// <summary>
	/// Intent used by an actor to use a <see cref="HoldableObject"/> in hand
	/// </summary>
	public abstract class HeldUseIntent : UseIntent
	{
		public HoldableObject Source => (HoldableObject)base.Source;

		/// <summary>
		/// The object that the use is aimed at, eg what will be on the receiving end of any remote activations.
		/// Will have an OnTargetedIntent executed on it after child intents are executed.
		/// </summary>
		public abstract GridObject UseTarget { get; }

		protected virtual bool IsHeldUseStillValid()
		{
			// The use is dropped if the user flinched, left the grid, was destroyed or
			// transformed, or no longer holds this object.
			if (User.MainIntent is FlinchIntent) return false;
			if (!User.IsOnGrid) return false;
			if (User.WasDestroyedOrTransformed) return false;
			if (User.HeldObject != Source) return false;
			return true;
		}

		protected sealed override void OnExecute(List<Intent> outChildIntents)
		{
			if (!IsHeldUseStillValid()) return;
			// The holder is read before execution, because the use may change who holds the
			// object.
			var user = Source.Holder;
			OnHeldUseExecute(outChildIntents);
			if (UseTarget != null)
			{
				var onTargetedIntent = LeaseFromPool<OnTargetedIntent>(Grid, UseTarget);
				onTargetedIntent.OriginIntent = this;
				onTargetedIntent.OriginActor = user;
				outChildIntents.Add(onTargetedIntent);
			}
		}
		protected abstract void OnHeldUseExecute(List<Intent> outChildIntents);
	}
}
