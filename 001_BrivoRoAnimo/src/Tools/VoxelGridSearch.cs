using System;
using System.Collections.Generic;
using BrivoRo.Animo.Numerics;

namespace BrivoRo.Animo.Tools
{
    /// <summary>
    /// Breadth-first search over surface positions. The queue and visited set are reused between
    /// calls, so one instance must not run two searches at once, including from inside a
    /// condition.
    /// </summary>
    public class VoxelGridSearch
    {
        private readonly Queue<Vec3Int> _toVisit = new Queue<Vec3Int>();
        private readonly HashSet<Vec2Int> _visited = new HashSet<Vec2Int>();

        /// <summary>
        /// Visits the surface positions reachable from start, nearest steps first and neighbours in
        /// Vec2Int.UnitDirections order, and stops at the first one for which condition returns
        /// true. data is handed to condition unchanged. A null traversal allows a step to any
        /// in-range neighbour. Returns whether the condition was met.
        /// </summary>
        public bool Search(VoxelGrid grid, Vec2Int start, TraversalCheck traversal, Func<object, Vec3Int, bool> condition, object data)
        {
            _toVisit.Clear();
            _visited.Clear();
            _toVisit.Enqueue(grid.GetSurfacePosition(start));
            _visited.Add(start);

            while (_toVisit.Count > 0)
            {
                Vec3Int current = _toVisit.Dequeue();
                if (condition(data, current)) return true;

                foreach (Vec2Int dir in Vec2Int.UnitDirections)
                {
                    Vec2Int next = current.XZ + dir;
                    if (!grid.IsInRange(next)) continue;
                    if (_visited.Contains(next)) continue;
                    // A cell refused from this side stays unvisited, so it can still be reached
                    // from another neighbour.
                    if (traversal != null && !traversal(grid, current.XZ, next)) continue;

                    _visited.Add(next);
                    _toVisit.Enqueue(grid.GetSurfacePosition(next));
                }
            }

            return false;
        }
    }
}
