using System;
using System.Collections.Generic;

namespace BrivoRo.Animo.Tools
{
    /// <summary>
    /// A lease on a Dictionary taken from a per-thread pool. Dispose clears the dictionary and
    /// returns it to the pool. Copies of a lease share the same dictionary, so only one of them may
    /// be disposed.
    /// </summary>
    public readonly struct PooledDict<TKey, TValue> : IDisposable
    {
        [ThreadStatic] private static Stack<Dictionary<TKey, TValue>> _Pool;

        public Dictionary<TKey, TValue> Dict { get; }

        private PooledDict(Dictionary<TKey, TValue> dict) => Dict = dict;

        public static PooledDict<TKey, TValue> Acquire()
        {
            _Pool ??= new Stack<Dictionary<TKey, TValue>>();
            return new PooledDict<TKey, TValue>(_Pool.Count > 0 ? _Pool.Pop() : new Dictionary<TKey, TValue>());
        }

        public static PooledDict<TKey, TValue> Acquire(out Dictionary<TKey, TValue> dict)
        {
            PooledDict<TKey, TValue> lease = Acquire();
            dict = lease.Dict;
            return lease;
        }

        public void Dispose()
        {
            Dict.Clear();
            _Pool ??= new Stack<Dictionary<TKey, TValue>>();
            _Pool.Push(Dict);
        }
    }
}
