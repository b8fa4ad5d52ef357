/*
 * Performs a smack with a held object. It affects the user's cell and the cell in front, applies
 * the Smack effect to each object in front at a suitable height, and records those objects.
 * SmackedObjects drives DidSucceed, UseTarget and the smack rewards, and OnRecycle clears it so a
 * reused intent starts empty.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Intents.ConflictResolvers;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Tools;
using static BrivoRo.Animo.Tools.EnumerableExtensions.Orders;

namespace BrivoRo.Animo.Objects.Bat
{
    public class SmackIntent : HeldUseIntent
    {
        public readonly List<GridObject> SmackedObjects = new List<GridObject>();
        public override bool DidSucceed => SmackedObjects.Count > 0;
        public override float Priority => IntentPriorities.Smack;
        /// <summary>
        /// Of the smacked objects, the one with the lowest UsePriority is reported as the target.
        /// </summary>
        public override GridObject UseTarget => SmackedObjects.FirstByOrDefault(it => it.Info.UsePriority, Ascending);

        protected override void OnRecycle()
        {
            base.OnRecycle();
            
            SmackedObjects.Clear();
        }

        protected override void OnCalculateAffectedCells(List<Vec2Int> outAffectedCells)
        {
            outAffectedCells.Add(User.Cell);
            outAffectedCells.Add(User.Transform.FrontCell);
        }

        protected override void OnHeldUseExecute(List<Intent> outChildIntents)
        {
            // The using block disposes the pooled list once the loop ends.
            using (var objects = Grid.GetObjectsAt(User.Transform.FrontCell).GetPooledCopy())
            foreach (var target in objects.List)
            {
                // An object whose height relative to the user fails IsValidYDelta is neither
                // smacked nor recorded.
                if (!target.Position.IsValidYDelta(User.Position)) continue;
                
                target.OnEffect(Effects.Smack, Source, outChildIntents);
                SmackedObjects.Add(target);
            }
        }
    }
}
