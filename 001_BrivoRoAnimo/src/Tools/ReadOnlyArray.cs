using System.Collections;
using System.Collections.Generic;

namespace BrivoRo.Animo.Tools
{
    /// <summary>
    /// A read-only view of an array. It wraps the array rather than copying it.
    /// </summary>
    public readonly struct ReadOnlyArray<T> : IReadOnlyList<T>
    {
        private readonly T[] _array;

        public ReadOnlyArray(T[] array) => _array = array;

        public int Count => _array.Length;

        public T this[int index] => _array[index];

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)_array).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public static implicit operator ReadOnlyArray<T>(T[] array) => new ReadOnlyArray<T>(array);
    }
}
