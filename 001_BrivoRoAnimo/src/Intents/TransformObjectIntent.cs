/*
 * Turns the source object into an object of a target type. Validation requires the type, and only
 * the source's cell is affected. Execution stores whatever TransformInto returns as NewObject,
 * which can be null.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Constants;

namespace BrivoRo.Animo.Intents
{
    public class TransformObjectIntent : Intent
    {
        public override float Priority => IntentPriorities.TransformObject;

        public TypeIds? TargetType { get; set; }

        public GridObject NewObject { get; private set; }
        public int? VariantId { get; private set; }
        
        protected override void OnValidate()
        {
            if (!TargetType.HasValue)
            {
                throw new InvalidIntentException(this, nameof(TargetType));
            }
        }

        protected override void OnRecycle()
        {
            base.OnRecycle();
            NewObject = null;
            TargetType = null;
            VariantId = null;
        }

        protected override void OnCalculateAffectedCells(List<Vec2Int> outAffectedCells) =>
            outAffectedCells.Add(Source.Cell);

        protected override void OnExecute(List<Intent> outChildIntents)
        {
            // TransformInto appends the child intents it produces to the same list this execution
            // was given.
            NewObject = Source.TransformInto(TargetType.Value, outChildIntents);
        }
    }
}
