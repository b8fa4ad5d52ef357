using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Fire;
using BrivoRo.Animo.Tools;

#nullable enable

namespace BrivoRo.Animo.Objects.Flamethrower {
    /// <summary>
    /// Held use that puts a FireObject on the surface in front of the user. It succeeds only if
    /// that fire was added to the grid.
    /// </summary>
    public class SprayFireIntent : Intents.HeldUseIntent {
        public readonly List<GridObject> SprayedObjects = new List<GridObject>();

        public new FlamethrowerObject Source => (FlamethrowerObject)base.Source;

        public override float Priority => 11; // Process before Objects activating the effect - e.g. the Fire before it attaches to a rope

        public override bool DidSucceed => CreatedFire != null;

        public FireObject? CreatedFire { get; private set; }

        public override GridObject? UseTarget => SprayedObjects.FirstByOrDefault(it => it.Info.UsePriority);

        protected override void OnRecycle() {
            base.OnRecycle();

            // Intents are recycled, so the last use's fire and sprayed objects must not carry over
            // into the next lease.
            CreatedFire = null;
            SprayedObjects.Clear();
        }

        protected override void OnCalculateAffectedCells(List<Vec2Int> outAffectedCells) {
            outAffectedCells.Add(User.Transform.FrontCell);
            outAffectedCells.Add(User.Cell);
        }

        protected override void OnHeldUseExecute(List<Intent> outChildIntents) {
            var firePosition = User.Transform.FrontCell.ToSurface(Grid);

            // Fail if the Surface is above the Flamethrower if the agent was standing still - but allow if the agent was jumping
            if (firePosition.Y > User.Position.Y + 1) {
                return;
            }

            // Sanity Check fire placement
            if (!Grid.CanPlace(TypeIds.Fire, firePosition.XZ)) {
                return;
            }

            using var objectsInCell = Grid.GetObjectsAt(User.Transform.FrontCell).GetPooledCopy(null);
            foreach (var adjObj in objectsInCell.List) {
                // Don't affect objects too high up or too low down
                if (adjObj.Position.Y > Source.Position.Y + 1) {
                    continue;
                }

                // Objects are recorded before the fire is placed, so they stay listed even if
                // TryAddToGrid fails below.
                SprayedObjects.Add(adjObj);
            }
            
            var fire = new FireObject();
            bool didSpray = fire.TryAddToGrid(Grid, firePosition.XZ, true, outChildIntents);
            if (!didSpray) {
                return;
            }

            // Set only once the fire is really on the grid.
            Source.EndPosition = fire.Position;

            CreatedFire = fire;
        }
    }
}
