/*
 * Places a block in the cell in front of the user. It reads the floor height there and rejects
 * cells that are out of range, more than two levels above the user, or hold an obstacle. It then
 * asks the grid to add the block and, on success, records the new floor position and the cell's
 * prior material and height for the block rewards.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Intents.ConflictResolvers;
using BrivoRo.Animo.Numerics;

namespace BrivoRo.Animo.Objects.BlockMaker
{
    public class MakeBlockIntent : HeldUseIntent
    {
        /// <summary>
        /// The cast throws if the intent's source is not a BlockMakerObject.
        /// </summary>
        public new BlockMakerObject Source => (BlockMakerObject) base.Source;

        public override float Priority => IntentPriorities.MakeBlock;
        public override bool DidSucceed => NewFloorPosition.HasValue;
        public Vec3Int? NewFloorPosition { get; private set; }
        public GroundMaterials PreviousGroundMaterial { get; private set; }
        public int? PreviousHeight { get; private set; }
        public override GridObject UseTarget => null;

        protected override void OnRecycle()
        {
            base.OnRecycle();
            
            NewFloorPosition = null;
        }

        protected override void OnCalculateAffectedCells(List<Vec2Int> outAffectedCells)
        {
            outAffectedCells.Add(User.Transform.FrontCell);
            outAffectedCells.Add(User.Cell);
        }

        protected override void OnHeldUseExecute(List<Intent> outChildIntents)
        {
            var cell = User.Transform.FrontCell;
            var previousHeight = Grid.GetFloorHeight(cell);
            
            var newBlockHeight = previousHeight + 1;
            // A null floor height makes the lifted addition null, so the block starts at 0.
            // Example: floor 3 with the user at Y 1 gives 4 - 1 = 3 > 2, so nothing is built.
            if (newBlockHeight == null) newBlockHeight = 0;

            if (!Grid.IsInRange(cell) ||
                newBlockHeight - User.Position.Y > 2 ||
                Grid.GetObjectAt(cell, obj => obj.TypeId == TypeIds.Obstacle) != null)
                return;

            // The material is read before the block is added so that it describes the cell as it
            // was.
            var groundMaterial = Grid.GetGroundMaterialAt(cell);
            
            if (!Grid.TryAddBlockAt(cell, outChildIntents)) return;
            // NewFloorPosition is set only after TryAddBlockAt succeeds, and that is what
            // DidSucceed reports.
            NewFloorPosition = cell.WithY(newBlockHeight.Value);
            PreviousGroundMaterial = groundMaterial;
            PreviousHeight = previousHeight;
        }
    }
}
