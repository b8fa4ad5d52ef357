using System;
using System.Collections.Generic;

namespace BrivoRo.Animo.Tools
{
    /// <summary>
    /// A lease on a List taken from a per-thread pool. Dispose clears the list and returns it to
    /// the pool, so the list must not be used after that. Copies of a lease share the same list,
    /// so only one of them may be disposed.
    /// </summary>
    public readonly struct PooledList<T> : IDisposable
    {
        [ThreadStatic] private static Stack<List<T>> _Pool;

        public List<T> List { get; }

        private PooledList(List<T> list) => List = list;

        public static PooledList<T> Acquire()
        {
            _Pool ??= new Stack<List<T>>();
            return new PooledList<T>(_Pool.Count > 0 ? _Pool.Pop() : new List<T>());
        }

        public static PooledList<T> Acquire(out List<T> list)
        {
            PooledList<T> lease = Acquire();
            list = lease.List;
            return lease;
        }

        public void Dispose()
        {
            List.Clear();
            _Pool ??= new Stack<List<T>>();
            _Pool.Push(List);
        }
    }
}
