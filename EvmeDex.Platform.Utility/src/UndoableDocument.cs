/*
 * Keeps a modified flag for a top-level document, raises change notifications and passes undo
 * recording on to an UndoHandler that is created only when first needed. Property setters go
 * through SetValue, which records an undo entry with StoreUndo, assigns the value, raises
 * PropertyChanged and then marks the document modified and changed. ChangedGroup scopes nest
 * through a depth counter. While the depth is above zero, Changed and Undone notifications are
 * held back and raised once when the outermost scope ends. Undo, Redo and UndoGroup run inside
 * such a scope, so a batch of reversed edits yields a single Changed notification.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace EvmeDex.Platform.Utility
{
	public class UndoableDocument : IUndoable, INotifyPropertyChanged
	{
		/// <summary>
		/// Set once by the constructor; when true, ThrowIfReadOnly makes every mutating member
		/// throw InvalidOperationException.
		/// </summary>
		protected readonly bool _isReadOnly;
		protected bool _isModified = false;
		protected UndoHandler _undoHandler = null;
		/// <summary>
		/// Nesting depth of open ChangedGroup scopes; zero means no group is open.
		/// </summary>
		protected int _changedGroupLevel = 0;
		/// <summary>
		/// Set by SetChanged inside a group so that OnChanged fires once when the outermost group
		/// ends.
		/// </summary>
		protected bool _hasChanged = false;
		/// <summary>
		/// Only the most recent Undone args received inside a group are kept and replayed at group
		/// end.
		/// </summary>
		protected UndoneEventArgs _lastUndone = null;
		/// <summary>
		/// Tags gathered by nested TaggedGroup scopes; null while no tag group is open.
		/// </summary>
		protected IEnumerable<object> _tags = null;

		protected UndoableDocument()
		{
			_isReadOnly = false;
		}

		protected UndoableDocument(bool readOnly)
		{
			_isReadOnly = readOnly;
		}

		public bool IsModified
		{
			get
			{
				return _isModified;
			}
			set
			{
				// The read-only check sits inside the change test, so assigning the current value
				// on a read-only document does not throw.
				if (_isModified != value)
				{
					ThrowIfReadOnly();
					_isModified = value;
					OnPropertyChanged(nameof(IsModified));
					OnIsModifiedChanged();
				}
			}
		}

		public event EventHandler IsModifiedChanged;
		protected void OnIsModifiedChanged()
		{
			if (IsModifiedChanged != null)
			{
				// UndoChangeBarrier returns null when no handler exists, and using accepts null,
				// so handlers still run in that case.
				using (UndoChangeBarrier())
				{
					try
					{
						IsModifiedChanged.Invoke(this, EventArgs.Empty);
					}
					catch (Exception ex)
					{
						// A handler's exception is caught here and handed over with the class and
						// event name instead of escaping from the notifier.
						UndoHandler.HandleNotificationException(GetType().Name, nameof(IsModifiedChanged), ex);
					}
				}
			}
		}

		public event EventHandler Changed;
		protected void OnChanged()
		{
			if (Changed != null)
			{
				using (UndoChangeBarrier())
				{
					try
					{
						Changed.Invoke(this, EventArgs.Empty);
					}
					catch (Exception ex)
					{
						UndoHandler.HandleNotificationException(GetType().Name, nameof(Changed), ex);
					}
				}
			}
		}

		protected virtual void OnUndone(UndoneEventArgs args) { }

		protected bool IsInChangedGroup()
		{
			return _changedGroupLevel > 0;
		}

		protected virtual void OnBeginChangedGroup() { }
		protected virtual void OnEndChangedGroup() { }
		private void BeginChangedGroup()
		{
			++_changedGroupLevel;
			// Only the outermost Begin clears pending state; a nested Begin at depth 2 leaves any
			// flags already set by the outer group in place.
			if (_changedGroupLevel == 1)
			{
				_hasChanged = false;
				_lastUndone = null;
				OnBeginChangedGroup();
			}
		}
		private void EndChangedGroup()
		{
			// Guards against a surplus End pushing the depth below zero.
			if (_changedGroupLevel > 0)
			{
				--_changedGroupLevel;
				if (_changedGroupLevel == 0)
				{
					// Pending state is copied and cleared before any callbacks run, so a handler
					// that calls SetChanged or opens a new group starts fresh; the order is
					// OnEndChangedGroup, then Changed, then Undone.
					bool bHasChanged = _hasChanged;
					UndoneEventArgs lastUndone = _lastUndone;
					_hasChanged = false;
					_lastUndone = null;
					OnEndChangedGroup();
					if (bHasChanged)
						OnChanged();
					if (lastUndone != null)
						OnUndone(lastUndone);
				}
			}
		}
		public IDisposable ChangedGroup()
		{
			return new Raii(this.BeginChangedGroup, this.EndChangedGroup);
		}

		private void BeginTaggedGroup(IEnumerable<object> tags)
		{
			if (tags == null)
				throw new ArgumentNullException(nameof(tags));

			// Each nested group builds a new array with its tag appended; for example, an outer
			// tag A and an inner tag B give [A, B].
			_tags = (_tags != null) ? _tags.Concat(tags).ToArray() : tags.ToArray();
		}
		private void EndTaggedGroup(IEnumerable<object> tags)
		{
			// Puts back whatever collection it receives. TaggedGroup supplies the _tags value that
			// was current when the group was created, so the scope has the prior value to restore.
			_tags = tags;
		}
		public IDisposable TaggedGroup(object tag)
		{
			// A null tag yields null, which a using statement accepts as a no-op.
			if (tag == null)
				return null;

			return new Raii<IEnumerable<object>>(this.BeginTaggedGroup, this.EndTaggedGroup, new[] { tag }, _tags);
		}

		protected virtual string ReadOnlyMsg
		{
			get { return "This document is read-only."; }
		}

		protected virtual void ThrowIfReadOnly()
		{
			if (_isReadOnly)
				throw new InvalidOperationException(ReadOnlyMsg);
		}

		#region IUndoable Members

		/// <summary>
		/// The document is always top-level: it reports no owner and is never removed, and both
		/// setters throw.
		/// </summary>
		public IUndoable Owner
		{
			get
			{
				return null;
			}
			set
			{
				throw new ArgumentException("This document cannot have an owner");
			}
		}

		public bool IsRemoved
		{
			get
			{
				return false;
			}
			set
			{
				throw new ArgumentException("This document cannot be removed");
			}
		}

		public bool IsReadOnly
		{
			get
			{
				return _isReadOnly;
			}
		}

		/// <summary>
		/// Both copy methods return null here; derived documents override them.
		/// </summary>
		public virtual IUndoable DeepCopyIUndoable(bool readOnly = false)
		{
			return null;
		}

		public virtual IUndoable SnapshotIUndoable()
		{
			return null;
		}

		public virtual void SetChanged()
		{
			// Inside a group this only flags the change; outside a group it notifies at once.
			if (_changedGroupLevel > 0)
			{
				_hasChanged = true;
			}
			else
			{
				OnChanged();
			}
		}

		public virtual void SetModified()
		{
			// IsModified is set first, so IsModifiedChanged is raised before Changed.
			IsModified = true;
			SetChanged();
		}

		public virtual void Invalidate(object obj, bool isPropChange)
		{
		}

		public virtual UndoStatus StoreUndo<TVal>(object obj, string propName, TVal val, TVal newVal)
		{
			// The read-only check runs before Invalidate and recording. Without a handler the call
			// returns UndoStatus.None, so callers work whether or not undo was ever enabled.
			ThrowIfReadOnly();
			Invalidate(obj, true);
			return (_undoHandler != null) ? _undoHandler.StoreUndo<TVal>(obj, propName, val, newVal) : UndoStatus.None;
		}

		public UndoStatus StoreUndo<TVal>(Action<TVal> a, TVal val, TVal newVal, NotifyCollectionChangedAction action, int index = -1)
		{
			ThrowIfReadOnly();
			// a.Target is the delegate's instance, or null for a static method.
			Invalidate(a.Target, false);
			return (_undoHandler != null) ? _undoHandler.StoreUndo<TVal>(a, val, newVal, action, index) : UndoStatus.None;
		}

		public virtual UndoStatus StoreUndo<TVal>(Action<TVal> a, TVal val, int hint)
		{
			ThrowIfReadOnly();
			Invalidate(a.Target, false);
			return (_undoHandler != null) ? _undoHandler.StoreUndo<TVal>(a, val, hint) : UndoStatus.None;
		}

		#endregion

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;
		protected virtual void OnPropertyChanged(string propName)
		{
			// Raising any property notification on a read-only document throws before handlers
			// run; this includes CanUndo and CanRedo forwarded from the handler.
			ThrowIfReadOnly();
			if (PropertyChanged != null)
			{
				using (UndoChangeBarrier())
				{
					try
					{
						PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propName));
					}
					catch (Exception ex)
					{
						UndoHandler.HandleNotificationException(GetType().Name, nameof(PropertyChanged), ex);
					}
				}
			}
		}

		/// <summary>
		/// Default implementation of a property setter.
		/// The setter allows undo and will result in the OnPropertyChanged method being invoked with propName if it needs to be invoked.
		/// If val does not change then an undo action will not be stored and the OnPropertyChanged method will not be invoked.
		/// </summary>
		protected virtual bool SetValue<TVal>(ref TVal val, TVal newVal, string propName, string propNameNotify = null)
		{
			// Comparison that copes with null: null to null is no change, null to a value is a
			// change, and otherwise val.Equals decides. For example, 5 to 5 returns false and
			// stores no undo entry.
			if ((val == null) ? (newVal != null) : (!val.Equals(newVal)))
			{
				// The old value is recorded before assignment, and the notification follows
				// assignment so handlers read the new value.
				StoreUndo(this, propName, val, newVal);
				val = newVal;
				OnPropertyChanged(propNameNotify ?? propName);
				SetModified();
				return true;
			}
			return false;
		}

		#endregion

		#region Undoable Members

		/// <summary>
		/// Creates an undo handler
		/// </summary>
		private void CreateUndoHandler()
		{
			// The handler receives accessors to read and set IsModified, plus this document.
			_undoHandler = new UndoHandler(() => IsModified, b => IsModified = b, this);
			_undoHandler.CanUndoChanged += new EventHandler(UndoHandler_CanUndoChanged);
			_undoHandler.CanRedoChanged += new EventHandler(UndoHandler_CanRedoChanged);
			_undoHandler.Undone += new EventHandler<UndoneEventArgs>(UndoHandler_Undone);
		}

		void UndoHandler_CanUndoChanged(object sender, EventArgs e)
		{
			OnPropertyChanged(nameof(CanUndo));
		}

		void UndoHandler_CanRedoChanged(object sender, EventArgs e)
		{
			OnPropertyChanged(nameof(CanRedo));
		}

		void UndoHandler_Undone(object sender, UndoneEventArgs e)
		{
			// Undo and Redo open a changed group, so their Undone notice waits until that group
			// closes.
			if (_changedGroupLevel > 0)
			{
				_lastUndone = e;
			}
			else
			{
				OnUndone(e);
			}
		}

		/// <summary>
		/// True if undo operations are enabled, false if they are not.
		/// </summary>
		public bool UndoEnabled
		{
			get
			{
				return (_undoHandler != null) && _undoHandler.Enabled;
			}
			set
			{
				if (UndoEnabled != value)
				{
					ThrowIfReadOnly();

					// Enabling creates the handler lazily. Disabling never gets here without a
					// handler, because UndoEnabled is already false in that case.
					if (value && (_undoHandler == null))
					{
						CreateUndoHandler();
					}

					if (_undoHandler != null)
						_undoHandler.Enabled = value;

					OnPropertyChanged(nameof(UndoEnabled));
				}
			}
		}

		public UndoStatus GetUndoStatus()
		{
			return _undoHandler?.GetUndoStatus() ?? UndoStatus.None;
		}

		public IDisposable UndoGroup(string msg = null)
		{
			if (_undoHandler == null)
				return ChangedGroup();

			// The handler's undo group and a changed group are combined into one disposable.
			return new Aggregate(_undoHandler.UndoGroup(msg), ChangedGroup());
		}

		public IDisposable UndoChangeBarrier()
		{
			return _undoHandler?.UndoChangeBarrier();
		}

		/// <summary>
		/// Returns true if an undo operation can be done at this time.
		/// </summary>
		public bool CanUndo
		{
			get
			{
				return (_undoHandler != null) && _undoHandler.CanUndo;
			}
		}
		public event EventHandler CanUndoChanged
		{
			add
			{
				// Subscribing creates the handler but leaves it disabled, so UndoEnabled stays
				// false until set explicitly.
				if (_undoHandler == null)
				{
					CreateUndoHandler();
					_undoHandler.Enabled = false; // undo is disabled by default
				}
				_undoHandler.CanUndoChanged += value;
			}
			remove
			{
				_undoHandler.CanUndoChanged -= value;
			}
		}
		public void Undo(int count = 1)
		{
			if (_undoHandler != null)
			{
				// Wrapping the call means all reverted changes produce one Changed and at most one
				// OnUndone.
				using (ChangedGroup())
				{
					_undoHandler.Undo(count);
				}
			}
		}

		public void UndoAll()
		{
			if (_undoHandler != null)
			{
				using (ChangedGroup())
				{
					_undoHandler.UndoAll();
				}
			}
		}

		/// <summary>
		/// Returns true if a redo operation can be done at this time.
		/// </summary>
		public bool CanRedo
		{
			get
			{
				return (_undoHandler != null) && _undoHandler.CanRedo;
			}
		}

		public event EventHandler CanRedoChanged
		{
			add
			{
				if (_undoHandler == null)
				{
					CreateUndoHandler();
					_undoHandler.Enabled = false;
				}

				_undoHandler.CanRedoChanged += value;
			}
			remove
			{
				_undoHandler.CanRedoChanged -= value;
			}
		}

		public void Redo(int count = 1)
		{
			if (_undoHandler != null)
			{
				using (ChangedGroup())
				{
					_undoHandler.Redo(count);
				}
			}
		}

		public void RedoAll()
		{
			if (_undoHandler != null)
			{
				using (ChangedGroup())
				{
					_undoHandler.RedoAll();
				}
			}
		}

		/// <summary>
		/// Clears all undo and redo operations from the collection.
		/// </summary>
		public void ClearUndo()
		{
			// Without a handler there is nothing to clear.
			if (_undoHandler != null)
			{
				_undoHandler.Clear();
			}
		}

		/// <summary>
		/// Raised whenever an undo item is added.
		/// </summary>
		public event EventHandler UndoItemAdded
		{
			add
			{
				if (_undoHandler == null)
				{
					CreateUndoHandler();
					_undoHandler.Enabled = false;
				}

				_undoHandler.UndoItemAdded += value;
			}
			remove
			{
				_undoHandler.UndoItemAdded -= value;
			}
		}
		#endregion
	}
}
