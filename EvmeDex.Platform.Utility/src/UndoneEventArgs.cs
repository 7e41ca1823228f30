using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Reflection;

namespace EvmeDex.Platform.Utility
{
    /// <summary>
    /// This is the argument that is passed along with the Undone event.
    /// </summary>
    public class UndoneEventArgs : EventArgs
    {
        string _propName;

        public UndoneEventArgs(bool isUndone, object obj, string msg, string propName, Object oldVal, Object newVal)
        {
            this.IsUndone = isUndone;
            this.Kind = UndoneKind.Property;
            this.Target = obj;
            this.Message = msg;
            _propName = propName;
            this.OldVal = oldVal;
            this.NewVal = newVal;
            this.Action = null;
            this.Index = null;
            this.Val = null;
            this.Hint = null;
        }

        public UndoneEventArgs(bool isUndone, object obj, string msg, NotifyCollectionChangedAction action, Object oldVal, Object newVal, int index = -1)
        {
            this.IsUndone = isUndone;
            this.Kind = UndoneKind.Collection;
            this.Target = obj;
            this.Message = msg;
            _propName = null;
            this.OldVal = oldVal;
            this.NewVal = newVal;
            this.Action = action;
            this.Index = index;
            this.Val = null;
            this.Hint = null;
        }
        public UndoneEventArgs(bool isUndone, object obj, string msg, Object val, int hint)
        {
            this.IsUndone = isUndone;
            this.Kind = UndoneKind.Other;
            this.Target = obj;
            this.Message = msg;
            _propName = null;
            this.OldVal = null;
            this.NewVal = null;
            this.Action = null;
            this.Index = null;
            this.Val = val;
            this.Hint = hint;
        }


        /// <summary>Which direction in the undo/redo list this change was taken. True for an undo, false for a redo.</summary>
        public bool IsUndone { get; private set; }

        /// <summary>Kind of undo/redo event</summary>
        public UndoneKind Kind { get; private set; }

        /// <summary>Owning object for the event.</summary>
        public Object Target { get; private set; }

        /// <summary>Description of event. For Undone, will be the undo message</summary>
        public string Message { get; }

        /// <summary>
        /// Name of property, if value.Kind == UndoneKind.Property.
        /// For collection events, it is looked up on the owner of the target.
        /// </summary>
        public string PropName
        {
            get
            {
                // The name is found lazily by reflection on the first read and then cached. A
                // lookup that returns null is repeated on each read.
                if (_propName == null && Kind == UndoneKind.Collection)
                    _propName = FindPropName(this.Target);
                return _propName;
            }
        }

        /// <summary>
        /// Original value to restore. Is the raw value for Property undo events.
        /// For a collection replace, this is the name of the replaced item.
        /// </summary>
        public Object OldVal { get; private set; }

        /// <summary>
        /// New value. Is the raw value for Property undo events.
        /// For a collection replace, this is the name of the new item.
        /// </summary>
        public Object NewVal { get; private set; }

        /// <summary>Which collection action was logged. Set to null unless kind == UndoneKind.Collection.</summary>
        public NotifyCollectionChangedAction? Action { get; private set; }

        /// <summary>
        /// For the collection case, the index where the change occurred.
        /// Set to null for other kinds.
        /// </summary>
        public int? Index { get; private set; }

        /// <summary>
        /// The stored value that the undo action was called with. Val is set only for Other events.
        /// </summary>
        public Object Val { get; private set; }

        /// <summary>
        /// Hint stored with the undo action to distinguish between multiple calls of the same action.
        /// Set only for Other events.
        /// </summary>
        public int? Hint { get; private set; }

        /// <summary>
        /// Find the property corresponding to an object
        /// </summary>
        static string FindPropName(Object objParent, Object objProp)
        {
            // Every matching property getter is called, and the first one whose value is the same
            // reference as objProp wins. Reference equality is used, so value-type properties
            // never match.
            foreach (PropertyInfo pi in objParent.GetType().GetProperties(BindingFlags.GetProperty | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                if (pi.GetValue(objParent) == objProp)
                {
                    return pi.Name;
                }
            }
            return null;
        }

        /// <summary>
        /// Find the name of the property on the owner of an object
        /// whose value is that object, if the object has an owner
        /// </summary>
        static string FindPropName(Object obj)
        {
            // Only targets that implement IUndoable and have an Owner can be named. Any other
            // target gives null.
            IUndoable u = obj as IUndoable;
            if (u == null || u.Owner == null)
                return null;
            return FindPropName(u.Owner, obj);
        }
    }
}
