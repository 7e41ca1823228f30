/*
 * Keeps a WPF user control's dependency properties (Choice, Suggestion, ItemList, CurrentItem,
 * AutoChoose, AdvancedRegistryKey) in step with an OptionListVM, and drives a collapsible option
 * list from mouse and keyboard input. Each property-changed callback pushes the new value into the
 * view model inside a depth counter, and the view-model change handlers copy values back only when
 * that counter is zero, so a round trip stops after one pass. After syncing, callbacks refresh
 * per-item Chosen, Suggested and Current flags by walking the item list, and raise PropertyChanged
 * for the computed display properties used by bindings. Input handlers set Collapsed, Choice and
 * CurrentItem on the view model and defer focus moves to application-idle dispatcher callbacks,
 * while _keyboardNavigation records whether focus came from a mouse click so UserControl_GotFocus
 * repositions the current item only for other focus changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;

namespace EvmeDex.Platform.Views.Developer
{
    public partial class OptionListBox : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Re-entrancy counters, one per property synced both ways: each is raised around a write
        /// into ViewModel so that the matching ViewModel_*Changed handler ignores any event raised
        /// by that write instead of writing the value back to the dependency property.
        /// </summary>
        private int _choiceChangedDepth;
        private int _itemListChangedDepth;
        private int _currentItemChangeDepth;
        private int _advancedRegistryKeyChangeDepth;

        /// <summary>
        /// The view model is created once per control and cannot be replaced, so the handlers
        /// subscribed in the constructor stay attached for the control's lifetime.
        /// </summary>
        public OptionListVM ViewModel { get; } = new OptionListVM(new FieldEditorRegistry());

        public OptionListBox()
        {
            InitializeComponent();
            // These three subscriptions carry view-model changes back to the dependency
            // properties; ItemList and Suggestion flow only one way, from the control into the
            // view model.
            ViewModel.ChoiceChanged += ViewModel_ChoiceChanged;
            ViewModel.CurrentItemChanged += ViewModel_CurrentItemChanged;
            ViewModel.AdvancedRegistryKeyChanged += ViewModel_AdvancedRegistryKeyChanged;
        }

        #region Title dependency property

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(OptionListBox),
                new PropertyMetadata("Title"));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
        #endregion

        #region Choice dependency property

        public static readonly DependencyProperty ChoiceProperty =
            DependencyProperty.Register("Choice", typeof (IOptionsItem), typeof (OptionListBox),
                new PropertyMetadata(null, OnChoiceChanged));

        public IOptionsItem Choice
        {
            get { return (IOptionsItem) GetValue(ChoiceProperty); }
            set { SetValue(ChoiceProperty, value); }
        }

        /// <summary>
        /// Copies a choice made on the view model, for example by Item_MouseDown, back to the
        /// Choice dependency property so that bindings see it. Setting Choice then runs
        /// OnChoiceChanged, which pushes the same value into the view model under the guard, and
        /// that is why this handler returns while the guard is raised.
        /// </summary>
        private void ViewModel_ChoiceChanged(object sender, EventArgs e)
        {
            if (_choiceChangedDepth > 0)
            {
                return;
            }
            Choice = ViewModel.Choice;
        }

        private static void OnChoiceChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ((OptionListBox) obj).OnChoiceChanged((IOptionsItem) e.OldValue, (IOptionsItem) e.NewValue);
        }

        /// <summary>
        /// The view model must hold newVal before UpdateChosenItem runs, because that method reads
        /// ViewModel.Choice rather than its argument; the same holds for the notifications, whose
        /// properties all read the view model.
        /// </summary>
        private void OnChoiceChanged(IOptionsItem oldVal, IOptionsItem newVal)
        {
            _choiceChangedDepth++;
            ViewModel.Choice = newVal;
            _choiceChangedDepth--;

            // be sure to sync the current item to the choice, it always should be
            var currentItem = ViewModel.CurrentItem;
            // The check uses Equals, so an equal but distinct instance does not reassign
            // CurrentItem; a null newVal with a non-null current item sets CurrentItem to null.
            if (currentItem == null || !currentItem.Equals(newVal))
            {
                ViewModel.CurrentItem = newVal;
            }

            // if there is no choice we are either expanded or we will auto-choose at the end of the frame
            var expand = false;
            // The flag written to ViewModel.Collapsed is true when a choice exists, or when
            // AutoChoose is on and a suggestion can stand in for the missing choice. Example:
            // Choice cleared to null, AutoChoose false and a suggestion present gives Collapsed =
            // false.
            if (newVal != null)
            {
                expand = true;
            }
            if (AutoChoose && newVal == null && ViewModel.Suggestion != null)
            {
                expand = true;
            }

            ViewModel.Collapsed = expand;
            UpdateChosenItem();
            NotifyChoiceChanged();
            NotifyHasAdvancedChanged();
        }

        /// <summary>
        /// Sets Chosen on items equal to the view-model choice and clears it on all others, group
        /// placeholders included. It returns without doing anything when no list is set yet.
        /// </summary>
        private void UpdateChosenItem()
        {
            if (ViewModel.ItemList == null)
            {
                return;
            }
            var choice = ViewModel.Choice;
            foreach (var item in ViewModel.ItemList)
            {
                item.Chosen = item.Equals(choice);
            }
        }

        /// <summary>
        /// Every property named here reads Choice, directly or through HasChoice, so each must be
        /// re-read after a choice change.
        /// </summary>
        private void NotifyChoiceChanged()
        {
            RaisePropertyChanged("ChoiceImagePath");
            RaisePropertyChanged("HasChoice");
            RaisePropertyChanged("CollapsedDisplayText");
            RaisePropertyChanged("HasSuggestionWithoutChoice");
            RaisePropertyChanged("ExpanderEnabled");
        }
        #endregion

        #region Suggestion dependency property

        public static readonly DependencyProperty SuggestionProperty =
            DependencyProperty.Register("Suggestion", typeof (IOptionsItem), typeof (OptionListBox),
                new PropertyMetadata(null, OnSuggestionChanged));

        public IOptionsItem Suggestion
        {
            get { return (IOptionsItem) GetValue(SuggestionProperty); }
            set { SetValue(SuggestionProperty, value); }
        }

        private static void OnSuggestionChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ((OptionListBox) obj).OnSuggestionChanged((IOptionsItem) e.OldValue, (IOptionsItem) e.NewValue);
        }

        /// <summary>
        /// No guard is needed here because no view-model suggestion event is subscribed. Collapsed
        /// is forced true only when a suggestion first appears while AutoChoose is on; replacing
        /// one suggestion with another, or clearing it, leaves Collapsed unchanged.
        /// </summary>
        private void OnSuggestionChanged(IOptionsItem oldVal, IOptionsItem newVal)
        {
            ViewModel.Suggestion = newVal;
            UpdateSuggestedItem();

            if (oldVal == null && newVal != null && AutoChoose)
            {
                ViewModel.Collapsed = true;
            }
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("CollapsedDisplayText"));
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("HasSuggestionWithoutChoice"));
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("ChoiceImagePath"));
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("HasChoice"));
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("CollapsedDisplayText"));
            }
        }

        /// <summary>
        /// Works like UpdateChosenItem but skips group placeholders, so their Suggested flag keeps
        /// whatever value it already had.
        /// </summary>
        private void UpdateSuggestedItem()
        {
            if (ViewModel.ItemList == null)
            {
                return;
            }
            var suggestion = ViewModel.Suggestion;
            foreach (var item in ViewModel.ItemList)
            {
                if (!item.IsGroupPlaceholder)
                {
                    item.Suggested = item.Equals(suggestion);
                }
            }
        }
        #endregion

        #region ItemList dependency property

        /// <summary>
        /// Any enumerable is accepted; when it also implements INotifyCollectionChanged, content
        /// changes trigger a refresh of the item flags.
        /// </summary>
        public static readonly DependencyProperty ItemListProperty = DependencyProperty.Register("ItemList",
            typeof (IEnumerable<IOptionsItem>), typeof (OptionListBox),
            new FrameworkPropertyMetadata(null, OnItemListChanged));

        public IEnumerable<IOptionsItem> ItemList
        {
            get { return (IEnumerable<IOptionsItem>) GetValue(ItemListProperty); }
            set { SetValue(ItemListProperty, value); }
        }

        private static void OnItemListChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ((OptionListBox) obj).OnItemListChanged((IEnumerable<IOptionsItem>) e.OldValue,
                (IEnumerable<IOptionsItem>) e.NewValue);
        }

        /// <summary>
        /// Replacing the list only hands it to the view model and moves the collection
        /// subscription. It does not itself refresh the Chosen, Suggested or Current flags of the
        /// new items.
        /// </summary>
        private void OnItemListChanged(IEnumerable<IOptionsItem> oldList, IEnumerable<IOptionsItem> newList)
        {
            _itemListChangedDepth++;
            ViewModel.ItemList = newList;
            _itemListChangedDepth--;
            // Detaching from the old collection stops a replaced list from calling
            // OnItemListContentChanged and from keeping this control referenced through its event.
            if (oldList is INotifyCollectionChanged)
            {
                ((INotifyCollectionChanged) oldList).CollectionChanged -= OnItemListContentChanged;
            }
            if (newList is INotifyCollectionChanged)
            {
                ((INotifyCollectionChanged) newList).CollectionChanged += OnItemListContentChanged;
            }
        }


        /// <summary>
        /// Any add, remove, move or reset leads to the same full recompute, so the event arguments
        /// are not inspected.
        /// </summary>
        private void OnItemListContentChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnItemListChanged();
        }

        /// <summary>
        /// Recomputes Chosen and Suggested over the whole list (Current flags are not touched
        /// here), then HasAdvanced and CollapsedDisplayText, because an edit may add or drop the
        /// chosen item, the suggested item or advanced items.
        /// </summary>
        private void OnItemListChanged()
        {
            // NOTE - I'm not sure we really need to support changing the item list here because it
            // is really only set once and the option popup window doesn't get it's ItemList set until
            // it is opened, after choice, suggestion, and currentItem have been set, so at this moment
            // ItemList will be null, so blam.
            if (_itemListChangedDepth > 0)
            {
                return;
            }
            UpdateChosenItem();
            UpdateSuggestedItem();
            NotifyHasAdvancedChanged();
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("CollapsedDisplayText"));
        }
        #endregion

        #region CurrentItem dependency property

        public static readonly DependencyProperty CurrentItemProperty =
            DependencyProperty.Register("CurrentItem", typeof (IOptionsItem), typeof (OptionListBox),
                new PropertyMetadata(null, OnCurrentItemChanged));

        public IOptionsItem CurrentItem
        {
            get { return (IOptionsItem) GetValue(CurrentItemProperty); }
            set { SetValue(CurrentItemProperty, value); }
        }

        /// <summary>
        /// Copies a view-model CurrentItem set by arrow keys, clicks or focus handling back to the
        /// dependency property. The callback that this triggers is the only code here that updates
        /// the items' Current flags.
        /// </summary>
        private void ViewModel_CurrentItemChanged(object sender, EventArgs e)
        {
            if (_currentItemChangeDepth > 0)
            {
                return;
            }
            CurrentItem = ViewModel.CurrentItem;
        }

        private static void OnCurrentItemChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ((OptionListBox) obj)?.OnCurrentItemChanged((IOptionsItem) e.OldValue, (IOptionsItem) e.NewValue);
        }

        /// <summary>
        /// Inside its own callback the CurrentItem dependency property already holds newValue, so
        /// the loop flags the item equal to it as Current and clears the others, skipping
        /// placeholders.
        /// </summary>
        private void OnCurrentItemChanged(IOptionsItem oldValue, IOptionsItem newValue)
        {
            _currentItemChangeDepth++;
            ViewModel.CurrentItem = newValue;
            _currentItemChangeDepth--;
            if (ViewModel.ItemList == null)
            {
                return;
            }
            var currentItem = CurrentItem;
            foreach (var item in ViewModel.ItemList)
            {
                if (!item.IsGroupPlaceholder)
                {
                    item.Current = item.Equals(currentItem);
                }
            }
        }
        #endregion

        #region AutoChoose dependency property   

        public static readonly DependencyProperty AutoChooseProperty =
            DependencyProperty.Register("AutoChoose", typeof (bool), typeof (OptionListBox),
                new PropertyMetadata(false, OnAutoChoosePropertyChanged));

        public bool AutoChoose
        {
            get { return (bool) GetValue(AutoChooseProperty); }
            set { SetValue(AutoChooseProperty, value); }
        }

        private static void OnAutoChoosePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((OptionListBox) d).OnAutoChoosePropertyChanged((bool) e.NewValue);
        }

        /// <summary>
        /// AutoChoose decides Collapsed only when there is a suggestion but no choice. Turning it
        /// on collapses the control to show the suggestion, and turning it off expands the list.
        /// With a choice present, or no suggestion, Collapsed is left alone.
        /// </summary>
        private void OnAutoChoosePropertyChanged(bool newValue)
        {
            if (ViewModel.Choice == null && ViewModel.Suggestion != null && ViewModel.Collapsed != newValue)
            {
                ViewModel.Collapsed = newValue;
            }
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("ChoiceImagePath"));
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("ExpanderEnabled"));
            }
        }
        #endregion

        #region AdvancedRegistryKey dependency property

        /// <summary>
        /// The default empty string counts as no key in OnAdvancedRegistryKeyChanged, so Advanced
        /// is not loaded through Util.GetHDRegBool until a real key is set.
        /// </summary>
        public static readonly DependencyProperty AdvancedRegistryKeyProperty =
            DependencyProperty.Register("AdvancedRegistryKey", typeof (string), typeof (OptionListBox),
                new PropertyMetadata("",
                    (d, e) =>
                        OnAdvancedRegistryKeyChanged((OptionListBox) d, (string) e.OldValue, (string) e.NewValue)));

        public string AdvancedRegistryKey
        {
            get { return (string) GetValue(AdvancedRegistryKeyProperty); }
            set { SetValue(AdvancedRegistryKeyProperty, value); }
        }

        private static void OnAdvancedRegistryKeyChanged(OptionListBox control, string oldValue, string newValue)
        {
            control?.OnAdvancedRegistryKeyChanged(oldValue, newValue);
        }

        /// <summary>
        /// Any non-empty key is passed to the view model, but only the two key values compared
        /// below load Advanced, through Util.GetHDRegBool with "Field Editor" and the key itself,
        /// defaulting to false. Other keys leave Advanced unchanged.
        /// </summary>
        private void OnAdvancedRegistryKeyChanged(string oldValue, string newValue)
        {
            if (oldValue == newValue)
            {
                return;
            }
            _advancedRegistryKeyChangeDepth++;
            ViewModel.AdvancedRegistryKey = newValue;
            _advancedRegistryKeyChangeDepth--;
            if (string.IsNullOrEmpty(newValue))
            {
                return;
            }
            if (newValue == "Top level options expanded")
            {
                ViewModel.Advanced = Util.GetHDRegBool("Field Editor", newValue, false);
            }
            else if (newValue == "Mid level options expanded")
            {
                ViewModel.Advanced = Util.GetHDRegBool("Field Editor", newValue, false);
            }
        }

        /// <summary>
        /// Mirrors a key change made on the view model back to the dependency property, skipped
        /// while the key is being pushed the other way.
        /// </summary>
        private void ViewModel_AdvancedRegistryKeyChanged(object sender, EventArgs e)
        {
            if (_advancedRegistryKeyChangeDepth > 0)
            {
                return;
            }
            AdvancedRegistryKey = ViewModel.AdvancedRegistryKey;
        }

        /// <summary>
        /// Computed on every read: true when any item in ViewModel.ItemList has Advanced set, and
        /// false for a null or empty list. Bindings learn of changes only through
        /// NotifyHasAdvancedChanged.
        /// </summary>
        public bool HasAdvanced
        {
            get { return CalcHasAdvanced(); }
        }

        private bool CalcHasAdvanced()
        {
            if (ViewModel.ItemList == null)
            {
                return false;
            }
            return ViewModel.ItemList.Any(item => item.Advanced);
        }

        private void NotifyHasAdvancedChanged()
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("HasAdvanced"));
            }
        }
        #endregion

        #region Pinned dependency property

        // Pinned is a little different because we don't want to expose it as a dependency
        // property because it is basically internal to this control and we don't need to
        // persist the value really.  So we expose it as a regular property and provide property
        // changed events for WPF.
        private bool _pinned;

        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the value is unchanged;
        /// Image_MouseDown toggles it.
        /// </summary>
        public bool Pinned
        {
            get { return _pinned; }
            set
            {
                _pinned = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Pinned"));
                }
            }
        }

        #endregion

        #region UI specific code

        /// <summary>
        /// Falls back to the suggestion whether or not AutoChoose is on, unlike ChoiceImagePath.
        /// The name is looked up in ItemList, so an item that is not in the list, or a control with
        /// no list, yields "".
        /// </summary>
        public string CollapsedDisplayText
        {
            get
            {
                var item = ViewModel.Choice;
                if (item == null)
                {
                    item = ViewModel.Suggestion;
                }
                if (item == null)
                {
                    return "";
                }
                return GetItemText(item);
            }
        }

        /// <summary>
        /// A suggestion supplies the image only when AutoChoose is on; otherwise, with no choice,
        /// the fixed relative default image is returned.
        /// </summary>
        public Uri ChoiceImagePath
        {
            get
            {
                var item = ViewModel.Choice;
                if (item == null && AutoChoose)
                {
                    var suggestion = ViewModel.Suggestion;
                    if (suggestion != null)
                    {
                        item = suggestion;
                    }
                }
                if (item != null)
                {
                    return item.ImagePath;
                }
                return new Uri("Images/PunctField.png", UriKind.Relative);
            }
        }

        public bool HasChoice
        {
            get { return ViewModel.Choice != null; }
        }

        public bool HasSuggestionWithoutChoice
        {
            get { return ViewModel.Choice == null && ViewModel.Suggestion != null; }
        }

        /// <summary>
        /// This is the same condition that ExpandedPanel_MouseDown checks, so a click there
        /// collapses the list exactly when the expander is enabled.
        /// </summary>
        public bool ExpanderEnabled
        {
            get { return HasChoice || (AutoChoose && HasSuggestionWithoutChoice); }
        }


        #region UI code
        /// <summary>
        /// Raised once the control has loaded so that bindings re-read HasAdvanced against whatever
        /// item list is set by then.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            NotifyHasAdvancedChanged();
        }

        /// <summary>
        /// Up and Down move CurrentItem to the previous or next selectable item, and leave it
        /// unchanged at either end. Both keys count as keyboard navigation and are marked handled
        /// so they are not routed further. Other keys pass through untouched.
        /// </summary>
        private void ItemsControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                var item = GetPrevItem();
                if (item != null)
                {
                    ViewModel.CurrentItem = item;
                }
                OnKeyboardNavigation();
                e.Handled = true;
                return;
            }
            if (e.Key == Key.Down)
            {
                var item = GetNextItem();
                if (item != null)
                {
                    ViewModel.CurrentItem = item;
                }
                OnKeyboardNavigation();
                e.Handled = true;
            }
        }

        /// <summary>
        /// The flag lets a later UserControl_GotFocus reposition the current item, and
        /// ShowCurrentItem asks the view model to display it.
        /// </summary>
        private void OnKeyboardNavigation()
        {
            _keyboardNavigation = true;
            ViewModel.ShowCurrentItem = true;
        }

        /// <summary>
        /// Typing while the list is open sends focus to the collapsed panel when the view model
        /// matches an item, and typing on the collapsed panel sends focus to the list.
        /// </summary>
        private void ItemsControl_TextInput(object sender, TextCompositionEventArgs e)
        {
            ProcessTextInput(e.Text, CollapsedPanel);
        }

        private void CollapsedPanel_TextInput(object sender, TextCompositionEventArgs e)
        {
            ProcessTextInput(e.Text, OptionsList);
        }

        /// <summary>
        /// Begin/EndInternalFocusChange bracket the change. On a match, End is called only after
        /// the deferred Focus() at ApplicationIdle, so the resulting focus change happens while the
        /// bracket is still open; with no match, the bracket closes at once.
        /// </summary>
        private void ProcessTextInput(string text, UIElement focusTarget)
        {
            ViewModel.BeginInternalFocusChange();
            if (ViewModel.TypeToItem(text))
            {
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(
                    () =>
                    {
                        focusTarget.Focus();
                        ViewModel.EndInternalFocusChange();
                    }));
            }
            else
            {
                ViewModel.EndInternalFocusChange();
            }
        }

        /// <summary>
        /// Toggles the view model's Advanced flag; OnMouseDown first records that the interaction
        /// came from the mouse.
        /// </summary>
        private void More_MouseDown(object sender, MouseButtonEventArgs e)
        {
            OnMouseDown();
            ViewModel.Advanced = !ViewModel.Advanced;
            e.Handled = true;
        }

        /// <summary>
        /// A click on an item whose Tag is a non-placeholder IOptionsItem makes it both current and
        /// chosen. Placeholders and untagged senders change nothing, but the list still collapses.
        /// Focus is set at ApplicationIdle, which runs after the current input has been processed.
        /// </summary>
        private void Item_MouseDown(object sender, MouseButtonEventArgs e)
        {
            OnMouseDown();
            var element = sender as FrameworkElement;
            if (element != null && element.Tag is IOptionsItem)
            {
                var item = (IOptionsItem) element.Tag;
                if (!item.IsGroupPlaceholder)
                {
                    ViewModel.CurrentItem = item;
                    ViewModel.Choice = item;
                }
            }
            ViewModel.Collapsed = true;
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
            {
                CollapsedPanel.Focus();
            }));
            e.Handled = true;
        }

        /// <summary>
        /// Expands the list and, once input processing is done, moves focus to OptionsList so the
        /// arrow keys and typing reach ItemsControl_KeyDown and ItemsControl_TextInput.
        /// </summary>
        private void CollapsedPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            OnMouseDown();
            ViewModel.Collapsed = false;
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
            {
                OptionsList.Focus();
            }));
            e.Handled = true;
        }

        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            OnMouseDown();
            Pinned = !Pinned;
            e.Handled = true;
        }

        /// <summary>
        /// Collapses and refocuses the collapsed panel exactly as an item click does, but leaves
        /// Choice and CurrentItem unchanged.
        /// </summary>
        private void UpArrow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            OnMouseDown();
            ViewModel.Collapsed = true;
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
            {
                CollapsedPanel.Focus();
            }));
            e.Handled = true;
        }

        /// <summary>
        /// Collapses only when something can be shown collapsed (a choice, or a suggestion with
        /// AutoChoose on); the click is marked handled either way.
        /// </summary>
        private void ExpandedPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            OnMouseDown();
            if (HasChoice || AutoChoose && HasSuggestionWithoutChoice)
            {
                ViewModel.Collapsed = true;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Only records that the interaction came from the mouse; the event is not marked handled.
        /// </summary>
        private void UserControl_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            OnMouseDown();
        }

        // _keyboardNavigation is to know when we can allow for focus based on the current item after
        // gaining focus (focus doesn't itself indicate how we got focus).
        private bool _keyboardNavigation = true;

        /// <summary>
        /// IsKeyboardFocused is true only when this control itself has focus, not a child such as
        /// OptionsList. When it is false the flag is cleared, so the focus the click brings does
        /// not move the current item in UserControl_GotFocus.
        /// </summary>
        private void OnMouseDown()
        {
            if (IsKeyboardFocused)
            {
                return;
            }
            _keyboardNavigation = false;
        }

        /// <summary>
        /// When focus did not come from a mouse click, CurrentItem moves to Choice if one is set;
        /// with no choice and no current item it moves to the first selectable item, and an
        /// existing current item with no choice is kept. Example: Choice null and CurrentItem null
        /// select the first non-placeholder in FilteredList.
        /// </summary>
        private void UserControl_GotFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!_keyboardNavigation)
            {
                return;
            }
            var item = ViewModel.CurrentItem;
            var choice = ViewModel.Choice;
            if ((item == null || !item.Equals(choice)))
            {
                if (choice != null)
                {
                    ViewModel.CurrentItem = choice;
                }
                else if (item == null)
                {
                    ViewModel.CurrentItem = GetFirstSelectableItem();
                }
            }

            ViewModel.ShowCurrentItem = true;
        }

        /// <summary>
        /// Returns null when FilteredList is empty or holds only group placeholders.
        /// </summary>
        private IOptionsItem GetFirstSelectableItem()
        {
            var list = ViewModel.FilteredList; // using this so that when it gets expanded for realz we have a list
            foreach (var item in ViewModel.FilteredList)
            {
                if (!item.IsGroupPlaceholder)
                {
                    return item;
                }
            }
            return null;
        }
        /// <summary>
        /// Resets the flag to its default so that the next focus gain, unless a click clears it,
        /// repositions the current item, and stops showing the current item.
        /// </summary>
        private void UserControl_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _keyboardNavigation = true;
            ViewModel.ShowCurrentItem = false;
        }

        /// <summary>
        /// Walks OptionsList.Items, the displayed items rather than ItemList. With no current item
        /// it returns Items[0] even if that item is a placeholder. Example: items [Group A, x, y]
        /// with current x give y; current y gives null, so Down at the end leaves y current. A
        /// current item that is not displayed also gives null.
        /// </summary>
        private IOptionsItem GetNextItem()
        {
            var currentItem = ViewModel.CurrentItem;
            if (currentItem == null)
            {
                if (OptionsList.Items.Count == 0)
                {
                    return null;
                }
                return (IOptionsItem) OptionsList.Items[0];
            }
            var retVal = false;
            foreach (IOptionsItem item in OptionsList.Items)
            {
                if (item.IsGroupPlaceholder)
                {
                    continue;
                }

                if (retVal)
                {
                    return item;
                }
                if (item.Equals(currentItem))
                {
                    retVal = true;
                }
            }
            return null;
        }

        /// <summary>
        /// Case-insensitive prefix match on ItemName, searching after the current item and then
        /// wrapping from the top up to and including the current item itself. Example: [apple,
        /// avocado, banana], current avocado, text "a" gives apple; text "av" gives avocado.
        /// </summary>
        private IOptionsItem GetNextStartsWith(string text)
        {
            var currentItem = ViewModel.CurrentItem;
            var retVal = false;
            if (currentItem == null)
            {
                retVal = true;
            }
            foreach (IOptionsItem item in OptionsList.Items)
            {
                if (retVal)
                {
                    if (!item.IsGroupPlaceholder && item.ItemName.Substring(0, text.Length).ToLower().CompareTo(text.ToLower()) == 0)
                    {
                        return item;
                    }
                }
                if (item.Equals(currentItem))
                {
                    retVal = true;
                }
            }
            foreach (IOptionsItem item in OptionsList.Items)
            {
                if (!item.IsGroupPlaceholder && item.ItemName.Substring(0, text.Length).ToLower().CompareTo(text.ToLower()) == 0)
                {
                    return item;
                }
                if (item.Equals(currentItem))
                    break;
            }
            return null;
        }

        /// <summary>
        /// Scans backward for the nearest non-placeholder before the current item. With no current
        /// item it returns null, so Up then does nothing, unlike Down. Example: [Group A, x, y]
        /// with current x skips Group A and gives null.
        /// </summary>
        private IOptionsItem GetPrevItem()
        {
            var currentItem = ViewModel.CurrentItem;
            if (currentItem == null)
            {
                return null;
            }
            var retVal = false;
            for (var i = OptionsList.Items.Count - 1; i >= 0; i--)
            {
                var item = (IOptionsItem) OptionsList.Items[i];
                if (retVal && !item.IsGroupPlaceholder)
                {
                    return item;
                }
                if (item.Equals(currentItem))
                {
                    retVal = true;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the ItemName of the first list item equal to option, not option's own name, and
        /// returns "" when there is no list or no match, through DefaultIfEmpty.
        /// </summary>
        private string GetItemText(IOptionsItem option)
        {
            if (ViewModel.ItemList == null)
            {
                return "";
            }
            return ViewModel.ItemList.Cast<IOptionsItem>().Where(i => i.Equals(option)).Select(i => i.ItemName).DefaultIfEmpty("").FirstOrDefault();
        }
        #endregion UI code
        #endregion

        #region INotifyPropertyChanged implementation
        /// <summary>
        /// Carries change notifications for the computed CLR properties and Pinned, which are not
        /// dependency properties.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            handler?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// HasKeyboardActivatedFocus is only ever set to true in this control.
        /// </summary>
        private void UserControl_GotFocusByKeyboard(object sender, RoutedEventArgs e)
        {
            ViewModel.HasKeyboardActivatedFocus = true;
        }

    }
}
