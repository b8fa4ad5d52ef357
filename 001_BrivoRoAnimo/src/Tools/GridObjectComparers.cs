/*
 * Comparers for sorting. Two of them rank GridObjects by squared distance to a Position set on the
 * comparer. DictionaryComparer ranks keys by values looked up in a dictionary it holds by
 * reference.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using BrivoRo.Animo.Numerics;
using Vector3 = System.Numerics.Vector3;

namespace BrivoRo.Animo.Tools
{
    public class DistanceToVector3Comparer : IComparer<GridObject>
    {
        public Vector3? Position;
        public int Compare(GridObject a, GridObject b)
        {
            // Position must be set before sorting, or every comparison throws; null objects sort
            // before non-null ones.
            if (!Position.HasValue)
            {
                throw new Exception($"{nameof(DistanceToPositionComparer)} requires position to be set");
            }

            return (a, b) switch
            {
                (null,null) => 0,
                (null,_) => -1,
                (_,null) => 1,
                _ => MathHelpers.DistanceSqr(Position.Value, (Vector3)a.Position).CompareTo(MathHelpers.DistanceSqr(Position.Value, (Vector3)b.Position))
            };
        }
    }
    public class DistanceToPositionComparer : IComparer<GridObject>
    {
        public Vec3Int? Position;
        public int Compare(GridObject a, GridObject b)
        {
            // Same null ordering as above, with integer squared distances.
            if (!Position.HasValue)
            {
                throw new Exception($"{nameof(DistanceToPositionComparer)} requires position to be set");
            }

            return (a, b) switch
            {
                (null,null) => 0,
                (null,_) => -1,
                (_,null) => 1,
                _ => Vec3Int.DistanceSqr(Position.Value, a.Position).CompareTo(Vec3Int.DistanceSqr(Position.Value, b.Position))
            };
        }
    }

    /// <summary>
    /// Later changes to CostDict change the order at once, which is how AStar ranks by F-cost;
    /// missing keys compare as defaultValue.
    /// </summary>
    public class DictionaryComparer<TK, TV> : IComparer<TK>
        where TV : IComparable<TV>
    {
        public readonly Dictionary<TK, TV> CostDict;
        private readonly TV _defaultValue;

        public DictionaryComparer(Dictionary<TK, TV> costDict, TV defaultValue)
        {
            CostDict = costDict;
            _defaultValue = defaultValue;
        }

        public int Compare(TK a, TK b)
        {
            TV costA = CostDict.TryGetValue(a, out TV cA) ? cA : _defaultValue;
            TV costB = CostDict.TryGetValue(b, out TV cB) ? cB : _defaultValue;
            return costA.CompareTo(costB);
        }
    }
}
