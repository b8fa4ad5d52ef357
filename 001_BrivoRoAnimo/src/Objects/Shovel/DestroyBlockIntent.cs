using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;

namespace BrivoRo.Animo.Objects.Shovel
{
    public class DestroyBlockIntent : HeldUseIntent
    {
        /// <summary>
        /// Casts the base source, which throws if the source is not a ShovelObject.
        /// </summary>
        public new ShovelObject Source => (ShovelObject) base.Source;
        /// <summary>
        /// Set far above the other intents here (4.25, 2.55).
        /// </summary>
        public override float Priority => IntentPriorities.DestroyBlock;

        public override bool DidSucceed => DestroyedAtCell.HasValue;
        public Vec2Int? DestroyedAtCell { get; private set; }
        public GroundMaterials PreviousGroundMaterial { get; private set; }
        /// <summary>
        /// PreviousGroundMaterial and PreviousHeight are written only on success and are not
        /// cleared on recycle; read them only when DidSucceed is true.
        /// </summary>
        public int? PreviousHeight { get; private set; }

        public override GridObject UseTarget => null;
        
        protected override void OnRecycle()
        {
            base.OnRecycle();

            DestroyedAtCell = null;
        }

        protected override void OnCalculateAffectedCells(List<Vec2Int> outAffectedCells)
        {
            outAffectedCells.Add(User.Transform.FrontCell);
            outAffectedCells.Add(User.Cell);
        }
        
        protected override void OnHeldUseExecute(List<Intent> outChildIntents)
        {
            var frontCell = User.Transform.FrontCell;
            
            var frontCellHeight = Grid.GetFloorHeight(frontCell);
            // Floor height 3 gives 2 and floor 0 gives -1. A missing floor gives -2, which the
            // check below rejects.
            int destroyHeight = (frontCellHeight ?? -1) - 1;

            //Verify if the target position is valid.
            //Condition 1: Cell is inside the grid boundaries.
            //Condition 2: Cell is not below ground level. (-1)
            //Condition 3: Cell is within reasonable range.
            if (!(Grid.IsInRange(frontCell) && destroyHeight >= -1) ||
                destroyHeight - User.Position.Y < -2)
            {
                // Character can only destroy blocks down to the level of the ground.
                // Character can only destroy blocks down to 1 level below their current position.
                return;
            }
            
            // Read before removal so the material that was there is what gets recorded.
            var previousGroundMaterial = Grid.GetGroundMaterialAt(frontCell);

            var obstacle = Grid.GetObjectAt(frontCell,
                (it) => it.TypeId == TypeIds.Obstacle, null);
            
            // An obstacle in the front cell stops the dig and leaves DidSucceed false.
            if (obstacle != null)
            {
                return;
            }
                
                
            // Result fields are set only if removal succeeds, so a refused removal counts as a
            // failed use.
            if (Grid.TryRemoveBlockAt(frontCell, outChildIntents))
            {
                DestroyedAtCell = frontCell;
                PreviousGroundMaterial = previousGroundMaterial;
                PreviousHeight = frontCellHeight;
                Source.DestroyedBlockPosition = frontCell.WithY(frontCellHeight.Value);
            }
        }
    }
}
