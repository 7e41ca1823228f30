/*
 * A KeyedCollection whose keys come from a supplied delegate and which reports every change
 * through INotifyCollectionChanged and INotifyPropertyChanged. The insert, remove, set, move and
 * clear overrides each check reentrancy, run the base operation that keeps the key lookup in step,
 * then raise "Count" (only when the count changes) and "Item[]" property notifications before one
 * collection-change event. The collection-change event is raised inside a SimpleMonitor scope
 * shared with CheckReentrancy, so a change made from a handler throws when more than one handler
 * is attached.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace EvmeDex.Platform.Collections
{
    /// <example>
    /// //## Implement an ObservableCollection to a Keyed Collection
    /// public class SomethingElmModel
    /// {
    ///     public string Name { get; set; }
    ///     public int Age { get; set; }
    ///     public bool IsOld => Age >= 40;
    /// }
    /// 
    /// //## Constructing the collection
    /// // old-style KeyedCollection with key defined in a delegate
    /// var keyedCollection = new ObservableKeyedCollection`<string, SomethingElmModel`>(s => s.Name);
    /// keyedCollection.Add(new SomethingElmModel { Name = "Andy", Age = 39 });
    /// keyedCollection.Add(new SomethingElmModel { Name = "Bob", Age = 40 });
    /// 
    /// Console.WriteLine(keyedCollection["Bob"].IsOld);
    /// </example>
    public class ObservableKeyedCollection<TKey, TItem> : KeyedCollection<TKey, TItem>
        , INotifyCollectionChanged
        , INotifyPropertyChanged
    {
        /// <summary>
        /// Property names sent with PropertyChanged; "Item[]" tells bindings that indexer results
        /// may have changed.
        /// </summary>
        private const string CountString = "Count";
        private const string IndexerName = "Item[]";

        /// <summary>
        /// Called through GetKeyForItem whenever the base inserts, replaces or removes an item, so
        /// it must return the same key for an item for as long as the item stays in the collection.
        /// </summary>
        private readonly Func<TItem, TKey> _keyFunction;

        /// <summary>
        /// A null comparer makes the base use the default equality comparer for TKey.
        /// </summary>
        public ObservableKeyedCollection(Func<TItem, TKey> keyFunction) :
            this(keyFunction, null, null)
        {
        }

        public ObservableKeyedCollection(Func<TItem, TKey> keyFunction, IEqualityComparer<TKey> comparer) :
            this(keyFunction, comparer, null)
        {
        }

        /// <summary>
        /// Counts open notification scopes; BlockReentrancy raises it and CheckReentrancy reads it.
        /// </summary>
        private SimpleMonitor _monitor = new SimpleMonitor();

        public ObservableKeyedCollection(Func<TItem, TKey> keyFunction, IEqualityComparer<TKey> comparer,
            IEnumerable<TItem> collection)
            : base(comparer)
        {
            // Set before CopyFrom runs, because each copied item is keyed through this delegate.
            _keyFunction = keyFunction ?? throw new ArgumentNullException(nameof(keyFunction));

            // Initial items go through the base insert, so no change events are raised for them. A
            // null collection leaves the collection empty.
            CopyFrom(collection);
        }

        protected override TKey GetKeyForItem(TItem item) => _keyFunction(item);

        private void CopyFrom(IEnumerable<TItem> collection)
        {
            var items = Items;
            // Each item is appended at the current end, so enumeration order is kept; a duplicate
            // key throws from the base insert and leaves the items added so far in place.
            if (collection != null && items != null)
            {
                using (var enumerator = collection.GetEnumerator())
                {
                    while (enumerator.MoveNext()) 
                        base.InsertItem(items.Count, enumerator.Current);
                }
            }
        }

        /// <summary>
        /// Routes through the overridable MoveItem so that subclasses also handle public moves.
        /// </summary>
        public void Move(int oldIndex, int newIndex) => MoveItem(oldIndex, newIndex);

        protected override void ClearItems()
        {
            CheckReentrancy();
            // Clearing an empty collection raises no events.
            if (Items.Count > 0)
            {
                base.ClearItems();
                OnPropertyChanged(CountString);
                OnPropertyChanged(IndexerName);
                // One Reset event replaces per-item Remove events.
                OnCollectionReset();
            }
        }

        protected override void RemoveItem(int index)
        {
            CheckReentrancy();
            // Captured first because the Remove event needs the item after it has left the list.
            var removedItem = this[index];

            base.RemoveItem(index);

            OnPropertyChanged(CountString);
            OnPropertyChanged(IndexerName);
            OnCollectionChanged(NotifyCollectionChangedAction.Remove, removedItem, index);
        }

        protected override void InsertItem(int index, TItem item)
        {
            CheckReentrancy();
            // The base insert registers the key, so a duplicate key throws here before any event
            // is raised.
            base.InsertItem(index, item);

            OnPropertyChanged(CountString);
            OnPropertyChanged(IndexerName);
            OnCollectionChanged(NotifyCollectionChangedAction.Add, item, index);
        }

        protected override void SetItem(int index, TItem item)
        {
            CheckReentrancy();
            var oldItem = this[index];

            base.SetItem(index, item);

            // The count is unchanged by a replace, so only the indexer notification is raised.
            OnPropertyChanged(IndexerName);
            OnCollectionChanged(NotifyCollectionChangedAction.Replace, oldItem, item, index);
        }

        /// <summary>
        /// Uses the base remove and insert directly so that only one Move event is raised. newIndex
        /// counts after the removal: on [A,B,C], Move(0,2) gives [B,C] and then [B,C,A].
        /// </summary>
        protected virtual void MoveItem(int oldIndex, int newIndex)
        {
            CheckReentrancy();
            var removedItem = this[oldIndex];

            base.RemoveItem(oldIndex);
            base.InsertItem(newIndex, removedItem);

            OnPropertyChanged(IndexerName);
            OnCollectionChanged(NotifyCollectionChangedAction.Move, removedItem, newIndex, oldIndex);
        }

        /// <summary>
        /// Protected so that subclasses can raise or override it; interface subscribers reach it
        /// through the explicit implementation below.
        /// </summary>
        [field: NonSerialized] protected virtual event PropertyChangedEventHandler PropertyChanged;

        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add => PropertyChanged += value;

            remove => PropertyChanged -= value;
        }

        [field: NonSerialized()] public virtual event NotifyCollectionChangedEventHandler CollectionChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e) => 
            PropertyChanged?.Invoke(this, e);

        protected void OnPropertyChanged(string propertyName) => 
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));

        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (CollectionChanged != null)
            {
                // The using block lowers the busy count again even when a handler throws.
                using (BlockReentrancy())
                {
                    CollectionChanged(this, e);
                }
            }
        }

        private void OnCollectionChanged(NotifyCollectionChangedAction action, object item, int index) => 
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(action, item, index));

        private void OnCollectionChanged(NotifyCollectionChangedAction action, object item, int index,
            int oldIndex) =>
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(action, item, index, oldIndex));

        /// <summary>
        /// The framework constructor takes the new item before the old one, so the arguments are
        /// swapped here.
        /// </summary>
        private void OnCollectionChanged(NotifyCollectionChangedAction action, object oldItem, object newItem,
            int index) =>
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(action, newItem, oldItem, index));

        private void OnCollectionReset() =>
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));

        protected IDisposable BlockReentrancy()
        {
            _monitor.Enter();
            return _monitor;
        }

        protected void CheckReentrancy()
        {
            // Throws only during a notification when more than one handler is attached, so a
            // single handler may still change the collection from its callback.
            if (_monitor.Busy && CollectionChanged != null && CollectionChanged.GetInvocationList().Length > 1)
            {
                throw new InvalidOperationException();
            }
        }

        [Serializable]
        [TypeForwardedFrom("WindowsBase, Version=3.0.0.0, Culture=Neutral, PublicKeyToken=31bf3856ad364e35")]
        private class SimpleMonitor : IDisposable
        {
            public void Dispose()
            {
                _busyCount--;
            }

            public void Enter()
            {
                _busyCount++;
            }

            public bool Busy => _busyCount > 0;

            private int _busyCount;
        }
    }
}
