/*
 * A dockable tool window that lists components matched by a search. Assigning FindResults
 * refreshes the title, the count text and the clear command. Selecting one item publishes a
 * PreviewComponentEvent, and the open command publishes the whole selection as an
 * OpenComponentsEvent through the shared event aggregator.
 */
using Prism.Commands;
using Prism.Events;
using System;
using System.Collections;
using System.Linq;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Triggers;
using ActiproSoftware.Windows.Controls;
using ActiproSoftware.Windows.Controls.Docking;
using System.Collections.Generic;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	public class FindResultsViewModel : ToolItemViewModel
	{
		/// <summary>
		/// A null aggregator is rejected because every open and preview goes through it.
		/// </summary>
		public FindResultsViewModel(
			IEventAggregator eventAggregator,
			Side dockSide,
			DockingWindowState state) :
			base(dockSide, state, null, s_resourceAccessor.GetLocalizedString("FindResults"))
		{
			if (eventAggregator == null)
			{
				throw new ArgumentNullException(nameof(eventAggregator));
			}
			
			Data = this;

			_eventAggregator = eventAggregator;
			ClearResultsCommand = new DelegateCommand(ClearResults, CanClearResults);
			OpenSelectedItemsCommand = new DelegateCommand<IList>(OpenSelectedItems, CanOpenSelectedItems);
			ActivateRequest = new ActivateDockingWindowRequest();
		}

		/// <summary>
		/// The title is computed on each read, and the setter drops any value passed to it. For
		/// example, three results for "abc" read as the localized "FindResults" text followed by
		/// 'abc' (3).
		/// </summary>
		public override string Title
		{
			get
			{
				if (!HasFindResults)
				{
					return $"{s_resourceAccessor.GetLocalizedString("FindResults")} (0)";
				}
				else if (string.IsNullOrEmpty(SearchCriteria?.SearchText))
				{
					return $"{s_resourceAccessor.GetLocalizedString("FindResults")} ({FindResults.Count})";
				}

				return $"{s_resourceAccessor.GetLocalizedString("FindResults")} '{SearchCriteria.SearchText}' ({FindResults.Count})";
			}

			protected set
			{
			}
		}
		
		public DelegateCommand ClearResultsCommand { get; private set; }

		public DelegateCommand<IList> OpenSelectedItemsCommand { get; private set; }

		public ActivateDockingWindowRequest ActivateRequest { get; }

		public IList<IComponentDescriptor> FindResults
		{
			get => _findResults;
			set
			{
				// HasFindResults, ResultsTitle, Title and the clear command all derive from this
				// list, so each is re-announced.
				_findResults = value;
				RaisePropertyChanged(nameof(FindResults));
				RaisePropertyChanged(nameof(HasFindResults));
				RaisePropertyChanged(nameof(ResultsTitle));
				RaisePropertyChanged(nameof(Title));
				ClearResultsCommand.RaiseCanExecuteChanged();
			}
		}
		
		public IComponentDescriptor SelectedItem
		{
			get => _selectedItem;
			set
			{
				if (_selectedItem != value)
				{
					_selectedItem = value;

					RaisePropertyChanged(nameof(SelectedItem));

					// Clearing the selection to null publishes no preview.
					if (_selectedItem != null)
					{
						PreviewSelectedItem(_selectedItem);
					}
				}
			}
		}

		/// <summary>
		/// Only null means no results. An empty list still counts, so its count text shows zero
		/// found.
		/// </summary>
		public bool HasFindResults => FindResults != null;

		public string ResultsTitle
		{
			get
			{
				if (HasFindResults)
				{
					return string.Format(s_resourceAccessor.GetLocalizedString("ComponentsFound"), FindResults.Count);
				}

				return string.Empty;
			}
		}

		public FindInComponentsInteractionRequest SearchCriteria
		{
			get => _searchCriteria;
			set
			{
				_searchCriteria = value;
				RaisePropertyChanged(nameof(SearchCriteria));
				RaisePropertyChanged(nameof(Title));
			}
		}

		/// <summary>
		/// The window is opened and made active before the docking request is raised.
		/// </summary>
		public void Activate()
		{
			if (!IsOpen)
			{
				IsOpen = true;
			}

			if (!IsActive)
			{
				IsActive = true;
			}

			ActivateRequest.Raise(true);
		}

		private bool CanClearResults()
		{
			return HasFindResults;
		}

		private void ClearResults()
		{
			// Setting the list to null also disables this command through the FindResults setter.
			FindResults = null;
		}

		private bool CanOpenSelectedItems(IList items)
		{
			return items != null && items.Count > 0;
		}

		private void OpenSelectedItems(IList items)
		{
			// The selection is copied into a new list of descriptors, so the published list does
			// not follow later selection changes.
			_eventAggregator.GetEvent<OpenComponentsEvent>()
				.Publish(items.Cast<IComponentDescriptor>().ToList());
		}

		private void PreviewSelectedItem(IComponentDescriptor item)
		{
			_eventAggregator.GetEvent<PreviewComponentEvent>()
				.Publish(item);
		}

		private IEventAggregator _eventAggregator;
		private IList<IComponentDescriptor> _findResults;
		private FindInComponentsInteractionRequest _searchCriteria;
		private IComponentDescriptor _selectedItem;
		private static ResourceAccessor s_resourceAccessor =
			new ResourceAccessor("ComponentManagerViewResources");
	}
}
