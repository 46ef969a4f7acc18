// Stand-in for the CuteIO library's MList: a list that the states use for their child collections.
using System.Collections;
using System.Collections.Generic;

namespace CuteIO
{
    public class MList<T> : ICollection<T>
    {
        private readonly List<T> _items = new List<T>();

        public int Count { get { return _items.Count; } }

        public bool IsReadOnly { get { return false; } }

        public void Add(T item) { _items.Add(item); }

        public void Clear() { _items.Clear(); }

        public bool Contains(T item) { return _items.Contains(item); }

        public void CopyTo(T[] array, int arrayIndex) { _items.CopyTo(array, arrayIndex); }

        public bool Remove(T item) { return _items.Remove(item); }

        public IEnumerator<T> GetEnumerator() { return _items.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return _items.GetEnumerator(); }
    }
}
