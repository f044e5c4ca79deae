// Stands in for ThinkGeo.MapSuite.GeoCollection<T> (ThinkGeo MapSuite): an ordered list whose items also have string keys
// (layers by name, features by id).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ThinkGeo.MapSuite.Layers;
using ThinkGeo.MapSuite.Shapes;

namespace ThinkGeo.MapSuite
{
    public partial class GeoCollection<T> : IEnumerable<T>
    {
        private readonly List<KeyValuePair<string, T>> _items = new List<KeyValuePair<string, T>>();

        public int Count => _items.Count;

        public T this[int index]
        {
            get => _items[index].Value;
            set => _items[index] = new KeyValuePair<string, T>(_items[index].Key, value);
        }

        public T this[string key]
        {
            get
            {
                int i = IndexOfKey(key);
                if (i < 0) throw new KeyNotFoundException(key);
                return _items[i].Value;
            }
            set
            {
                int i = IndexOfKey(key);
                if (i < 0) Add(key, value);
                else _items[i] = new KeyValuePair<string, T>(key, value);
            }
        }

        /// <summary>Adds with the item's own key: a feature's id, a layer's name (a new id when it has none).</summary>
        public void Add(T item) => Add(KeyOf(item), item);

        public void Add(string key, T item)
        {
            if (IndexOfKey(key) >= 0) throw new ArgumentException("An item with the key " + key + " already exists.");
            _items.Add(new KeyValuePair<string, T>(key, item));
        }

        public void Insert(int index, T item) => _items.Insert(index, new KeyValuePair<string, T>(KeyOf(item), item));

        public bool Contains(string key) => IndexOfKey(key) >= 0;
        public bool Contains(T item) => IndexOf(item) >= 0;

        public int IndexOf(T item) => _items.FindIndex(kv => ReferenceEquals(kv.Value, item) || Equals(kv.Value, item));

        public bool Remove(string key)
        {
            int i = IndexOfKey(key);
            if (i < 0) return false;
            _items.RemoveAt(i);
            return true;
        }

        public void RemoveAt(int index) => _items.RemoveAt(index);

        public void Clear() => _items.Clear();

        public Collection<string> GetKeys() => new Collection<string>(_items.Select(kv => kv.Key).ToList());

        public IEnumerator<T> GetEnumerator() => _items.Select(kv => kv.Value).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private int IndexOfKey(string key) => _items.FindIndex(kv => kv.Key == key);

        private static string KeyOf(T item)
        {
            if (item is Feature f && !string.IsNullOrEmpty(f.Id)) return f.Id;
            if (item is Layer l && !string.IsNullOrEmpty(l.Name)) return l.Name;
            return Guid.NewGuid().ToString();
        }
    }
}
