using System;
using System.Collections;
using System.Collections.Generic;

namespace BrivoRo.Animo.Tools
{
    /// <summary>
    /// A read-only view of a List. It wraps the list rather than copying it, so later changes to
    /// the list show through.
    /// </summary>
    public readonly struct ReadOnlyList<T> : IReadOnlyList<T>
    {
        public static readonly ReadOnlyList<T> Empty = new ReadOnlyList<T>(new List<T>());

        private readonly List<T> _list;

        public ReadOnlyList(List<T> list) => _list = list;

        public int Count => _list.Count;

        public T this[int index] => _list[index];

        public bool Exists(Predicate<T> match) => _list.Exists(match);

        /// <summary>
        /// The list's own struct enumerator, so foreach allocates nothing.
        /// </summary>
        public List<T>.Enumerator GetEnumerator() => _list.GetEnumerator();

        IEnumerator<T> IEnumerable<T>.GetEnumerator() => GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public static implicit operator ReadOnlyList<T>(List<T> list) => new ReadOnlyList<T>(list);
    }
}
