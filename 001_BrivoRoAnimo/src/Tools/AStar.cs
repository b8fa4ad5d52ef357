/*
 * Finds a path from start to end by A* over grid cells, one cell per step at unit cost, ranked by
 * a squared-Euclidean estimate and limited to maxDistance from start. GetPathTo first asks
 * BreadthSearch for the peripheral cells within 3 of end, and it stops once all of them have been
 * extracted. If end is not reached, it returns a partial path to the node with the lowest
 * estimate. The search tables are static, so each call clears and refills them, and the heap ranks
 * nodes by reading FCost through its comparer.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Numerics;

namespace BrivoRo.Animo.Tools
{
    public static class AStar
    {
        private static readonly Dictionary<Vec2Int, Vec2Int> CameFrom = new Dictionary<Vec2Int, Vec2Int>();

        private static readonly Dictionary<Vec2Int, int> GCost = new Dictionary<Vec2Int, int>();

        // We'll pass a custom comparer to the MinHeap that sorts by F-cost
        private static readonly Dictionary<Vec2Int, int> FCost = new Dictionary<Vec2Int, int>();
        private static readonly MinHeap<Vec2Int> ToVisit;
        private static readonly HashSet<Vec2Int> ExitPoints = new HashSet<Vec2Int>();
        /// <summary>
        /// Holds FCost by reference, so nodes rank by their current FCost entry; a node with no
        /// entry ranks as int.MaxValue.
        /// </summary>
        private static readonly IComparer<Vec2Int> Comparer = new DictionaryComparer<Vec2Int, int>(FCost, int.MaxValue);
        private static TypeIds PlacementCheckType = TypeIds.Character;

        static AStar()
        {
            ToVisit = new MinHeap<Vec2Int>(Comparer);
        }
        
        /// <summary>
        /// Squared distance, e.g. (0,0) to (3,4) gives 25, not 5.
        /// </summary>
        private static int CostEstimator(Vec2Int start, Vec2Int target)
        {
            // Squared Euclidean
            return Vec2Int.DistanceSqr(start, target);
        }

        private static TraversalCheck _ForwardCheck;
        /// <summary>
        /// Swaps from and to and negates the caller's check, which it reads through _ForwardCheck;
        /// that field is set only around the GetPeripheralCells call.
        /// </summary>
        private static readonly TraversalCheck InverseCheck = (grid, from, to) => !_ForwardCheck(grid, to, from);

        public static bool GetPathTo(VoxelGrid grid, Vec2Int start, Vec2Int end, List<Vec2Int> outPath, float? maxDistance = 8f, TraversalCheck check = null)
        {
            using (PooledSet<Vec2Int>.Acquire(out var exitPoints))
            {
                check ??= StandardTraversal;
                _ForwardCheck = check;
                BreadthSearch.GetPeripheralCells(grid, end, 3, exitPoints, InverseCheck);
                _ForwardCheck = null;

                ToVisit.Clear();
                ToVisit.Insert(start);

                CameFrom.Clear();

                GCost.Clear();
                GCost[start] = 0;

                FCost.Clear();
                int estimatedCost = CostEstimator(start, end);
                FCost[start] = CostEstimator(start, end);

                (Vec2Int bestKeyNode, int minDistance, int minSteps) = (start, estimatedCost, 0);

                // Null stays null here, which disables the range limit; the default of 8 gives 64,
                // so a neighbour at an offset of (8,1) from start (65) is skipped.
                float? maxDistanceSqr = maxDistance * maxDistance;
                while (ToVisit.Count > 0)
                {
                    // Extract the node with the lowest F-cost
                    Vec2Int current = ToVisit.Extract();
                    if (current == end)
                    {
                        ReconstructPath(current, outPath);
                        return true;
                    }

                    // Remove runs on every extracted node; the break fires only on the removal
                    // that empties the set.
                    if (exitPoints.Remove(current) && exitPoints.Count == 0)
                    {
                        // We reached the last exit point, so we can stop
                        break;
                    }

                    // Check neighbors
                    foreach (Vec2Int dir in Vec2Int.UnitDirections)
                    {
                        Vec2Int neighbor = dir + current;
                        
                        if (maxDistanceSqr != null && start.DistanceSqrTo(neighbor) > maxDistanceSqr)
                        {
                            continue;
                        }

                        if (!grid.IsInRange(neighbor))
                        {
                            continue;
                        }
                        
                        if (!check(grid, current, neighbor)) continue;

                        // The cost of going from start to a neighbor is the current g + 1
                        int tentativeGCost = GCost[current] + 1;

                        // If this path is better than any previous one, record it
                        if (GCost.TryGetValue(neighbor, out int gCost) && gCost <= tentativeGCost)
                        {
                            continue;
                        }
                        
                        CameFrom[neighbor] = current;
                        GCost[neighbor] = tentativeGCost;
                        int h = CostEstimator(neighbor, end);
                        FCost[neighbor] = tentativeGCost + h;
                        ToVisit.Insert(neighbor);
                        
                        // LOAD FACTOR:
                        // Find a key node if our pathfinding gets bogged down
                        if (minDistance > h || minDistance == h && minSteps > tentativeGCost)
                            (bestKeyNode, minDistance, minSteps) = (neighbor, h, tentativeGCost);
                    }
                }

                ReconstructPath(bestKeyNode, outPath);
                return false;
            }
        }

        /// <summary>
        /// Blocks a step into deep water, a climb of more than one height unit, or a cell where
        /// PlacementCheckType cannot be placed; e.g. heights 2 to 4 fail and 4 to 0 pass.
        /// </summary>
        private static bool StandardTraversal(VoxelGrid grid, Vec2Int from, Vec2Int to)
        {
            if (grid.GetGroundMaterialAt(to) == GroundMaterials.DeepWater) return false;
            
            int a = grid.GetSurfaceHeight(from);
            int b = grid.GetSurfaceHeight(to);
            if (b - a > 1)
                return false;

            if (!grid.CanPlace(PlacementCheckType, to))
                return false;

            return true;
        }

        /// <summary>
        /// Constructs the path by walking backward from the end position.
        /// </summary>
        private static void ReconstructPath(Vec2Int currentFloor, List<Vec2Int> outPath)
        {
            outPath.Clear();
            // Start is never given a CameFrom entry, so it is left out and the reversed list
            // begins with the first step.
            while (CameFrom.TryGetValue(currentFloor, out Vec2Int prev))
            {
                outPath.Add(currentFloor);
                currentFloor = prev;
            }

            outPath.Reverse();
        }

        public static Vec2Int? GetNextStepTo(VoxelGrid grid, Vec2Int start, Vec2Int end, float? maxDistance = 8f, TraversalCheck check = null)
        {
            if (start == end) return null;
            using PooledList<Vec2Int> path = PooledList<Vec2Int>.Acquire();
            // The result is ignored, so a failed search still yields the first step of its partial
            // path.
            GetPathTo(grid, start, end, path.List, maxDistance, check);
            return path.List.Count > 0 ? path.List[0] : null;
        }
    }
}
