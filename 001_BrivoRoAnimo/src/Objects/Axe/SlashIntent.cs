/*
 * A held-use intent that slashes whatever stands in the user's front cell. Before execution,
 * ResolveSlash settles conflicts: it cancels intents that aren't slashes and keeps one slash per
 * target cell. The users of the dropped slashes are credited as causers of the kept one, and then
 * the survivors execute. On execution, each object in the front cell whose height difference from
 * the user is valid gets the Slash effect, and the ones that accept it are recorded. Success means
 * at least one object was recorded, and recycling clears the list so a reused instance starts
 * empty.
 */
#nullable enable
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Objects.Axe {
    using System.Collections.Generic;

    public class SlashIntent : HeldUseIntent {

        public override float Priority => IntentPriorities.Slash;
        public override bool DidSucceed => SlashedObjects.Count > 0;
        /// <summary>
        /// The target is chosen from the slashed objects by their info's UsePriority.
        /// </summary>
        public override GridObject? UseTarget => SlashedObjects.FirstByOrDefault(x => x.Info.UsePriority);

        public readonly System.Collections.Generic.List<GridObject> SlashedObjects = new System.Collections.Generic.List<GridObject>();

        protected override void OnRecycle() {
            base.OnRecycle();

            SlashedObjects.Clear();
        }
        /// <summary>
        /// Both the user's own cell and its front cell count as affected, though only the front
        /// cell is slashed.
        /// </summary>
        protected override void OnCalculateAffectedCells (List<Vec2Int> outAffectedCells) {
            outAffectedCells.Add(User.Cell);
            outAffectedCells.Add(User.Transform.FrontCell);
        }

        protected override void OnHeldUseExecute(List<Intent> outChildIntents)
        {
            // The loop runs over a pooled copy, so changes that OnEffect makes to the cell don't
            // affect it. The finally block returns the copy to the pool even if an effect throws.
            PooledList<GridObject> objects = Grid.GetObjectsAt(User.Transform.FrontCell).GetPooledCopy();
            try
            {
                foreach (var it in objects.List)
                {
                    if (MathHelpers.IsValidYDelta(it.Position, User.Position))
                        if (it.OnEffect(Effects.Slash, Source, outChildIntents))
                        {
                            SlashedObjects.Add(it);
                        }
                }
            }
            finally
            {
                objects.Dispose();
            }
        }

        public static void ResolveSlash(System.Collections.Generic.List<Intent> originalIntents) {
            // A set drops repeated references, so an intent listed twice is executed once.
            using var slashIntents = PooledSet<SlashIntent>.Acquire(out var uniqueSlashIntents);
            foreach (var originalIntent in originalIntents) {
                if (originalIntent is not SlashIntent slashIntent) {
                    originalIntent.Cancel();
                    continue;
                }
                uniqueSlashIntents.Add(slashIntent);
            }

            using var _ = PooledDict<Vec2Int, SlashIntent>.Acquire(out var cellSlashIntents);
            foreach (var slashIntent in uniqueSlashIntents) {
                if (slashIntent.IntentState == States.Cancelled)
                    continue;
                var targetCell = slashIntent.Source.Transform.FrontCell;
                // The first slash seen for a cell is kept. When a later one aims at the same cell,
                // it is cancelled and its user is added to the kept intent's Causers. The set's
                // iteration order decides which one is first.
                if (cellSlashIntents.TryGetValue(targetCell, out var otherSlashIntent)) {
                    otherSlashIntent.Causers.Add(slashIntent.User);
                    slashIntent.Cancel();
                    continue;
                }
                cellSlashIntents[targetCell] = slashIntent;
            }

            // This removes the slashes cancelled in the loop above as well as any that were
            // already cancelled, leaving one slash per target cell to execute.
            uniqueSlashIntents.RemoveWhere(it => it.IntentState == States.Cancelled);

            foreach (var slashIntent in uniqueSlashIntents)
                slashIntent.Execute();
        }
    }
}
