/*
 * Shows the templates that are checked in a template list passed in from outside, and turns them
 * into publish, delete and extend-selection requests sent on the event aggregator. A live-filtered
 * view, sorted by file name, lies over that collection and holds only checked items. Checking or
 * unchecking an item anywhere therefore adds it to this view or drops it. Each bulk command sends
 * the file names of the items in the view, while removing a single item only unchecks it.
 * Publishing also needs an upload site name, which arrives through ChangeUploadSiteEvent,
 * subscribed in the constructor.
 */
using EvmeDex.Platform.Views.Developer;
using Prism.Commands;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;

namespace EvmeDex.Platform.Author.Views.Templates
{
    public class TemplateDetailsListViewModel : ManagedEventsBaseViewModel
    {
        /// <summary>
        /// This class only reads the collection through the view and never adds or removes items.
        /// </summary>
        private ObservableCollection<CheckableTemplateViewModel> TemplateList { get; }

        /// <summary>
        /// Stays null until the first ChangeUploadSiteEvent; while it is null or empty, publishing
        /// is disabled and the label is the plain upload text.
        /// </summary>
        private string _uploadSiteName;

        public TemplateDetailsListViewModel(ObservableCollection<CheckableTemplateViewModel> templateList, IEventAggregator eventAggregator) : base(eventAggregator) 
        {
            TemplateList = templateList;

            var listView = new ListCollectionView(TemplateList)
            {
                Filter = TemplateListFilter,
                IsLiveFiltering = true,
                CustomSort = new TemplateEditViewModelFileNameComparer()
            };
            // Without this, a changed IsChecked would not re-run the filter until the view is
            // refreshed, so newly checked items would not appear and unchecked ones would stay.
            listView.LiveFilteringProperties.Add(nameof(CheckableTemplateViewModel.IsChecked));
            TemplateListView = listView;

            SubscribeToEvents();

            PublishTemplatesCommand = new DelegateCommand(PublishTemplates, CanPublishTemplates);
            DeleteTemplatesCommand = new DelegateCommand(DeleteTemplates, () => !TemplateListView.IsEmpty);
            RemoveTemplateCommand = new DelegateCommand<CheckableTemplateViewModel>(RemoveTemplate);
            ExtendSelectionCommand = new DelegateCommand(ExtendSelection, () => !TemplateListView.IsEmpty);
            // The commands on the checked templates are off while none is checked.
            ((INotifyCollectionChanged)listView).CollectionChanged += (s, e) => { PublishTemplatesCommand.RaiseCanExecuteChanged(); DeleteTemplatesCommand.RaiseCanExecuteChanged(); ExtendSelectionCommand.RaiseCanExecuteChanged(); };
        }

        public ICollectionView TemplateListView { get; }

        private bool TemplateListFilter(object template)
        {
            // A null item passes the cast and is filtered out by the null check; any item of
            // another type throws here.
            var vm = (CheckableTemplateViewModel)template;
            return vm?.IsChecked == true;
        }

        public DelegateCommand PublishTemplatesCommand { get; }

        private bool CanPublishTemplates()
        {
            return !String.IsNullOrEmpty(_uploadSiteName) && !TemplateListView.IsEmpty;
        }

        private void PublishTemplates()
        {
            // The names come in the view's file-name order; Select is lazy, so the view is read
            // only when a subscriber enumerates the sequence.
            _eventAggregator.PublishEvent<PublishTemplatesEvent, IEnumerable<string>>(
                TemplateListView.Cast<CheckableTemplateViewModel>().Select(t => t.FileName)
            );
        }

        private void UploadSiteChanged(string obj)
        {
            _uploadSiteName = obj;
            // Both the label and the publish command's enabled state depend on the site name, so
            // both are refreshed.
            RaisePropertyChanged(nameof(UploadTemplateCommandLabel));
            PublishTemplatesCommand.RaiseCanExecuteChanged();
        }

        public sealed override void SubscribeToEvents()
        {
            // Paired with UnSubscribeFromEvents, which uses the same handler and _refCount.
            _eventAggregator.SubscribeToEvent<ChangeUploadSiteEvent, string>(UploadSiteChanged, ref _refCount);
        }
        public override void UnSubscribeFromEvents()
        {
            _eventAggregator.UnSubscribeFromEvent<ChangeUploadSiteEvent, string>(UploadSiteChanged, ref _refCount);
        }

        public string UploadTemplateCommandLabel
        {
            get
            {
                if (string.IsNullOrEmpty(_uploadSiteName))
                    return LocalResources.TemplateDetailsViewResources.Upload;

                // The site name is the only format argument.
                return String.Format(LocalResources.TemplateDetailsViewResources.UploadToSiteName, _uploadSiteName);
            }
        }
        public DelegateCommand DeleteTemplatesCommand { get; }

        private void DeleteTemplates()
        {
            // Repeats the command's own CanExecute test, so a direct call on an empty view sends
            // no event.
            if (!TemplateListView.IsEmpty)
            {
                _eventAggregator.PublishEvent<RemoveTemplatesEvent, IEnumerable<string>>(
                    TemplateListView.Cast<CheckableTemplateViewModel>().Select(t => t.FileName)
            );
            }
        }

        public DelegateCommand<CheckableTemplateViewModel> RemoveTemplateCommand { get; }


        private void RemoveTemplate(CheckableTemplateViewModel parameter)
        {
            // Unchecking makes the live filter drop the item from the view. The view's
            // CollectionChanged then re-evaluates the bulk commands, and the item's own handler
            // updates the list's selected count.
            if (parameter != null)
                parameter.IsChecked = false;
        }

        public DelegateCommand ExtendSelectionCommand { get; }

        private void ExtendSelection()
        {
            _eventAggregator.PublishEvent<ExtendSelectionEvent, IEnumerable<string>>(
                TemplateListView.Cast<CheckableTemplateViewModel>().Select(t => t.FileName)
            );
        }
    }
}
