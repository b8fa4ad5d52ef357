using System.Collections.Generic;
using UnityEngine;

public static class PickRandomExtensions
{
    /// <summary>
    /// A uniformly chosen element from UnityEngine.Random, or the default (null) when the list is
    /// empty.
    /// </summary>
    public static T PickRandom<T>(this IReadOnlyList<T> list)
    {
        return list.Count == 0 ? default : list[Random.Range(0, list.Count)];
    }
}
