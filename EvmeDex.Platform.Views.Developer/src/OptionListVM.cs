/*
 * Drives an option picker that shows a grouped list in a simple or an advanced mode. FilteredList
 * is rebuilt from ItemList whenever the list, its contents, Choice, Suggestion or Advanced change.
 * In simple mode, advanced items are hidden unless they match the choice or suggestion; items that
 * match one already shown are skipped; a placeholder heads each run of items that share a group
 * name. The class records whether keyboard focus arrived by Tab or F6 and sets itself as every
 * item's focus monitor, so items can show their type-to character. TypeToItem selects items from
 * typed characters, and Advanced is written to the registry when a key is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.FieldEditor.LocalResources;
using Prism.Commands;
using Prism.Mvvm;

namespace EvmeDex.Platform.Views.Developer
{
    public class OptionListVM : BindableBase, IKeyboardActivatedFocusMonitor
    {
        IFieldEditorRegistry _registry;

        /// <summary>
        /// Nesting counter for BeginInternalFocusChange and EndInternalFocusChange. While it is
        /// above zero, both focus commands ignore focus changes, so each Begin must be paired with
        /// an End.
        /// </summary>
        int _internalFocusChangeDepth = 0;

        bool _hasKeyboardActivatedFocus;

        bool _showCurrentItem;

        bool _advanced;
        /// <summary>
        /// Empty means the Advanced flag is only kept in this instance and not written to the
        /// registry.
        /// </summary>
        private string _advancedRegistryKey = "";

        IEnumerable<IOptionsItem> _itemList;
        ObservableCollection<IOptionsItem> _filteredList = new ObservableCollection<IOptionsItem>();

        IOptionsItem _currentItem;
        IOptionsItem _choice;
        IOptionsItem _suggestion;
        string _moreLessToolTip = FieldEditorLocResources.MoreToolTip;

        bool _collapsed;

        public event EventHandler<HasKeyboardActivatedFocusChangedEventArgs> HasKeyboardActivatedFocusChanged;

        public event EventHandler<System.EventArgs> AdvancedRegistryKeyChanged;

        /// <summary>
        /// Raised by the matching setters after the backing field changes and before the
        /// property-changed notification.
        /// </summary>
        public EventHandler<System.EventArgs> ItemListChanged;
        public EventHandler<System.EventArgs> CurrentItemChanged;
        public EventHandler<System.EventArgs> ChoiceChanged;
        public EventHandler<System.EventArgs> SuggestionChanged;

        public OptionListVM(IFieldEditorRegistry registry)
        {
            _registry = registry;
            GotKeyboardFocusCommand = new DelegateCommand<KeyboardFocusChangedEventArgs>(GotKeyboardFocus);
            LostKeyboardFocusCommand = new DelegateCommand<KeyboardFocusChangedEventArgs>(LostKeyboardFocus);
            TurnOnAdvancedCommand = new DelegateCommand(TurnOnAdvanced, CanTurnOnAdvanced);
            TurnOffAdvancedCommand = new DelegateCommand(TurnOffAdvanced);
        }

        public void BeginInternalFocusChange()
        {
            _internalFocusChangeDepth++;
        }

        public void EndInternalFocusChange()
        {
            _internalFocusChangeDepth--;
        }

        public bool ShowCurrentItem
        {
            get { return _showCurrentItem; }
            set
            {
                if (value != _showCurrentItem)
                {
                    _showCurrentItem = value;
                    RaisePropertyChanged(nameof(ShowCurrentItem));
                }
            }
        }

        public bool Advanced
        {
            get { return _advanced; }
            set
            {
                if (_advanced != value)
                {
                    _advanced = value;
                    UpdateFilteredList();
                    UpdateMoreLessTooltip();
                    RaisePropertyChanged(nameof(Advanced));
                    if (!String.IsNullOrEmpty(AdvancedRegistryKey))
                    {
                        // Writes under the "Field Editor" section each time the mode actually
                        // changes.
                        _registry.WriteHDRegBool("Field Editor", AdvancedRegistryKey, _advanced);
                    }
                }
            }
        }

        public string AdvancedRegistryKey
        {
            get { return _advancedRegistryKey; }
            set
            {
                if (_advancedRegistryKey != value)
                {
                    _advancedRegistryKey = value;
                    RaiseAdvancedRegistryKeyChanged();
                    RaisePropertyChanged(nameof(AdvancedRegistryKey));
                }
            }
        }

        public bool HasKeyboardActivatedFocus
        {
            get => _hasKeyboardActivatedFocus;
            set
            {
                if (value != _hasKeyboardActivatedFocus)
                {
                    _hasKeyboardActivatedFocus = value;
                    RaiseHasKeyboardActivatedFocusChanged();
                    RaisePropertyChanged(nameof(HasKeyboardActivatedFocus));
                }
            }
        }

        public IEnumerable<IOptionsItem> ItemList
        {
            get { return _itemList; }
            set
            {
                if (_itemList != value)
                {
                    // The previous list is kept so that its collection-change subscription can be
                    // removed once the new list is wired up. Items get this monitor before any
                    // notification goes out. TurnOnAdvancedCommand is queried again because its
                    // availability depends on whether any item is advanced.
                    var previousList = _itemList;
                    _itemList = value;

                    UpdateKeyboardActivatedFocusMonitor();

                    if (_itemList is System.Collections.Specialized.INotifyCollectionChanged notifyingItemList)
                    {
                        notifyingItemList.CollectionChanged += ItemList_ContentChanged;
                    }

                    if (previousList is System.Collections.Specialized.INotifyCollectionChanged notifyingPreviousList)
                    {
                        notifyingPreviousList.CollectionChanged -= ItemList_ContentChanged;
                    }

                    RaiseItemListChanged();
                    RaisePropertyChanged(nameof(ItemList));
                    UpdateFilteredList();
                    TurnOnAdvancedCommand.RaiseCanExecuteChanged();
                }
            }
        }

        private void UpdateKeyboardActivatedFocusMonitor()
        {
            if (ItemList != null)
            {
                foreach (var item in ItemList)
                {
                    item.KeyboardActivatedFocusMonitor = this;
                }
            }
        }

        /// <summary>
        /// Only newly added items receive this monitor; any change to the collection rebuilds
        /// FilteredList.
        /// </summary>
        private void ItemList_ContentChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (IOptionsItem item in e.NewItems)
                {
                    item.KeyboardActivatedFocusMonitor = this;
                }
            }
            UpdateFilteredList();
        }

        public IOptionsItem CurrentItem
        {
            get { return _currentItem; }
            set
            {
                if (_currentItem != value)
                {
                    _currentItem = value;
                    RaiseCurrentItemChanged();
                    RaisePropertyChanged(nameof(CurrentItem));
                }
            }
        }

        public IOptionsItem Choice
        {
            get { return _choice; }
            set
            {
                if (_choice != value)
                {
                    _choice = value;
                    RaiseChoiceChanged();
                    RaisePropertyChanged(nameof(Choice));
                    // Choice and Suggestion both feed the simple-mode filter, so their setters
                    // rebuild FilteredList.
                    UpdateFilteredList();
                }
            }
        }

        public IOptionsItem Suggestion
        {
            get { return _suggestion; }
            set
            {
                if (_suggestion != value)
                {
                    _suggestion = value;
                    RaiseSuggestionChanged();
                    RaisePropertyChanged(nameof(Suggestion));
                    UpdateFilteredList();
                }
            }
        }

        public bool Collapsed
        {
            get { return _collapsed; }
            set
            {
                if (_collapsed != value)
                {
                    _collapsed = value;
                    RaisePropertyChanged(nameof(Collapsed));
                }
            }
        }

		/// <summary>
		/// The same collection instance is cleared and refilled on every rebuild, so bindings to it
		/// stay attached.
		/// </summary>
		public ObservableCollection<IOptionsItem> FilteredList => _filteredList;

        public Visibility Visibility => Visibility.Collapsed;

        public string MoreLessToolTip
        {
            get { return _moreLessToolTip; }
            private set
            {
                if (_moreLessToolTip != value)
                {
                    _moreLessToolTip = value;
                    RaisePropertyChanged(nameof(MoreLessToolTip));
                }
            }
        }

        public DelegateCommand<KeyboardFocusChangedEventArgs> GotKeyboardFocusCommand { get; }

        /// <summary>
        /// Sets the flag only when Tab or F6 is held as focus arrives. Focus gained any other way,
        /// or with null arguments, leaves the flag as it was.
        /// </summary>
        void GotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            if (_internalFocusChangeDepth > 0)
            {
                return;
            }
            if (e != null)
            {
                if (e.KeyboardDevice.IsKeyDown(Key.Tab) || e.KeyboardDevice.IsKeyDown(Key.F6))
                {
                    HasKeyboardActivatedFocus = true;
                }
            }
        }

        public DelegateCommand<KeyboardFocusChangedEventArgs> LostKeyboardFocusCommand { get; }

        void LostKeyboardFocus(KeyboardFocusChangedEventArgs obj)
        {
            if (_internalFocusChangeDepth > 0)
            {
                return;
            }

            // Losing focus clears the flag however focus was gained, unless an internal focus
            // change is in progress.
            HasKeyboardActivatedFocus = false;
        }

        public DelegateCommand TurnOnAdvancedCommand { get; }

        private void TurnOnAdvanced()
        {
            Advanced = true;
        }

        /// <summary>
        /// Advanced mode can be turned on only when at least one item is advanced; a null or empty
        /// list disables the command.
        /// </summary>
        private bool CanTurnOnAdvanced()
        {
            if (ItemList != null)
            {
                foreach (IOptionsItem item in ItemList)
                {
                    if (item.Advanced)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public DelegateCommand TurnOffAdvancedCommand { get; }

        private void TurnOffAdvanced()
        {
            Advanced = false;
        }
        
        private void RaiseHasKeyboardActivatedFocusChanged()
        {
            HasKeyboardActivatedFocusChanged?.Invoke(this, new HasKeyboardActivatedFocusChangedEventArgs());
        }

        private void RaiseAdvancedRegistryKeyChanged()
        {
            AdvancedRegistryKeyChanged?.Invoke(this, new System.EventArgs());
        }

        private void RaiseItemListChanged()
        {
            ItemListChanged?.Invoke(this, new System.EventArgs());
        }

        private void RaiseCurrentItemChanged()
        {
            CurrentItemChanged?.Invoke(this, new System.EventArgs());
        }

        private void RaiseChoiceChanged()
        {
            ChoiceChanged?.Invoke(this, new System.EventArgs());
        }

        private void RaiseSuggestionChanged()
        {
            SuggestionChanged?.Invoke(this, new System.EventArgs());
        }

        /// <summary>
        /// Uses Choice, or Suggestion when there is no Choice, as the item that can reveal a
        /// matching advanced entry in simple mode. A null ItemList leaves FilteredList as it was
        /// rather than emptying it.
        /// </summary>
        private void UpdateFilteredList()
        {
            var comparer = Choice ?? Suggestion;

            var list = ItemList;
            if (list == null)
            {
                return;
            }

            _filteredList.Clear();

            // Starting from an empty name means items with an empty group name get no header. A
            // header is added whenever the group name changes between consecutive added items, so
            // groups A, A, B, A produce headers A, B, A.
            string previousGroupName = "";

            foreach (var item in list)
            {
                // If this item should show in simple mode or advanced mode, we might add it
                if (Advanced || !item.Advanced || (item.Advanced && comparer != null && IsMatch(comparer, item)))
                {
                    // Skips an item when one already in FilteredList is the same instance or has
                    // the same non-empty name, so the first of two items named "Date" wins.
                    if (!FilteredListContainsMatch(item))
                    {
                        // If this option goes in a new group
                        if (item.GroupName != previousGroupName)
                        {
                            // Insert a placeholder to head the group
                            _filteredList.Add(new OptionsItem(false, string.Empty) { ItemName = item.GroupName, IsGroupPlaceholder = true });
                            // Reset the previousGroup
                            previousGroupName = item.GroupName;
                        }

                        _filteredList.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Matches when both references are the same, or when item1 has a non-empty name equal to
        /// item2's; two distinct items with empty names never match.
        /// </summary>
        internal static bool IsMatch(IOptionsItem item1, IOptionsItem item2)
        {
            if (item1 == item2)
            {
                return true;
            }

            if (item1.ItemName != "" && item1.ItemName == item2.ItemName)
            {
                return true;
            }

            return false;
        }

        private bool FilteredListContainsMatch(IOptionsItem item)
        {
            foreach (var otherItem in _filteredList)
            {
                if (IsMatch(item, otherItem))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Tries the typed characters from the last one backwards and stops at the first that
        /// selects something. A space commits CurrentItem as Choice and flips Collapsed relative to
        /// its value on entry. With no CurrentItem, a space returns false at once without trying
        /// earlier characters. For input "xd", 'd' is tried first, and 'x' only if no item has the
        /// key D.
        /// </summary>
        internal bool TypeToItem(string input)
        {
            if (input.Length == 0)
            {
                return false;
            }

            if (ItemList == null)
            {
                return false;
            }

            bool ct = Collapsed;

            for (int i = input.Length - 1; i >= 0; i--)
            {
                char c = input[i];
                bool result = false;
                if (c == ' ')
                {
                    if (CurrentItem == null)
                    {
                        return false;
                    }

                    Choice = CurrentItem;
                    Collapsed = !ct;
                    result = true;
                }
                else
                    result = TypeToItem(c);
                if (result)
                    return true;
            }
            return false;
        }

		/// <summary>
		/// Compares, ignoring case, with the first character of each item's TypeToCharacter and
		/// takes the first match in ItemList order, which can be an advanced item not shown in
		/// FilteredList. The match becomes both Choice and CurrentItem.
		/// </summary>
		private bool TypeToItem(char c)
		{
			c = Char.ToUpper(c);
			foreach (IOptionsItem item in ItemList)
			{
				if (!String.IsNullOrEmpty(item.TypeToCharacter))
				{
					if (c == Char.ToUpper(item.TypeToCharacter[0]))
					{
						Choice = item;
						CurrentItem = item;
						return true;
					}
				}
			}
			return false;
		}

        /// <summary>
        /// Shows the "less" tip while advanced mode is on and the "more" tip otherwise.
        /// </summary>
        private void UpdateMoreLessTooltip()
        {
            if (Advanced)
            {
                MoreLessToolTip = FieldEditorLocResources.LessToolTip;
            }
            else
            {
                MoreLessToolTip = FieldEditorLocResources.MoreToolTip;
            }
        }
    }
}
