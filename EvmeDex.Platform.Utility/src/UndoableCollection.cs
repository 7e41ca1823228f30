/*
 * An ObservableCollection that reports each change as an undo step to its Owner and stores its own
 * copies of any IUndoable elements. Each overridden mutator checks reentrancy and read-only state,
 * then calls StoreUndo with the inverse action. It uses the returned UndoStatus to decide whether
 * a displaced element is flagged as removed or detached, changes the list, raises notifications
 * and calls SetModified up the Owner chain. Without an Owner, StoreUndo returns UndoStatus.None
 * and nothing is recorded. Snapshot keeps a cached read-only copy until the next recorded change,
 * and equality is element by element.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace EvmeDex.Platform.Utility
{
    /// <summary>
    /// The IEquatable&lt;T&gt; constraint supplies the Equals used by SetItem and IsEqual; every
    /// constructor rejects a value type T that also implements IUndoable.
    /// </summary>
    public class UndoableCollection<T> : ObservableCollection<T>, IUndoable, IEquatable<UndoableCollection<T>>
        where T : IEquatable<T>
    {
        public const string ReadOnlyMsg = "This object is read-only.";
        public const string RemovedMsg = "This object is read-only. It was removed but the undo history still has a reference to it. If you want to make changes to it, first make a copy using the function DeepCopy().";
        public const string UndoableMsg = "Types implementing IUndoable currently cannot be value types";

        #region static

        /// <summary>
        /// Shared read-only empty instance; Add, Clear and the other mutators throw on it through
        /// ThrowIfReadOnly, even Clear when it is already empty.
        /// </summary>
        public static readonly UndoableCollection<T> Empty = new UndoableCollection<T>(true);

        private const string CountString = "Count";
        private const string IndexerName = "Item[]";
        private const string ItemName = "Item";
        private const string ItemsName = "Items";

        public static bool IsNullOrEmpty(UndoableCollection<T> collection)
        {
            // The cast to object makes the null test a plain reference check rather than a call
            // into the overloaded == operator.
            return ((object)collection == null) || (collection.Count == 0);
        }

        #endregion
        #region Fields & Properties

        protected readonly bool _isReadOnly;
        /// <summary>
        /// Field initializers run before any constructor body, so the constructors can test these
        /// flags.
        /// </summary>
        private readonly bool _isUndoable = typeof(IUndoable).IsAssignableFrom(typeof(T));
        private readonly bool _isValueType = typeof(T).IsValueType;
        /// <summary>
        /// Cached read-only copy returned by Snapshot; every StoreUndo overload calls Invalidate,
        /// which clears it, so the next Snapshot after a recorded change builds a fresh copy.
        /// </summary>
        protected UndoableCollection<T> _snapshot;

        public UndoableCollection()
        {
            _isReadOnly = false;
            if (_isUndoable && _isValueType)
            {
                throw new ArgumentException(UndoableMsg);
            }
        }

        public UndoableCollection(bool readOnly)
        {
            _isReadOnly = readOnly;
            if (_isUndoable && _isValueType)
            {
                throw new ArgumentException(UndoableMsg);
            }
        }

        public UndoableCollection(IEnumerable<T> collection)
        {
            if (collection == null)
            {
                throw new ArgumentNullException("collection");
            }

            _isReadOnly = false;
            if (_isUndoable && _isValueType)
            {
                throw new ArgumentException(UndoableMsg);
            }

            IUndoable cp;
            // Each non-null IUndoable element is replaced by a writable deep copy owned by this
            // collection; other elements, nulls included, are added as they are. Items.Add
            // bypasses InsertItem, so building records no undo steps and raises no events.
            foreach (T item in collection)
            {
                if ((_isUndoable) && (item != null))
                {
                    cp = ((IUndoable)item).DeepCopyIUndoable(false);
                    cp.Owner = this;
                    Items.Add((T)cp);
                }
                else
                {
                    Items.Add(item);
                }
            }
        }

        public UndoableCollection(List<T> list)
        {
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }

            _isReadOnly = false;
            if (_isUndoable && _isValueType)
            {
                throw new ArgumentException(UndoableMsg);
            }

            IUndoable cp;
            // Same copying rules as the IEnumerable constructor; the compiler picks this overload
            // when a List<T> is passed.
            foreach (T item in list)
            {
                if ((_isUndoable) && (item != null))
                {
                    cp = ((IUndoable)item).DeepCopyIUndoable(false);
                    cp.Owner = this;
                    Items.Add((T)cp);
                }
                else
                {
                    Items.Add(item);
                }
            }
        }

        public UndoableCollection(UndoableCollection<T> other, bool readOnly = false)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            _isReadOnly = readOnly;
            if (_isUndoable && _isValueType)
            {
                throw new ArgumentException(UndoableMsg);
            }

            IUndoable cp, val;
            foreach (T item in other)
            {
                if ((_isUndoable) && (item != null))
                {
                    val = (IUndoable)item;
                    // A read-only copy takes each element's cached snapshot, falling back to a
                    // read-only deep copy, and sets no Owner on it; a writable copy deep-copies
                    // each element and takes ownership.
                    if (readOnly)
                    {
                        cp = val.SnapshotIUndoable();
                        if (cp == null)
                        {
                            cp = val.DeepCopyIUndoable(readOnly);
                        }
                    }
                    else
                    {
                        cp = val.DeepCopyIUndoable(readOnly);
                        cp.Owner = this;
                    }
                    Items.Add((T)cp);
                }
                else
                {
                    Items.Add(item);
                }
            }
        }

        public UndoableCollection<T> DeepCopy(bool readOnly = false)
        {
            return new UndoableCollection<T>(this, readOnly);
        }

        public virtual IUndoable DeepCopyIUndoable(bool readOnly = false)
        {
            return DeepCopy(readOnly);
        }

        /// <summary>
        /// A read-only instance serves as its own snapshot; otherwise one read-only deep copy is
        /// built and reused until Invalidate clears it.
        /// </summary>
        public UndoableCollection<T> Snapshot()
        {
            if (_isReadOnly)
            {
                return this;
            }
            if (_snapshot == null)
            {
                _snapshot = DeepCopy(true);
            }
            return _snapshot;
        }

        public IUndoable SnapshotIUndoable()
        {
            return Snapshot();
        }

        public IUndoable Owner { get; set; }
        public bool IsRemoved { get; set; }

        /// <summary>
        /// Removed elements still held by the undo history report read-only; ThrowIfReadOnly checks
        /// IsRemoved first, so they raise RemovedMsg rather than ReadOnlyMsg.
        /// </summary>
        public bool IsReadOnly
        {
            get { return _isReadOnly || IsRemoved; }
        }

        protected void ThrowIfReadOnly()
        {
            if (IsRemoved)
            {
                throw new InvalidOperationException(RemovedMsg);
            }
            if (_isReadOnly)
            {
                throw new InvalidOperationException(ReadOnlyMsg);
            }
        }

        /// <summary>
        /// Passes the modified flag up the Owner chain; with no Owner it does nothing.
        /// </summary>
        public virtual void SetModified()
        {
            if (Owner != null)
            {
                Owner.SetModified();
            }
        }

        /// <summary>
        /// Only drops the cached snapshot; obj and isPropChange are not used here.
        /// </summary>
        public virtual void Invalidate(object obj, bool isPropChange)
        {
            _snapshot = null;
        }

        public IDisposable UndoGroup(string msg = null)
        {
            // Returns null without an Owner; a C# using block accepts a null resource and skips
            // disposal, so callers such as AssignItems can wrap calls unconditionally.
            return (Owner == null) ? null : Owner.UndoGroup(msg);
        }

        public IDisposable UndoChangeBarrier()
        {
            return (Owner == null) ? null : Owner.UndoChangeBarrier();
        }

        public IDisposable TaggedGroup(object tag)
        {
            return (Owner == null) ? null : Owner.TaggedGroup(tag);
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Subscribers run inside the Owner's change barrier; an exception they throw is caught
            // here and passed to UndoHandler.HandleNotificationException with the type and method
            // name.
            using (UndoChangeBarrier())
            {
                try
                {
                    base.OnCollectionChanged(e);
                }
                catch (Exception ex)
                {
                    UndoHandler.HandleNotificationException(GetType().Name, "OnCollectionChanged", ex);
                }
            }
        }

        protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Same barrier and exception handling as OnCollectionChanged, applied to property
            // notifications.
            using (UndoChangeBarrier())
            {
                try
                {
                    base.OnPropertyChanged(e);
                }
                catch (Exception ex)
                {
                    UndoHandler.HandleNotificationException(GetType().Name, "OnPropertyChanged", ex);
                }
            }
        }

        protected void OnPropertyChanged(string propName)
        {
            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(propName));
        }

        protected void OnCollectionReset()
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        #endregion
        #region Overrides

        protected override void ClearItems()
        {
            int i, count = Count;
            CheckReentrancy();
            ThrowIfReadOnly();
            // An empty collection returns here without an undo step or events, but only after the
            // read-only check, so clearing a read-only empty collection still throws.
            if (count == 0)
            {
                return;
            }

            T item;
            IUndoable val;
            T[] orig = new T[count];
            // StoreUndo must run before the loop because its ItemAdded flag decides how each
            // element is released; the loop then fills orig, the array given as RestoreItems'
            // argument.
            bool isRemoved = (StoreUndo(RestoreItems, orig, orig, NotifyCollectionChangedAction.Reset) & UndoStatus.ItemAdded) == UndoStatus.ItemAdded;

            for (i = 0; i < count; i++)
            {
                item = base[i];
                if ((_isUndoable) && (item != null))
                {
                    val = (IUndoable)item;
                    // With ItemAdded the element keeps its Owner and is flagged IsRemoved, making
                    // it read-only while the history holds it; otherwise it is just detached.
                    if (isRemoved)
                    {
                        val.IsRemoved = true;
                    }
                    else
                    {
                        val.Owner = null;
                    }
                }
                orig[i] = item;
            }

            // base.ClearItems raises Count, Item[] and a Reset itself, so only the Items name is
            // added here.
            base.ClearItems();
            OnPropertyChanged(ItemsName);
            SetModified();
        }

        /// <summary>
        /// Undo action for ClearItems. It records ClearItems as its own inverse so a redo clears
        /// again, and clears IsRemoved on undoable elements. It appends them straight to Items, so
        /// they are neither copied nor recorded one by one, and the notifications are raised by
        /// hand as one Reset plus property names.
        /// </summary>
        private void RestoreItems(T[] items)
        {
            CheckReentrancy();
            ThrowIfReadOnly();
            StoreUndo((int v) => ClearItems(), 0, 0, NotifyCollectionChangedAction.Reset);

            int i, count = items.Length;
            for (i = 0; i < count; i++)
            {
                T item = items[i];
                if ((_isUndoable) && (item != null))
                {
                    ((IUndoable)item).IsRemoved = false;
                }
                Items.Add(item);
            }

            OnPropertyChanged(CountString);
            OnPropertyChanged(IndexerName);
            OnCollectionReset();
            OnPropertyChanged(ItemsName);
            SetModified();
        }

        /// <summary>
        /// Makes this collection match collection inside one undo group and returns whether
        /// anything changed. Example: with 5 items here and 3 there, indexes 0–2 are replaced, the
        /// add loop is skipped, i is 3, and the while loop removes the last item twice, leaving 3.
        /// An equal argument returns false; a null or empty one clears a non-empty collection.
        /// </summary>
        public bool AssignItems(UndoableCollection<T> collection)
        {
            CheckReentrancy();
            ThrowIfReadOnly();

            if (!Equals(collection))
            {
                if (!IsNullOrEmpty(collection))
                {
                    int i = 0;
                    int count = Math.Min(this.Count, collection.Count);
                    using (UndoGroup())
                    {
                        for (; i < count; i++)
                        {
                            // The base indexer setter dispatches to the SetItem override, so each
                            // replacement is recorded and equal elements are skipped.
                            base[i] = collection[i];
                        }
                        for (; i < collection.Count; i++)
                        {
                            Add(collection[i]);
                        }
                        // Here i equals collection.Count, so this trims surplus elements from the
                        // end, keeping earlier indexes stable.
                        while (i < this.Count)
                        {
                            RemoveAt(this.Count - 1);
                        }
                    }

                    return true;
                }
                if (Count > 0)
                {
                    Clear();
                    return true;
                }
            }
            return false;
        }

        protected override void InsertItem(int index, T item)
        {
            CheckReentrancy();
            ThrowIfReadOnly();
            IUndoable val;

            // The inverse of inserting at index is removing at that same index.
            UndoStatus status = StoreUndo(RemoveItem, index, index, NotifyCollectionChangedAction.Add, index);
            // With a null old value AssignValue only installs the new one, normally as a deep copy
            // owned by this collection, so later changes to the caller's instance do not reach the
            // list.
            if ((_isUndoable) && (item != null))
            {
                val = null;
                AssignValue(ref val, (IUndoable)item, status);
                item = (T)val;
            }
            base.InsertItem(index, item);
            OnPropertyChanged(ItemsName);
            SetModified();
        }

        protected override void RemoveItem(int index)
        {
            CheckReentrancy();
            ThrowIfReadOnly();

            T item = base[index];
            IUndoable val, newVal;

            // The inverse re-inserts the same element at the same index; a KeyValuePair carries
            // both through the single-argument action.
            UndoStatus status = StoreUndo((v) => InsertItem(v.Key, v.Value), new KeyValuePair<int, T>(index, item), new KeyValuePair<int, T>(index, item), NotifyCollectionChangedAction.Remove, index);
            if ((_isUndoable) && (item != null))
            {
                val = (IUndoable)item;
                newVal = null;
                // With a null new value AssignValue only releases the old element, flagging it
                // IsRemoved when StoreUndo reports ItemAdded and otherwise detaching it.
                AssignValue(ref val, newVal, status);
            }
            base.RemoveItem(index);
            OnPropertyChanged(ItemsName);
            SetModified();
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            CheckReentrancy();
            ThrowIfReadOnly();

            // Range checks run before StoreUndo, so an invalid move leaves no undo record; an
            // equal index returns with no record or events.
            if ((oldIndex < 0) || (oldIndex >= Count))
            {
                throw new ArgumentOutOfRangeException("oldIndex");
            }

            if ((newIndex < 0) || (newIndex >= Count))
            {
                throw new ArgumentOutOfRangeException("newIndex");
            }

            if (oldIndex == newIndex)
            {
                return;
            }

            // The inverse swaps the indexes: moving 1 to 3 stores (3, 1), so undo moves the
            // element from 3 back to 1.
            StoreUndo((v) => MoveItem(v.Key, v.Value), new KeyValuePair<int, int>(newIndex, oldIndex), new KeyValuePair<int, int>(newIndex, oldIndex), NotifyCollectionChangedAction.Move, oldIndex);
            base.MoveItem(oldIndex, newIndex);
            OnPropertyChanged(ItemsName);
            SetModified();
        }

        protected override void SetItem(int index, T item)
        {
            CheckReentrancy();
            ThrowIfReadOnly();

            UndoStatus status;
            if (_isValueType)
            {
                #region Setting Value Type (not using UndoStatus)

                // A value type cannot be null, so Equals is called directly; an equal value
                // records and raises nothing.
                if (!base[index].Equals(item))
                {
                    // The first Tuple gives undo the index and old value, the second gives redo
                    // the index and new value.
                    StoreUndo((v) => SetItem(v.Item1, v.Item2), new Tuple<int, T>(index, base[index]), new Tuple<int, T>(index, item), NotifyCollectionChangedAction.Replace, index);
                    base.SetItem(index, item);
                    OnPropertyChanged(ItemName);
                    SetModified();
                }

                #endregion
            }
            else
            {
                #region Setting Reference Type or Nullable Value Type

                T val = base[index];
                // Null-safe change test: null to null is no change, null to non-null is a change,
                // otherwise Equals decides.
                if ((val == null) ? (item != null) : (!val.Equals(item)))
                {
                    status = StoreUndo((v) => SetItem(v.Item1, v.Item2), new Tuple<int, T>(index, val), new Tuple<int, T>(index, item), NotifyCollectionChangedAction.Replace, index);
                    if (_isUndoable)
                    {
                        IUndoable undoVal = (IUndoable)val;
                        IUndoable undoItem = (IUndoable)item;
                        // The old element is released and the new one normally replaced by an
                        // owned deep copy, so the slot receives undoVal rather than item.
                        AssignValue(ref undoVal, undoItem, status);
                        base.SetItem(index, (T)undoVal);
                    }
                    else
                    {
                        base.SetItem(index, item);
                    }
                    OnPropertyChanged(ItemName);
                    SetModified();
                }

                #endregion
            }
        }

        #endregion
        #region StoreUndo

        public UndoStatus StoreUndo<TVal>(object obj, string propName, TVal val, TVal newVal)
        {
            // Each StoreUndo overload throws on a read-only or removed collection, drops the
            // cached snapshot, then forwards to Owner; without an Owner it returns
            // UndoStatus.None, which AssignValue treats as neither undoing nor ItemAdded.
            ThrowIfReadOnly();
            Invalidate(obj, true);
            if (Owner != null)
            {
                return Owner.StoreUndo(obj, propName, val, newVal);
            }
            return UndoStatus.None;
        }

        public UndoStatus StoreUndo<TVal>(Action<TVal> a, TVal val, TVal newVal, NotifyCollectionChangedAction action, int index = -1)
        {
            ThrowIfReadOnly();
            Invalidate(a.Target, false);
            if (Owner != null)
            {
                return Owner.StoreUndo(a, val, newVal, action, index);
            }
            return UndoStatus.None;
        }

        public UndoStatus StoreUndo<TVal>(Action<TVal> a, TVal val, int hint)
        {
            ThrowIfReadOnly();
            Invalidate(a.Target, false);
            if (Owner != null)
            {
                return Owner.StoreUndo(a, val, hint);
            }
            return UndoStatus.None;
        }

        /// <summary>
        /// Releases the current value and installs newVal through val. Example: with status None an
        /// old element loses its Owner, and a non-null new one is deep-copied and owned by this
        /// collection.
        /// </summary>
        private void AssignValue(ref IUndoable val, IUndoable newVal, UndoStatus status)
        {
            bool isUndoing = (status & UndoStatus.IsUndoing) == UndoStatus.IsUndoing;
            bool isRemoved = (status & UndoStatus.ItemAdded) == UndoStatus.ItemAdded;

            if (val != null)
            {
                if (isRemoved)
                {
                    val.IsRemoved = true;
                }
                else
                {
                    val.Owner = null;
                }
            }

            if (newVal == null)
            {
                val = newVal;
                return;
            }

            // special case when redoing an item has been added previously
            if (isUndoing && isRemoved && newVal.IsRemoved && (object)newVal.Owner == (object)this)
            {
                // Reusing the instance lets a redo restore the exact element the history holds
                // instead of a new copy.
                val = newVal;
                val.IsRemoved = false;
                return;
            }
           
            // copy and take ownership
            val = newVal.DeepCopyIUndoable(false);
            val.Owner = this;
        }
   
        #endregion
        #region Misc

        public T[] ToArray()
        {
            // Copies elements in index order; an empty collection yields an empty array.
            T[] result = new T[Count];
            CopyTo(result, 0);
            return result;
        }

        #endregion
        #region Equality

        public override bool Equals(object obj)
        {
            // The as cast yields null for any other type, so such objects compare unequal.
            return Equals(obj as UndoableCollection<T>);
        }

        private static bool IsEqual(T a, T b)
        {
            return (a == null) ? (b == null) : a.Equals(b);
        }

        /// <summary>
        /// Equal when the same reference, or when Count matches and each index holds equal
        /// elements; order matters, so [a, b] and [b, a] are unequal.
        /// </summary>
        public bool Equals(UndoableCollection<T> other)
        {
            if ((object)other == null)
            {
                return false;
            }

            if ((object)this == (object)other)
            {
                return true;
            }

            if (this.Count != other.Count)
            {
                return false;
            }

            for (int i = 0; i < Count; i++)
            {
                if (!IsEqual(this[i], other[i]))
                {
                    return false;
                }
            }

            return true;
        }

        public override int GetHashCode()
        {
            // All instances hash to 0 because mutable contents and Count can change while held
            // in a hash set, and a read-only instance must hash the same as an equal mutable one.
            return 0;
        }

        public static bool Equals(UndoableCollection<T> a, UndoableCollection<T> b)
        {
            // Casts to object keep the null checks from calling the overloaded == operator, which
            // would recurse back into this method.
            return ((object)a == null) ? ((object)b == null) : a.Equals(b);
        }

        public static bool operator ==(UndoableCollection<T> a, UndoableCollection<T> b)
        {
            return Equals(a, b);
        }

        public static bool operator !=(UndoableCollection<T> a, UndoableCollection<T> b)
        {
            return !Equals(a, b);
        }

        #endregion
    }
}
