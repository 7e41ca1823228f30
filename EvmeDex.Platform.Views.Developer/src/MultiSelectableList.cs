/*
 * Keeps a filterable, sortable list of checkable items and turns user input into a throttled
 * incremental search and a debounced selection. Search text goes through a subject, is throttled
 * on the thread pool, and is then applied on the dispatcher as IncrementalSearchText, which calls
 * the subclass's UpdateList. Changes to CurrentItem select the first item at once, and then a
 * timer holds back later changes until they stop. Subclasses must assign ItemListView and
 * _itemComparer before the current item or sort settings change, and they supply the filtering,
 * list rebuild and sort notifications.
 */
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Threading;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;

namespace EvmeDex.Platform.Views.Developer
{
	public abstract class MultiSelectableList<T> : ManagedEventsBaseViewModel, IMultiSelectableList where T : ICheckableListItem
	{
		#region Member Variables

		/// <summary>
		/// The quiet period that search text must wait after the last keystroke before it is
		/// applied.
		/// </summary>
		internal const int SearchTextChangedThrottleMilliseconds = 250;
		/// <summary>
		/// A selection follows this long after the last CurrentItem change in a burst of changes.
		/// </summary>
		internal const int SelectionChangedTimerMilliseconds = 500;
		private T _selectedItem, _currentItem;
		private DispatcherTimer _timer;
		private Collection<T> _itemList;
		private string _searchText, _incrementalSearchText;
		private bool _searchingText, _isSortOptionsOpen;
		private SortOption _sortOption;
		private Subject<string> _searchTextChangedSubject;
		protected ICheckableListItemComparer _itemComparer;
		/// <summary>
		/// Holds the item that was selected before the most recent SelectItem call, and is set only
		/// there.
		/// </summary>
		protected T _previousSelectedItem;

		#endregion

		#region Constructor

		protected MultiSelectableList(IEventAggregator eventAggregator, ISchedulerProvider schedulerProvider) : base(eventAggregator)
		{
			if (eventAggregator == null)
			{
				throw new ArgumentNullException(nameof(eventAggregator));
			}

			if (schedulerProvider == null)
			{
				throw new ArgumentNullException(nameof(schedulerProvider));
			}

			EventAggregator = eventAggregator;
			SchedulerProvider = schedulerProvider;

			_searchTextChangedSubject = new Subject<string>();
			// Throttle keeps only the last value of a burst. Typing "a", "ab", "abc" within 250 ms
			// yields just "abc", which is then marshalled to the dispatcher because it drives
			// UpdateList and bound properties.
			_searchTextChangedSubject
				.Throttle(TimeSpan.FromMilliseconds(SearchTextChangedThrottleMilliseconds), SchedulerProvider.ThreadPool)
				.ObserveOn(SchedulerProvider.Dispatcher)
				.Subscribe((t) => IncrementalSearchText = t);

			SearchTextChangedCommand = new DelegateCommand<string>((t) => _searchTextChangedSubject.OnNext(t));
			CancelTextSearchCommand = new DelegateCommand(ClearSearchText);

			_timer = new DispatcherTimer()
			{
				Interval = TimeSpan.FromMilliseconds(SelectionChangedTimerMilliseconds)
			};
			_timer.Tick += _timer_Tick;
		}

		#endregion

		#region Protected Methods

		protected abstract void OnItemSelected(T item);

		/// <summary>
		/// Selection is compared by reference, so selecting the same instance again does nothing
		/// and does not overwrite _previousSelectedItem.
		/// </summary>
		protected void SelectItem(T item)
		{
			if (!ReferenceEquals(item, _selectedItem))
			{
				_previousSelectedItem = _selectedItem;
				_selectedItem = item;
				OnItemSelected(item);
			}
		}

		public T CurrentItem
		{
			get
			{
				return _currentItem;
			}

			set
			{
				if (!ReferenceEquals(value, _currentItem))
				{
					_currentItem = value;
					RaisePropertyChanged(nameof(CurrentItem));

					// ItemListView must already be assigned, or this line fails.
					ItemListView.MoveCurrentTo(value);

					// When the timer is idle, the change selects at once and starts a quiet
					// period. While the timer runs, each change restarts it. For example, changes
					// at 0, 100 and 300 ms select at 0 ms and then once more at 800 ms.
					if (_timer.IsEnabled)
					{
						_timer.Stop();
						_timer.Start();
					}
					else
					{
						SelectItem(_currentItem);
						_timer.Start();
					}
				}
			}
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// Stopping first makes each quiet period end in one selection only.
		/// </summary>
		private void _timer_Tick(object sender, EventArgs e)
		{
			_timer.Stop();
			SelectItem(CurrentItem);
		}

		#endregion

		#region Properties

		protected IEventAggregator EventAggregator { get; }
		protected ISchedulerProvider SchedulerProvider { get; }

		public DelegateCommand<string> SearchTextChangedCommand { get; }
		public DelegateCommand CancelTextSearchCommand { get; }

		public string IncrementalSearchText
		{
			get
			{
				return _incrementalSearchText;
			}
			set
			{
				// A change in case alone, such as "abc" to "ABC", is ignored and does not
				// refilter. Null and empty still count as different.
				if (!string.Equals(value, _incrementalSearchText, StringComparison.OrdinalIgnoreCase))
				{
					_incrementalSearchText = value;
					SearchingText = !string.IsNullOrEmpty(_incrementalSearchText);
					UpdateList();
					RaisePropertyChanged(nameof(IncrementalSearchText));
				}
			}
		}

		public string SearchText
		{
			get
			{
				return _searchText;
			}
			set
			{
				if (!string.Equals(value, _searchText, StringComparison.OrdinalIgnoreCase))
				{
					_searchText = value;
					RaisePropertyChanged(nameof(SearchText));
				}
			}
		}

		public bool SearchingText
		{
			get
			{
				return _searchingText;
			}
			set
			{
				if (value != _searchingText)
				{
					_searchingText = value;
					RaisePropertyChanged(nameof(SearchingText));
				}
			}
		}

		public ICollectionView ItemListView { get; protected set; }

		public Collection<T> ItemList
		{
			get
			{
				return _itemList;
			}
			set
			{
				if (_itemList != value)
				{
					_itemList = value;
					RaisePropertyChanged(nameof(ItemList));
				}
			}
		}

		public bool IsSortOptionsOpen
		{
			get
			{
				return _isSortOptionsOpen;
			}
			set
			{
				if (value != _isSortOptionsOpen)
				{
					_isSortOptionsOpen = value;
					RaisePropertyChanged(nameof(IsSortOptionsOpen));
				}
			}
		}

		private bool _sortAscending = true;

		public bool SortAscending
		{
			get
			{
				return _sortAscending;
			}
			set
			{
				if (value != _sortAscending)
				{
					_sortAscending = value;
					RaisePropertyChanged(nameof(SortAscending));
					// _itemComparer must be set before this runs. The comparer is updated before
					// UpdateList so that the rebuilt list uses the new order.
					_itemComparer.SortOrder = _sortAscending ? EvmeDex.Platform.SortOrder.Ascending : EvmeDex.Platform.SortOrder.Descending;
					UpdateList();
					UpdateSortButtonToolTip();
					RaiseItemSortChangedEvent();
				}
			}
		}

		public SortOption SortOption
		{
			get
			{
				return _sortOption;
			}
			set
			{
				if (value != _sortOption)
				{
					_sortOption = value;
					RaisePropertyChanged(nameof(SortOption));
					// The same ordering as in SortAscending applies here: the comparer changes
					// first, then the list is rebuilt, then the tooltip is updated and the event
					// is raised.
					_itemComparer.SortOption = _sortOption;
					UpdateList();
					UpdateSortButtonToolTip();
					RaiseItemSortChangedEvent();
				}
			}
		}

		#endregion

		#region Methods

		public abstract bool AllowMultipleSelection { get; set; }
		protected abstract void UpdateSortButtonToolTip();
		protected abstract void RaiseItemSortChangedEvent();
		protected abstract bool ListFilter(object item);

		protected void ClearSearchText()
		{
			SearchText = IncrementalSearchText = string.Empty;

			// Manually tell the subject to clear out the throttle buffer which would prevent an empty string from performing incremental search clear logic (i.e., show all items)
			_searchTextChangedSubject.OnNext(string.Empty);
		}

		protected void UncheckAllNotVisible()
		{
			// Requires ItemListView.Filter to be set. Every source item that the current filter
			// rejects is unchecked, so hidden items do not stay checked.
			foreach (var item in ItemListView.SourceCollection.Cast<T>().Where(i => !ItemListView.Filter(i)))
			{
				item.IsChecked = false;
			}
		}

		public abstract void UpdateList();

		#endregion
	}
}
