using System;
using System.Collections.Generic;

namespace BrivoRo.Animo.Tools
{
    /// <summary>
    /// A lease on a HashSet taken from a per-thread pool; Dispose hands the set to Return. Sets can
    /// also be taken with Get and given back with Return directly. Copies of a lease share the same
    /// set, so only one of them may be disposed.
    /// </summary>
    public readonly struct PooledSet<T> : IDisposable
    {
        [ThreadStatic] private static Stack<HashSet<T>> _Pool;

        private readonly HashSet<T> _set;

        private PooledSet(HashSet<T> set) => _set = set;

        public static HashSet<T> Get()
        {
            _Pool ??= new Stack<HashSet<T>>();
            return _Pool.Count > 0 ? _Pool.Pop() : new HashSet<T>();
        }

        /// <summary>
        /// Clears the set and puts it back in the pool, so it must not be used afterwards.
        /// </summary>
        public static void Return(HashSet<T> set)
        {
            set.Clear();
            _Pool ??= new Stack<HashSet<T>>();
            _Pool.Push(set);
        }

        public static PooledSet<T> Acquire(out HashSet<T> set)
        {
            set = Get();
            return new PooledSet<T>(set);
        }

        public void Dispose() => Return(_set);
    }
}
