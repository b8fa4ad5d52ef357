using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;

namespace BrivoRo.Animo.Tools
{
    /// <summary>
    /// Random changes made to a fresh copy of a level's grid when it resets during play, so agents
    /// train on variations of the saved layout. Each object, character or floor column is changed
    /// with chance Probability, by at most Distance cells along each axis (height units for
    /// blocks). Wiggle(0f, 0) changes nothing.
    /// </summary>
    public class Wiggle
    {
        public float Probability { get; set; }

        public int Distance { get; set; }

        public Wiggle(float probability, int distance)
        {
            Probability = probability;
            Distance = distance;
        }

        /// <summary>
        /// Moves the regular, perceivable objects (items, plants, crystals and the like); actors,
        /// mediums and hidden markers such as invalid cells stay put.
        /// </summary>
        public void WiggleObjects(VoxelGrid grid)
        {
            using PooledList<GridObject> objects = grid.ObjectsOnGrid.GetPooledCopy(obj =>
                obj.Info.ObjectGroup == ObjectGroup.Regular && obj.Info.IsPerceivable);
            foreach (GridObject obj in objects.List)
                TryWiggle(grid, obj);
        }

        public void WiggleCharacters(VoxelGrid grid)
        {
            using PooledList<CharacterObject> characters = grid.Characters.GetPooledCopy(character => character.IsOnGrid);
            foreach (CharacterObject character in characters.List)
                TryWiggle(grid, character);
        }

        /// <summary>
        /// Raises or lowers floor columns. Cells without a floor stay empty, heights are clamped
        /// by the grid, and a column whose objects refuse the new height keeps its old one.
        /// </summary>
        public void WiggleBlocks(VoxelGrid grid)
        {
            for (int x = 0; x < grid.Size.X; x++)
            for (int z = 0; z < grid.Size.Z; z++)
            {
                Vec2Int cell = new Vec2Int(x, z);
                if (!grid.HasFloorAt(cell)) continue;
                if (grid.Random.NextDouble() >= Probability) continue;
                int delta = grid.Random.Next(-Distance, Distance + 1);
                if (delta == 0) continue;
                grid.TrySetFloorHeightImmediateAt(cell, grid.GetFloorHeight(cell) + delta);
            }
        }

        /// <summary>
        /// Moves the object to a random cell within Distance, onto that cell's surface. The move is
        /// skipped when the object left the grid during an earlier move, when the offset is zero,
        /// or when the target is deep water, where most objects would be destroyed.
        /// </summary>
        private void TryWiggle(VoxelGrid grid, GridObject obj)
        {
            if (!obj.IsOnGrid) return;
            if (grid.Random.NextDouble() >= Probability) return;
            Vec2Int offset = new Vec2Int(grid.Random.Next(-Distance, Distance + 1), grid.Random.Next(-Distance, Distance + 1));
            if (offset == Vec2Int.Zero) return;
            Vec2Int target = obj.Cell + offset;
            if (!grid.IsInRange(target)) return;
            if (grid.GetGroundMaterialAt(target) == GroundMaterials.DeepWater) return;
            obj.TryMoveImmediate(target);
        }
    }
}
