/*
 * Caches the values of enum T once per type in a shared array.
 */
using System;

namespace BrivoRo.Animo.Tools
{
    public static class EnumUtils<T> where T : unmanaged, Enum
    {
        public static readonly T[] Values = (T[])Enum.GetValues(typeof(T));
    }
}
