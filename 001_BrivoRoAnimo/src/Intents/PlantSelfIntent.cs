/*
 * Plants the held item itself, unchanged, in the cell in front of its user. It uses the same
 * one-step height window as a typed plant plus a placement check on the item, then releases the
 * item and adds it to the grid. Success is read from PlantPosition, which is set only when that
 * add succeeds.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Intents
{
    public class PlantSelfIntent : HeldUseIntent
    {
        public override float Priority => IntentPriorities.Plant;

        public override bool DidSucceed => PlantPosition.HasValue;

        public override GridObject UseTarget => Source;

        public Vec3Int? PlantPosition { get; private set; }

        protected override void OnRecycle()
        {
            base.OnRecycle();
            this.PlantPosition = null;
        }

        protected override void OnCalculateAffectedCells(List<Vec2Int> outAffectedCells)
        {
            outAffectedCells.Add(this.User.Cell);
            outAffectedCells.Add(this.User.Transform.FrontCell);
        }

        protected override void OnHeldUseExecute(List<Intent> outChildIntents)
        {
            var plantCell = User.Transform.FrontCell;

            var surfaceHeight = Grid.GetSurfaceHeight(plantCell);
            var isSimilarHeight = surfaceHeight <= User.Position.Y + 1 && surfaceHeight >= User.Position.Y - 1;
            if (!isSimilarHeight) return; // can't plant _on_ a hill; moreover, you can't pitch it from/to f(x, z) ±=1

            if (!Grid.CanPlace(Source, plantCell)) return;

            if (!User.CanRelease(Source)) return;
            // If the grid add below fails, the item stays released and PlantPosition stays null,
            // so DidSucceed reports false.
            User.Release(Source, outChildIntents);

            var tryAddToGrid = Source.TryAddToGrid(Grid, plantCell, true, outChildIntents);

            if (tryAddToGrid)
                PlantPosition = Source.Position;
        }
    }
}
