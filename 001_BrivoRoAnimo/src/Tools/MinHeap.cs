using System.Collections.Generic;

namespace BrivoRo.Animo.Tools
{
    /// <summary>
    /// Binary heap; Extract takes out the smallest item by the comparer. The comparer is consulted
    /// only while items are inserted or extracted, so an item whose key changes afterwards keeps
    /// its place until the heap is next reordered around it. Extract on an empty heap throws.
    /// </summary>
    public class MinHeap<T>
    {
        private readonly List<T> _items = new List<T>();
        private readonly IComparer<T> _comparer;

        public MinHeap(IComparer<T> comparer) => _comparer = comparer;

        public int Count => _items.Count;

        public void Clear() => _items.Clear();

        public void Insert(T item)
        {
            _items.Add(item);
            int i = _items.Count - 1;
            while (i > 0)
            {
                int parent = (i - 1) / 2;
                if (_comparer.Compare(_items[i], _items[parent]) >= 0) break;
                (_items[i], _items[parent]) = (_items[parent], _items[i]);
                i = parent;
            }
        }

        public T Extract()
        {
            T min = _items[0];
            int last = _items.Count - 1;
            _items[0] = _items[last];
            _items.RemoveAt(last);

            int i = 0;
            while (true)
            {
                int left = i * 2 + 1;
                if (left >= _items.Count) break;
                int right = left + 1;
                int smallest = right < _items.Count && _comparer.Compare(_items[right], _items[left]) < 0 ? right : left;
                if (_comparer.Compare(_items[smallest], _items[i]) >= 0) break;
                (_items[i], _items[smallest]) = (_items[smallest], _items[i]);
                i = smallest;
            }

            return min;
        }
    }
}
