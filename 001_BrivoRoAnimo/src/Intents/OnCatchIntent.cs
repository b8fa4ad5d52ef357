/*
 * Models one object catching another. The intent carries the caught object and requires it at
 * validation. Only its source's cell counts as affected, and executing it does nothing.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Numerics;

namespace BrivoRo.Animo.Intents
{
    public class OnCatchIntent : Intent
    {
        public GridObject CaughtObject;

        public override float Priority => IntentPriorities.OnCaughtIntent;

        protected override void OnValidate()
        {
            base.OnValidate();

            // Validation throws InvalidIntentException while no caught object is set, including
            // after OnRecycle clears it.
            if (CaughtObject == null) throw new InvalidIntentException(this, nameof(CaughtObject));
        }

        protected override void OnRecycle()
        {
            base.OnRecycle();
            CaughtObject = null;
        }

        protected override void OnCalculateAffectedCells(List<Vec2Int> outAffectedCells) =>
            outAffectedCells.Add(Source.Cell);

        protected override void OnExecute(List<Intent> outChildIntents) { }
    }
}
