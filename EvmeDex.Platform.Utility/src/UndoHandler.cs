using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Reflection;
using EvmeDex.Platform.Logging;

namespace EvmeDex.Platform.Utility
{
    /// <summary>
    ///  Handles undo and redo for an object.
    ///  Each owner object that supports undo will own an instance of this class.
    /// </summary>
    public class UndoHandler
    {
        #region UndoItemBase class

        /// <summary>
        /// An item whose message equals this value is hidden, so Undo and Redo never report it
        /// through the Undone event. A null message is not hidden, because the check uses string
        /// inequality.
        /// </summary>
        public const string Hidden = "";

        /// <summary>
        ///  Abstract base class for the undo items
        ///  each of which remembers how to reverse
        ///  one change.
        /// </summary>
        abstract class UndoItemBase
        {
            // This is a linked list. 
            // Note that the list is in order from newest to oldest.
            // So when handling an undo, the first item is undone,
            // then the second, etc.
            // And when handling a redo, this has to be done as
            // a reversal of the undo list. The first item transferred
            // to the redo item is the most recent.
            public UndoItemBase _next;

            // This flag is set after an item was added and then the document modified flag
            // is cleared. After the undo that removed that item, the document is no longer
            // considered modified. As long as we are in that situation, and still doing redos,
            // the undo item can be thrown away after the redo without losing information.
            public bool _modified;

            // This flag is set for a sub-item in a group.
            // It is cleared for the last item of the group. During Undo, when a set
            // of items is processed, everything is handled in order until the
            // first item with this _skip flag not set. Then we return.
            public bool _skip;

            // _msg is the description of the change.
            // This is what is shown in the Edit menu to describe the command
            // that would be undone if the user were to choose that one.
            // If _msg is an empty string, then this item is considered to be hidden.
            public string _msg;

            /// <summary>
            /// Apply writes the stored value back, and the same item serves for both undo and redo.
            /// The concrete items below never swap _val and _newVal, so any re-recording that
            /// happens during an undo comes from the setter or action calling StoreUndo again.
            /// </summary>
            public abstract void Apply();
            public abstract UndoneEventArgs GetEventArgs(bool isUndone);

            public UndoItemBase(UndoItemBase next, bool modified, bool skip, string msg)
            {
                _next = next;
                _modified = modified;
                _skip = skip;
                _msg = msg;
            }
        }

        #endregion // UndoItemBase class

        #region concrete undo item classes

        /// <summary>
        /// Class used to remember an undo or redo action in a generic way.
        /// The object and the property name have to be specified.
        /// This uses reflection to restore the property as part of
        /// applying the undo or redo.
        /// </summary>
        class PropertyUndoItem<T> : UndoItemBase
        {
            public object _object;        // the object
            public string _propName;      // a string specifying the property name
            public T _val;                // the value to restore to that property
            public T _newVal;             // the value that was or is to be restored

            public PropertyUndoItem(UndoItemBase next, bool modified, bool skip, string msg,
                object obj, string propName, T val, T newVal) :
                base(next, modified, skip, msg)
            {
                _object = obj;
                _propName = propName;
                _val = val;
                _newVal = newVal;
            }

            public override void Apply()
            {
                // Static and non-public properties are included in the lookup. If no property has
                // this name, pi is null and Apply throws.
                PropertyInfo pi = _object.GetType().GetProperty(_propName,
                    BindingFlags.Instance |
                    BindingFlags.Public | BindingFlags.NonPublic |
                    BindingFlags.Static
                );
                // While this runs, _isUndoing is set, so the setter's own StoreUndo call records
                // the reverse change onto the list that will become the redo list.
                pi.SetValue(_object, _val, null);
            }

            public override UndoneEventArgs GetEventArgs(bool isUndone)
            {
                return new UndoneEventArgs(isUndone, _object, _msg, _propName, _val, _newVal);
            }
        }

        /// <summary>
        /// Class used to remember a collection change.
        /// The UndoHandler stores actions generically as Actions. They are
        /// added as part of the Action call for each collection change.
        /// This class stores the necessary information to reverse each change.
        /// </summary>
        class CollectionUndoItem<T> : UndoItemBase
        {
            public Action<T> _a;          // the Action that gets called when the undo occurs
            public T _val;                // the collection for an undo call
            public T _newVal;             // the copied collection for a redo call
            public NotifyCollectionChangedAction _action; // the type of collection change
            public int _index;            // for an insert or delete, the index where the change occurred

            public CollectionUndoItem(UndoItemBase next, bool modified, bool skip, string msg,
                Action<T> a, T val, T newVal, NotifyCollectionChangedAction action, int index) :
                base(next, modified, skip, msg)
            {
                _a = a;
                _val = val;
                _newVal = newVal;
                _action = action;
                _index = index;
            }

            public override void Apply()
            {
                _a(_val);
            }

            public override UndoneEventArgs GetEventArgs(bool isUndone)
            {
                // If it is a replace, get the new and old value Names as the relevant old and new values
                object oldVal = null, newVal = null;
                if (_action == NotifyCollectionChangedAction.Replace)
                {
                    // Only the Tuple<int,string> shape is understood here, and Item2 is reported
                    // as the item's name. For any other TVal on a replace, both values in the
                    // event stay null.
                    Tuple<int,string> tOldVal = _val as Tuple<int,string>, tNewVal = _newVal as Tuple<int,string>;
                    if (tOldVal != null)
                        oldVal = tOldVal.Item2;
                    if (tNewVal != null)
                        newVal = tNewVal.Item2;
                }
                // The event target is the delegate's Target. For a static method that is null, and
                // PropName lookup then yields null.
                return new UndoneEventArgs(isUndone, _a.Target, _msg, _action, oldVal, newVal, _index);
            }
        }

        /// <summary>
        /// Class used to remember an action that isn't a property
        /// or collection change. This uses an Action and a stored object value.
        /// </summary>
        class ActionUndoItem<T> : UndoItemBase
        {
            public Action<T> _a;        // the Action that gets called when the undo occurs
            public T _value;             // the value
            private int _hint;           // a hint that the Action includes to distinguish between
                                         // multiple calls of the same Action.

            public ActionUndoItem(UndoItemBase next, bool modified, bool skip, string msg,
                Action<T> a, T val, int hint) :
                base(next, modified, skip, msg)
            {
                _a = a;
                _value = val;
                _hint = hint;
            }

            public override void Apply()
            {
                _a(_value);
            }

            public override UndoneEventArgs GetEventArgs(bool isUndone)
            {
                // The hint is passed through unchanged, so handlers can tell apart several undo
                // items that share one Action.
                return new UndoneEventArgs(isUndone, _a.Target, _msg, _value, _hint);
            }
        }
        #endregion // concrete undo item classes

        #region UndoHandler event declarations

        /// <summary>
        /// UndoHandler.CanUndoChanged notification event
        /// Sent after an item is added or removed from the undo list.
        /// Note that undo or redo changes the CanUndo status.
        /// </summary>
        public event EventHandler CanUndoChanged;

        /// <summary>
        /// UndoHandler.CanRedoChanged notification event
        /// Sent after an item is added or removed from the redo list.
        /// </summary>
        public event EventHandler CanRedoChanged;

        /// <summary>
        /// UndoHandler.UndoItemAdded notification
        /// Sent after an item is added to the undo list.
        /// </summary>
        public event EventHandler UndoItemAdded;

        /// <summary>
        /// UndoHandler.Undone notification event
        /// Used after an undo or redo occurs to tell that an item was undone or redone.
        /// This has the description from the undo/redo item.
        /// </summary>
        public event EventHandler<UndoneEventArgs> Undone;
        #endregion // UndoHandler event declarations

        #region UndoHandler private fields

        private bool _enabled = true;                          // False if undo/redo should be disabled
        private UndoItemBase _undo;                        // The undo list. The first item is most recent.
        private UndoItemBase _redo;                        // The redo list. The first item is most recent.

        // A pair of delegates that can be created to handle the case where
        // the UndoHandler for a given class is keeping track of undo, but
        // is not the owner of the "document modified" flag.
        // This first one is called when storing an undo entry.
        // The caller of this UndoHandler will set this to a delegate that
        // returns whether the owner's document is modified.
        // This allows the undo handler to handle setting the document
        // back to not modified when undoing an item that was done while 
        // the document was not modified.
        private Func<bool> _getmodified;
        // The second one is called when doing an undo that brings our counter
        // back to zero. In that situation, where 0 was a saved state, then the
        // document needs to be set as not modified.
        private Action<bool> _setmodified;
        private object _sender;                    // A sender object to use for the event handler sends.

        private bool _isUndoing;             // Use to disable changes during an undo/redo or event handling.
        private bool _inCallback;            // Use to disable changes during an event notification.

        /// <summary>
        /// Every StoreUndo call made while this is above zero stores _msg on its item, so the whole
        /// group shares one message.
        /// </summary>
        private int _groupLevel;           // If _groupLevel > 0, we are in the middle of a change that has multiple items.
        /// <summary>
        /// Only the first item stored in a group gets _skip false. Because the list is newest
        /// first, that item is visited last when undoing, and that is where the group's undo loop
        /// stops.
        /// </summary>
        private bool _startGroup;    // Set for the first item after _groupLevel went from 0 to 1.
                                     // This change will write a cleared flag and the _skip flag will be set
                                     // for the previous item.
        private string _msg;         // If _groupLevel is non-zero, this is the message that will be stored with each item stored.

        // _barrierLevel is used to tell whether we are in an event handler or not. 
        private int _barrierLevel;

        // Remember whether the document could be undone or redone. These are used to determine when the
        // events that mean the document can't be undone or redone should be sent.
        private bool _canUndo;       // Tells us if we keep track in a CanUndoChanged event.
        private bool _canRedo;       // Tells us if we keep track in a CanRedoChanged event.
        #endregion UndoHandler private fields

        /// <summary>
        /// Construct UndoHandler
        /// </summary>
        public UndoHandler(Func<bool> getmodified = null, Action<bool> setmodified = null, object sender = null)
        {
            _getmodified = getmodified;
            _setmodified = setmodified;
            // When no sender is given, events report the handler itself as the sender.
            _sender = sender == null ? this : sender;
        }

        #region enable/disable
        /// <summary>
        ///  This specifies whether undo information is collected for changes.
        ///  The application will not disable this unless document editing is disabled.
        /// </summary>
        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        /// <summary>
        /// Get information about undo status
        /// </summary>
        public UndoStatus GetUndoStatus()
        {
            UndoStatus status = UndoStatus.HandlerExists;
            if (_enabled)
                status |= UndoStatus.Enabled;
            if (_inCallback)
                status |= UndoStatus.InCallback;
            if (_isUndoing)
                status |= UndoStatus.IsUndoing;
            return status;
        }
        #endregion enable/disable

        #region group level
        /// <summary>
        /// Call this function to request treating the following changes as a single group.
        /// No further changes should be stored as individual changes in the undo history
        /// until EndGroup is called to close the group.
        /// </summary>
        void BeginUndoGroup(string msg)
        {
            // If we are in a callback, we don't want to do anything but we allow multiple
            // nested begin/end pairs anyway.
            if (_inCallback || _isUndoing)
                return;

            // Nested groups only raise the level. Only the outermost Begin starts a new group, but
            // the message is overwritten at every level.
            _groupLevel += 1;
            // if this was moving from 0 to 1, set a flag that will be used when the next change
            // comes in, so that change is stored as the end of the group.
            if (_groupLevel == 1)
                _startGroup = true;
            _msg = msg;
        }

        /// <summary>
        /// Call this function to end the current change group
        /// The message can also be modified at this time,
        /// overriding what was stored in BeginUndoGroup
        /// </summary>
        void EndUndoGroup(string msg)
        {
            // If we are in a callback, we don't want to do anything.
            if (_inCallback || _isUndoing)
                return;

            // Note that in an error case where there was an unmatched
            // EndUndoGroup earlier, then we can just go with 0.
            // This will get everything back in sync.
            if (_groupLevel > 0)
                _groupLevel -= 1;

            if (_groupLevel == 0)
                _startGroup = false;

            // The message is replaced even when an inner group ends. The caller must pass the
            // message the outer group should keep from here on.
            _msg = msg;
        }

        /// <summary>
        /// Call this function to end all undo groups, for the case where
        /// an exception occurred and the group end wasn't called correctly.
        /// </summary>
        public void EndAllUndoGroups()
        {
            // If we are in a callback, we don't want to do anything.
            if (_inCallback || _isUndoing)
                return;

            _groupLevel = 0;
            _startGroup = false;
            _msg = null;
        }

        /// <summary>
        /// Begins an undo group that ends when the returned object is disposed.
        /// The message is stored with the changes of the group; if it is null,
        /// the current message is kept.
        /// </summary>
        public IDisposable UndoGroup(string msg = null)
        {
            // Passing _msg as the end value restores the enclosing group's message when this scope
            // is disposed. A null argument keeps the current message for the new group, which is
            // useful for nested scopes.
            return new Raii<string>(BeginUndoGroup, EndUndoGroup, msg ?? _msg, _msg);
        }

        #endregion // group level
        #region change barrier

        /// <summary>
        /// Call this function to disable system changes, such as due to an undo,
        /// while handling a callback.
        /// This allows detecting when a write operation is being done that 
        /// would cause undo/redo to become invalid.
        /// </summary>
        private void BeginChangeBarrier()
        {
            // If we are in a callback, we don't want to do anything.
            if (_inCallback)
                return;
            // This is a counter, so nested barriers in notifications are balanced. It never drops
            // below zero.
            _barrierLevel += 1;
        }

        private void EndChangeBarrier()
        {
            // If we are in a callback, we don't want to do anything.
            if (_inCallback)
                return;
            if (_barrierLevel > 0)
                _barrierLevel -= 1;
        }

        /// <summary>
        /// This is used to set the change barrier until the returned object is disposed.
        /// </summary>
        public IDisposable UndoChangeBarrier()
        {
            return new Raii(BeginChangeBarrier, EndChangeBarrier);
        }

        /// <summary>
        /// Check to see if we are inside a callback. If so, then an error has occurred
        /// with the application because it allowed a change to a document's state when
        /// it should not have.
        /// </summary>
        private void CheckChangeBarrier()
        {
            // The change is only logged, and the caller still goes ahead and records it.
            if (_barrierLevel > 0)
                Logger.Log.Error(SubSystem.TemplateEditing, "An attempt was made to initiate a document change while inside an event handler of an event raised by the document. Such changes can mess up the undo history and should be avoided.");
        }
        #endregion //change barrier


        #region notifications handler

        /// <summary>
        /// When attempting to send a notification within a try block.
        /// This is used to have a consistent way of doing that.
        /// </summary>
        public static void HandleNotificationException(string className, string eventName, Exception ex)
        {
            string gripe = "Internal error: raising a " + className + "." + eventName
                + " event threw an exception: " + ex.Message;
            Logger.Log.Error(SubSystem.TemplateEditing, gripe + "\nstack trace: " + ex.StackTrace);
        }

        private void OnItemAdded()
        {
            if (UndoItemAdded == null)
                return;
            // The barrier is raised so that a handler changing the document gets logged through
            // CheckChangeBarrier.
            using (UndoChangeBarrier())
            {
                try
                {
                    UndoItemAdded(_sender, EventArgs.Empty);
                }
                catch (Exception ex)
                {
                    HandleNotificationException(_sender.GetType().Name, "UndoItemAdded", ex);
                }
            }
        }

        /// <summary>
        /// Call this function to send events when the undo state has changed
        ///  pUndone is the stack item that was undone if it was an undo or redo operation
        /// </summary>
        private void Update(bool itemAdded = false, UndoItemBase pUndone = null, bool isUndone = true)
        {
            // The events are raised only when a value flips. For example, adding a second undo
            // item leaves CanUndo true, so CanUndoChanged is not sent.
            bool canUndo = _undo != null;
            bool canRedo = _redo != null;
            var can_undo_changed = (_canUndo != canUndo);
            var can_redo_changed = (_canRedo != canRedo);

            // now store the new values
            _canUndo = canUndo;
            // The cached values are updated before any event is raised, so a handler reading
            // CanUndo or CanRedo already sees the new state.
            _canRedo = canRedo;

            if (can_undo_changed && CanUndoChanged != null)
            {
                using (UndoChangeBarrier())
                {
                    try
                    {
                        CanUndoChanged(_sender, EventArgs.Empty);
                    }
                    catch (Exception ex)
                    {
                        HandleNotificationException(_sender.GetType().Name, "CanUndoChanged", ex);
                    }
                }
            }
            if (can_redo_changed && CanRedoChanged != null)
            {
                using (UndoChangeBarrier())
                {
                    try
                    {
                        CanRedoChanged(_sender, EventArgs.Empty);
                    }
                    catch (Exception ex)
                    {
                        HandleNotificationException(_sender.GetType().Name, "CanRedoChanged", ex);
                    }
                }
            }
            if (itemAdded)
                OnItemAdded();
            // For undo and redo, pUndone is the last non-hidden item applied. If every item in the
            // step was hidden, no Undone event is sent.
            if (pUndone != null && Undone != null)
            {
                using (UndoChangeBarrier())
                {
                    try
                    {
                        Undone(_sender, pUndone.GetEventArgs(isUndone));
                    }
                    catch (Exception ex)
                    {
                        HandleNotificationException(_sender.GetType().Name, "Undone", ex);
                    }
                }
            }
        }
        #endregion notification handler

        #region Store functions

        /// <summary>
        /// This is a function to store information about an object that might have a change so that the change can be undone.
        /// </summary>
        /// <typeparam name="TVal">The type of the value to be stored.</typeparam>
        /// <param name="obj">The owner of the modified property.</param>
        /// <param name="propName">The modified property name.</param>
        /// <param name="val">The current value of the property before it was changed or was going to change.</param>
        /// <param name="newVal">The new value if it exists.</param>
        /// <returns>UndoStatus describing what happened during the call.</returns>
        public UndoStatus StoreUndo<TVal>(object obj, string propName, TVal val, TVal newVal)
        {
            // The status is captured before the item is added, so ItemAdded is the only flag this
            // call contributes.
            UndoStatus status = GetUndoStatus();
            bool modified = true; // Start out updating the actual modification state.
            bool itemAdded = false;

            if (_inCallback)             // during an event handler, we do nothing
                return status;

            CheckChangeBarrier();
            // During an undo or redo, recording happens even when disabled, because the reverse
            // change must reach the redo list.
            if (_enabled || _isUndoing)            // the undo handling can be disabled to allow direct manipulation of a document tree
            {
                if (_getmodified != null)  // handle modification state monitoring integrity
                {
                    // _inCallback is set around the callback so that a store or undo triggered by
                    // it returns at once. If the callback throws, _inCallback stays true, and
                    // later calls do nothing.
                    _inCallback = true;
                    modified = _getmodified();
                    _inCallback = false;
                }


                // When the document is unmodified, it has just been saved. Every older item is
                // then marked modified, so undoing to any of them leaves the document dirty. Only
                // this new item keeps modified false, which means undoing it returns to the saved
                // state.
                if (!modified && !_isUndoing)    // If document is not modified,
                {                            // force all the undo items to count as modified
                    UndoItemBase u;
                    for (u = _undo; u != null; u = u._next)
                        u._modified = true;
                }

                // Add element to the undo list
                bool skip = _groupLevel > 0 && !_startGroup;
                // Inside a group, the first store has _startGroup set, so skip is false and that
                // item closes the group. Every later store gets skip true. Outside a group, skip
                // is always false.
                _undo = new PropertyUndoItem<TVal>(_undo, modified, skip, _msg, obj, propName, val, newVal);
                _startGroup = false;
                // A grouped sub-item does not raise UndoItemAdded. Only the store that opens a
                // group, or a store outside any group, does.
                itemAdded = !skip;
                status |= UndoStatus.ItemAdded;
            }
            else
                _undo = null;

            // During an undo, _redo is already null because Undo detached it. During a redo, the
            // pending redo list has been moved out into a local, so this line does not lose it.
            _redo = null;          // no redo after a fresh change

            // If not undoing, send events telling application what to do
            if (!_isUndoing)
                Update(itemAdded);
            else if (itemAdded)
                OnItemAdded();
            return status;
        }

        /// <summary>
        /// Store an undo operation (collection change). These are all handled as though
        /// they are the same type of change, so there is no decision made based on the
        /// value type contained.
        /// </summary>
        /// <typeparam name="TVal">The type of the value to be stored.</typeparam>
        /// <param name="a">The action that performs the undo or redo operation.</param>
        /// <param name="val">The original value for a replace, which is the value to be restored.
        /// It represents the item that is about to be removed for a remove.
        /// It is ignored for an add.</param>
        /// <param name="newVal">The new value to be stored for a replace.
        /// This is only used for a replace, it is expected to be null in other cases.</param>
        /// <param name="action">The action that was taken.</param>
        /// <returns>UndoStatus describing what happened during the call.</returns>
        public UndoStatus StoreUndo<TVal>(Action<TVal> a, TVal val, TVal newVal, NotifyCollectionChangedAction action, int index = -1)
        {
            UndoStatus status = GetUndoStatus();
            bool modified = true; // Start out updating the actual modification state.
            bool itemAdded = false;

            if (_inCallback)             // during an event handler, we do nothing
                return status;

            CheckChangeBarrier();
            if (_enabled || _isUndoing)            // the undo handling can be disabled to allow direct manipulation of a document tree
            {
                if (_getmodified != null)  // handle modification state monitoring integrity
                {
                    _inCallback = true;
                    modified = _getmodified();
                    _inCallback = false;
                }


                if (!modified && !_isUndoing)    // If document is not modified,
                {                            // force all the undo items to count as modified
                    UndoItemBase u;
                    for (u = _undo; u != null; u = u._next)
                        u._modified = true;
                }

                // Add element to the undo list
                bool skip = _groupLevel > 0 && !_startGroup;
                // Apply later calls a with val. For an add, val is ignored, and the action is
                // expected to remove the added item.
                _undo = new CollectionUndoItem<TVal>(_undo, modified, skip, _msg, a, val, newVal, action, index);
                _startGroup = false;
                itemAdded = !skip;
                status |= UndoStatus.ItemAdded;
            }
            else
                _undo = null;

            _redo = null;          // no redo after a fresh change

            // If not undoing, send events telling application what to do
            if (!_isUndoing)
                Update(itemAdded);
            else if (itemAdded)
                OnItemAdded();
            return status;
        }

        /// <summary>
        /// This records a change that is neither a property nor a collection change. Apply later
        /// calls a with val, and the hint is carried into the Undone event. Recording, grouping and
        /// saved-state handling are the same as for the other StoreUndo overloads.
        /// </summary>
        public UndoStatus StoreUndo<TVal>(Action<TVal> a, TVal val, int hint)
        {
            UndoStatus status = GetUndoStatus();
            bool modified = true; // Start out updating the actual modification state.
            bool itemAdded = false;

            if (_inCallback)             // during an event handler, we do nothing
                return status;

            CheckChangeBarrier();
            if (_enabled || _isUndoing)            // the undo handling can be disabled to allow direct manipulation of a document tree
            {
                if (_getmodified != null)  // handle modification state monitoring integrity
                {
                    _inCallback = true;
                    modified = _getmodified();
                    _inCallback = false;
                }

                if (!modified && !_isUndoing)    // If document is not modified,
                {                            // force all the undo items to count as modified
                    UndoItemBase u;
                    for (u = _undo; u != null; u = u._next)
                        u._modified = true;
                }

                // Add element to the undo list
                bool skip = _groupLevel > 0 && !_startGroup;
                _undo = new ActionUndoItem<TVal>(_undo, modified, skip, _msg, a, val, hint);
                _startGroup = false;
                itemAdded = !skip;
                status |= UndoStatus.ItemAdded;
            }
            else
                _undo = null;

            _redo = null;          // no redo after a fresh change

            // If not undoing, send events telling application what to do
            if (!_isUndoing)
                Update(itemAdded);
            else if (itemAdded)
                OnItemAdded();
            return status;
        }
        #endregion store functions

        #region undo/redo commands

        /// <summary>
        ///  Returns true if an undo operation could be done
        /// </summary>
        public bool CanUndo
        {
            get
            {
                // This returns the value cached at the last Update. It is refreshed only when
                // Update runs, not on every list change.
                return _canUndo;
            }
        }

        /// <summary>Perform an undo operation, repeating count times. If the undo operation includes multiple steps due to a group,
        /// then it will undo all steps in the group. Each group counts as one undo operation. If no count is specified, then it
        /// undoes one group.</summary>
        public void Undo(int count = 1)
        {
            UndoItemBase u;
            bool modified = true; // Start out updating the actual modification state.
            bool skipped = false;
            UndoItemBase undone = null;
            UndoItemBase last = null;

            if (_inCallback)            // during an event handler, we do nothing
                return;
            CheckChangeBarrier();
            if (_isUndoing)            // don't allow an undo while inside an undo
                return;

            // Check modification state before undo. If the state is unmodified,
            // the all undone and redo items have to be set as modified.
            if (_getmodified != null)
            {
                _inCallback = true;
                modified = _getmodified();
                _inCallback = false;
            }
            // When the document is unmodified, it is at a saved state. Every undo and redo item is
            // marked modified, so that leaving this state marks the document dirty.
            if (!modified && !_isUndoing)    // If document is still modified,
            {                            // we don't have to care about it.
                for (u = _undo; u != null; u = u._next)
                    u._modified = true;
                for (u = _redo; u != null; u = u._next)
                    u._modified = true;
            }
            // With count equal to int.MaxValue, the count is never decremented, and the loop runs
            // until the undo list is empty.
            while (_undo != null && count > 0)          // if an undo can be done
            {
                _isUndoing = true;               // remember we're in an undo
                _groupLevel = 0;                  // disable any existing group sequencing
                _startGroup = false;
                _msg = null;

                u = _undo;                       // get a pointer to first undo data
                // The current redo list becomes _undo while items apply. The reverse changes they
                // record are prepended to it, and afterwards the whole list is moved back to
                // _redo.
                _undo = _redo;                   // link undo and redo buffers
                _redo = null;

                // If the first undo item has the _skip flag set,
                // then the undo will be processed as a group.
                // In other words, multiple undo items will be
                // handled together so that moving from one item
                // to the other they all count as one undo step.
                if (u._skip)
                {
                    // The group state is set so that re-recorded reverse changes get the same
                    // grouping. The first one stored closes the group, and later ones get _skip
                    // true.
                    _groupLevel = 1;
                    _startGroup = true;
                }

                while (true)
                {
                    _msg = u._msg;
                    // if the message is not hidden, then this
                    // is the final point in the undo where the message is shown.
                    // This is the last visible message for this undo sequence
                    // if it ends up being a sequence.
                    if (_msg != Hidden)
                        undone = u;

                    // Apply usually goes through a setter or action that calls StoreUndo again.
                    // Because _isUndoing is set, that call records onto the temporary list instead
                    // of being ignored.
                    u.Apply();                   // Make the undo change

                    // When _skip is true or we have a following item,
                    // then we proceed to the next one already.
                    // Otherwise, when _skip is false and we're at the
                    // last item, we're done.
                    if (!u._skip || u._next == null)
                        break;
                    u = u._next;
                }

                _groupLevel = 0;                  // disable any existing group sequencing
                _startGroup = false;
                _msg = null;

                last = u;
                u = u._next;

                _redo = _undo;                   // Set up redo buffer for redo command to use this pointer
                _undo = u;                       // Set undo list pointer at new stack position

                _isUndoing = false;
                skipped = true;                  // Note that we did change something
                // The count is decremented once per group, not once per item.
                if (count < int.MaxValue)
                    count -= 1;
            }

            // If the item that was undone the last time makes the document
            // restore to its unmodified state, we have to forget it and
            // set the document prop and element states to unmodified.
            if (last != null && !last._modified && _setmodified != null)
            {
                _inCallback = true;
                _setmodified(last._modified);
                _inCallback = false;
            }

            // skipped set to true makes Update also raise UndoItemAdded, because the redo list
            // received new items.
            Update(skipped, undone);                  // Send events that the undo state has changed
        }

        /// <summary>
        /// This undoes all undo operations.
        /// </summary>
        public void UndoAll()
        {
            Undo(int.MaxValue);
        }

        /// <summary>
        ///  Returns true if a redo operation could be done
        /// </summary>
        public bool CanRedo
        {
            get
            {
                return _canRedo;
            }
        }

        /// <summary>
        /// Perform the redo operation, repeating count times.
        /// Each repeat redoes an entire group.
        /// If a count is not specified, then it redoes one group.
        /// </summary>
        public void Redo(int count = 1)
        {
            UndoItemBase u;
            bool modified = true; // Start out updating the actual modification state.
            bool skipped = false;
            UndoItemBase redone = null;
            UndoItemBase last = null;

            if (_inCallback)            // during an event handler, we do nothing
                return;
            CheckChangeBarrier();
            if (_isUndoing)            // don't allow an undo while inside an undo or redo
                return;

            // Check modification state before undo. If the state is unmodified,
            // the all undone and redo items have to be set as modified.
            if (_getmodified != null)
            {
                _inCallback = true;
                modified = _getmodified();
                _inCallback = false;
            }
            if (!modified && !_isUndoing)    // If document is still modified,
            {                            // we don't have to care about it.
                for (u = _undo; u != null; u = u._next)
                    u._modified = true;
                for (u = _redo; u != null; u = u._next)
                    u._modified = true;
            }

            while (_redo != null && count > 0)          // while a redo can be done
            {
                _isUndoing = true;               // avoid adding to undo lists during redo
                _groupLevel = 0;                  // disable any existing group sequencing
                _startGroup = false;
                _msg = null;

                u = _redo;                       // get pointer to next changes to redo

                // While the group applies, the reverse changes are stored into _undo through the
                // setters. _redo is set to null first so those stores do not discard the rest of
                // the pending redo list.
                _redo = null;                    // delink redo list for the duration of the call

                // If the redo item has the _skip flag set,
                // then the redo will be processed as a group.
                // In other words, multiple redo items will be
                // handled together so that moving from one item
                // to the other they all count as one redo step.
                if (u._skip)
                {
                    _groupLevel = 1;
                    _startGroup = true;
                }

                while (true)
                {
                    _msg = u._msg;
                    // if the message is not hidden, then this
                    // is the final point in the redo where the message is shown.
                    // This is the last visible message for this redo sequence
                    // if it ends up being a sequence.
                    if (_msg != Hidden)
                        redone = u;

                    u.Apply();                   // Make the redo change

                    // When _skip is true or we have a following item,
                    // then we proceed to the next one already.
                    // Otherwise, when _skip is false and we're at the
                    // last item, we're done.
                    if (!u._skip || u._next == null)
                        break;
                    u = u._next;
                }

                _groupLevel = 0;                  // disable any existing group sequencing
                _startGroup = false;
                _msg = null;

                last = u;
                u = u._next;

                // The remaining redo items are restored after the group. The reverse items
                // recorded during Apply are already on _undo.
                _redo = u;                       // restore redo list

                _isUndoing = false;
                skipped = true;                  // Note that we did change something
                if (count < int.MaxValue)
                    count -= 1;
            }

            // If the item that was redone the last time makes the document
            // restore to its unmodified state, we have to forget it and
            // set the document prop and element states to unmodified.
            if (last != null && !last._modified && _setmodified != null)
            {
                _inCallback = true;
                _setmodified(last._modified);
                _inCallback = false;
            }

            // isUndone is false, so the Undone event reports a redo.
            Update(skipped, redone, false);               // Send events that the undo state has changed
        }

        /// <summary>This redoes all redo operations.</summary>
        public void RedoAll()
        {
            Redo(int.MaxValue);
        }

        /// <summary>
        /// Clear the undo/redo stack
        /// </summary>
        public void Clear()
        {
            if (_inCallback)               // during an event handler, we do nothing
                return;

            CheckChangeBarrier();
            // Note we rely on the doc to protect against
            // clearing the buffer when undoing
            if (_isUndoing)
                return;

            _undo = null;
            _redo = null;

            Update();
        }

        #endregion undo/redo command

        #region IsUndoing status
        /// <summary>
        /// Whether undo or redo is in action. This can be used for items
        /// that monitor for undo/redo changes.
        /// </summary>
        public bool IsUndoing
        {
            get { return _isUndoing; }
        }
        #endregion IsUndoing status
    }
}
