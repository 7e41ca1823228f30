using System;
using System.Collections.Generic;
using System.Linq;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Components.DialogElements;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common;
using Prism.Mvvm;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
    /// <summary>
    /// A ViewModel that wraps a DialogItemInfo.
    /// </summary>
    public sealed class DialogItemViewModel : BindableBase
    {
        /// <summary>
        /// Builds the wrapper from a bare component type; the shared constructor runs first, so
        /// ComponentType is set before the key state is worked out.
        /// </summary>
        public DialogItemViewModel(DialogItemsInfo infoCollection, CompType componentType,
            int index, IComponentRepositoryContext componentRepositoryContext, Dialog dialog)
            : this(infoCollection, index, componentRepositoryContext, dialog)
        {
            ComponentType = Dialog.CompTypeToDialogItemType(componentType);

            CompleteInitialization();
        }

        /// <summary>
        /// A null component, or a type that CompTypeToDialogItemType rejects, leaves ComponentType
        /// null, and such an item can never be a key.
        /// </summary>
        public DialogItemViewModel(DialogItemsInfo infoCollection, Component component,
            int index, IComponentRepositoryContext componentRepositoryContext, Dialog dialog)
            : this(infoCollection, index, componentRepositoryContext, dialog)
        {
            if (component == null)
            {
                ComponentType = null;
            }
            else if (component is DialogElement)
            {
                ComponentType = ((DialogElement)component).Type;
            }
            else
            {
                // A type with no dialog item mapping is logged and treated as unknown, so the
                // editor still opens instead of failing.
                try
                {
                    ComponentType = Dialog.CompTypeToDialogItemType(component.CompType);
                }
                catch (ArgumentOutOfRangeException ex)
                {
                    Logger.Log.Exception(ex);
                    ComponentType = null;
                }
            }

            CompleteInitialization();
        }

        /// <summary>
        /// UpdateKeyType and UpdateHasKeyError both read ComponentType, so this runs only once a
        /// public constructor has set it.
        /// </summary>
        private void CompleteInitialization()
        {
            UpdateKeyType();
            UpdateIsKeyFromComponentIsKey();
            UpdateHasKeyError();
            UpdateAreKeysAllowed();
            // Only one handler is attached per instance, and nothing shown detaches it, so the
            // context keeps this view model reachable.
            _componentRepositoryContext.ComponentCollectionChanged += _componentRepositoryContext_ComponentCollectionChanged;
        }

        /// <summary>
        /// A change to the repository can change whether a single-selection item's option source
        /// resolves to exactly one component, so all key state is worked out again.
        /// </summary>
        void _componentRepositoryContext_ComponentCollectionChanged(object sender, ComponentCollectionChangedEventArgs e)
        {
            UpdateKeyType();
            UpdateIsKeyFromComponentIsKey();
            UpdateHasKeyError();
            UpdateAreKeysAllowed();
        }

        private DlgItemKeyType _keyType = DlgItemKeyType.IsNotKey;

        //Called from the constructor.
        private DialogItemViewModel(DialogItemsInfo infoCollection, int index, IComponentRepositoryContext componentRepositoryContext, Dialog dialog)
        {
            // The index is not checked against zero; a negative index fails at the indexer below
            // instead of here.
            if (infoCollection == null)
                throw new ArgumentNullException();

            if (index >= infoCollection.Count)
                throw new ArgumentOutOfRangeException();

            if (componentRepositoryContext == null)
                throw new ArgumentNullException(nameof(componentRepositoryContext));

            _componentRepositoryContext = componentRepositoryContext;

            _index = index;
            // Item is fixed for the life of this instance even if the collection is later
            // reordered; the neighbour lookups still use the stored _index.
            Item = infoCollection[index];
            Item.PropertyChanged += _info_PropertyChanged;
            _infoCollection = infoCollection;

            _previousItems = new List<DialogItemInfo>();
            _followingItems = new List<DialogItemInfo>();

            _dialog = dialog;
        }

        /// <summary>
        /// Only changes to IsKey and the repeat type matter here; every other property change is
        /// ignored.
        /// </summary>
        private void _info_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DialogItemInfo.IsKey))
            {
                UpdateKeyType();
                UpdateIsKeyFromComponentIsKey();
                UpdateHasKeyError();
            }
            else if (e.PropertyName == "RepeatType")
            {
                UpdateAreKeysAllowed();
            }
        }

        #region Fields

        private int _index;
        private DialogItemsInfo _infoCollection;

        private List<DialogItemInfo> _previousItems;        //stores references to well-placed DialogItemInfo objects at indices before _index
        private List<DialogItemInfo> _followingItems;       //stores references to well-placed DialogItemInfo objects at indices after _index

        private IComponentRepositoryContext _componentRepositoryContext;
        private Dialog _dialog;

        #endregion

        #region Properties

        /// <summary>
        /// Zero-based row index of this item on the design surface grid.
        /// </summary>
        public int RowIndex { get; set; }

        /// <summary>
        /// Zero-based column index of this item on the design surface grid.
        /// </summary>
        public int ColumnIndex { get; set; }

        /// <summary>
        /// The number of columns this item spans.  
        /// Will be 1 or more, and will not exceed the total number of columns on the design surface grid.
        /// </summary>
        public int ColumnSpan { get; set; }

        public DialogItemType? ComponentType { get; private set; }

        /// <summary>
        /// Proxies the previous-line placement flag in DialogItemInfo.
        /// </summary>
        public bool IsOnPreviousLine
        {
            // In this getter and setter, the FirstInRow bit is what the shown neighbour logic
            // treats as "joined to the previous item's row".
            get
            {
                return (Item.Placement & VariablePlacement.OnPreviousLine) ==
                    VariablePlacement.OnPreviousLine;
            }

            set
            {
                if (value)
                {
                    Item.Placement |= VariablePlacement.OnPreviousLine;
                }
                else
                {
                    Item.Placement &= ~VariablePlacement.OnPreviousLine;
                }
            }
        }

        /// <summary>
        /// True if this item has a neighboring item that can be merged to make one wider item.
        /// </summary>
        public bool CanResize
        {
            get
            {
                int neighborCount = this.PreviousItems.Count + this.FollowingItems.Count;
                // With three layout columns, one or two neighbours permit resizing; with zero
                // neighbours there is nothing to merge with.
                return (neighborCount > 0 && neighborCount < DialogEditorViewModel.LayoutColumnCount - 1);
            }
        }

        /// <summary>
        /// True if this item takes up more than one column.
        /// On set, clears the wide flag of following and preceding items in the row.
        /// </summary>
        public bool IsWide
        {
            get
            {
                return ((Item.Placement & VariablePlacement.Wide) ==
                    VariablePlacement.Wide);
            }

            // Only one item in a row may be wide, so widening this one first clears the flag on
            // its row neighbours.
            set
            {
                if (value)
                {
                    // The three flag changes are grouped so that a single undo restores the whole
                    // row.
                    using (Item.UndoGroup())
                    {
                        PreviousItems.ForEach(i => i.Placement &= ~VariablePlacement.Wide);
                        FollowingItems.ForEach(i => i.Placement &= ~VariablePlacement.Wide);
                        Item.Placement |= VariablePlacement.Wide;
                    }
                }
                else
                {
                    Item.Placement &= ~VariablePlacement.Wide;
                }

                // ColumnSpan is raised because the view reads it from the wide flag, even though
                // the property itself is a plain auto-property.
                RaisePropertyChanged(nameof(ColumnSpan));
            }
        }

        /// <summary>
        /// True if DialogItemInfo has no successors in the list
        /// </summary>
        public bool IsLastColumn
        {
            get
            {
                return FollowingItems.Count == 0;
            }
        }

        /// <summary>
        /// The DialogItemInfo object being wrapped.
        /// </summary>
        public DialogItemInfo Item { get; }

        /// <summary>
        /// Retrieves predecessors that fill the row
        /// </summary>
        /// <remarks>
        /// Side effect of this inefficient method: repeatedly refills _previousItems
        /// </remarks>
        public List<DialogItemInfo> PreviousItems
        {
            // A row holds at most three items: this item's FirstInRow flag links it to the item
            // before it, and that item's flag can link one more. At index 2, with both flags set,
            // the result is items 1 and 0.
            get
            {
                //clear list
                if (_previousItems.Count > 0)
                {
                    _previousItems.Clear();
                }

                if (_index > 0)
                {
                    if ((Item.Placement & VariablePlacement.OnPreviousLine) ==
                    VariablePlacement.OnPreviousLine)
                    {
                        _previousItems.Add(_infoCollection[_index - 1]);
                        if (_index > 1 && (_infoCollection[_index - 1].Placement & VariablePlacement.OnPreviousLine) ==
                            VariablePlacement.OnPreviousLine)
                        {
                            _previousItems.Add(_infoCollection[_index - 2]);
                        }
                    }
                }
                return _previousItems;
            }
        }

        /// <summary>
        /// Retrieves successors that fill the row
        /// </summary>
        /// <remarks>
        /// Side effect of this inefficient method: repeatedly refills _followingItems
        /// </remarks>
        public List<DialogItemInfo> FollowingItems
        {
            // This reads PreviousItems first so the row never grows beyond three items. Two
            // predecessors mean no successor; one predecessor allows only one.
            get
            {
                _followingItems.Clear();

                var precedingItemCount = this.PreviousItems.Count;

                // A successor joins the row only when its own FirstInRow flag is set, which
                // matches the backward walk in PreviousItems.
                if (precedingItemCount < 2 &&
                    _index < _infoCollection.Count - 1 &&
                    (_infoCollection[_index + 1].Placement & VariablePlacement.OnPreviousLine) ==
                    VariablePlacement.OnPreviousLine)
                {
                    _followingItems.Add(_infoCollection[_index + 1]);
                    if (_index < _infoCollection.Count - 2 &&
                        precedingItemCount == 0 &&
                        (_infoCollection[_index + 2].Placement & VariablePlacement.OnPreviousLine) ==
                        VariablePlacement.OnPreviousLine)
                    {
                        _followingItems.Add(_infoCollection[_index + 2]);
                    }
                }

                return _followingItems;
            }
        }

        public DlgItemKeyType KeyType
        {
            get
            {
                return _keyType;
            }
            set
            {
                if (_keyType != value)
                {
                    _keyType = value;
                    RaisePropertyChanged(nameof(KeyType));
                }
            }
        }

        /// <summary>
        /// Required wins over every other state, so an item already marked as a key keeps Required
        /// even when it is no longer allowed; HasKeyError reports that case instead.
        /// </summary>
        private void UpdateKeyType()
        {
            if (Item.IsKey)
                this.KeyType = DlgItemKeyType.IsKey;
            else if (AllowedAsKey())
                this.KeyType = DlgItemKeyType.IsNotKey;
            else
                this.KeyType = DlgItemKeyType.NotAvailable;
        }

        private bool AllowedAsKey()
        {
            if (ComponentType == null)
                return false;

            if (!CalcAreKeysAllowed())
                return false;

            // Only these plain value items can act as keys; a single-selection control qualifies
            // only through the value type of its option source.
            switch (ComponentType)
            {
                case DialogItemType.TrueFalseVariable:
                case DialogItemType.NumberVariable:
                case DialogItemType.TextVariable:
                case DialogItemType.DateVariable:
                    return true;

                case DialogItemType.SingleSelectVariable:
                    return SingleSelVarOptionSourceHasSingleKey();

                default:
                    return false;
            }
        }

        private bool CalcAreKeysAllowed()
        {
            // Keys only make sense for repeated dialogs, so a dialog with RepeatType.None allows
            // none.
            if (_dialog.RepeatType == RepeatType.None)
                return false;

            return true;
        }

        private bool SingleSelVarOptionSourceHasSingleKey()
        {
            string cmpName = Item.Name;
            // The query results are filtered again by exact name; zero matches or duplicate
            // matches both disqualify the control as a key.
            var comps = _componentRepositoryContext.QueryComponents(cmpName).Items.Where(cd => cd.Name == cmpName);
            if (comps.Count() != 1)
            {
                return false;
            }
            var comp = comps.First();
            return IsValidKeyType(comp.ValueType);
        }

        private bool IsValidKeyType(ValType type)
        {
            // Bool, Numeric, Text, Date
            return (type == ValType.TrueFalse ||
                    type == ValType.Number ||
                    type == ValType.Text ||
                    type == ValType.Date);
        }

        private bool _isKey;

        /// <summary>
        /// Backs the IsKey view binding, so the radio button editor can be temporarily in a non-key state
        /// even though the component is a key.
        /// If this view model instance is set isKey, then it updates its own flag.  If allowed, the 
        /// corresponding flag in the underlying DialogItemInfo object is also updated.
        /// </summary>
        public bool IsKey
        {
            get
            {
                return _isKey;
            }
            // Clearing always goes through. Setting succeeds only when the item is allowed as a
            // key; otherwise the change is silently dropped and no notification is raised.
            set
            {
                if (_isKey != value)
                {
                    if (!value || AllowedAsKey())
                    {
                        _isKey = value;
                        Item.IsKey = value;
                        RaisePropertyChanged(nameof(IsKey));
                    }
                }
            }
        }

        /// <summary>
        /// Changes the form's IsKey flag based on the DialogItemInfo object's IsKey flag.
        /// </summary>
        private void UpdateIsKeyFromComponentIsKey()
        {
            // This assigns the field directly, without a notification, so callers that need the
            // view refreshed must raise it themselves.
            _isKey = Item.IsKey;
        }


        private bool _hasKeyError = false;
        /// <summary>
        /// Set to true when a component or dialog item is required to be a key but it isn't a valid key type.
        /// The UI shows that a Required key is not allowed.
        /// </summary>
        public bool HasKeyError
        {
            get
            {
                return _hasKeyError;
            }
            set
            {
                if (_hasKeyError != value)
                {
                    _hasKeyError = value;
                    RaisePropertyChanged(nameof(HasKeyError));
                }
            }
        }

        /// <summary>
        /// Changes the form's HasKeyError flag: set when the DialogItemInfo object is a key but is not allowed as one.
        /// </summary>
        private void UpdateHasKeyError()
        {
            HasKeyError = Item.IsKey && !AllowedAsKey();
        }

        private bool _areKeysAllowed = false;

        /// <summary>
        /// Set to true if the containing dialog box allows keys for its dialog items.
        /// </summary>
        public bool AreKeysAllowed
        {
            get
            {
                return _areKeysAllowed;
            }
            set
            {
                if (_areKeysAllowed != value)
                {
                    _areKeysAllowed = value;
                    RaisePropertyChanged(nameof(AreKeysAllowed));
                }
            }
        }

        /// <summary>
        /// Changes the form's AreKeysAllowed flag based on the containing dialog's repeat type.
        /// </summary>
        private void UpdateAreKeysAllowed()
        {
            AreKeysAllowed = CalcAreKeysAllowed();
        }
        #endregion
    }
}
