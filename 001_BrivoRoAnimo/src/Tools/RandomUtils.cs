using System;
using System.Collections.Generic;

namespace BrivoRo.Animo.Tools
{
    /// <summary>
    /// One shared, unseeded generator. System.Random is not thread-safe, so it must only be used
    /// from one thread at a time.
    /// </summary>
    public static class RandomUtils
    {
        public static readonly Random Instance = new Random();

        /// <summary>
        /// A uniformly chosen element, or null when the list is empty.
        /// </summary>
        public static T? Pick<T>(this IReadOnlyList<T> list) where T : struct
        {
            if (list.Count == 0) return null;
            return list[Instance.Next(list.Count)];
        }

        /// <summary>
        /// Fisher-Yates shuffle in place.
        /// </summary>
        public static void Shuffle<T>(this List<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = Instance.Next(i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }
    }
}
