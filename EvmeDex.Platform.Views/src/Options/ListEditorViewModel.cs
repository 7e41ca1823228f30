/*
 * Base for editing an ordered list in which a trailing blank item, one that IsNewItem accepts,
 * acts as the entry row. The commands work on SelectedIndex and leave the last row out of add,
 * delete and move-down. After each change, UpdateEditState appends a blank whenever the last item
 * has been filled in, then refreshes the commands' CanExecute. Derived classes supply the blank,
 * the blank test and the reset contents, and the view listens to BeginItemEdit to open the new row
 * for editing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Common.Interfaces;
using Prism.Commands;
using Prism.Mvvm;

namespace EvmeDex.Platform.Views.Options
{
    /// <summary>
    /// Base classe for a list editor model.
    /// </summary>
    /// <typeparam name="TItem">Reference type that contains the information being edited.</typeparam>
    public abstract class ListEditorViewModel<TItem> : BindableBase where TItem : class
    {
        #region fields

        private TItem _currentItem;
        private TItem _selectedItem;
        private int _selectedIndex;

        #endregion

        #region construction
        protected ListEditorViewModel(IEnumerable<TItem> items)
        {
            if(items == null)
                throw new ArgumentNullException(nameof(items));

            // -1 means nothing is selected, so every Can* check except reset is false until the
            // view sets an index.
            _selectedIndex = -1;

            AddItemCommand = new DelegateCommand(AddItem, CanAddItem);
            DeleteItemCommand = new DelegateCommand(DeleteItem, CanDeleteItem);
            MoveItemUpCommand = new DelegateCommand(MoveItemUp, CanMoveItemUp);
            MoveItemDownCommand = new DelegateCommand(MoveItemDown, CanMoveItemDown);
            ResetItemsCommand = new DelegateCommand(ResetItems, CanResetItems);
            // The raw WPF KeyEventArgs is wrapped in a KeyEvent so HandleKeyEvent can work against
            // IKeyEvent.
            PreviewKeyDownCommand = new DelegateCommand<KeyEventArgs>(args => HandleKeyEvent(new KeyEvent(args)));

            // The constructor does not call UpdateEditState, so the trailing blank is present only
            // if the caller's sequence ends with one.
            Items = new ObservableCollection<TItem>(items);
        }

        #endregion

        #region public methods

        /// <summary>
        /// Called by the view model creator to save updated data.
        /// </summary>
        internal abstract void SaveChanges();


        /// <summary>
        /// Raised only by AddItem, once the inserted item has become CurrentItem.
        /// </summary>
        public event EventHandler BeginItemEdit;
        #endregion

        #region protected methods

        protected abstract TItem NewItem();

        protected abstract bool IsNewItem(TItem item);

        protected abstract void ResetItems(IList<TItem> items);



        #endregion
        #region command handling methods

        private bool CanAddItem()
        {
            // The range is 0 to Count-2, which excludes the trailing blank. For example, with
            // three filled items plus a blank (Count 4), indexes 0 to 2 allow an insert and index
            // 3 does not.
            return SelectedIndex >= 0 && SelectedIndex < (Items.Count - 1);
        }

        private void AddItem()
        {
            var item = NewItem();
            // The new item goes in at the selected index, so it lands above the selected row.
            Items.Insert(SelectedIndex, item);
            SelectedItem = CurrentItem = item;
            UpdateEditState();

            BeginItemEdit?.Invoke(this, EventArgs.Empty);
        }

        private bool CanDeleteItem()
        {
            return SelectedIndex >= 0 && SelectedIndex < (Items.Count - 1);
        }

        private void DeleteItem()
        {
            // The index is captured before removal and clamped afterwards. With Count 4, deleting
            // index 2 leaves Count 3, and Math.Min(2, 2) selects the blank now at index 2.
            var index = _selectedIndex;
            Items.RemoveAt(SelectedIndex);
            SelectedItem = CurrentItem = Items[Math.Min(index, Items.Count - 1)];
            UpdateEditState();
        }

        private bool CanMoveItemUp()
        {
            // Any row except the first may move up, the last row included; if the blank moves up,
            // UpdateEditState finds a filled last item and appends another blank.
            return SelectedIndex > 0 && SelectedIndex < Items.Count;
        }

        private void MoveItemUp()
        {
            var index = SelectedIndex;
            Items.Move(index, index - 1);
            // The SelectedIndex setter itself runs UpdateEditState when the index changes, and the
            // explicit call below runs it again.
            SelectedIndex = index - 1;
            SelectedItem = CurrentItem = Items[SelectedIndex];
            UpdateEditState();
        }

        private bool CanMoveItemDown()
        {
            // The upper limit Count-3 keeps a filled item from swapping below the blank. With
            // Count 4, only indexes 0 and 1 can move down.
            return SelectedIndex >= 0 && SelectedIndex < (Items.Count - 2);
        }

        private void MoveItemDown()
        {
            var index = SelectedIndex;
            Items.Move(index, index + 1);
            SelectedIndex = index + 1;
            SelectedItem = CurrentItem = Items[SelectedIndex];
            UpdateEditState();
        }

        private bool CanResetItems()
        {
            // Reset is always enabled, which is why UpdateCommands never refreshes
            // ResetItemsCommand.
            return true;
        }

        private void ResetItems()
        {
            // The derived override rebuilds the contents from defaults; a blank is then appended
            // and the first row selected.
            ResetItems(Items);
            Items.Add(NewItem());
            SelectedItem = CurrentItem = Items[0];
            // The setter does nothing if the index is already 0, so UpdateEditState is also called
            // directly.
            SelectedIndex = 0;
            UpdateEditState();
        }

        #endregion

        #region private methods

        private void UpdateEditState()
        {
            AddNewItemIfNeeded();
            UpdateCommands();
        }

        /// <summary>
        /// Returns true only when a blank was appended; for an empty list or a list that already
        /// ends in a blank, it adds nothing and returns false.
        /// </summary>
        private bool AddNewItemIfNeeded()
        {
            var lastItem = Items.LastOrDefault();
            if (lastItem == null || IsNewItem(lastItem))
                return false;
            Items.Add(NewItem());
            return true;
        }

        private void UpdateCommands()
        {
            AddItemCommand.RaiseCanExecuteChanged();
            DeleteItemCommand.RaiseCanExecuteChanged();
            MoveItemUpCommand.RaiseCanExecuteChanged();
            MoveItemDownCommand.RaiseCanExecuteChanged();
        }

        #endregion

        #region properties

        /// <summary>
        /// Command to add a new item.
        /// </summary>
        public DelegateCommand AddItemCommand { get; private set; }

        /// <summary>
        /// Command to delete an item.
        /// </summary>
        public DelegateCommand DeleteItemCommand { get; private set; }

        /// <summary>
        /// Command to move an item up in the collection.
        /// </summary>
        public DelegateCommand MoveItemUpCommand { get; private set; }

        /// <summary>
        /// Command to move an item down in the collection.
        /// </summary>
        public DelegateCommand MoveItemDownCommand { get; private set; }

        /// <summary>
        /// Command to reset the items to the original collection.
        /// </summary>
        public DelegateCommand ResetItemsCommand { get; private set; }

        /// <summary>
        /// Command to handle key down to add items to collection for this specific list
        /// </summary>
        public DelegateCommand<KeyEventArgs> PreviewKeyDownCommand { get; private set; }

        /// <summary>
        /// Item collection.
        /// </summary>
        public ObservableCollection<TItem> Items { get; private set; }

        /// <summary>
        /// Item that is currently being edited.
        /// </summary>
        public TItem CurrentItem
        {
            get { return _currentItem; }
            set
            {
                // Comparison is by reference, so an equal but distinct instance still raises the
                // notification.
                if (!ReferenceEquals(value, _currentItem))
                {
                    _currentItem = value;
                    RaisePropertyChanged("CurrentItem");
                }
            }
        }

        /// <summary>
        /// Index of the item that is currently selected.
        /// </summary>
        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                if (value != _selectedIndex)
                {
                    _selectedIndex = value;
                    RaisePropertyChanged("SelectedIndex");
                    // A selection change from the view re-evaluates command availability through
                    // this call.
                    UpdateEditState();
                }
            }
        }

        /// <summary>
        /// Item that is currently selected.
        /// </summary>
        public TItem SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (!ReferenceEquals(value, _selectedItem))
                {
                    _selectedItem = value;
                    RaisePropertyChanged("SelectedItem");
                }
            }
        }
        #endregion

        #region public methods

        /// <summary>
        /// Tab or Return on the last row appends a new blank once that row has been filled in.
        /// Without Shift, the new blank is selected and the key is marked handled; with Shift, the
        /// blank is added but the selection stays where it is. Null throws.
        /// </summary>
        public void HandleKeyEvent(IKeyEvent keyEvent)
        {
            if (keyEvent == null)
                throw new ArgumentNullException("keyEvent");

            if (keyEvent.Key == Key.Tab || keyEvent.Key == Key.Return)
            {
                // Acts only when the selection is the last row, for example index 2 when Count is
                // 3.
                if (SelectedIndex == Items.Count - 1)
                {
                    var modifyingKeyPressed = (keyEvent.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;

                    if (AddNewItemIfNeeded() && !modifyingKeyPressed)
                    {
                        SelectedIndex = Items.Count - 1;
                        SelectedItem = CurrentItem = Items[SelectedIndex];
                        UpdateCommands();
                        keyEvent.Handled = true;
                    }
                }
            }
        }

        #endregion
    }
}
