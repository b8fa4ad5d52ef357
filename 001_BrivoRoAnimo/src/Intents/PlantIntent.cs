/*
 * Plants a held item as a new plant of a chosen type in the cell in front of its user. Execution
 * checks that the front cell's surface is within one step of the user's height and accepts that
 * plant type. It then releases the item, transforms it into the plant and adds the plant to the
 * grid. Success depends only on whether NewPlant was set, so every early return leaves the intent
 * failed.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.FlowerSeed;
using BrivoRo.Animo.Objects.TreeFruit;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Intents
{
    public class PlantIntent : HeldUseIntent
    {
        public enum Results
        {
            Fail,
            Plant
        }

        public override float Priority => IntentPriorities.Plant;

        public override bool DidSucceed => Result != Results.Fail;

        public Results Result => NewPlant == null ? Results.Fail : Results.Plant;

        public TypeIds? TargetPlantType { get; set; }

        public Vec3Int? PlantPosition { get; private set; }

        public GridObject NewPlant { get; private set; }


        public override GridObject UseTarget => NewPlant;

        protected override void OnValidate()
        {
            if (!TargetPlantType.HasValue) throw new InvalidIntentException(this, nameof(TargetPlantType));
        }

        protected override void OnRecycle()
        {
            base.OnRecycle();
            this.PlantPosition = null;
            this.TargetPlantType = null;
            this.NewPlant = null;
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
            // Example: a user at Y = 5 accepts surface heights 4, 5 and 6; a surface at 3 or 7
            // stops the plant before anything changes.
            var isSimilarHeight = surfaceHeight <= User.Position.Y + 1 && surfaceHeight >= User.Position.Y - 1;
            if (!isSimilarHeight) return; // can't plant _on_ a hill; moreover, you can't pitch it from/to f(x, z) ±=1

            if (!Grid.CanPlace(TargetPlantType.Value, plantCell)) return;

            if (!User.CanRelease(Source)) return;
            User.Release(Source, outChildIntents);
            var newPlant = Source.TransformInto(TargetPlantType.Value, outChildIntents);
            // The item was already released above, so a null from TransformInto ends the method
            // with the item released and no plant recorded.
            if (newPlant == null) return;

            var tryAddToGrid = newPlant.TryAddToGrid(Grid, plantCell, true, outChildIntents);
            if (!tryAddToGrid)
            {
                AnimoLogger.LogError("Bad Plant");
                return;
            }

            // PlantPosition, NewPlant and the seed or fruit planted flag are set only after the
            // grid accepted the new plant.
            this.PlantPosition = newPlant.Position;
            NewPlant = newPlant;
            if (Source is FlowerSeedObject seed) seed.WasPlanted = true;
            if (Source is TreeFruitObject fruit) fruit.WasPlanted = true;
        }
    }
}
