/*
 * Records that an object moved between two optional transforms: a missing target means it left the
 * grid, and a missing origin means it entered it. Validation needs at least one of the two. The
 * affected cells follow whichever ends exist, and execution does nothing.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Numerics;

namespace BrivoRo.Animo.Intents
{
    public class OnMovedIntent : Intent
    {
        public override float Priority => IntentPriorities.OnMoved;

        public GridTransform? TargetTransform { get; set; }
        public GridTransform? OriginTransform { get; set; }

        public bool WasRemovedFromGrid => !this.TargetTransform.HasValue;

        public bool WasAddedToGrid => !this.OriginTransform.HasValue;

        protected override void OnValidate()
        {
            if ((!OriginTransform.HasValue) && (!TargetTransform.HasValue))
            {
                throw new Exception("On moved intent does not have origin or target");
            }
        }

        protected override void OnCalculateAffectedCells(List<Vec2Int> outAffectedCells)
        {
            if (!WasRemovedFromGrid)
            {
                // The destination cell is read from the source's current transform rather than
                // from TargetTransform, which only decides whether a destination exists.
                var targetCell = this.Source.Transform.Cell;
                outAffectedCells.Add(targetCell);
            }
            
            if (!WasAddedToGrid)
            {
                outAffectedCells.Add(this.OriginTransform.Value.Cell);
            }
        }

        protected override void OnRecycle()
        {
            base.OnRecycle();
            this.OriginTransform = null;
            this.TargetTransform = null;
        }
        protected override void OnExecute(List<Intent> outChildIntents) { }
    }
}
