/*
 * Grid helpers: array dimensions as vectors, conversion of cells to surface positions, and the
 * cells of one origin-anchored rectangle that lie outside a smaller one. They also pick random
 * free cells next to an object and enumerate offsets in order of distance from the origin. The
 * distance enumeration reads a static, sorted cell cache that all enumerators share and that grows
 * on demand.
 */
using System.Collections;
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Numerics;

namespace BrivoRo.Animo.Tools
{
    public static class GridUtils
    {
        /* To Surface Positions */
        public static Vec2Int VectorSize<T>(this T[,] array) => new Vec2Int(array.GetLength(0), array.GetLength(1));
        
        public static Vec3Int VectorSize<T>(this T[,,] array) => new Vec3Int(array.GetLength(0), array.GetLength(1), array.GetLength(2));
        
        public static Vec3Int ToSurface(this Vec2Int cell, VoxelGrid grid) => grid.GetSurfacePosition(cell);

        public static GridTransform ToSurfaceTransform(this Vec2Int cell, VoxelGrid grid) =>
            new GridTransform(grid.GetSurfacePosition(cell));
        
        /// <summary>
        /// Yields the cells of the larger rectangle outside the smaller, both anchored at 0,0:
        /// larger (3,3) and smaller (2,2) give (0,2),(1,2),(2,2) then (2,0),(2,1), five of nine
        /// cells.
        /// </summary>
        internal static IEnumerable<Vec2Int> SubtractGridSets(Vec2Int largerSize, Vec2Int smallerSize)
        {
            if (smallerSize.X > largerSize.X && smallerSize.Z > largerSize.Z) yield break;
            for (int x = 0; x < largerSize.X; x++)
                for (int z = smallerSize.Z; z < largerSize.Z; z++)
                    yield return new Vec2Int(x, z);
            for (int x = smallerSize.X; x < largerSize.X; x++)
                for (int z = 0; z < smallerSize.Z; z++)
                    yield return new Vec2Int(x, z);
        }
        
        public static Vec2Int? GetAdjacentPositionForObject(
            VoxelGrid grid, 
            Vec3Int origin, 
            TypeIds typeId)
        {
            using (PooledList<Vec2Int>.Acquire(out var pool))
            {
                GetAdjacentPositionsForObject(grid, origin, 1, typeId, pool);
                if (pool.Count == 0)
                    return null;
                return pool[0];
            }
        }
        
        public static void GetAdjacentPositionsForObject(
            VoxelGrid grid, 
            Vec3Int origin, 
            int maxNumberOfPositions, 
            TypeIds typeId, 
            List<Vec2Int> outValidPositionsPool)
        {
            using PooledList<Vec3Int> temp = PooledList<Vec3Int>.Acquire();
            foreach (Vec2Int dirXz in Vec2Int.AdjacentDirections)
                temp.List.Add(origin + dirXz.X0Z);
            // Shuffled so that repeated calls pick among free neighbours at random.
            RandomUtils.Shuffle(temp.List);
            foreach (Vec3Int position in temp.List)
            {
                if (!grid.CanPlace(typeId, position.XZ)) continue;
                
                outValidPositionsPool.Add(position.XZ);
                // The list is not cleared, so entries already in it count towards
                // maxNumberOfPositions.
                if (outValidPositionsPool.Count >= maxNumberOfPositions)
                    break;
            }
        }

        public static EuclideanGridEnumerable IterateByDistance(float maxDistance) => new(maxDistance);
        
        public readonly struct EuclideanGridEnumerable : IEnumerable<Vec2Int>
        {
            private readonly float _maxDistance;
            
            public EuclideanGridEnumerable(float maxDistance) => _maxDistance = maxDistance;
            
            public EuclideanGridEnumerator GetEnumerator() => new EuclideanGridEnumerator(_maxDistance);
            IEnumerator<Vec2Int> IEnumerable<Vec2Int>.GetEnumerator() => GetEnumerator();
            
            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        }

        public struct EuclideanGridEnumerator : IEnumerator<Vec2Int>
        {
            /// <summary>
            /// Starts with only the origin and _LastSqrDistance at -1, so the first MoveNext always
            /// builds the real cache.
            /// </summary>
            private static Vec2Int[] _CellCache = new[] { Vec2Int.Zero };
            private static int _LastDistance = -1;
            private static int _LastSqrDistance = -1;
            private const int GrowthAmount = 8;
            
            private static readonly Comparer<Vec2Int> Comparer = 
                Comparer<Vec2Int>.Create(CompareVectors);
            
            /// <summary>
            /// Orders by squared length, then Z, then X, which is a total order. The cells within
            /// any radius therefore come in the same sequence in every cache size, and an index
            /// stays valid after the cache grows.
            /// </summary>
            private static int CompareVectors(Vec2Int a, Vec2Int b)
            {
                int comparison = a.SqrMagnitude.CompareTo(b.SqrMagnitude);
                if (comparison != 0) return comparison;
                
                comparison = a.Z.CompareTo(b.Z);
                if(comparison != 0) return comparison;

                comparison = a.X.CompareTo(b.X);
                return comparison;
            }

            private int _i;
            private readonly float _maxSqrDistance;

            public EuclideanGridEnumerator(float maxDistance)
            {
                _maxSqrDistance = maxDistance * maxDistance;
                _i = -1;
            }

            public static void GenerateCache()
            {
                // Each build widens the square by GrowthAmount: first 8, giving 17 by 17 = 289
                // cells and a complete squared radius of 64, then 16 with 1089 cells.
                int cacheSize = _LastDistance == -1 ? GrowthAmount : _LastDistance + GrowthAmount;
                int fullSize = cacheSize * 2 + 1;
                Vec2Int[] cells = new Vec2Int[fullSize * fullSize];
                int j = 0;
                for (int x = -cacheSize; x <= cacheSize; x++)
                for (int z = -cacheSize; z <= cacheSize; z++)
                    cells[j++] = new Vec2Int(x, z);
                
                System.Array.Sort(cells, Comparer);
                _CellCache = cells;
                _LastDistance = cacheSize;
                // Only the circle inside the square is complete, so cells past cacheSize squared
                // are not all present and trigger a rebuild.
                _LastSqrDistance = cacheSize * cacheSize;
            }

            public bool MoveNext()
            {
                _i++;
                int distance = _CellCache[_i].SqrMagnitude;
                // Reaching a cell beyond the complete radius rebuilds the larger cache and reads
                // the same index again.
                if (distance > _LastSqrDistance)
                {
                    GenerateCache();
                    distance = _CellCache[_i].SqrMagnitude;
                }
                // Enumeration ends at the first cell past maxDistance squared, e.g. a maxDistance
                // of 1.5 gives the origin and its eight neighbours.
                return distance <= _maxSqrDistance;
            }

            public void Reset() => _i = -1;

            public Vec2Int Current => _CellCache[_i];
            object IEnumerator.Current => Current;

            public void Dispose()
            {
            }
        }
        
    }
}
