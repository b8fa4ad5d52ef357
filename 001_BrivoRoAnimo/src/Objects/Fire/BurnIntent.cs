/*
 * Runs one step of a fire at Burn priority. Every SpreadInterval steps it places new fires on
 * adjacent cells that hold burnable objects. It holds intensity at maximum while a burnable object
 * shares the fire's cell and height, and otherwise lowers it by one. It then applies Burn to each
 * object at the fire's height and destroys the fire once intensity reaches zero. All timing state
 * lives on the source FireObject.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Tools;

#nullable enable

namespace BrivoRo.Animo.Objects.Fire {
    public class BurnIntent : Intents.Intent {
        public new FireObject Source => (FireObject)base.Source;
        public override float Priority => IntentPriorities.Burn; // Execute before moving Objects to account for their EndPosition

        /// <summary>
        /// The neighbours are included because spreading may place new fires there during this
        /// execution.
        /// </summary>
        protected override void OnCalculateAffectedCells(List<Vec2Int> outAffectedCells) {
            outAffectedCells.Add(Source.Cell);
            var directions = Vec2Int.AdjacentDirections;
            for (int i = 0; i < directions.Length; i++) {
                var adjCell = Source.Cell + directions[i];
                outAffectedCells.Add(adjCell);
            }
        }

        protected override void OnExecute(List<Intent> outChildIntents) {
            // A fire already removed earlier in the step, for example by a splash, does nothing
            // further.
            if (!Source.IsOnGrid || Source.WasDestroyedOrTransformed) {
                return;
            }

            // Intensity is updated before the zero check, so a fire at Intensity 1 with nothing to
            // burn drops to 0 and is destroyed in this same execution.
            UpdateSpread(outChildIntents);
            UpdateIntensity();
            UpdateObjectBurn(outChildIntents);
            if (Source.Intensity <= 0) {
                Source.Destroy(outChildIntents);
            }
        }

        private void UpdateSpread(List<Intent> outChildIntents) {
            // The timer climbs from 0 to 15 over fifteen executions, and the sixteenth resets it
            // and spreads. A lone fire starting at MaxIntensity 10 with no fuel is destroyed after
            // ten executions, so it never spreads.
            if (Source.SpreadTimer < FireObject.SpreadInterval) {
                Source.SpreadTimer++;
                return;
            }

            Source.SpreadTimer = 0;
            var directions = Vec2Int.AdjacentDirections;
            for (int i = 0; i < directions.Length; i++) {
                var adjCell = Source.Cell + directions[i];
                // The Burn filter skips other fires, because FireInfo rejects Burn, so fire
                // spreads only toward cells holding burnable objects.
                var adjObj = Grid.GetObjectAt(adjCell, it => it.Info.CanReceiveEffect(Effects.Burn));
                if (adjObj == null) {
                    continue;
                }

                var fire = new FireObject();
                fire.TryAddToGrid(Grid, adjCell.ToSurfaceTransform(Grid), true, outChildIntents);
            }
        }

        private void UpdateIntensity() {
            // Only burnable objects at the fire's own Y count; one at another height lets the
            // intensity decay.
            var agent = Grid.GetObjectAt(Source.Cell, it => it.Info.CanReceiveEffect(Effects.Burn), Source.Position.Y);

            // Always be big if there's an agent here
            if (agent != null) {
                Source.Intensity = FireObject.MaxIntensity;
                return;
            }

            Source.Intensity -= 1;
        }

        private void UpdateObjectBurn(List<Intent> outChildIntents) {
            // The loop walks a pooled copy rather than the live cell collection while effects run,
            // and the using statement disposes the copy when the method ends.
            using var objectsInCell = Grid.GetObjectsAt(Source.Cell).GetPooledCopy();
            foreach (var target in objectsInCell.List) {
                // Fire is instant here - no checks for burn timers
                if (target.Position.Y != Source.Position.Y) {
                    continue;
                }

                target.OnEffect(Effects.Burn, Source, outChildIntents);
            }
        }
    }
}
