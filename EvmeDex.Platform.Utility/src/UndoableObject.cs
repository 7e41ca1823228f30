/*
 * Base for objects whose property setters record undo steps with an Owner and notify listeners; T
 * is the derived type itself, so DeepCopy and Snapshot return it. Derived setters call SetValue
 * for plain values or SetRefValue for IUndoable children. Each compares old and new, passes both
 * to StoreUndo before assigning, raises PropertyChanged and calls SetModified up the Owner chain.
 * SetRefValue installs the new child through AssignRefValue, which normally stores a deep copy
 * owned by this object.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;

namespace EvmeDex.Platform.Utility
{
    public abstract class UndoableObject<T> : IUndoable, INotifyPropertyChanged
        where T : UndoableObject<T>
    {
        public const string ReadOnlyMsg = "This object is read-only.";
        public const string RemovedMsg = "This object is read-only. It was removed but the undo history still has a reference to it. If you want to make changes to it, first make a copy using the function DeepCopy().";

        protected readonly bool _isReadOnly;
        /// <summary>
        /// Cached read-only copy, cleared by Invalidate whenever a StoreUndo overload runs.
        /// </summary>
        private T _snapshot;

        /// <summary>
        /// The derived type copies its own fields here; the copy constructor below only checks
        /// other for null and sets the read-only flag.
        /// </summary>
        public abstract T DeepCopy(bool readOnly = false);

        public UndoableObject()
        {
            _isReadOnly = false;
        }

        public UndoableObject(bool readOnly)
        {
            _isReadOnly = readOnly;
        }

        public UndoableObject(UndoableObject<T> other, bool readOnly = false)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            _isReadOnly = readOnly;
        }

        public IUndoable DeepCopyIUndoable(bool readOnly = false)
        {
            return DeepCopy(readOnly);
        }

        public T Snapshot()
        {
            if (_isReadOnly)
            {
                // The cast holds when the derived type passes itself as T, as the constraint is
                // meant to enforce.
                return (T)this;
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

        [Browsable(false)]
        public IUndoable Owner { get; set; }

        [Browsable(false)]
        public bool IsRemoved { get; set; }

        [Browsable(false)]
        public bool IsReadOnly
        {
            get { return _isReadOnly || IsRemoved; }
        }

        /// <summary>
        /// IsRemoved is checked first, so a removed object raises RemovedMsg rather than
        /// ReadOnlyMsg.
        /// </summary>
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

        public void SetModified()
        {
            Owner?.SetModified();
        }

        public void Invalidate(object obj, bool isPropChange)
        {
            _snapshot = null;
        }

        public IDisposable UndoGroup(string msg = null)
        {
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

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propName)
        {
            // The event is raised only with subscribers, inside the Owner's change barrier; a
            // handler exception is caught and passed to UndoHandler.HandleNotificationException.
            if (PropertyChanged != null)
            {
                using (UndoChangeBarrier())
                {
                    try
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs(propName));
                    }
                    catch (Exception ex)
                    {
                        UndoHandler.HandleNotificationException(GetType().Name, "PropertyChanged", ex);
                    }
                }
            }
        }

        #region StoreUndo

        public UndoStatus StoreUndo<TVal>(object obj, string propName, TVal val, TVal newVal)
        {
            // Throws on a read-only or removed object, drops the cached snapshot, then forwards to
            // Owner; without one, UndoStatus.None is returned.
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

        #endregion

        /// <summary>
        /// Same release and ownership rules as UndoableCollection.AssignValue: with ItemAdded the
        /// old value is flagged IsRemoved, otherwise detached; a null new value is stored as is,
        /// and a non-null one is deep-copied and owned unless a redo brings back an instance this
        /// object still owns.
        /// </summary>
        internal void AssignRefValue<TVal>(ref TVal val, TVal newVal, UndoStatus status) where TVal : IUndoable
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
                val = newVal;
                val.IsRemoved = false;
                return;
            }

            // copy and take ownership
            val = (TVal)newVal.DeepCopyIUndoable(false);
            val.Owner = this;
        }

        /// <summary>
        /// CallerMemberName fills propName with the calling property's name, and propNameNotify
        /// lets the event report another name. StoreUndo runs before assignment, so a read-only
        /// object throws before anything changes and the record receives the old value.
        /// </summary>
        protected bool SetValue<TVal>(ref TVal val, TVal newVal, [System.Runtime.CompilerServices.CallerMemberName] string propName = null, string propNameNotify = null)
        {
            if ((val == null) ? (newVal != null) : (!val.Equals(newVal)))
            {
                StoreUndo(this, propName, val, newVal);
                val = newVal;
                OnPropertyChanged(propNameNotify ?? propName);
                SetModified();
                return true;
            }
            return false;
        }

        /// <summary>
        /// propName has no caller-name default here; the field normally ends up holding an owned
        /// deep copy rather than newVal itself.
        /// </summary>
        protected bool SetRefValue<TVal>(ref TVal val, TVal newVal, string propName, string propNameNotify = null)
            where TVal : IUndoable
        {
            if ((val == null) ? (newVal != null) : (!val.Equals(newVal)))
            {
                UndoStatus status = StoreUndo(this, propName, val, newVal);
                AssignRefValue(ref val, newVal, status);
                OnPropertyChanged(propNameNotify ?? propName);
                SetModified();
                return true;
            }

            return false;
        }
    }
}
