using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace EvmeDex.Platform.Utility
{
    /// <summary>
    /// An unchangeable copy of a sequence; two lists are equal (==) when they hold equal items in the same order.
    /// </summary>
    public sealed class ReadOnlyList<T> : IReadOnlyList<T>
    {
        public static readonly ReadOnlyList<T> Empty = new ReadOnlyList<T>(Enumerable.Empty<T>());

        private readonly T[] _items;

        public ReadOnlyList(IEnumerable<T> items)
        {
            _items = items.ToArray();
        }

        public int Count => _items.Length;

        public T this[int index] => _items[index];

        public IEnumerator<T> GetEnumerator()
        {
            return ((IEnumerable<T>)_items).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        public override bool Equals(object obj)
        {
            ReadOnlyList<T> other = obj as ReadOnlyList<T>;
            return other != null && (ReferenceEquals(this, other) || _items.SequenceEqual(other._items));
        }

        public override int GetHashCode()
        {
            int hash = _items.Length;
            foreach (T item in _items)
                hash = hash * 31 + (item == null ? 0 : item.GetHashCode());
            return hash;
        }

        public static bool operator ==(ReadOnlyList<T> a, ReadOnlyList<T> b)
        {
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(ReadOnlyList<T> a, ReadOnlyList<T> b)
        {
            return !(a == b);
        }
    }
}
