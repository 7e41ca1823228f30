using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Components.DialogElements;
using EvmeDex.Platform.Components.Properties;

namespace EvmeDex.Platform.Components
{
    public class ComponentCollection : UndoableDocument, IEnumerable<Component>, IComponentCollection
    {
        public const int COMPONENT_FILE_VERSION = 12;        // current version (written to file on "save")
        public const int COMPONENT_FILE_AUTOCONVERT_VERSION = 12;//earliest version that is auto-upgraded to the current version
        public const int COMPONENT_FILE_AUTOREAD_VERSION = 10;       // earliest version "read" automatically
        public const int COMPONENT_FILE_MAX_VERSION = 12;        // latest version

        public ComponentCollection()
        {
            _fileVersion = ComponentCollection.COMPONENT_FILE_VERSION;
            _saveAsVersion = SaveAsVersion.CURRENT;
        }

        public event EventHandler<ComponentUndoneEventArgs> ComponentsUndone;
        /// <summary>
        /// Raises ComponentsUndone with the same barrier and exception routing as the
        /// collection-changed event.
        /// </summary>
        protected override void OnUndone(UndoneEventArgs args)
        {
            if (ComponentsUndone != null)
            {
                using (UndoChangeBarrier())
                {
                    try
                    {
                        ComponentsUndone(this, new ComponentUndoneEventArgs(args));
                    }
                    catch (Exception e)
                    {
                        UndoHandler.HandleNotificationException(GetType().Name, "ComponentsUndone", e);
                    }
                }
            }
        }

        private string _docPassword = string.Empty;

        #region Collection-changed notifications

        public event EventHandler<ComponentCollectionChangedEventArgs> ComponentCollectionChanged;

        protected override void OnBeginChangedGroup()
        {
            // A new group starts with nothing held back.
            _lastChange = null;
            base.OnBeginChangedGroup();
        }

        /// <summary>
        /// Flushes the single notification held back by OnComponentCollectionChanged, before the
        /// base class ends the group.
        /// </summary>
        protected override void OnEndChangedGroup()
        {
            if (_lastChange != null)//if we have a single pending change, notify for it
            {
                ComponentCollectionChangedEventArgs oldArgs = _lastChange;
                _lastChange = null;
                OnComponentCollectionChangedImpl(oldArgs);
            }

            base.OnEndChangedGroup();
        }

        /// <summary>
        /// Handlers run inside an UndoChangeBarrier scope. Any exception they throw goes to
        /// UndoHandler.HandleNotificationException instead of reaching the code that made the
        /// change.
        /// </summary>
        protected void OnComponentCollectionChangedImpl(ComponentCollectionChangedEventArgs e)
        {
            if (ComponentCollectionChanged != null)
            {
                using (UndoChangeBarrier())
                {
                    try
                    {
                        ComponentCollectionChanged(this, e);
                    }
                    catch (Exception ex)
                    {
                        UndoHandler.HandleNotificationException(GetType().Name, "ComponentCollectionChanged", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Inside a changed group, at most one notification is held back. An exact repeat (same
        /// action, item and property name) is dropped. A different one first flushes the held one,
        /// so subscribers still see changes in the order they happened. OnEndChangedGroup sends
        /// whatever is still held. Outside a group, the event is raised at once.
        /// </summary>
        protected void OnComponentCollectionChanged(ComponentCollectionChangedEventArgs e)
        {
            if (IsInChangedGroup())//attempt to squelch unnecessary two-event pairs
            {
                if (_lastChange != null)
                {
                    if (_lastChange.Action == e.Action && _lastChange.Item == e.Item && _lastChange.PropName == e.PropName)
                    {
                        //exact duplicates are definitely safe to squelch
                        return;
                    }

                    //We're about to run a second change-notification for this transaction.
                    //Notify for the previously pending change to avoid sending subscribers
                    //out of order.
                    ComponentCollectionChangedEventArgs oldArgs = _lastChange;
                    _lastChange = null;
                    OnComponentCollectionChangedImpl(oldArgs);
                }

                //hold off notifications until the changed group ends
                _lastChange = e;
            }
            else
            {
                OnComponentCollectionChangedImpl(e);
            }
        }

        protected void OnComponentCollectionAdd(Component comp)
        {
            OnComponentCollectionChanged(new ComponentCollectionChangedEventArgs(
                ComponentCollectionChangedAction.Add, comp, _tags));
        }

        protected void OnComponentCollectionRemove(Component comp)
        {
            OnComponentCollectionChanged(new ComponentCollectionChangedEventArgs(
                ComponentCollectionChangedAction.Remove, comp, _tags));
        }

        protected void OnComponentCollectionReset()
        {
            OnComponentCollectionChanged(new ComponentCollectionChangedEventArgs(
                ComponentCollectionChangedAction.Reset, _tags));
        }
        internal void NotifyComponentCollectionReset()
        {
            OnComponentCollectionReset();
            OnPropertyChanged("Count");
        }

        protected void OnComponentCollectionUpdate(Component comp)
        {
            OnComponentCollectionChanged(new ComponentCollectionChangedEventArgs(
                ComponentCollectionChangedAction.Update, comp, _tags));
        }

        protected void OnComponentCollectionProperty(string propName)
        {
            OnComponentCollectionChanged(new ComponentCollectionChangedEventArgs(
                ComponentCollectionChangedAction.Property, propName, _tags));
        }

        #endregion Collection-changed notifications

        #region Construction, assignment and copying

        /// <summary>
        /// Used only for snapshots. Those start read-only and are filled in directly by Snapshot.
        /// </summary>
        private ComponentCollection(bool readOnly)
            : base(readOnly)
        {
            _fileVersion = ComponentCollection.COMPONENT_FILE_VERSION;
            _saveAsVersion = SaveAsVersion.CURRENT;
        }

        protected override string ReadOnlyMsg
        {
            get { return "This component collection is read-only."; }
        }
        private void AssignProperties(ComponentCollection other)
        {
            // Copies all properties from other into this.

            if (other == null)
                throw new ArgumentNullException("other");

            _fileVersion = other._fileVersion;
            _saveAsVersion = other._saveAsVersion;
            _securityFlags = other._securityFlags;
            _expirationDate = other._expirationDate;
            _warningDays = other._warningDays;
            _extensionDays = other._extensionDays;
            _docPassword = other._docPassword;
            _bSavingPublishedFile = other._bSavingPublishedFile;
            _dwRegisterTemplateSeedKey = other._dwRegisterTemplateSeedKey;
            _sRegisterTemplateKey = other._sRegisterTemplateKey;

            MetaDataXml = other.MetaDataXml;
            UnknownXmlAttributes = other.UnknownXmlAttributes;
            UnknownXmlSecurityAttributes = other.UnknownXmlSecurityAttributes;
            UnknownXmlElements = other.UnknownXmlElements;
        }

        #region Snapshot backing fields
        private const int MaxGeneration = 10;
        private const int MaxInherit = 10;
        private ComponentCollection _snapshot;
        private int _generation;
        #endregion Snapshot backing fields

        /// <summary>
        /// Returns a read-only copy for saving or undo. The copy is built as a chain. Each new
        /// snapshot stores only the components changed since the previous one and reaches older
        /// content through its own _snapshot. Read-only lookups, ContainsComponent, Count and
        /// enumeration all walk or flatten this chain. Removals and renames call
        /// InvalidateSnapshot, because a delta can only add or replace entries by name and cannot
        /// express a deletion.
        /// </summary>
        public ComponentCollection Snapshot()
        {
            if (_isReadOnly)
            return this;

            // Nothing has changed since the last snapshot, so the same object is returned again.
            // The else branch below can therefore assume _changedComponents holds at least one
            // entry.
            if (_snapshot != null && (_changedComponents == null || _changedComponents.Count == 0))
            return _snapshot;

            //Since we have changes or no _snapshot, we need to make a new snapshot.
            //See if we already have a _snapshot.
            if (_snapshot != null)
            {
                ++_generation;
                // The chain depth is capped. After MaxGeneration (10) incremental snapshots in a
                // row, the next one is a full copy and _generation restarts at 0.
                if (_generation >= MaxGeneration)
                {
                    _snapshot = null; // force a full snapshot
                }
                else
                {
                    ComponentCollection newSnapshot = new ComponentCollection(true);
                    // A small previous delta (fewer than MaxInherit, 10, entries) is merged into
                    // the new one, and the new snapshot links to the previous snapshot's parent.
                    // The chain stays the same length, which is why the generation bump is undone.
                    // Example: with 3 old entries and 2 changes, the new snapshot holds up to 5
                    // entries, and _generation is unchanged.
                    if (_snapshot._components == null || _snapshot._components.Count < MaxInherit)
                    {
                        // The new _snapshot must happen before we utilize the generation to create clones
                        --_generation;
                        // If the _snapshot doesn't have any Components or it doesn't have at least MAX_INHERIT 
                        // Components then we will clone our old _snapshot if any and then clone any changed objects,
                        // overriding the corresponding available clones we may have made earlier.  We want to get
                        // enough clones that we no longer have to rely upon the _snapshot's _snapshot.  This is 
                        // accomplished by cloning MAX_INHERIT Components on each copy, or by making sure this new
                        // copy has MAX_INHERIT Components to utilize rather than hitting the _snapshot's _snapshot
                        newSnapshot._components = (_snapshot._components == null) ? new Dictionary<string, Component>(_changedComponents.Count) :
                                                  new Dictionary<string, Component>(_snapshot._components);
                        // Changed components are written after the inherited entries, so a newer
                        // clone replaces the older clone under the same name.
                        foreach (KeyValuePair<string, Component> pair in _changedComponents)
                            newSnapshot._components[pair.Key] = pair.Value.Snapshot();
                        newSnapshot._snapshot = _snapshot._snapshot;

                    }
                    else
                    {
                        // Copy the changed node to the copy
                        newSnapshot._components = new Dictionary<string, Component>(_changedComponents.Count);
                        foreach (KeyValuePair<string, Component> pair in _changedComponents)
                            newSnapshot._components[pair.Key] = pair.Value.Snapshot();
                        // A large previous delta is kept as the parent, and the new snapshot holds
                        // only the changes. This adds one generation.
                        newSnapshot._snapshot = _snapshot;
                    }
                    _snapshot = newSnapshot;
                    _snapshot._generation = _generation;
                    _changedComponents = null;

                    // Copy property metadata from the live collection to the snapshot
                    _snapshot.AssignProperties(this);
                    // A snapshot's own _components holds only its delta, so the full count is
                    // copied here for the read-only Count to return.
                    _snapshot._count = Count;
                    return _snapshot;//this is the new snapshot
                }
            }

            //Now either we reset because the generation got beyond MAX_GENERATION or we don't have a _snapshot.  Either
            //way, clone the entire document because _snapshot==null.  This happens exactly once, most likely
            //on first Save.
            if (_snapshot == null)
            {
                _snapshot = new ComponentCollection(true);
                _generation = 0;
                _changedComponents = null;
                // Full copy: every live component is cloned, and the snapshot has no parent.
                if (_components != null)
                {
                    _snapshot._components = new Dictionary<string, Component>(_components.Count);
                    foreach (KeyValuePair<string, Component> pair in _components)
                        _snapshot._components[pair.Key] = pair.Value.Snapshot();
                }

                // Copy property metadata from the live collection to the snapshot
                _snapshot.AssignProperties(this);
                _snapshot._count = Count;
            }
            return _snapshot;
        }

        public override IUndoable SnapshotIUndoable() { return this.Snapshot(); }

        #endregion Construction, assignment and copying

        #region Properties

        #region Security

        public SecurityOption SecurityFlags
        {
            get
            {
                return _securityFlags;
            }
            set
            {
                SetValue(ref _securityFlags, value, "SecurityFlags");
            }
        }

        /// <summary>
        /// The setter goes through SecurityFlags, so it stores undo and raises the IsLocked
        /// notification.
        /// </summary>
        public bool IsLocked
        {
            get
            {
                return ((SecurityFlags & SecurityOption.LOCK_FILE) == SecurityOption.LOCK_FILE);
            }
            set
            {
                if (value)
                    SecurityFlags |= SecurityOption.LOCK_FILE;
                else
                    SecurityFlags &= ~SecurityOption.LOCK_FILE;
            }
        }

        public DateTime? ExpirationDate
        {
            get
            {
                return _expirationDate;
            }
            set
            {
                SetValue(ref _expirationDate, value, "ExpirationDate");
            }
        }

        public int WarningDays
        {
            get
            {
                return _warningDays;
            }
            set
            {
                SetValue(ref _warningDays, value, "WarningDays");
            }
        }

        public int ExtensionDays
        {
            get
            {
                return _extensionDays;
            }
            set
            {
                SetValue(ref _extensionDays, value, "ExtensionDays");
            }
        }

        #endregion Security

        #region Preferences

        /// <summary>
        /// Created on first access.
        /// </summary>
        public Preferences Preferences
        {
            get
            {
                if (_preferences == null)
                    _preferences = new ComponentCollectionPreferences(this);
                return _preferences;
            }
        }

        #endregion Preferences

        #endregion Properties

        #region Find, select, get and query

        /// <summary>
        /// Find a component by name.
        /// </summary>
        /// <param name="name">Name of desired component.</param>
        /// <returns>The component, or null if the name is unused.</returns>
        public Component FindComponent(string name)
        {
            return FindComponent(name, CompMask.M_ALL_COMPONENTS);
        }

        public Component FindComponentOrThrow(string name)
        {
            Component result = FindComponent(name);
            if (result == null)
                throw new ArgumentException("A component with the name '" + name + "' cannot be found in the component collection.", "name");
            return result;
        }

        public Component FindComponent(string name, CompMask compMask)
        {
            return LookupComponent(name, compMask);
        }

        public Component FindComponent(string name, CompType compType)
        {
            return LookupComponent(name, compType);
        }

        public Component FindComponent(string name, DialogItemType dialogItemType)
        {
            return LookupComponent(name, dialogItemType);
        }

        /// <summary>
        /// Locate a component by name and return a list of all owners of the component starting with the collection that
        /// owns it.  The first element of the list will be the <c>ComponentCollection</c>.  This method may return null if
        /// the <c>component</c> provided isn't actually in the collection.
        /// </summary>
        /// <param name="component">The <c>Component</c> to locate in the collection.</param>
        /// <returns>List of owners of <c>component</c> starting with the collection or null if <c>component</c>
        /// wasn't found.</returns>
        public Component[] FindComponentLocation(Component component)
        {
            if (component == null)
                throw new ArgumentNullException("component");
            if (component.Name == null)
                throw new ArgumentNullException("Name");
            if (String.IsNullOrEmpty(component.Name))
            {
                // No element has an empty name, so report it not found
                return null;
            }

            if (component.Owner != null)
            {
                // Make sure the component is in this library by search upwards for our own ComponentList
                ComponentCollection compList = component.Owner as ComponentCollection;
                if (compList != null)
                    return (compList == this) ? new Component[] { component } : null;
                else
                {
                    // Walks up through the owner components to the first owning collection. The
                    // Stack gives the array in top-down order, and the result is null when that
                    // collection is not this one.
                    Stack<Component> nestedComps = new Stack<Component>();
                    nestedComps.Push(component);
                    for (IUndoable owner = component.Owner; owner != null; owner = owner.Owner)
                    {
                        // Check components now, collection next (last iteration)
                        Component ownerComponent = owner as Component;
                        if (ownerComponent != null)
                            nestedComps.Push(ownerComponent);
                        else
                        {
                            compList = owner as ComponentCollection;
                            if (compList != null)
                                return (compList == this) ? nestedComps.ToArray() : null;
                        }
                    }
                    return null;
                }
            }

            else if (component == FindComponent(component.Name))
                return new Component[] { component };

            // We have to do the hard work of going through the whole library to find the component.
            else
            {
                // With no Owner set, the component may still sit in a nested structure, so every
                // top-level tree is searched depth first.
                List<Component> nestedComps = new List<Component>();
                foreach (Component curComp in this)
                    if (CheckChildComponents(nestedComps, curComp, component))
                        return nestedComps.ToArray();

                //Didn't find the component - wasn't in the library.
                return null;
            }
        }

        /// <summary>
        /// Keeps list as the path from the top-level component down to comp. If the branch does not
        /// contain the target, the entry is removed again on return.
        /// </summary>
        private static bool CheckChildComponents(List<Component> list, Component comp, Component component)
        {
            list.Add(comp);

            if (comp == component)
                return true;

            IEnumerable<Component> childComponents = comp.ChildComponents;
            foreach (Component childComp in childComponents)
                if (CheckChildComponents(list, childComp, component))
                    return true;

            // couldn't find the component in this branch, so remove the extra
            // component we just added
            list.RemoveAt(list.Count - 1);

            // Not found
            return false;
        }

        public Dialog FindLinkedDialog(Component component)
        {
            if (component == null)
                throw new ArgumentNullException("component");

            // Only dialog items can be linked. The first variable list with LinkVariables set that
            // holds an item of the same name is returned. Names are compared, not references.
            if (component is IDialogItem)
            {
                return
                    (from curVarList in
                         this.Where(v => v.CompType == CompType.variableListType).Cast<Dialog>()
                     where curVarList.LinkVariables && curVarList.ItemsCount > 0
                     where (from i in curVarList.Items where i.Name == component.Name select i).FirstOrDefault() != null
                     select curVarList).FirstOrDefault();
            }

            return null;
        }

        public DataBase FindLinkedDataBase(Component component)
        {
            if (component == null)
                throw new ArgumentNullException("component");

            // Returns the first database with a column whose LinkedVariable equals the component's
            // name.
            return
                (from curDataBase in
                     this.Where(v => v.CompType == CompType.dataBaseType).Cast<DataBase>()
                 where curDataBase.ColumnsCount > 0
                 where (from c in curDataBase.Columns where c.LinkedVariable == component.Name select c).FirstOrDefault() != null
                 select curDataBase).FirstOrDefault();
        }

        /// <summary>
        /// A read-only snapshot holds only a delta in _components, so it reports the total saved
        /// when it was built.
        /// </summary>
        public int Count
        {
            get
            {
                if (_isReadOnly)
                    return _count;
                return _components == null ? 0 : _components.Count;
            }
        }

        public int GetNumComponents()
        {
            return Count;
        }

        private Dictionary<CompType, int> _defaultNameCounters;

        /// <summary>
        /// Builds a base name from the enum name, with a trailing "Type" and then "Var" removed,
        /// and appends the first free number. Examples: numberFormatType gives "numberFormat1", and
        /// staticTextType gives "dialogElement1". The counter keeps the next number per type, so
        /// later calls start there instead of at 1.
        /// </summary>
        public string GetDefaultName(CompType compType)
        {
            ThrowIfReadOnly();

            if (_defaultNameCounters == null)
                _defaultNameCounters = new Dictionary<CompType, int>();

            string baseName, result;
            int number = _defaultNameCounters.ContainsKey(compType) ? _defaultNameCounters[compType] : 1;
            baseName = compType == CompType.staticTextType ? "dialogElement" : compType.ToString();
            if (baseName.EndsWith("Type"))
                baseName = baseName.Substring(0, baseName.Length - 4);
            if (baseName.EndsWith("Var"))//matches varlistvar but not textvar since we stripped Type first
                baseName = baseName.Substring(0, baseName.Length - 3);

            //find an unused name
            do
            {
                result = baseName + number++;
            }
            while (ContainsComponent(result));

            // Stores the number after the one just used. Example: if "numberFormat1" and
            // "numberFormat2" already exist, the result is "numberFormat3" and the counter becomes
            // 4.
            _defaultNameCounters[compType] = number;
            return result;
        }

        /// <summary>
        /// Null throws and empty returns false. A read-only snapshot also checks its parent chain.
        /// </summary>
        public bool ContainsComponent(string name)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            if (string.IsNullOrEmpty(name))
                return false;

            if (_components != null && _components.ContainsKey(name))
                return true;
            return (_isReadOnly && _snapshot != null && _snapshot.ContainsComponent(name));
        }

        /// <summary>
        /// A component's CompLib decides ownership when it is set. Otherwise it falls back to name
        /// lookup and then the nested search.
        /// </summary>
        public bool ContainsComponent(Component component)
        {
            if (component == null)
                throw new ArgumentNullException("component");

            ComponentCollection owner = component.CompLib;
            if (owner != null)
            {
                return owner == this;
            }

            // Maybe component is already in the component library (but not parented)
            if (FindComponent(component.Name) == component)
                return true;

            // More work, this is part of a nested collection
            return (FindComponentLocation(component) != null);
        }

        /// <summary>
        /// Gets the component with the specified name. The comptype argument is used as a hint to improve performance. Returns
        /// null if there is no component with the specified name.
        /// </summary>
        private Component LookupComponent(string name, CompType compType)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            if (name == string.Empty)
                return null;

            Component retVal;
            if (_components != null && _components.TryGetValue(name, out retVal) && Component.Match(retVal, compType))
                return retVal;
            return (_isReadOnly && _snapshot != null) ? _snapshot.LookupComponent(name, compType) : null;
        }

        /// <summary>
        /// Gets the component with the specified name. The comptype argument is used as a hint to improve performance. Returns
        /// null if there is no variable with the specified name.
        /// </summary>
        private Component LookupComponent(string name, DialogItemType type)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            if (name == string.Empty)
                return null;

            Component retVal;
            if (_components != null && _components.TryGetValue(name, out retVal) && Component.Match(retVal, type))
                return retVal;
            return (_isReadOnly && _snapshot != null) ? _snapshot.LookupComponent(name, type) : null;
        }

        /// <summary>
        /// Gets the component with the specified name. The compMask argument is used as a hint to improve performance. Returns
        /// null if there is no component with the specified name.
        /// </summary>
        private Component LookupComponent(string name, CompMask compMask)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            if (name == string.Empty)
                return null;

            Component retVal;
            if (_components != null && _components.TryGetValue(name, out retVal) && Component.Match(retVal, compMask))
                return retVal;
            return (_isReadOnly && _snapshot != null) ? _snapshot.LookupComponent(name, compMask) : null;
        }

        #endregion Find, select, get and query

        #region Component operations

        #region Add components

        /// <summary>
        /// Shared add path. undoable records an undo step whose reverse is RemoveComponent by name.
        /// notify controls the Add and Count notifications, so range adds can send one Reset
        /// instead. Throws on a read-only collection, a null or empty name, a component owned
        /// elsewhere, or a duplicate name.
        /// </summary>
        private void AddComponentImpl(Component comp, bool undoable, bool notify)
        {
            ThrowIfReadOnly();

            if (comp == null)
                throw new ArgumentNullException("comp");
            if (string.IsNullOrEmpty(comp.Name))
                throw new ArgumentException("empty component name");
            if (comp.Owner != null && comp.Owner != this)
                throw new ArgumentException(string.Format("The component '{0}' is already owned by another component or component collection", comp.Name));

            if (_components == null)
                _components = new Dictionary<string, Component>();
            if (_components.ContainsKey(comp.Name))
                throw new ArgumentException(string.Format("The component '{0}' is already owned by this component collection", comp.Name));

            // Preference names must be enclosed in parentheses
            if (comp.CompType == CompType.preferenceType)
            {
                // The name is known to be non-empty here, so indexing its first and last character
                // is in range. Example: "(REGISTER)" passes, "REGISTER" throws.
                if (comp.Name[0] != '(' || comp.Name[comp.Name.Length - 1] != ')')
                    throw new ArgumentException(Resources.PRF_NO_PARENS_IN_NAME);
            }

            UndoStatus status = GetUndoStatus();
            bool isRollback = false; // the undo handler reports no rollback state
            bool isUndoRedo = status.HasFlag(UndoStatus.IsUndoing);
            // When undo re-adds a component that RemoveComponent marked as removed, the mark is
            // cleared. If the component is still read-only, the mark is put back before throwing,
            // so it is not left half-restored.
            if (!isRollback & isUndoRedo && comp.IsRemoved)
            {
                comp.IsRemoved = false;
                if (comp.IsReadOnly)
                {
                    comp.IsRemoved = true;
                    throw new InvalidOperationException("This component is read-only.");
                }
            }
            comp.ThrowIfReadOnly();

            // The undo entry is stored before the dictionary and Owner change.
            if (undoable)
                StoreUndo<string>(v => RemoveComponent(v), comp.Name, (int)ComponentUndoneKind.AddComponent);

            _components[comp.Name] = comp;
            comp.Owner = this;
            // Records the component for the next incremental snapshot. This has an effect only
            // while a snapshot exists.
            OnComponentChanged(comp);

            // Notify preferences
            if (comp.CompType == CompType.preferenceType)
                OnPreferenceChanged(comp.Name);

            // Notify subscribers
            if (notify)
            {
                OnComponentCollectionAdd(comp);
                OnPropertyChanged("Count");
            }
            SetModified();
        }

        public void AddComponent(Component comp)
        {
            AddComponentImpl(comp, true, true);
        }

        /// <summary>
        /// All items share one undo group and get no per-item notifications. After the loop, one
        /// Reset and one Count change are sent, but only if at least one item was given.
        /// </summary>
        public void AddComponentRange(IEnumerable<Component> range)
        {
            bool added = false;
            if (range != null)
            {
                using (UndoGroup(null))
                {
                    foreach (Component comp in range)
                    {
                        AddComponentImpl(comp, true, false);
                        added = true;
                    }
                }

                if (added)
                {
                    OnComponentCollectionReset();
                    OnPropertyChanged("Count");
                }
            }
        }

        internal void AddComponentInternal(Component comp, bool notify = false)
        {
            AddComponentImpl(comp, false, notify);
        }

        /// <summary>
        /// Same as AddComponentRange, but nothing is recorded for undo and no undo group is opened.
        /// </summary>
        internal void AddComponentRangeInternal(IEnumerable<Component> range)
        {
            bool added = false;
            if (range != null)
            {
                foreach (Component comp in range)
                {
                    AddComponentImpl(comp, false, false);
                    added = true;
                }

                if (added)
                {
                    OnComponentCollectionReset();
                    OnPropertyChanged("Count");
                }
            }
        }

        #endregion Add components

        #region Set built-in components

        /// <summary>
        /// The built-in text formats and the "(REGISTER)" preference are added only when
        /// FileVersion is below COMPONENT_FILE_VERSION. A new collection starts at that version, so
        /// they appear only after FileVersion has been set lower.
        /// </summary>
        private bool SetLikeThis(bool always)
        {
            if (Count > 0 && !always)
                return true;

            if (FileVersion < COMPONENT_FILE_VERSION)
            {
                string token, name;
                TokenString textFmtTokenizer = new TokenString(Resources.BIC_TEXT_FMTS, "~");
                while (!string.IsNullOrEmpty(token = textFmtTokenizer.Next()))
                {
                    name = token;
                    if (FormatUtil.MakeFormatName(ref name, token, CompType.textFormatType, this))
                        AddComponent(new TextFormat(name, token));
                }
            }

            // We still need to add this preference if we've loaded an HD6 or earlier doc
            if (FileVersion < COMPONENT_FILE_VERSION)
                AddPref("(REGISTER)", "");

            return true;
        }

        /// <summary>
        /// Does nothing on a non-empty collection. Built-ins come from the registry default, or
        /// from the resource string when the registry value is empty, and are split on "~". The
        /// method returns false only when no language info exists, and the formats added before
        /// that point stay in the collection.
        /// </summary>
        public bool SetBuiltInComponents(FileType tmplType = FileType.UnknownFileType)
        {
            if (Count > 0)
                return true;

            string token, name;

            bool bAddBuiltinsOnSubsequentSave = FileVersion < COMPONENT_FILE_VERSION;
            bool bAllowMultipleChoiceMergeTexts = FileVersion < COMPONENT_FILE_VERSION || Util.GetHDRegBool("Internal", "Use MC variables", false);

            SetLikeThis(true);

            string builtIns;
            if (bAddBuiltinsOnSubsequentSave)
            {
                builtIns = Util.GetHDRegString("Defaults", "Number Formats");
                if (string.IsNullOrEmpty(builtIns))
                    builtIns = Resources.BIC_NUM_FMTS;

                //add in number formats
                TokenString numFmtTokenizer = new TokenString(builtIns, "~");
                while (!string.IsNullOrEmpty(token = numFmtTokenizer.Next()))
                {
                    name = token;
                    if (FormatUtil.MakeFormatName(ref name, token, CompType.numberFormatType, this))
                        AddComponent(new NumberFormat(name, token));
                }

                //add in date formats
                builtIns = Util.GetHDRegString("Defaults", "Date Formats");
                if (string.IsNullOrEmpty(builtIns))
                    builtIns = Resources.BIC_DATE_FMTS;

                TokenString dateFmtTokenizer = new TokenString(builtIns, "~");
                bool bFirst = true;

                LangInfo info = Lang.GetLangInfo(Lang.GetDefLang());
                if (info == null)
                    return false;

                //add in all the built-in date formats
                int monthNameIndex = 0;
                string formattedDate = null;
                while (!string.IsNullOrEmpty(token = dateFmtTokenizer.Next()))
                {
                    // The first date token is stored as written. Later tokens are named after the
                    // example date formatted with them.
                    if (bFirst)
                    { // don't format the first one (that's our default - stands for "system/default" format in the UI list)
                        name = token;
                        formattedDate = token;
                    }
                    else
                    { // format 'em up!
                        string myFormat;
                        Lang.ExtractDateFormat(token, out myFormat, info, out monthNameIndex);
                        Lang.FormatDate(myFormat, Lang.GetExampleDate(), out formattedDate, info, monthNameIndex);
                        name = formattedDate;
                    }
                    //and add 'em, one at a time
                    if (FormatUtil.MakeFormatName(ref name, token, CompType.dateFormatType, this))
                        AddComponent(new DateFormat(name, formattedDate));
                }
            }

            // build-in multiple-choice variables
            if (bAllowMultipleChoiceMergeTexts)
            {
                builtIns = Util.GetHDRegString("Defaults", "Merge Texts");
                if (string.IsNullOrEmpty(builtIns))
                    builtIns = Resources.BIC_MULT_CHOICE_FMTS;

                TokenString mergeFmtTokenizer = new TokenString(builtIns, "~");
                while (!string.IsNullOrEmpty(token = mergeFmtTokenizer.Next()))
                {
                    name = token;
                    MultipleChoiceFormat mcf = null;
                    if (FormatUtil.MakeFormatName(ref name, token, CompType.multChoiceFormatType, this))
                        mcf = new MultipleChoiceFormat(name, token, null);

                    // created a format; fill it up with choices from the default string
                    if (mcf != null)
                    {
                        // Choices are split on "/" and numbered from 0. Example: "Yes/No" gives
                        // choice 0 "Yes" and choice 1 "No".
                        TokenString choiceTokenizer = new TokenString(token, "/");
                        string choice;
                        int nChoiceIndex = 0;
                        while (!string.IsNullOrEmpty(choice = choiceTokenizer.Next()))
                            mcf.SetChoice(nChoiceIndex++, choice);
                        AddComponent(mcf);
                    }
                }
            }

            if (bAddBuiltinsOnSubsequentSave)
            {
                builtIns = Util.GetHDRegString("Defaults", "True False Formats");
                if (string.IsNullOrEmpty(builtIns))
                {
                    builtIns = Util.IsGraphicalFormTemplateType(tmplType) ? Resources.BIC_TF_FMTS_HPT : Resources.BIC_TF_FMTS;
                }

                TokenString tfFmtTokenizer = new TokenString(builtIns, "~");
                while (!string.IsNullOrEmpty(token = tfFmtTokenizer.Next()))
                {
                    name = token;
                    if (FormatUtil.MakeFormatName(ref name, token, CompType.trueFalseFormatType, this))
                        AddComponent(new TrueFalseFormat(name, token));
                }

                builtIns = Util.GetHDRegString("Defaults", "Text Patterns");
                if (string.IsNullOrEmpty(builtIns))
                    builtIns = Resources.BIC_VALIDATIONS;

                TokenString valFmtTokenizer = new TokenString(builtIns, "~");
                while (!string.IsNullOrEmpty(token = valFmtTokenizer.Next()))
                {
                    // enforce the 100 char limit to validations
                    if (token.Length > 100)
                        token = token.Substring(0, 100);
                    AddComponent(new TextValidation(token));
                }

                builtIns = Util.GetHDRegString("Defaults", "Repeat Formats");
                if (string.IsNullOrEmpty(builtIns))
                    builtIns = Resources.BIC_GROUP_FMTS;

                TokenString grpFmtTokenizer = new TokenString(builtIns, "~");
                while (!string.IsNullOrEmpty(token = grpFmtTokenizer.Next()))
                {
                    name = token;
                    if (FormatUtil.MakeFormatName(ref name, token, CompType.groupFormatType, this))
                        AddComponent(new GroupFormat(name, token));
                }
            }

            return true;
        }

        public void SetInitialTemplatePrefs(FileType tmplType = FileType.UnknownFileType)
        {
            SetInitialTemplatePrefs(true, false, tmplType);
        }

        public void SetInitialTemplatePrefs(bool bIsPro, bool bIsForClauseLib, FileType tmplType = FileType.UnknownFileType)
        {
            if (FileVersion < COMPONENT_FILE_VERSION)
            {
                if (bIsPro && !bIsForClauseLib && Util.GetHDRegBool("Development", "Online Compatible", false))
                    SetPrefBool("(ONLINE COMPATIBILITY MODE)", true);

                bool bMarkAnswers = Util.GetHDRegBool("Development", "Mark Answers", true);
                SetPrefBool("(MARK_ANSWER_FIELDS)", bMarkAnswers);

                bool bEditAnswers = Util.GetHDRegBool("Development", "Enable Edit Answers", true);
                SetPrefBool("(ENABLE_EDIT_ANSWER)", bEditAnswers);

                GenerateNewTemplateId();

                if (Util.IsGraphicalFormTemplateType(tmplType))
                {
                    SetPrefBool("(GENERATE_DEFAULT_INTERVIEW)", Util.GetHDRegBool("Form", "Default Interview", false));
                }
                else
                    if (tmplType == FileType.ComponentFile)
                {
                    SetPrefBool("(GENERATE_DEFAULT_INTERVIEW)", false);
                    SetPrefBool("(USE_INTERVIEW_COMPUTATION)", true);
                }

                SetPrefBool("(COMBINE_DEF_DLGS)", true);

                AddPref("(POINTED TO CMP)", string.Empty);
                AddPref("(TEMPLATE TITLE)", string.Empty);
            }

            // These two run on every call, and AddPref replaces any value already stored.
            AddPref("(MAX_REPEAT_COUNT)", 100.ToString());
            AddPref("(MAX_STACK_DEPTH)", 100.ToString());
        }

        #endregion Set built-in components

        #region Remove components

        /// <summary>
        /// Remove the component with the specified name. May return null if no component with that name is found.
        /// </summary>
        /// <param name="name">Name of component to remove</param>
        /// <returns>Removed component, or null if none was found</returns>
        public Component RemoveComponent(string name)
        {
            Component retVal = null;
            ThrowIfReadOnly();

            if (name == null)
                throw new ArgumentNullException("name");

            // A null name throws. An empty or unknown name returns null and changes nothing.
            if (!string.IsNullOrEmpty(name) && _components != null && _components.TryGetValue(name, out retVal))
            {
                // Call storeundo before adding or removing anything from our subdata structures because the
                // data needs to change in a specific ordering for Undo's to work
                if (StoreUndo(v => AddComponent(v), retVal, (int)ComponentUndoneKind.RemoveComponent).HasFlag(UndoStatus.IsUndoing))
                    retVal.IsRemoved = true;

                _components.Remove(retVal.Name);

                // Set parent to null,but if we're undoable framework's redoing then we should retain the parent
                // since we will use the parent to determine whether to add the component to the framework during the Store,
                // and parenting afterwards.  Don't worry about resetting isremoved to false.
                if (!retVal.IsRemoved)
                    retVal.Owner = null;

                // Invalidate the snapshot
                InvalidateSnapshot();

                // Notify preferences
                if (retVal.CompType == CompType.preferenceType)
                    OnPreferenceChanged(retVal.Name);

                // Notify subscribers
                OnComponentCollectionRemove(retVal);
                OnPropertyChanged("Count");
                SetModified();
            }
            return retVal;
        }

        /// <summary>
        /// Remove this component from the collection. May return null if <c>comp</c> is null or if
        /// no component with that name is not found in the collection.
        /// </summary>
        /// <param name="comp">Component to remove</param>
        /// <returns>Removed component</returns>
        public Component RemoveComponent(Component comp)
        {
            if (comp == null)
                return null;
            return RemoveComponent(comp.Name);
        }

        /// <summary>
        /// Remove all components. Releases ownership of any components that were previously owned by this
        /// component collection. The collection is empty after the call.
        /// </summary>
        public void RemoveAll()
        {
            ThrowIfReadOnly();

            // Release ownership of our components
            if (_components != null && _components.Count > 0)
            {
                // Releasing ownership of our components, clear undo to avoid any Ownership issues with stored undos
                ClearUndo();
                foreach (Component comp in _components.Values)
                    comp.Owner = null;
                
                _components.Clear();

                // Invalidate the snapshot
                InvalidateSnapshot();

                // Notify subscribers
                OnComponentCollectionReset();
                OnPropertyChanged("Count");
                SetModified();
            }
        }

        #endregion Remove components

        #region Create components

        /// <summary>
        /// Returns null for a type with no mapping, so callers must check the result before adding
        /// it.
        /// </summary>
        public static Component MakeComponent(string name, CompType compType)
        {
            switch (compType)
            {
                case CompType.textVarType:
                    return new TextVariable(name);

                case CompType.numberVarType:
                    return new NumberVariable(name);

                case CompType.dateVarType:
                    return new DateVariable(name);

                case CompType.imageVarType:
                    return new ImageVariable(name);

                case CompType.trueFalseVarType:
                    return new TrueFalseVariable(name);

                case CompType.multChoiceVarType:
                    return new MultipleChoiceVariable(name);

                case CompType.singleSelectVarType:
                    return new SingleSelectVariable(name);

                case CompType.multiSelectVarType:
                    return new MultiSelectVariable(name);

                case CompType.compVarType:
                    return new ComputedVariable(name);

                case CompType.recordVarType:
                    return new RecordVariable(name);

                case CompType.tableVarType:
                    return new TableVariable(name);

                case CompType.staticTextType:
                    return new TextDialogElement(name);

                case CompType.clauseVarType:
                    return new ClauseVariable(name);

                case CompType.textFormatType:
                    return new TextFormat(name);

                case CompType.numberFormatType:
                    return new NumberFormat(name);

                case CompType.dateFormatType:
                    return new DateFormat(name);

                case CompType.trueFalseFormatType:
                    return new TrueFalseFormat(name);

                case CompType.multChoiceFormatType:
                    return new MultipleChoiceFormat(name);

                case CompType.groupFormatType:
                    return new GroupFormat(name);

                case CompType.textValidationType:
                    return new TextValidation(name);

                case CompType.variableListType:
                    return new Dialog(name);

                case CompType.preferenceType:
                    return new Preference(name);

                case CompType.dataBaseType:
                    return new DataBase(name);

                case CompType.spanType:
                    return new Span(name);

                case CompType.fixedTableType:
                    return new FixedTable(name);

                default:
                    return null;
            }
        }
        public static Component MakeComponent(string name, DialogItemType type)
        {
            switch (type)
            {
                case DialogItemType.TextVariable:
                    return new TextVariable(name);

                case DialogItemType.NumberVariable:
                    return new NumberVariable(name);

                case DialogItemType.DateVariable:
                    return new DateVariable(name);

                case DialogItemType.ImageVariable:
                    return new ImageVariable(name);

                case DialogItemType.TrueFalseVariable:
                    return new TrueFalseVariable(name);

                case DialogItemType.MultipleChoiceVariable:
                    return new MultipleChoiceVariable(name);

                case DialogItemType.SingleSelectVariable:
                    return new SingleSelectVariable(name);

                case DialogItemType.MultiSelectVariable:
                    return new MultiSelectVariable(name);

                case DialogItemType.ComputedVariable:
                    return new ComputedVariable(name);

                case DialogItemType.RecordVariable:
                    return new RecordVariable(name);

                case DialogItemType.TableVariable:
                    return new TableVariable(name);

                case DialogItemType.TextDialogElement:
                    return new TextDialogElement(name);

                case DialogItemType.HorizontalDividerDialogElement:
                    return new HorizontalDividerDialogElement(name);

                case DialogItemType.VerticalSpacingDialogElement:
                    return new VerticalSpacingDialogElement(name);

                case DialogItemType.ScriptLinkDialogElement:
                    return new ScriptLinkDialogElement(name);

                case DialogItemType.InterviewEventDialogElement:
                    return new InterviewEventDialogElement(name);

                case DialogItemType.ApplicationLinkDialogElement:
                    return new ApplicationLinkDialogElement(name);

                case DialogItemType.WebLinkDialogElement:
                    return new WebLinkDialogElement(name);

                case DialogItemType.ImageDialogElement:
                    return new ImageDialogElement(name);

                case DialogItemType.Dialog:
                    return new Dialog(name);

                default:
                    return null;
            }
        }

        public Component CreateComponent(string name, CompType compType)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");

            // If any component already uses the name, it is returned whatever its type. A type
            // that MakeComponent does not know leads to null.
            Component retVal = FindComponent(name, CompMask.M_ALL_COMPONENTS);
            if (retVal == null)
            {
                retVal = MakeComponent(name, compType);
                if (retVal != null)
                    AddComponent(retVal);
                retVal = FindComponent(name, compType);
            }
            return retVal;
        }

        public Component CreateComponent(string name, DialogItemType type)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");

            Component retVal = FindComponent(name, CompMask.M_ALL_COMPONENTS);
            if (retVal == null)
            {
                retVal = MakeComponent(name, type);
                if (retVal != null)
                    AddComponent(retVal);
                retVal = FindComponent(name, type);
            }
            return retVal;
        }

        #endregion Create components

        #region Preferences

        /// <summary>
        /// A missing preference and an empty setting both yield dfltVal.
        /// </summary>
        public string GetPrefString(string name, string dfltVal)
        {
            Preference p = (Preference)FindComponent(name, CompType.preferenceType);
            if (p != null)
            {
                string pref = p.Setting;
                if (!String.IsNullOrEmpty(pref))
                    return pref;
            }
            return dfltVal;
        }

        // get and set preferences
        public bool GetPrefBool(string name, bool dfltVal)
        {
            return Util.StrToBool(GetPrefString(name, (dfltVal ? "true" : "false")), dfltVal);
        }

        public int GetPrefInt(string name, int dfltVal)
        {
            int ret;
            // Text that does not parse as an int also falls back to dfltVal.
            if (!int.TryParse(GetPrefString(name, dfltVal.ToString()), out ret))
                ret = dfltVal;
            return ret;
        }

        public void SetPrefString(string name, string val)
        {
            AddPref(name, val);
        }

        public void SetPrefBool(string name, bool val)
        {
            AddPref(name, (val) ? "True" : "False");
        }

        public void SetPrefInt(string name, int val)
        {
            AddPref(name, val.ToString());
        }

        // Add a new preference, replacing the old one if there already is one
        public void AddPref(string name, string prefText)
        {
            ThrowIfReadOnly();

            if (name == null)
                throw new ArgumentNullException("name");

            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("preference names must not be empty");

            Preference pref = (Preference)FindComponent(name, CompType.preferenceType);
            if (pref != null)
            {
                if (pref.Setting != prefText)
                {
                    if (prefText == null)
                        RemoveComponent(pref);
                    else
                        pref.Setting = prefText;
                }
            }
            else if (prefText != null)
            {
                //add
                AddComponent(new Preference(name, prefText));
            }
        }

        public bool ContainsPref(string name)
        {
            return FindComponent(name, CompType.preferenceType) != null;
        }

        public bool RemovePref(string name)
        {
            ThrowIfReadOnly();
            if (name == null)
                throw new ArgumentNullException("name");

            Preference pref = (Preference)FindComponent(name, CompType.preferenceType);
            if (pref != null)
            {
                RemoveComponent(pref);
                return true;
            }
            return false;
        }

        #endregion Preferences

        public bool IsEditable()
        {
            if (IsReadOnly)
                return false;
            // While a published file is being saved, the lock flag does not block editing.
            return (_bSavingPublishedFile || ((SecurityFlags & SecurityOption.LOCK_FILE) == 0));
        }

        public bool HasSharedCmp()
        {
            string[] shared_comps = this.Preferences.SharedCmp;
            return shared_comps != null && shared_comps.Length > 0;
        }

        public static bool HasSharedCmp(ComponentCollection collection)
        {
            if (collection == null)
                return false;
            return collection.HasSharedCmp();
        }

        /// <summary>
        /// A non-null comp sends an Update notification. changeOnly marks the document changed
        /// without marking it modified.
        /// </summary>
        internal void OnCompLibChange(Component comp = null, bool changeOnly = false)
        {
            ThrowIfReadOnly();

            // Notify subscribers if this is a notable event (comp isn't null)
            if (comp != null)
                OnComponentCollectionUpdate(comp);

            // Mark our document as changed but not modified
            if (changeOnly)
                base.SetChanged();
            else
                base.SetModified();
        }

        /// <summary>
        /// Re-keys the dictionary for a rename. It must be called while comp.Name still holds the
        /// old name. No undo step or notification is produced here. The snapshot is invalidated
        /// because a delta cannot drop the old key.
        /// </summary>
        internal void NotifyRenameComponent(Component comp, string name, string newName)
        {
            if (comp == null)
                throw new ArgumentNullException("comp");
            if (String.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");
            if (String.IsNullOrEmpty(newName))
                throw new ArgumentNullException("newName");
            if (name != comp.Name)
                throw new ArgumentException("Component '" + name + "' doesn't match the current name '" + comp.Name + "'.");
            if (comp != FindComponent(name))
                throw new ArgumentException("Component '" + name + "' doesn't exist in the collection.");
            if (FindComponent(newName) != null)
                throw new ArgumentException("A component named '" + newName + "' already exists in the collection.");

            // Read-only is checked only after the argument checks, so an invalid call reports the
            // argument error first.
            ThrowIfReadOnly();

            _components.Remove(name);
            _components[newName] = comp;
            InvalidateSnapshot();
        }

        public void GenerateNewTemplateId()
        {
            // use the .NET Framework to create a new GUID
            Guid guid = Guid.NewGuid();

            // store the generated GUID in the compLib
            string str = guid.ToString();
            AddPref("(TEMPLATE_ID)", str);
        }

        public int FileVersion
        {
            get { return _fileVersion; }
            internal set { SetValue(ref _fileVersion, value, "FileVersion"); }
        }

        public SaveAsVersion SaveAsVersion
        {
            get { return _saveAsVersion; }
            set { SetValue(ref _saveAsVersion, value, "SaveAsVersion"); }
        }

        public bool ShouldSaveEvmeDexVersionFeatures(SaveAsVersion saveAsVersionAtLeast)
        {
            return ShouldSaveEvmeDexVersionFeatures(SaveAsVersion, saveAsVersionAtLeast);
        }

        /// <summary>
        /// CURRENT counts as newer than every listed version. Other values compare by enum order.
        /// </summary>
        public static bool ShouldSaveEvmeDexVersionFeatures(SaveAsVersion compLibSaveAsVersion, SaveAsVersion saveAsVersionAtLeast)
        {
            return (compLibSaveAsVersion == SaveAsVersion.CURRENT || compLibSaveAsVersion >= saveAsVersionAtLeast);
        }

        public void GetComponentFileConversionErrorsAndWarnings(SaveAsVersion saveAsVersion, out string sErrors, out string sWarnings)
        {
            sErrors = string.Empty;
            sWarnings = string.Empty;

            // Each message is separated from the previous one by a blank line.
            if (saveAsVersion != SaveAsVersion.CURRENT)
            {
                if (saveAsVersion < SaveAsVersion.EVMEDEX12)
                {
                    if (ComponentCollection.HasSharedCmp(this))
                    {
                        if (!string.IsNullOrEmpty(sErrors))
                            sErrors += "\n\n";
                        sErrors += Resources.IDS_NO_SHARED_CMP;
                    }

                    string tmpls = GetPrefString("(ADDITIONAL_TEMPLATES)", string.Empty);
                    if (!string.IsNullOrEmpty(tmpls) && tmpls.IndexOf(';') >= 0)
                    {
                        if (!string.IsNullOrEmpty(sErrors))
                            sErrors += "\n\n";
                        sErrors += Resources.IDS_NO_SEMICOLON_ADDL_TMPL;
                    }

                    tmpls = GetPrefString("(OTHER_ADDITIONAL_FILES)", string.Empty);
                    if (!string.IsNullOrEmpty(tmpls) && tmpls.IndexOf(';') >= 0)
                    {
                        if (!string.IsNullOrEmpty(sErrors))
                            sErrors += "\n\n";
                        sErrors += Resources.IDS_NO_SEMICOLON_OTHER_FILES;
                    }
                }

                // script vars and script lists have parameters and local vars
                if (saveAsVersion < SaveAsVersion.EVMEDEX11)
                {
                    foreach (Component c in this)
                    {
                        // parameters in script vars
                        if (c.CompType == CompType.compVarType && ((ComputedVariable)c).HasParameters())
                        {
                            if (!string.IsNullOrEmpty(sErrors))
                                sErrors += "\n\n";
                            sErrors += string.Format(Resources.IDS_NO_PARAMETERS, c.Name);
                        }
                        // local variables
                        if (c.CompType == CompType.compVarType || c.CompType == CompType.variableListType)
                        {
                            if (((IScriptComponent)c).HasLocalVars())
                            {
                                if (!string.IsNullOrEmpty(sErrors))
                                    sErrors += "\n\n";
                                sErrors += string.Format(Resources.IDS_NO_LOCALVARS, c.Name);
                            }
                        }
                    }
                }
            }

            // comp name character validation
            if (FileVersion > 0 && FileVersion < 11)
            {
                if (saveAsVersion == SaveAsVersion.CURRENT || saveAsVersion >= SaveAsVersion.EVMEDEX11)
                {
                    foreach (Component c in this)
                    {
                        CompType compType = c.CompType;
                        if (compType < CompType.lastVarType || compType == CompType.variableListType ||
                            compType == CompType.personalInfoType || compType == CompType.dataBaseType ||
                            compType == CompType.spanType)
                        {
                            string name = c.Name;
                            bool bCheckCompName = true;
                            if (compType == CompType.staticTextType && !string.IsNullOrEmpty(name) && name[0] == '{')
                            {
                                name = name.Substring(1);
                                name = name.TrimStart(new char[] { ' ' });
                                bCheckCompName = false;
                            }

                            string msgErrors;
                            if (bCheckCompName && !Component.IsValidName(name, out msgErrors))
                            {
                                if (!string.IsNullOrEmpty(sErrors))
                                    sErrors += "\n\n";
                                sErrors += msgErrors;
                            }
                        }
                    }
                }
            }
        }

        public string DocPassword
        {
            get
            {
                return _docPassword;
            }
            set
            {
                SetValue(ref _docPassword, value, "DocPassword");
            }
        }

        /// <summary>
        /// Reads the "(REGISTER)" preference as "&lt;text&gt;_&lt;digits&gt;", split at the first
        /// underscore. The digits must equal the checksum of &lt;text&gt; after GetEncryptKey mixes
        /// in the component names. Example: "abc_123" compares 123 against
        /// GetEncryptKey(DoCheckSum("abc")). A missing underscore, an empty tail or unparsable
        /// digits gives false.
        /// </summary>
        public bool IsRegistered()
        {
            bool bRegistered = false;

            Preference p = (Preference)FindComponent("(REGISTER)", CompType.preferenceType);
            if (p != null)
            {
                string registerTemplate = p.Setting;
                if (_fileVersion >= COMPONENT_FILE_AUTOREAD_VERSION && !string.IsNullOrEmpty(registerTemplate))
                {
                    // Files at or above COMPONENT_FILE_AUTOREAD_VERSION store the setting passed
                    // through Component.EncryptString. It is passed through again with false
                    // before parsing.
                    registerTemplate = Component.EncryptString(registerTemplate, false);
                }

                int numChars = registerTemplate.Length;

                // look for key
                int keyIndex = registerTemplate.IndexOf('_');
                if (keyIndex >= 0 && numChars > keyIndex + 1)
                {
                    string key = registerTemplate.Substring(keyIndex + 1, numChars - keyIndex - 1);

                    // strip key
                    registerTemplate = registerTemplate.Substring(0, keyIndex);

                    uint dCrc;
                    // Both sides are cast to int from uint, so the comparison uses the same 32
                    // bits.
                    int dKey = uint.TryParse(key, out dCrc) ? (int)dCrc : 0;

                    uint cs = DoCheckSum(registerTemplate);

                    // encrypt checksum
                    cs = GetEncryptKey(cs);

                    bRegistered = (dKey == (int)cs);
                }
            }
            return bRegistered;
        }

        public void SetSavingPublishedFile(bool bSavingPublishedFile)
        {
            ThrowIfReadOnly();
            _bSavingPublishedFile = bSavingPublishedFile;
        }

        public void SetRegisterTemplateKey(uint dwSeedKey, string sRegisterTemplateKey)
        {
            ThrowIfReadOnly();
            _dwRegisterTemplateSeedKey = dwSeedKey;
            _sRegisterTemplateKey = sRegisterTemplateKey;
        }

        internal void GetRegisterTemplateKey(out uint dwSeedKey, out string sRegisterTemplateKey)
        {
            dwSeedKey = _dwRegisterTemplateSeedKey;
            sRegisterTemplateKey = _sRegisterTemplateKey;
        }

        internal string MetaDataXml { get; set; }
        internal List<UnknownXmlAttribute> UnknownXmlAttributes { get; set; }
        internal void AddUnknownXmlAttribute(string prefix, string localName, string namespaceUri, string value)
        {
            if (UnknownXmlAttributes == null)
                UnknownXmlAttributes = new List<UnknownXmlAttribute>();
            UnknownXmlAttributes.Add(new UnknownXmlAttribute(prefix, localName, namespaceUri, value));
        }
        internal List<UnknownXmlAttribute> UnknownXmlSecurityAttributes { get; set; }
        internal void AddUnknownXmlSecurityAttribute(string prefix, string localName, string namespaceUri, string value)
        {
            if (UnknownXmlSecurityAttributes == null)
                UnknownXmlSecurityAttributes = new List<UnknownXmlAttribute>();
            UnknownXmlSecurityAttributes.Add(new UnknownXmlAttribute(prefix, localName, namespaceUri, value));
        }
        internal List<string> UnknownXmlElements { get; set; }
        internal void AddUnknownXmlElement(string elemText)
        {
            if (UnknownXmlElements == null)
                UnknownXmlElements = new List<string>();
            UnknownXmlElements.Add(elemText);
        }

        public void ResetCollection()
        {
            ThrowIfReadOnly();

            // Clean out our comp library here
            if (_components != null && _components.Count > 0)
            {
                //Clear the undo stack before doing this up front get all comps removed, there is no reason
                //for us to try and have an undo log up to the point so we will just start fresh
                ClearUndo();
                
                _components.Clear();

                // Invalidate the snapshot
                InvalidateSnapshot();

                // Notify subscribers
                OnComponentCollectionReset();
                OnPropertyChanged("Count");
                // SetModified still notifies subscribers of the clear, and the flag is then
                // cleared so the emptied collection is not left dirty.
                SetModified();
                IsModified = false;

            }

            FileVersion = COMPONENT_FILE_VERSION;
            SaveAsVersion = SaveAsVersion.CURRENT;

            SecurityFlags = 0;
            ExpirationDate = null;
            WarningDays = 0;
            ExtensionDays = 0;
            DocPassword = string.Empty;
            MetaDataXml = null;
            UnknownXmlAttributes = null;
            UnknownXmlSecurityAttributes = null;
            UnknownXmlElements = null;

            // Invalidate the snapshot and reset our dirty flag and clear our undo log
            InvalidateSnapshot();
            IsModified = false;
            ClearUndo();
        }

        #endregion Component operations

        #region Enumeration

        /// <summary>
        /// Collects all the components from our collection into the provided dictionary
        /// </summary>
        /// <param name="dict">Dict to collect into, this is presumed to be a fresh dictionary</param>
        private void CollectComponents(Dictionary<string, Component> dict)
        {
            // Collect nested clone components
            if (_snapshot != null)
                _snapshot.CollectComponents(dict);

            // Copy all nonnull entries in the component array to the list
            if (_components != null)
                foreach (var pair in _components)
                    dict[pair.Key] = pair.Value;
        }

        public IEnumerator<Component> GetEnumerator()
        {
            // A read-only collection never changes, so its flattened dictionary is built once and
            // reused on later enumerations.
            if (_isReadOnly)
            {
                //Perform some caching
                if (_readOnlyComponents == null)
                {
                    // This is a clone, and if the caller gets our full enumeration we will cache
                    // the flattened collection of components.  This will be much faster when full
                    // enumeration is occurring where we will just opitmized by just enumerating our
                    // cached list
                    //
                    // But we only want to cache our components if we have been cloned, and if our
                    // _components is populated and we have no nested _snapshot, if we have a nested
                    // sanpshot then we want to hold off caching our stuff, because when we caclulate
                    // the cache it will be flattenning out the nested snapshot as well, and then the
                    // _readOnlyComponents will match _snapshot._readOnlyComponents, which causes lots 
                    // of extra overhead and memory consumption, so rather we will just hold off caching 
                    // and enumerate across the nested _snapshot before our own components
                    if (_snapshot == null && _components != null)
                        _readOnlyComponents = _components;
                }

                // If we have a _readOnlyComponents cached for full enumeration then we will use it
                // otherwise we will fall back to do the loop below to throw together a dictionary that
                // has all our components collected together from nested snapshots
                if (_readOnlyComponents != null)
                    return _readOnlyComponents.Values.GetEnumerator();
                // _count is the flattened total, so it is used as the capacity.
                Dictionary<string, Component> collectedComponents = new Dictionary<string, Component>(_count);
                CollectComponents(collectedComponents);
                _readOnlyComponents = collectedComponents;
                return collectedComponents.Values.GetEnumerator();
            }
            else
            {
                //We are the live collection so there are no nested clones for us
                if (_components == null)
                    return Enumerable.Empty<Component>().GetEnumerator();
                return _components.Values.GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Results are ordered by name with the default string comparer. A read-only collection
        /// searches the flattened chain, and the live one reads its dictionary directly.
        /// </summary>
        public IEnumerable<Component> GetComponents(CompType compType)
        {
            SortedList<string, Component> list = new SortedList<string, Component>();

            if (_isReadOnly)
            {
                // Do a full search using GetEnumerator.
                foreach (Component curComp in this)
                {
                    if (Component.Match(curComp, compType))
                        list.Add(curComp.Name, curComp);
                }
            }
            else
            {
                if (_components != null)
                {
                    foreach (var pair in _components)
                    {
                        Component curComp = pair.Value;
                        if (Component.Match(curComp, compType))
                            list.Add(curComp.Name, curComp);
                    }
                }
            }

            return list.Values;
        }

        public IEnumerable<Component> GetComponents(DialogItemType type)
        {
            SortedList<string, Component> list = new SortedList<string, Component>();

            if (_isReadOnly)
            {
                // Do a full search using GetEnumerator.
                foreach (Component curComp in this)
                {
                    if (Component.Match(curComp, type))
                        list.Add(curComp.Name, curComp);
                }
            }
            else
            {
                if (_components != null)
                {
                    foreach (var pair in _components)
                    {
                        Component curComp = pair.Value;
                        if (Component.Match(curComp, type))
                            list.Add(curComp.Name, curComp);
                    }
                }
            }

            return list.Values;
        }

        public IEnumerable<Component> GetComponents(CompMask compMask)
        {
            SortedList<string, Component> list = new SortedList<string, Component>();

            if (_isReadOnly)
            {
                // Do a full search using GetEnumerator.
                foreach (Component curComp in this)
                {
                    if (Component.Match(curComp, compMask))
                        list.Add(curComp.Name, curComp);
                }
            }
            else
            {
                if (_components != null)
                {
                    foreach (var pair in _components)
                    {
                        Component curComp = pair.Value;
                        if (Component.Match(curComp, compMask))
                            list.Add(curComp.Name, curComp);
                    }
                }
            }

            return list.Values;
        }
        #endregion Enumeration

        #region IUndoable overrides

        /// <summary>
        /// Routes through OnCompLibChange, so it throws on a read-only snapshot.
        /// </summary>
        public override void SetModified()
        {
            OnCompLibChange();
        }

        public override void Invalidate(object obj, bool isPropChange)
        {
            // Invalidate our snapshot structures if we are the notification object and isPropChange is true, this is done
            // because we don't have a way to figure out who is the Owner of a given child component that we are notified
            // of a change external to ourselves so we will just take it upon ourselves to have the whole collection kick off
            // the clone who's manual modifications were undone.
            if (obj == this && isPropChange)
                InvalidateSnapshot();
            base.Invalidate(obj, isPropChange);
        }

        #endregion IUndoable overrides

        #region Internal code
        #region to maintain subdata structures
        /// <summary>
        /// Called to indicated that the specified preference has changed.
        /// </summary>
        protected internal void OnPreferenceChanged(string prefName)
        {
            ThrowIfReadOnly();

            //notify Preferences
            if (_preferences != null)
                _preferences.OnPropertyChanged(prefName);
        }

        private void InvalidateSnapshot()
        {
            // Invalidate the snapshot and make sure the full fields are populated
            _snapshot = null;
            _changedComponents = null;
        }

        /// <summary>
        /// Keyed by name, so repeated changes to one component keep a single entry. Nothing is
        /// tracked until a snapshot exists.
        /// </summary>
        internal void OnComponentChanged(Component comp)
        {
            ThrowIfReadOnly();

            //Track comp in case we have an existing _snapshot
            if (_snapshot != null)
            {
                if (_changedComponents == null)
                    _changedComponents = new Dictionary<string, Component>();
                _changedComponents[comp.Name] = comp;
            }
        }

        protected override void OnPropertyChanged(string propName)
        {
            ThrowIfReadOnly();
            base.OnPropertyChanged(propName);
        }

        /// <summary>
        /// Returns false and does nothing when the value is unchanged. Otherwise it stores undo
        /// before assigning, then raises both the property event and the collection Property event.
        /// A SecurityOption change that flips the lock state also raises "IsLocked".
        /// </summary>
        protected override bool SetValue<TVal>(ref TVal val, TVal newVal, string propName, string propNameNotify = null)
        {
            // Overridden to call the collection changed event.  Returns whether the new value is different from the old one.
            if (!(val == null ? newVal == null : val.Equals(newVal)))
            {
                //Check for lock-state change
                bool isLockChange = (typeof(TVal)) == (typeof(SecurityOption));
                bool oldLocked = isLockChange && IsLocked;

                //Store undo
                StoreUndo(this, propName, val, newVal);
                val = newVal;

                OnPropertyChanged(propNameNotify ?? propName);
                OnComponentCollectionProperty(propNameNotify ?? propName);
                if (isLockChange && oldLocked != IsLocked)
                {
                    OnPropertyChanged("IsLocked");//duplicate notification
                    OnComponentCollectionProperty("IsLocked");

                    //Saveas->nonpub changes the lock state but undonig that event is an error.
                    //Shielding this from the undo system prevents the error.
                    bool oldPublish = _bSavingPublishedFile;
                    _bSavingPublishedFile = !oldLocked;
                    SetModified();

                    //Restore old state
                    _bSavingPublishedFile = oldPublish;
                }
                else
                {
                    SetModified();
                }
                return true;
            }
            return false;
        }
        #endregion to maintain subdata structures

        #endregion Internal code

        #region components encryption

        /// <summary>
        /// The shift starts at length % 11 and steps by 7 modulo 11, so it cycles through all of
        /// 0..10. Example for "ab": the shift starts at 2, so 97&lt;&lt;2 = 388; the shift becomes
        /// 9, so 98&lt;&lt;9 = 50176; 388 ^ 50176 = 50564, and 50564 / 3 = 16854.
        /// </summary>
        private uint DoCheckSum(string name)
        {
            uint sum = 0;
            int length = name.Length;
            int shift = length % 11;
            for (int i = 0; i < length; i++)
            {
                sum ^= (uint)name[i] << shift;
                shift = (shift + 7) % 11;
            }
            return sum / 3;
        }

        /// <summary>
        /// Adds the checksum of every component name up to lastVarType. The addition wraps on
        /// overflow and does not depend on enumeration order, so a snapshot and the live collection
        /// with the same names give the same key.
        /// </summary>
        internal uint GetEncryptKey(uint seed)
        {
            uint key = seed;

            foreach (Component comp in this)
            {
                if (comp.CompType <= CompType.lastVarType)
                    key += DoCheckSum(comp.Name);
            }

            return key;
        }
        #region private data
        private Dictionary<string, Component> _components;

        private Dictionary<string, Component> _readOnlyComponents;

        private int _fileVersion;
        private SaveAsVersion _saveAsVersion;
        private SecurityOption _securityFlags;
        private DateTime? _expirationDate;
        private int _warningDays;
        private int _extensionDays;
        private bool _bSavingPublishedFile;
        private uint _dwRegisterTemplateSeedKey;
        private string _sRegisterTemplateKey;
        private int _count;
        private Dictionary<string, Component> _changedComponents;
        private Preferences _preferences;
        private ComponentCollectionChangedEventArgs _lastChange;
        #endregion
        #endregion
    }
}
