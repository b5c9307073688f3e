/*
 * Keeps key/value pairs in a list that fixes their order, plus a map from each key to its list
 * position. Lookups go through the map, and enumeration follows insertion order. Each change
 * updates both stores first. It then raises CollectionChanged with the affected position, followed
 * by PropertyChanged for the derived properties, so bound lists read the new state.
 */
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;

namespace DorsaTia.Models
{
    /// <summary>
    /// A dictionary that keeps its entries in insertion order and tells bound lists (combo boxes)
    /// when entries are added, replaced or removed.
    /// </summary>
    public class ObservableDictionary<TKey, TValue> : IDictionary<TKey, TValue>, IReadOnlyDictionary<TKey, TValue>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        /// <summary>
        /// Pairs in insertion order; their positions are the indexes reported in the change events.
        /// </summary>
        private readonly List<KeyValuePair<TKey, TValue>> entries = new List<KeyValuePair<TKey, TValue>>();
        /// <summary>
        /// Maps each key to its position in entries. Every method that changes entries keeps this
        /// in step, because all lookups trust it.
        /// </summary>
        private readonly Dictionary<TKey, int> indexes = new Dictionary<TKey, int>();

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public TValue this[TKey key]
        {
            get { return entries[indexes[key]].Value; }
            // An existing key keeps its position, and only Values is announced because Count and
            // Keys do not change. A new key is appended as in Add.
            set
            {
                if (indexes.TryGetValue(key, out int index))
                {
                    var oldItem = entries[index];
                    var newItem = new KeyValuePair<TKey, TValue>(key, value);
                    entries[index] = newItem;
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, newItem, oldItem, index));
                    OnPropertyChanged("Values");
                }
                else
                {
                    Add(key, value);
                }
            }
        }

        /// <summary>
        /// Each read builds a new list in insertion order, so the result does not follow later
        /// changes, and editing it does not touch the dictionary.
        /// </summary>
        public ICollection<TKey> Keys => entries.Select(e => e.Key).ToList();
        public ICollection<TValue> Values => entries.Select(e => e.Value).ToList();
        IEnumerable<TKey> IReadOnlyDictionary<TKey, TValue>.Keys => Keys;
        IEnumerable<TValue> IReadOnlyDictionary<TKey, TValue>.Values => Values;
        public int Count => entries.Count;
        public bool IsReadOnly => false;

        public void Add(TKey key, TValue value)
        {
            if (indexes.ContainsKey(key))
            {
                throw new ArgumentException("An item with the same key has already been added.", nameof(key));
            }
            var item = new KeyValuePair<TKey, TValue>(key, value);
            // The new position is the count before appending: with two entries present, the third
            // key gets 2.
            indexes[key] = entries.Count;
            entries.Add(item);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, entries.Count - 1));
            OnCountChanged();
        }

        public void Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);

        public bool Remove(TKey key)
        {
            if (!indexes.TryGetValue(key, out int index))
            {
                return false;
            }
            var item = entries[index];
            entries.RemoveAt(index);
            // RemoveAt shifts every later entry down by one, so the whole map is rebuilt. With
            // keys A, B, C, removing B moves C from 2 to 1. The event still reports B's old
            // position, 1.
            Reindex();
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
            OnCountChanged();
            return true;
        }

        /// <summary>
        /// Removes only when both the key and the stored value match, as Contains checks.
        /// </summary>
        public bool Remove(KeyValuePair<TKey, TValue> item) => Contains(item) && Remove(item.Key);

        public void Clear()
        {
            entries.Clear();
            indexes.Clear();
            // Reset tells bound lists to reread everything instead of receiving one Remove per
            // entry.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            OnCountChanged();
        }

        public bool ContainsKey(TKey key) => indexes.ContainsKey(key);

        /// <summary>
        /// The value is compared with the default equality comparer of TValue, so a matching key
        /// with a different value gives false.
        /// </summary>
        public bool Contains(KeyValuePair<TKey, TValue> item) =>
            indexes.TryGetValue(item.Key, out int index) && EqualityComparer<TValue>.Default.Equals(entries[index].Value, item.Value);

        public bool TryGetValue(TKey key, out TValue value)
        {
            if (indexes.TryGetValue(key, out int index))
            {
                value = entries[index].Value;
                return true;
            }
            value = default;
            return false;
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => entries.CopyTo(array, arrayIndex);

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private void Reindex()
        {
            indexes.Clear();
            for (int i = 0; i < entries.Count; i++)
            {
                indexes[entries[i].Key] = i;
            }
        }

        private void OnCountChanged()
        {
            OnPropertyChanged(nameof(Count));
            // "Item[]" is the name WPF bindings use for the indexer, so bindings through the
            // indexer refresh as well.
            OnPropertyChanged("Item[]");
            OnPropertyChanged(nameof(Keys));
            OnPropertyChanged(nameof(Values));
        }

        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e) => CollectionChanged?.Invoke(this, e);

        protected virtual void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
