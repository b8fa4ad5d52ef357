/*
 * Runs GridObject operations so that the intents they emit take effect at once. Each method passes
 * the grid's SimulationRunner.StrayIntents list to the underlying operation as its output list,
 * then calls FlushStrayIntents on that same runner and returns the operation's own success flag.
 * The move and rotate variants reach the runner through obj.Grid, so the object must already be on
 * a grid.
 */
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;


namespace BrivoRo.Animo
{
    public static class GridObjectExtensions
    {
        public static bool TryAddToGridImmediate(this GridObject obj, VoxelGrid grid, GridTransform transform,
            bool wasCreated)
        {
            // The runner comes from the grid argument rather than obj.Grid, and the flush runs
            // whether or not the add succeeded.
            bool success = obj.TryAddToGrid(grid, transform, wasCreated, grid.SimulationRunner.StrayIntents);
            grid.SimulationRunner.FlushStrayIntents();
            return success;
        }

        public static bool TryAddToGridImmediate(this GridObject obj, VoxelGrid grid, Vec2Int cell, bool wasCreated)
        {
            bool success = obj.TryAddToGrid(grid, cell, wasCreated, grid.SimulationRunner.StrayIntents);
            grid.SimulationRunner.FlushStrayIntents();
            return success;
        }

        public static bool TryMoveImmediate(this GridObject obj, Vec2Int cellPosition)
        {
            bool success = obj.TryMove(cellPosition, obj.Grid.SimulationRunner.StrayIntents);
            obj.Grid.SimulationRunner.FlushStrayIntents();
            return success;
        }

        public static bool TryRotateImmediate(this GridObject obj, Vec2Int direction)
        {
            bool success = obj.TryRotate(direction, obj.Grid.SimulationRunner.StrayIntents);
            obj.Grid.SimulationRunner.FlushStrayIntents();
            return success;
        }

        public static bool TryMoveImmediate(this GridObject obj, GridTransform transform)
        {
            bool success = obj.TryMove(transform, obj.Grid.SimulationRunner.StrayIntents);
            obj.Grid.SimulationRunner.FlushStrayIntents();
            return success;
        }

        public static void DestroyImmediate(this GridObject obj)
        {
            // The grid is captured before Destroy runs, so the flush goes to the runner of the
            // grid the object was on when the call began.
            VoxelGrid grid = obj.Grid;
            if (obj.WasDestroyedOrTransformed)
                throw new System.Exception("Attempting to destroy an object that has already been destroyed");
            if (grid == null)
                throw new System.Exception("Attempting to destroy an object that is not on the grid");
            obj.Destroy(grid.SimulationRunner.StrayIntents);
            grid.SimulationRunner.FlushStrayIntents();
        }

        public static bool RotateImmediate(this GridObject obj, Vec2Int targetDirection)
        {
            VoxelGrid grid = obj.Grid;
            if (grid == null)
                throw new System.Exception("Attempting to rotate an object that is not on the grid");
            bool success = obj.TryRotate(targetDirection, grid.SimulationRunner.StrayIntents);
            grid.SimulationRunner.FlushStrayIntents();
            return success;
        }

        public static void UnstunImmediate(this CharacterObject obj)
        {
            VoxelGrid grid = obj.Grid;
            // UnStun runs even when the character is off the grid, but its intent is queued and
            // flushed only when both a grid and an intent exist.
            obj.UnStun(out OnCharacterStateChangedIntent unstunIntent);
            if (grid == null || unstunIntent == null) return;
            grid.SimulationRunner.StrayIntents.Add(unstunIntent);
            grid.SimulationRunner.FlushStrayIntents();
        }
    }
}
