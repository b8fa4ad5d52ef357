using System;
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo
{
    public static class VoxelGridExtensions
    {
        /// <summary>
        /// Flushes stray intents at once, so any intents pending before this call are flushed too.
        /// </summary>
        public static bool TrySetFloorHeightImmediateAt(this VoxelGrid grid, Vec2Int cellPosition, int? newFloorHeight)
        {
            bool result = grid.TrySetFloorHeightAt(cellPosition, newFloorHeight, grid.SimulationRunner.StrayIntents);
            grid.SimulationRunner.FlushStrayIntents();
            return result;
        }
        
        /// <summary>
        /// Adds an object to this grid, with the intended type, and at a given cell.
        /// If something is already at the cell, and has anchored placement, returns null.
        /// </summary>
        public static T PlaceOnImmediate<T>(this VoxelGrid grid, Vec2Int cell) where T : GridObject
        {
            ObjectInfo info = ObjectRegistry.GetInfo(typeof(T));
            if (info == null) return null;
            TypeIds typeId = info.TypeId;
            if (!grid.CanPlace(typeId, cell)) return null;
            T obj = (T) info.CreateObject();
            if (!grid.PlaceOnImmediate(obj, cell)) return null;
            return obj;
        }
        
        /// <summary>
        /// Adds this object to the grid, respecting the <see cref="GridObjectAttribute"/> defined on it's class
        /// </summary>
        /// <returns>Whether adding this to the grid was successful</returns>
        public static bool PlaceOnImmediate(this VoxelGrid grid, GridObject obj, Vec2Int cell)
        {
            bool result = obj.TryAddToGrid(grid, cell, true, grid.SimulationRunner.StrayIntents);
            grid.SimulationRunner.FlushStrayIntents();
            return result;
        }
        
        /// <summary>
        /// Adds this object to the grid at a specific height, next to a cell.
        /// </summary>
        /// <returns>Whether this object was able to exist at this height at the adjecent cell</returns>
        public static bool PlaceOnImmediate(this VoxelGrid grid, GridObject obj, GridTransform position)
        {
            bool result = obj.TryAddToGrid(grid, position, true, grid.SimulationRunner.StrayIntents);
            grid.SimulationRunner.FlushStrayIntents();
            return result;
        }
        
        /// <summary>
        /// Immediately removes an object from a grid.
        /// </summary>
        public static void RemoveFromGridImmediate(this VoxelGrid grid, GridObject obj)
        {
            // Throws for an object on another grid or on none.
            if (obj.Grid != grid) throw new Exception("obj is not on grid");
            obj.RemoveFromGrid(grid.SimulationRunner.StrayIntents);
            grid.SimulationRunner.FlushStrayIntents();
        }

        /// <summary>
        /// Only id1's side is checked, unlike CanPlace which checks both directions.
        /// </summary>
        public static bool CanOverlap(this VoxelGrid grid, TypeIds id1, TypeIds id2) => ObjectRegistry.GetInfo(id1).CanOverlap(id2);

        [Obsolete]
        public static void SetWaterLine(this VoxelGrid grid, int waterline)
        {
            grid.Storage.SetWaterLine(waterline);
        }

        /// <summary>
        /// Whether gridObjectA has its facing "infront" of gridObjectB, and the same vise versa, where "infront" is neither the left or right of the object.
        /// This includes occupying the adjacent squares with off-set up/down sturugent is occupying.
        /// Can be used as a solid, but speically dectected, form of adjacnency.
        /// </summary>
        public static bool AreFaceToFace(this GridObject gridObjectA, GridObject gridObjectB)
        {
            // The two objects must be at heights MathHelpers.IsValidYDelta accepts before facing
            // is compared.
            if (!MathHelpers.IsValidYDelta(gridObjectA.Position, gridObjectB.Position)) return false;
            Vec2Int delta = gridObjectB.Cell - gridObjectA.Cell;
            // Each must face the other; e.g. A at (1,1) facing +X and B at (2,1) facing -X.
            return (Vec2Int) gridObjectA.Direction == delta && (Vec2Int) gridObjectB.Direction == -delta;
        }
    }
}
