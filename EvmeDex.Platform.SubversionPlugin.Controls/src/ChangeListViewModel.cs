/*
 * Tracks a list of changes and offers a three-state "select all" over their IsSelected flags. It
 * subscribes to each item's PropertyChanged and keeps those subscriptions in step when the list is
 * replaced or items are added and removed. As a result, a change to any item's IsSelected
 * re-raises AllSelected and CanAccept. Setting AllSelected pushes the value down to every item.
 */
using Prism.Mvvm;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace EvmeDex.Platform.SubversionPlugin.Controls
{
    public class ChangeListViewModel : BindableBase
    {
        private ObservableCollection<ChangeViewModel> _changeList;


        public ChangeListViewModel() : base()
        {

        }

        public ObservableCollection<ChangeViewModel> ChangeList
        {
            get => _changeList;
            // Reference comparison: assigning the same collection does nothing, while an equal but
            // distinct one is rewired.
            set
            {
                if (!ReferenceEquals(_changeList, value))
                {
                    // Old items are unhooked before the new list is hooked, so a replaced list
                    // stops raising notifications here.
                    if (_changeList != null)
                    {
                        _changeList.CollectionChanged -= ChangeList_CollectionChanged;
                        foreach (ChangeViewModel change in _changeList)
                        {
                            if (change != null) change.PropertyChanged -= ChangeItem_PropertyChanged;
                        }
                    }
                    _changeList = value;
                    if (_changeList != null)
                    {
                        _changeList.CollectionChanged += ChangeList_CollectionChanged;
                        foreach (ChangeViewModel change in _changeList)
                        {
                            if (change != null) change.PropertyChanged += ChangeItem_PropertyChanged;
                        }
                    }
                    RaisePropertyChanged(nameof(ChangeList));
                    RaisePropertyChanged(nameof(AllSelected));
                }
            }
        }

        private void ChangeList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removed or replaced items are unhooked and new ones hooked; null entries and other
            // types are skipped.
            if (e.OldItems != null)
            {
                foreach (object item in e.OldItems)
                {
                    ChangeViewModel changeItem = item as ChangeViewModel;
                    if (changeItem != null)
                    {
                        changeItem.PropertyChanged -= ChangeItem_PropertyChanged;
                    }
                }
            }

            if (e.NewItems != null)
            {
                foreach (object item in e.NewItems)
                {
                    ChangeViewModel changeItem = item as ChangeViewModel;
                    if (changeItem != null)
                    {
                        changeItem.PropertyChanged += ChangeItem_PropertyChanged;
                    }
                }
            }
        }

        private void ChangeItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsSelected affects the summary; name and status changes are ignored.
            if (e.PropertyName == nameof(ChangeViewModel.IsSelected))
            {
                RaisePropertyChanged(nameof(AllSelected));
                RaisePropertyChanged(nameof(CanAccept));
            }
        }

        public bool? AllSelected
        {
            get
            {
                // An empty list also returns false, as Any finds nothing. Example: with three
                // items, two selected, Any is true and All false, so the result is null.
                if (_changeList == null) return false;

                // all are unchecked.
                if (!_changeList.Any(c => c.IsSelected)) return false;

                // All are checked.
                if (_changeList.All(c => c.IsSelected)) return true;

                // otherwise, mixed situation
                return null;
            }
            set
            {
                // ignore null values
                if (!value.HasValue || _changeList == null) return;

                foreach (ChangeViewModel change in _changeList)
                {
                    // Each change fires that item's notification, which re-raises AllSelected and
                    // CanAccept through the handler above.
                    change.IsSelected = value.Value;
                }
            }
        }

        /// <summary>
        /// True when at least one item is selected; false for no list, an empty list or nothing
        /// selected.
        /// </summary>
        public virtual bool CanAccept => AllSelected != false;
    }
}
