/*
 * Lets a held flower plant a new flower seed on the surface of the cell in front of the user. The
 * front cell and the user's own cell are reported as affected. On success it records the seed,
 * which drives both DidSucceed and UseTarget, and takes 10 steps off the flower's wilt timer.
 * OnRecycle clears the seed so that a pooled instance starts out unsuccessful.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.FlowerSeed;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Objects.Flower
{
    public class MakeFlowerSeedIntent : HeldUseIntent
    {
        private const int StepsDeductedFromWiltTimer = 10;
        
        public new FlowerObject Source => (FlowerObject) base.Source;
        public override float Priority => IntentPriorities.MakeFlowerSeed;
        public FlowerSeedObject CreatedSeed;
        public override bool DidSucceed => CreatedSeed != null;

        public override GridObject UseTarget => CreatedSeed;

        protected override void OnRecycle()
        {
            base.OnRecycle();
            CreatedSeed = null;
        }

        protected override void OnCalculateAffectedCells(List<Vec2Int> outAffectedCells)
        {
            outAffectedCells.Add(User.Transform.FrontCell);
            outAffectedCells.Add(User.Cell);
        }

        protected override void OnHeldUseExecute(List<Intent> outChildIntents)
        {
            var frontCell = User.Transform.FrontCell;
            var frontCellTop = GridUtils.ToSurface(frontCell, Grid);

            // A surface at most one level above the user is allowed. For example, a user at Y 2
            // can plant on a top at Y 3 but not at Y 4. Lower surfaces always pass.
            if (frontCellTop.Y > User.Position.Y + 1)
                return; // can't plant on something higher
            if (!Grid.CanPlace(TypeIds.FlowerSeed, frontCellTop.XZ))
                return; // couldn't plant the seed here

            var obj = new FlowerSeedObject();
            // CreatedSeed and the wilt penalty are applied only after placement succeeds, so an
            // early return leaves the flower unchanged.
            var success = obj.TryAddToGrid(Grid, frontCellTop.XZ, true, outChildIntents);
            if (!success)
                return; // couldn't plant the seed here
            
            CreatedSeed = obj;

            // subtract health from the flower
            Source.StepsBeforeFlowerWilts -= StepsDeductedFromWiltTimer;
        }
    }
}
