/*
 * Notifies a source that another intent targeted it, carrying that originating intent and
 * optionally the actor behind it. Validation requires the originating intent, the source's cell is
 * the only affected cell, and execution adds nothing.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Numerics;

namespace BrivoRo.Animo.Intents
{
    public class OnTargetedIntent : Intent
    {
        public Intent OriginIntent { get; set; } = null;
        public Actor OriginActor { get; set; }

        public override float Priority => IntentPriorities.OnTargeted;


        protected override void OnValidate()
        {
            base.OnValidate();

            if (OriginIntent == null) throw new InvalidIntentException(this, nameof(OriginIntent));
        }

        protected override void OnRecycle()
        {
            this.OriginIntent = null;
            this.OriginActor = null;
        }

        protected override void OnCalculateAffectedCells(List<Vec2Int> outAffectedCells) =>
            outAffectedCells.Add(this.Source.Cell);

        protected override void OnExecute(List<Intent> outChildIntents) { }
    }
}
