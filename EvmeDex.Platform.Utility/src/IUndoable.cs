using System;
using System.Collections.Specialized;

namespace EvmeDex.Platform.Utility
{
    /// <summary>
    /// Every change is recorded against an owner chain so that it can be undone as a unit.
    /// </summary>
    public interface IUndoable
    {
        /// <summary>
        /// Gets or sets the owner of this undoable.
        /// </summary>
        IUndoable Owner { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this Undoable is removed (detached from owner)
        /// </summary>
        bool IsRemoved { get; set; }

        /// <summary>
        /// Gets a value indicating whether this object is read only.
        /// </summary>
        bool IsReadOnly { get; }

        /// <summary>
        /// Creates a new mutable deep copy of this object.
        /// </summary>
        /// <param name="readOnly">Determines whether the returned object should be read-only</param>
        /// <returns></returns>
        IUndoable DeepCopyIUndoable(bool readOnly = false);

        /// <summary>
        /// Returns a non-mutable deep copy of this IUndoable.
        /// </summary>
        /// <returns></returns>
        IUndoable SnapshotIUndoable();

        /// <summary>
        /// Tells the document this undoable belongs to that it was modified
        /// </summary>
        void SetModified();

        /// <summary>
        /// Notifies the undoable that the object is changed, or the property is changed. 
        /// </summary>
        /// <param name="obj">Object that changed</param>
        /// <param name="isPropChange">Notifies this undoable whether this just the property changed.</param>
        void Invalidate(object obj, bool isPropChange);

        /// <summary>
        /// Makes all modifications performed from this point up to the call to IDisposable.Dispose to
        /// be undone in a single call to undo.
        /// </summary>
        /// <param name="msg">the status message to show when the group is undone</param>
        /// <returns>an IDisposable that should be disposed when undo group is complete</returns>
        IDisposable UndoGroup(string msg = null);

        /// <summary>
        /// Disallows change notifications on nested undoable objects from being coalesced into
        /// the changes on an enclosing object. 
        /// </summary>
        /// <returns>an IDisposable that should be disposed when the change barrier is complete</returns>
        IDisposable UndoChangeBarrier();

        /// <summary>
        /// Brackets a group of modifications, tagging this group to undo.
        /// </summary>
        /// <param name="tag">Tag for undo notification, must implement .Equals() and .GetHashCode()</param>
        IDisposable TaggedGroup(object tag);

        /// <summary>
        /// Creates and stores an undoable set property action                
        /// </summary>
        /// <param name="obj">the object whose property is being set</param>
        /// <remarks>
        /// This method calls the protected virtual method PropertyWillChange, giving the object being modified
        /// an opportunity to invalidate or modify other properties before the set property is created.
        /// </remarks>
        UndoStatus StoreUndo<TVal>(object obj, string propName, TVal val, TVal newVal);

        /// <summary>
        /// For collection changes, action names the kind of change and index its position. The
        /// default of -1 means no position is given.
        /// </summary>
        UndoStatus StoreUndo<TVal>(Action<TVal> a, TVal val, TVal newVal, NotifyCollectionChangedAction action, int index = -1);

        UndoStatus StoreUndo<TVal>(Action<TVal> a, TVal val, int hint);
    }
}
