/*
 * Signals an object's destruction: the only affected cell is read from the source's transform, and
 * execution adds no child intents.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Numerics;

namespace BrivoRo.Animo.Intents
{
    public class OnDestroyedIntent : Intent
    {
        public override float Priority => IntentPriorities.OnDestroyed;

        protected override void OnCalculateAffectedCells(List<Vec2Int> outAffectedCells) =>
            outAffectedCells.Add(Source.Transform.Cell);

        protected override void OnExecute(List<Intent> outChildIntents) { }

    }
}
