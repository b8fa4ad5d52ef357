/*
 * Breadth-first flood fill over the grid from a start cell, limited by Euclidean distance and an
 * optional traversal check. GetAccessibleCells lists matching cells in visit order and counts how
 * often each cell is seen as a neighbour. GetAccessibleCell takes the first match.
 * GetPeripheralCells keeps only the reached cells that were not seen from four processed
 * neighbours, which is the edge of the reached region.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Numerics;

namespace BrivoRo.Animo.Tools
{
    public static class BreadthSearch
    {
        public static int GetAccessibleCells(
            VoxelGrid grid, 
            Vec2Int start, 
            float maxDistance, 
            List<Vec2Int> outCells, 
            int? maxCount = null,
            CellCondition cellCondition = null,
            TraversalCheck traversalCheck = null,
            Dictionary<Vec2Int, int> adjacencyCounts = null)
        {
            int count = 0;
            // A maxCount of zero returns before any work, a negative one throws, and null never
            // stops early because count >= null is false.
            if (maxCount == 0) return 0;
            if (maxCount < 0) throw new ArgumentOutOfRangeException(nameof(maxCount));
            using (PooledDict<Vec2Int, int>.Acquire(out var adj))
            using (PooledSet<Vec2Int>.Acquire(out var visited))
            using (PooledList<Vec2Int>.Acquire(out var queue))
            {
                // A caller's dictionary is cleared and filled in place so the caller can read the
                // counts afterwards, as GetPeripheralCells does.
                adjacencyCounts ??= adj;
                queue.Clear();
                adjacencyCounts.Clear();
                
                // Start is entered with 0 so it is never queued again; every other cell gets its
                // first entry on first sight, which also keeps it from being queued twice.
                adjacencyCounts.Add(start, 0);
                queue.Add(start);
                while (queue.Count > 0)
                {
                    Vec2Int currentPos = queue[0];
                    queue.Remove(currentPos);
                    visited.Add(currentPos);
                    // Cells that fail cellCondition are not listed but are still expanded.
                    if (cellCondition == null || cellCondition(grid, currentPos))
                    {
                        count++;
                        outCells.Add(currentPos);
                        if (count >= maxCount)
                            return count;
                    }
                    
                    foreach (Vec2Int dir in Vec2Int.UnitDirections)
                    {
                        Vec2Int next = dir + currentPos;
                        if (adjacencyCounts.TryGetValue(next, out int a))
                        {
                            adjacencyCounts[next] = a + 1;
                            continue;
                        }
                        
                        // The count is recorded before the distance and traversal tests, so cells
                        // that are out of range or blocked still collect sightings.
                        adjacencyCounts[next] = 1;
                        if ((next - start).Magnitude > maxDistance) continue;
                        if (visited.Contains(next)) continue;
                        
                        if (traversalCheck != null && !traversalCheck(grid, currentPos, next))
                            continue;
                        
                        queue.Add(next);
                    }
                }
            }

            return count;
        }

        public static Vec2Int? GetAccessibleCell(VoxelGrid grid, Vec2Int start, CellCondition cellCondition, float maxDistance = 8f, TraversalCheck traversalCheck = null)
        {
            using (PooledList<Vec2Int>.Acquire(out var tPool))
            {
                // A maxCount of 1 stops at the first matching cell, which is the one fewest steps
                // from start.
                GetAccessibleCells(grid, start, maxDistance, tPool, 1, cellCondition, traversalCheck);
                return tPool.Count > 0 ? tPool[0] : null;
            }
        }
        
        public static void GetPeripheralCells(VoxelGrid grid, Vec2Int start, float maxDistance, HashSet<Vec2Int> wallSet, TraversalCheck traversalCheck = null)
        {
            using (PooledList<Vec2Int>.Acquire(out var pPool))
            using (PooledDict<Vec2Int, int>.Acquire(out var dict))
            {
                // pPool is only populated by accessible ones, so the set is built in reverse
                int count = GetAccessibleCells(grid, start, maxDistance, pPool, traversalCheck: traversalCheck, adjacencyCounts: dict);
                if (count == 0)
                {
                    wallSet.Add(start);
                    return;
                }
                
                foreach (Vec2Int foundCell in pPool)
                    wallSet.Add(foundCell);

                // A cell seen from four processed neighbours is dropped as interior; a count above
                // four throws.
                foreach ((Vec2Int cp, int seenTimes) in dict)
                {
                    if (seenTimes > 4) throw new Exception();
                    if (seenTimes == 4)
                        wallSet.Remove(cp);
                }
            }
        }
    }
}
