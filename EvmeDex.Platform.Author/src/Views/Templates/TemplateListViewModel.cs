using EvmeDex.Platform.Author.Events;
using EvmeDex.Platform.Author.LocalResources;
using EvmeDex.Platform.Author.Models;
using EvmeDex.Platform.Author.Sorting;
using EvmeDex.Platform.Author.Triggers;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.SourceControl;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.WorkspaceServices.DataTransferObjects;
using EvmeDex.Platform.Content;
using Prism.Commands;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Windows.Data;

namespace EvmeDex.Platform.Author.Views.Templates
{
    /// <summary>
    /// View model for the <see cref="TemplateListView"/> view.
    /// </summary>
    internal sealed class TemplateListViewModel : MultiSelectableList<CheckableTemplateViewModel>
    {
        /// <summary>
        /// The amount of time (in milliseconds) to buffer WorkspaceChanged notifications before processing them.
        /// </summary>
        internal const int WorkspaceChangedBufferMilliseconds = 250;

        /// <summary>
        /// The <see cref="IWorkspaceModel"/> that provides template data for this view.
        /// </summary>
        private IWorkspaceModel _model;
        private IDisposable _addOrUpdateTemplatesObservable, _removeTemplatesObservable;
        private string _filterSummaryText;
        private bool _allowMultipleSelection, _isFilterOptionsOpen;
        private TemplateFilterTypeOption _templateFilterTypeOption;
        private bool _includeAuxiliaryTemplates;
        private bool _isTemplateListUpdateEnabled;
        private bool _isBusy;
        private string _sortOptionToolTip;
        private int _totalSelectedCount;
        private bool _isSelectedItemsUpdating; // This is a flag we can set to prevent the theTotalSelectedCount from being updated as the items are individually updating

        /// <summary>
        /// Initializes a new instance of the <see cref="TemplateListViewModel"/> class.
        /// </summary>
        /// <param name="templateList">An <see cref="System.Collections.ObjectModel.ObservableCollection{CheckableTemplateViewModel}"/> containing the currently loaded template list.</param>
        internal TemplateListViewModel(
            System.Collections.ObjectModel.ObservableCollection<CheckableTemplateViewModel> templateList,
            IEventAggregator eventAggregator,
            ISchedulerProvider schedulerProvider)
            : base(eventAggregator, schedulerProvider)
        {
            this.EditTemplateCommand = new DelegateCommand<CheckableTemplateViewModel>(EditTemplate);
            this.CopyTemplateCommand = new DelegateCommand<CheckableTemplateViewModel>(CopyTemplate);
            this.RenameTemplateCommand = new DelegateCommand<CheckableTemplateViewModel>(RenameTemplate);
            this.DeleteTemplatesCommand = new DelegateCommand(DeleteTemplates);
            this.UploadTemplatesCommand = new DelegateCommand(UploadTemplates);

            this.SelectTemplateRequest = new SelectTemplateRequest();

            this._itemComparer = new TemplateViewModelComparer();

            this.SortAscending = true;
            this.SortOption = SortOption.FileName;

            // This assignment runs while _isTemplateListUpdateEnabled is still false, so
            // UpdateList does nothing yet. Enabling it afterwards keeps the first refresh from
            // touching the view before it is created.
            this.TemplateFilterTypeOption = TemplateFilterTypeOption.All;
            // The auxiliary setting is restored from its stored value without going through the
            // property, so nothing is written back and UpdateList does not run before ItemListView
            // exists.
            this._includeAuxiliaryTemplates = Util.GetHDRegBool("Window", "Include auxiliary-only templates", false);
            this.RefreshFilterSummaryText();


            this.AllowMultipleSelection = false;

            this._isTemplateListUpdateEnabled = true;

            this.ItemList = templateList ?? throw new ArgumentNullException(nameof(templateList));
            // The initial count is taken directly, so TotalSelectedCount raises no change
            // notification during construction.
            this._totalSelectedCount = templateList.Where(t => t.IsChecked == true).Count();

            // The view sorts with the shared comparer and filters with ListFilter. ItemList must
            // be set before this view is created.
            ListCollectionView lcv = new ListCollectionView(this.ItemList)
            {
                CustomSort = _itemComparer,
                Filter = this.ListFilter
            };
            this.ItemListView = lcv;
        }

        /// <summary>
        /// Gets an <see cref="ICommand"/> to edit the selected template.
        /// </summary>
        public DelegateCommand<CheckableTemplateViewModel> EditTemplateCommand { get; }

        /// <summary>
        /// Gets an <see cref="ICommand"/> to copy the selected template.
        /// </summary>
        public DelegateCommand<CheckableTemplateViewModel> CopyTemplateCommand { get; }

        /// <summary>
        /// Gets an <see cref="ICommand"/> to rename the selected template.
        /// </summary>
        public DelegateCommand<CheckableTemplateViewModel> RenameTemplateCommand { get; }

        /// <summary>
        /// Gets an <see cref="ICommand"/> to delete selected templates.
        /// </summary>
        public DelegateCommand DeleteTemplatesCommand { get; }

        /// <summary>
        /// Gets an <see cref="ICommand"/> to publish selected templates.
        /// </summary>
        public DelegateCommand UploadTemplatesCommand { get; }

        /// <summary>
        /// Gets a <see cref="SelectTemplateRequest"/> that selects the TemplateListView's root template.
        /// </summary>
        public SelectTemplateRequest SelectTemplateRequest { get; }

        public bool IsWorkspaceOpen => this.Model != null;

        /// <summary>
        /// Gets a <see cref="bool"/> value indicating whether a busy indicator should be displayed.
        /// </summary>
        public bool IsBusy
        {
            get => this._isBusy;
            set
            {
                if (this._isBusy != value)
                {
                    this._isBusy = value;

                    this.RaisePropertyChanged(nameof(IsBusy));
                }
            }
        }

        /// <summary>
        /// Gets a string containing the current filter summary.
        /// </summary>
        public string FilterSummaryText
        {
            get => this._filterSummaryText;
            private set
            {
                // A null value would throw here; callers always pass a resource string.
                if (!value.Equals(this._filterSummaryText, StringComparison.Ordinal))
                {
                    this._filterSummaryText = value;

                    this.RaisePropertyChanged(nameof(FilterSummaryText));
                }
            }
        }

        /// <summary>
        /// Gets a string containing the sort options tooltip.
        /// </summary>
        public string SortOptionToolTip
        {
            get { return this._sortOptionToolTip; }
            set
            {
                this.SetProperty(ref this._sortOptionToolTip, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether multiple templates can be selected in the list.
        /// </summary>
        public override bool AllowMultipleSelection
        {
            get => this._allowMultipleSelection;
            set
            {
                if (value != this._allowMultipleSelection)
                {
                    this._allowMultipleSelection = value;

                    // When multi-select is turned off, hidden items are unchecked so that no
                    // invisible template stays checked.
                    if (!this._allowMultipleSelection)
                    {
                        this.UncheckAllNotVisible();
                    }

                    this.RaisePropertyChanged(nameof(AllowMultipleSelection));
                    // ShowDetailsListView depends on this flag, so its change is announced too.
                    this.RaisePropertyChanged(nameof(ShowDetailsListView));
                }
            }
        }

        /// <summary>
        /// Gets or sets the number of checked templates.
        /// </summary>
        public int TotalSelectedCount
        {
            get => this._totalSelectedCount;
            set
            {
                if (value != this._totalSelectedCount)
                {
                    this._totalSelectedCount = value;

                    this.RaisePropertyChanged(nameof(TotalSelectedCount));
                    // With multi-select off, ShowDetailsListView depends on the count exceeding 1,
                    // so it must be raised here as well.
                    if (!this._allowMultipleSelection)
                    {
                        this.RaisePropertyChanged(nameof(ShowDetailsListView));
                    }
                }
            }
        }

        /// <summary>
        /// The details view is shown in multi-select mode, or whenever more than one item is
        /// checked.
        /// </summary>
        public bool ShowDetailsListView => (this._allowMultipleSelection || this._totalSelectedCount > 1);

        /// <summary>
        /// Gets a <see cref="bool"/> value indicating whether the filter options are displayed.
        /// </summary>
        public bool IsFilterOptionsOpen
        {
            get => this._isFilterOptionsOpen;
            set
            {
                if (value != this._isFilterOptionsOpen)
                {
                    this._isFilterOptionsOpen = value;

                    this.RaisePropertyChanged(nameof(IsFilterOptionsOpen));
                }
            }
        }

        /// <summary>
        /// Gets or sets a <see cref="TemplateFilterTypeOption"/> that describes which types of templates will be shown.
        /// </summary>
        public TemplateFilterTypeOption TemplateFilterTypeOption
        {
            get => this._templateFilterTypeOption;
            set
            {
                if (value != this._templateFilterTypeOption)
                {
                    this._templateFilterTypeOption = value;

                    this.RaisePropertyChanged(nameof(TemplateFilterTypeOption));

                    this.UpdateList();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether auxiliary-only templates should be included in the list.
        /// </summary>
        public bool IncludeAuxiliaryTemplates
        {
            get => this._includeAuxiliaryTemplates;
            set
            {
                if (value != this._includeAuxiliaryTemplates)
                {
                    this._includeAuxiliaryTemplates = value;

                    // The choice is persisted immediately, so the next session starts with the
                    // same setting.
                    Util.WriteHDRegBool("Window", "Include auxiliary-only templates", value);

                    this.RaisePropertyChanged(nameof(IncludeAuxiliaryTemplates));

                    this.UpdateList();
                }
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="IWorkspaceModel"/> that controls the current workspace instance.
        /// </summary>
        internal IWorkspaceModel Model
        {
            get => this._model;
            set
            {
                if (value != this._model)
                {

                    // The old model's subscriptions are disposed before the field is replaced, so
                    // its events can no longer reach this list.
                    if (this._model != null)
                    {
                        this._addOrUpdateTemplatesObservable?.Dispose();
                        this._addOrUpdateTemplatesObservable = null;

                        this._removeTemplatesObservable?.Dispose();
                        this._removeTemplatesObservable = null;

                        this._model.SourceRepositoryChanged -= this.Model_SourceRepositoryChanged;
                    }

                    this._model = value;

                    if (this._model != null)
                    {
                        // The model is captured in a local so the add and remove handlers detach
                        // from the same instance they attached to, even after _model has been
                        // reassigned.
                        IWorkspaceModel m = this._model;
                        // Added and updated templates are merged into one stream and buffered for
                        // WorkspaceChangedBufferMilliseconds on the thread pool, so a burst of
                        // workspace notifications becomes one batch. Empty buffers are dropped,
                        // and the batch is observed on the dispatcher because it changes ItemList,
                        // which the ListCollectionView is bound to.
                        this._addOrUpdateTemplatesObservable = Observable.Merge(Observable.FromEventPattern<TemplateInfoDTO>(evh => m.TemplateAdded += evh, evh => m.TemplateAdded -= evh).Select(evh => evh.EventArgs),
                                                                               Observable.FromEventPattern<TemplateInfoDTO>(evh => m.TemplateUpdated += evh, evh => m.TemplateUpdated -= evh).Select(evh => evh.EventArgs))
                                         .Buffer(TimeSpan.FromMilliseconds(WorkspaceChangedBufferMilliseconds), this.SchedulerProvider.ThreadPool)
                                         .Where(tl => tl.Any())
                                         .ObserveOn(this.SchedulerProvider.Dispatcher)
                                         .Subscribe(this.AddOrUpdateTemplates);

                        // Deletions are buffered the same way as additions but in their own
                        // stream, so an add and a delete arriving in the same window are not
                        // ordered against each other.
                        this._removeTemplatesObservable = Observable.FromEventPattern<string>(evh => m.TemplateDeleted += evh, evh => m.TemplateDeleted -= evh)
                                         .Select(evh => evh.EventArgs)
                                         .Buffer(TimeSpan.FromMilliseconds(WorkspaceChangedBufferMilliseconds), this.SchedulerProvider.ThreadPool)
                                         .Where(tl => tl.Any())
                                         .ObserveOn(this.SchedulerProvider.Dispatcher)
                                         .Subscribe(this.RemoveTemplates);

                        this._model.SourceRepositoryChanged += Model_SourceRepositoryChanged;
                    }

                    // BuildList is called even when the new model is null; RebuildList then only
                    // clears the list.
                    this.BuildList();

                    this.RaisePropertyChanged(nameof(IsWorkspaceOpen));
                }
            }
        }

        /// <summary>
        /// Updates the source control status for templates in the template list.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event information.</param>
        private void Model_SourceRepositoryChanged(object sender, EventArgs e)
        {
            var sourceRepository = this._model?.SourceRepository;
            if (sourceRepository is null)
            {
                return;
            }

            // Each template contributes two paths, its own file and its config file, so the
            // repository is queried once for the whole list.
            var templateFileNames = this.ItemList.Select(item => item.FileName)
                                                 .SelectMany(templateFileName => new[] { templateFileName, Util.GetTemplateConfigFilePath(templateFileName) });

            // AddRange throws if the repository returns the same key twice.
            ImmutableDictionary<string, SCFileStatus> statuses = ImmutableDictionary.Create<string, SCFileStatus>().AddRange(sourceRepository.GetFileStatus(templateFileNames.ToArray()));

            foreach (CheckableTemplateViewModel template in this.ItemList)
            {
                SCFileStatus status = SCFileStatus.None;
                SCFileStatus templateStatus = SCFileStatus.None;
                SCFileStatus templateConfigurationStatus = SCFileStatus.None;
                // Both lookups run (|, not ||: the template file has an entry whenever it is
                // versioned) and are merged in priority order: Conflicted, CheckedIn, Missing,
                // Deleted, Added, and otherwise None, as GetTemplateSourceControlStatus does.
                if (statuses.TryGetValue(template.FileName, out templateStatus) | statuses.TryGetValue(template.FileName + ".config", out templateConfigurationStatus))
                {
                    if (templateStatus == SCFileStatus.Conflicted || templateConfigurationStatus == SCFileStatus.Conflicted)
                    {
                        status = SCFileStatus.Conflicted;
                    }
                    else if (templateStatus == SCFileStatus.CheckedIn || templateConfigurationStatus == SCFileStatus.CheckedIn)
                    {
                        status = SCFileStatus.CheckedIn;
                    }
                    else if (templateStatus == SCFileStatus.Missing || templateConfigurationStatus == SCFileStatus.Missing)
                    {
                        status = SCFileStatus.Missing;
                    }
                    else if (templateStatus == SCFileStatus.Deleted || templateConfigurationStatus == SCFileStatus.Deleted)
                    {
                        status = SCFileStatus.Deleted;
                    }
                    else if (templateStatus == SCFileStatus.Added || templateConfigurationStatus == SCFileStatus.Added)
                    {
                        status = SCFileStatus.Added;
                    }
                }

                template.SourceControlStatus = status;
            }
        }

        /// <summary>
        /// Builds the list of available templates.
        /// </summary>
        private async void BuildList()
        {
            try
            {
                this.IsBusy = true;
                await this.RebuildList();

                this.ResetSearchAndFilterCriteria();

                // Always make after BuildList
                this.ItemListView.MoveCurrentToFirst();
            }
            catch (FaultException<ExceptionDetail> exc)
            {
                this.IsBusy = false;
                Logger.Log.FaultException(exc.Detail.Type, exc.Detail.Message, exc.Detail.StackTrace);

                this.EventAggregator.PublishEvent<RaiseErrorMessageBoxEvent, string>(TemplateListViewResources.TemplateListCommunicationErrorMessage);
            }
            catch (Exception exc)
            {
                this.IsBusy = false;
                Logger.Log.Exception(exc);

                this.EventAggregator.PublishEvent<RaiseErrorMessageBoxEvent, string>(TemplateListViewResources.TemplateListErrorMessage);
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Rebuilds the list of templates owned by this view.
        /// </summary>
        internal async void RefreshTemplateList()
        {
            try
            {
                this.IsBusy = true;

                CheckableTemplateViewModel currentTemplateViewModel = (CheckableTemplateViewModel)this.ItemListView.CurrentItem;

                // Always call BEFORE RebuildList since it clears the list
                var checkedItems = new HashSet<string>(this.ItemList.Where(t => t.IsChecked == true).Select(t => t.FileName), StringComparer.OrdinalIgnoreCase);

                await this.RebuildList(checkedItems);

                if (currentTemplateViewModel != null)
                {
                    // The rebuilt list holds new instances, so the previous current item is found
                    // again by file name, ignoring case. If it is gone, the view moves to the
                    // first item.
                    currentTemplateViewModel = this.ItemListView.SourceCollection.Cast<CheckableTemplateViewModel>().FirstOrDefault(tvm => tvm.FileName.Equals(currentTemplateViewModel.FileName, StringComparison.OrdinalIgnoreCase));
                }

                if (currentTemplateViewModel != null)
                {
                    this.ItemListView.MoveCurrentTo(currentTemplateViewModel);
                }
                else
                {
                    this.ItemListView.MoveCurrentToFirst();

                }
            }
            catch (FaultException<ExceptionDetail> exc)
            {
                this.IsBusy = false;
                Logger.Log.FaultException(exc.Detail.Type, exc.Detail.Message, exc.Detail.StackTrace);

                this.EventAggregator.PublishEvent<RaiseErrorMessageBoxEvent, string>(TemplateListViewResources.TemplateListCommunicationErrorMessage);
            }
            catch (Exception exc)
            {
                this.IsBusy = false;
                Logger.Log.Exception(exc);

                this.EventAggregator.PublishEvent<RaiseErrorMessageBoxEvent, string>(TemplateListViewResources.TemplateListErrorMessage);
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Adds a <see cref="TemplateInfoDTO"/> to the list of templates shown in this view.
        /// </summary>
        /// <param name="templateFileName">A <see cref="string"/> containing the template's file name.</param>
        /// <param name="title">A <see cref="string"/> containing the template's title.</param>
        /// <param name="description">A <see cref="string"/> containing the template's description.</param>
        /// <param name="sourceControlStatus">A <see cref="SCFileStatus"/> that indicates the template's source control status.</param>
        internal void AddTemplate(string templateFileName, string title, string description, SCFileStatus sourceControlStatus)
        {
            if (templateFileName == null)
            {
                throw new ArgumentNullException(nameof(templateFileName));
            }
            else if (String.IsNullOrEmpty(templateFileName))
            {
                throw new ArgumentException(nameof(templateFileName), "Filename cannot be an empty string");
            }

            if (title == null)
            {
                throw new ArgumentNullException(nameof(title));
            }
            else if (String.IsNullOrEmpty(title))
            {
                throw new ArgumentException(nameof(title), "Title cannot be an empty string");
            }

            // SingleOrDefault throws if two items share this file name ignoring case. An existing
            // item is reused rather than duplicated.
            CheckableTemplateViewModel template = this.ItemList.Where(tvm => tvm.FileName.Equals(templateFileName, StringComparison.OrdinalIgnoreCase))
                                                      .SingleOrDefault();

            if (template is null)
            {
                template = new CheckableTemplateViewModel(templateFileName, title, description, TemplateStatus.OK, this.EventAggregator, false, false, false, sourceControlStatus, this);
                this.ItemList.Add(template);
            }

            // If the active search or type filter would hide the item, the criteria are cleared so
            // the added template is visible before it is selected.
            if (!this.ListFilter(template))
            {
                this.ResetSearchAndFilterCriteria();
            }

            // In multi-select mode, selection goes through SelectTemplateRequest. Otherwise the
            // item becomes CurrentItem.
            if (this.AllowMultipleSelection)
            {
                this.SelectTemplateRequest.Raise(template);
            }
            else
            {
                this.CurrentItem = template;
            }
        }

        /// <summary>
        /// If the given viewModel doesn't have a value, use the current templateViewModel.
        /// Select the viewModel through the proper channel (multi vs not).
        /// Throws an error if, for some reason, the passed viewModel and current viewModel are null.
        /// </summary>
        /// <param name="templateViewModel">Template View Model to select.</param>
        private void Select(ref CheckableTemplateViewModel templateViewModel)
        {
            // If the given viewModel doesn't have a value, use the current templateViewModel.
            if (templateViewModel == null) templateViewModel = this.CurrentItem;

            // Throw an error if, for some reason, the passed viewModel and current viewModel are null.
            if (templateViewModel == null) throw new ArgumentNullException(nameof(templateViewModel));

            if (this.AllowMultipleSelection)
            {
                this.SelectTemplateRequest.Raise(templateViewModel);
            }
            else
            {
                this.CurrentItem = templateViewModel;
            }
        }

        /// <summary>
        /// Carries out the EditTemplateCommand.
        /// </summary>
        internal void EditTemplate(CheckableTemplateViewModel templateViewModel)
        {
            // The template is selected first, so the published file name and the list selection
            // agree.
            this.Select(ref templateViewModel);

            this.EventAggregator.PublishEvent<EditTemplateEvent, string>(templateViewModel.FileName);
        }

        /// <summary>
        /// Carries out the CopyTemplateCommand.
        /// </summary>
        internal void CopyTemplate(CheckableTemplateViewModel templateViewModel)
        {
            this.Select(ref templateViewModel);

            this.EventAggregator.PublishEvent<CopyTemplateEvent, string>(templateViewModel.FileName);
        }

        /// <summary>
        /// Carries out the RenameTemplateCommand.
        /// </summary>
        internal void RenameTemplate(CheckableTemplateViewModel templateViewModel)
        {
            this.Select(ref templateViewModel);

            this.EventAggregator.PublishEvent<RenameTemplateEvent, string>(templateViewModel.FileName);
        }

        protected override void OnItemSelected(CheckableTemplateViewModel newlySelectedTemplate)
        {
            // Publish the TemplateSelectedEvent to update the FileTreeView.
            this.EventAggregator.PublishEvent<TemplateSelectedEvent, TemplateIdentifier>(newlySelectedTemplate == null ? null : new TemplateIdentifier() { FileName = newlySelectedTemplate.FileName });

            if (newlySelectedTemplate is not null)
            {
                // Select the view model of the given template if it is different than what we have already selected.
                if (newlySelectedTemplate != null && (this.CurrentItem == null || newlySelectedTemplate.FileName != this.CurrentItem.FileName))
                {
                    var tvm = this.ItemList.FirstOrDefault(tvm => tvm.FileName == newlySelectedTemplate.FileName);
                    if (tvm != null)
                    {
                        this.CurrentItem = tvm;
                    }
                }
            }
        }

        protected override bool ListFilter(object template)
        {

            CheckableTemplateViewModel templateViewModel = (CheckableTemplateViewModel)template;
            if (templateViewModel == null)
            {
                return false;
            }

            // TemplateFilterTypeOption.All and unlisted options fall through without filtering by
            // type.
            switch (this.TemplateFilterTypeOption)
            {
                case TemplateFilterTypeOption.DOCX:
                    if (templateViewModel.TemplateType != FileType.MSWordTemplateX)
                    {
                        return false;
                    }
                    break;

                case TemplateFilterTypeOption.Interview:
                    if (templateViewModel.TemplateType != FileType.IntakeTemplate)
                    {
                        return false;
                    }

                    break;

                case TemplateFilterTypeOption.Text:
                    if (templateViewModel.TemplateType != FileType.PlainTextTemplate)
                    {
                        return false;
                    }

                    break;

                case TemplateFilterTypeOption.HPT:
                    if (templateViewModel.TemplateType != FileType.AutomatorPdfTemplate)
                    {
                        return false;
                    }
                    break;
            }

            // Auxiliary-only templates are hidden unless the user opted in. The type and auxiliary
            // checks both run before the search text.
            if (!this.IncludeAuxiliaryTemplates && templateViewModel.IsAuxiliaryOnly)
            {
                return false;
            }

            if (String.IsNullOrEmpty(this.IncrementalSearchText))
            {
                return true;
            }

            // The search ignores case and matches a substring of the title, description or file
            // name.
            return (templateViewModel.Title.IndexOf(this.IncrementalSearchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
                    templateViewModel.Description.IndexOf(this.IncrementalSearchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
                    templateViewModel.FileName.IndexOf(this.IncrementalSearchText, StringComparison.OrdinalIgnoreCase) >= 0);

        }

        /// <summary>
        /// This method ensures that the listview gets updated if the underlying CheckableTemplateViewModels change in a manner inconsisten with their Column Values
        /// Prism Note: "Refresh cannot be used during an AddNew or EditItem transaction." - https://msdn.microsoft.com/en-us/library/system.windows.data.listcollectionview.refresh(v=vs.110).aspx
        /// </summary>
        public override void UpdateList()
        {
            // While updates are deferred, a refresh is skipped entirely. DeferTemplateListUpdate
            // runs it once when the deferral is disposed.
            if (this._isTemplateListUpdateEnabled)
            {
                this.ItemListView.Refresh();

                if (!this.AllowMultipleSelection)
                {
                    // In single-select mode, hidden items are unchecked after the refresh, so
                    // filtered-out templates cannot stay checked.
                    this.UncheckAllNotVisible();
                }

                this.RefreshFilterSummaryText();
            }
        }

        public void OnSelectedItemsUpdating()
        {
            this._isSelectedItemsUpdating = true;
        }

        public void OnSelectedItemsUpdated()
        {
            this._isSelectedItemsUpdating = false;
            this.UpdateSelectedCountList();
        }

        internal void UpdateSelectedCountList()
        {
            // While a bulk check change is in progress, recounting is suppressed.
            // OnSelectedItemsUpdated recounts once at the end.
            if (!this._isSelectedItemsUpdating)
            {
                this.TotalSelectedCount = this.ItemList.Where(t => t.IsChecked == true).Count();
            }
        }

        /// <summary>
        /// Rebuilds <see cref="FilterSummaryText"/> based on current filter settings.
        /// </summary>
        private void RefreshFilterSummaryText()
        {
            string summaryText;
            switch (this.TemplateFilterTypeOption)
            {
                case TemplateFilterTypeOption.All:
                    summaryText = TemplateListViewResources.FilterTemplateTypeAll;
                    break;

                case TemplateFilterTypeOption.DOCX:
                    summaryText = TemplateListViewResources.FilterTemplateTypeDOCX;
                    break;

                case TemplateFilterTypeOption.Interview:
                    summaryText = TemplateListViewResources.FilterTemplateTypeInterview;
                    break;

                case TemplateFilterTypeOption.Text:
                    summaryText = TemplateListViewResources.FilterTemplateTypePlainText;
                    break;

                case TemplateFilterTypeOption.HPT:
                    summaryText = TemplateListViewResources.FilterTemplateTypeHPT;
                    break;

                // An enum value without a summary text fails loudly, so a new filter option also
                // needs a case here.
                default:
                    throw new Exception($"The filter option {this.TemplateFilterTypeOption} is not supported.");
            }

            this.FilterSummaryText = this.IncludeAuxiliaryTemplates ? $"{summaryText} {TemplateListViewResources.FilterIncludingAuxiliaries}" : summaryText;
        }

        protected override void UpdateSortButtonToolTip()
        {
            string ascOrDesc;
            string sortName;

            switch (this.SortOption)
            {
                case SortOption.FileName:
                    sortName = TemplateListViewResources.FileNameButton_Content;
                    break;
                case SortOption.Title:
                    sortName = TemplateListViewResources.TitleButton_Content;
                    break;
                case SortOption.Type:
                    sortName = TemplateListViewResources.TypeButton_Content;
                    break;
                case SortOption.Status:
                    sortName = TemplateListViewResources.StatusButton_Content;
                    break;
                default:
                    sortName = string.Empty;
                    break;
            }

            if (this.SortAscending)
            {
                ascOrDesc = TemplateListViewResources.Ascending;
            }
            else
            {
                ascOrDesc = TemplateListViewResources.Descending;
            }

            // The direction and sort name are lowercased before they are inserted into the
            // localized tooltip format.
            this.SortOptionToolTip = string.Format(TemplateListViewResources.SortOptionsToolTipTemplate, ascOrDesc.ToLower(), sortName.ToLower());
        }

        private async Task RebuildList(ISet<string> checkedItems = null)
        {
            // ItemList is cleared before the model is checked, so a null model leaves an empty
            // list.
            this.ItemList.Clear();

            if (this.Model == null)
            {
                return;
            }

            IEnumerable<TemplateInfoDTO> templateInfos = await this.Model.GetTemplateListAsync();
            var sourceRepository = this._model?.SourceRepository;


            foreach (TemplateInfoDTO ti in templateInfos)
            {
                var template = new CheckableTemplateViewModel(ti, GetTemplateSourceControlStatus(sourceRepository, ti.FileName), this.EventAggregator, this);

                // Due to how the config file is saved, there are a some cases where it temporarily exists via an added notice prior to the template existing.
                // This causes an "empty" template to be loaded.
                foreach (var extra in this.ItemList.Where(t => string.Equals(t.FileName, template.FileName, StringComparison.OrdinalIgnoreCase)).ToList())
                {
                    this.ItemList.Remove(extra);
                }

                this.ItemList.Add(template);

                if (checkedItems != null && checkedItems.Contains(ti.FileName))
                {
                    // Items checked before a refresh are selected again through
                    // SelectTemplateRequest, once the list holds them.
                    this.SelectTemplateRequest.Raise(template);
                }
            }
        }

        private void AddOrUpdateTemplates(IList<TemplateInfoDTO> templateInfos)
        {
            if (!templateInfos.Any())
            {
                return;
            }

            // Within one buffered batch, only the last notification per file name is kept.
            // Grouping is case-sensitive here, while the join below ignores case.
            templateInfos = templateInfos.GroupBy(ti => ti.FileName).Select(til => til.Last()).ToList();

            var sourceRepository = this._model?.SourceRepository;
            // Existing items are updated in place. The join ignores case, so "A.docx" in the batch
            // updates an existing "a.docx".
            foreach (var fvm_ti in this.ItemList.Join(templateInfos, t => t.FileName, ti => ti.FileName, (t, ti) => new { TemplateVM = t, TemplateInfo = ti }, StringComparer.OrdinalIgnoreCase))
            {
                fvm_ti.TemplateVM.Update(fvm_ti.TemplateInfo, GetTemplateSourceControlStatus(sourceRepository, fvm_ti.TemplateInfo.FileName));
            }

            // Only batch entries with no existing item, compared ignoring case, are added. ToList
            // fixes the set before ItemList is changed.
            foreach (TemplateInfoDTO ti in templateInfos.Where(ti => !this.ItemList.Any(tvm => tvm.FileName.Equals(ti.FileName, StringComparison.OrdinalIgnoreCase))).ToList())
            {
                this.ItemList.Add(new CheckableTemplateViewModel(ti, GetTemplateSourceControlStatus(sourceRepository, ti.FileName), this.EventAggregator, this));
            }
        }


        private SCFileStatus GetTemplateSourceControlStatus(ISourceControlRepository repository, string templateFileName)
        {
            SCFileStatus status = SCFileStatus.None;
            if (repository is not null)
            {
                // Grabbing the statuses for all the template's files allows us to check if any have a conflict or are checked-in.
                var statuses = repository.GetFileStatus(new[] { templateFileName, templateFileName + ".config" });
                if (statuses.Any(s => s.Value == SCFileStatus.Conflicted))
                {
                    status = SCFileStatus.Conflicted;
                }
                else if (statuses.Any(s => s.Value == SCFileStatus.CheckedIn))
                {
                    status = SCFileStatus.CheckedIn;
                }
                else if (statuses.Any(s => s.Value == SCFileStatus.Missing))
                {
                    status = SCFileStatus.Missing;
                }
                else if (statuses.Any(s => s.Value == SCFileStatus.Deleted))
                {
                    status = SCFileStatus.Deleted;
                }
                else if (statuses.Any(s => s.Value == SCFileStatus.Added))
                {
                    status = SCFileStatus.Added;
                }
            }

            return status;
        }

        internal void RemoveTemplate(string templateFileName)
        {
            // A single name is wrapped in a one-item list so it takes the same path as buffered
            // deletions.
            var templates = Enumerable.Repeat(templateFileName, 1).ToList();
            this.RemoveTemplates(templates);
        }

        private void RemoveTemplates(IList<string> removedTemplates)
        {
            if (!removedTemplates.Any())
            {
                return;
            }

            // Every item whose file name matches any removed name, ignoring case, is removed. The
            // matches are copied with ToList first, so ItemList is not changed while it is being
            // enumerated.
            foreach (var extra in this.ItemList.Where(tvm => removedTemplates.Where(tn => tvm.FileName.Equals(tn, StringComparison.OrdinalIgnoreCase)).Any()).ToList())
            {
                this.ItemList.Remove(extra);
            }
        }

        /// <summary>
        /// Carries out the DeleteTemplates command.
        /// Publishes an event containing the selected templates.
        /// </summary>
        private void DeleteTemplates()
        {
            // Only checked items are published. Nothing is sent when no item is checked.
            string[] allTemplates = this.ItemList.Where(t => t.IsChecked == true).Select(t => t.FileName).ToArray();
            if (allTemplates.Length > 0)
            {
                this.EventAggregator.PublishEvent<RemoveTemplatesEvent, IEnumerable<string>>(allTemplates);
            }
        }

        /// <summary>
        /// Carries out the UploadTemplates command.
        /// Publishes an event containing the selected templates.
        /// </summary>
        private void UploadTemplates()
        {
            string[] allTemplates = this.ItemList.Where(t => t.IsChecked == true).Select(t => t.FileName).ToArray();
            if (allTemplates.Length > 0)
            {
                this.EventAggregator.PublishEvent<PublishTemplatesEvent, IEnumerable<string>>(allTemplates);
            }
        }

        /// <summary>
        /// Starts deferring template list updates.  Dispose the result to resume updates.
        /// </summary>
        private IDisposable DeferTemplateListUpdate()
        {
            _isTemplateListUpdateEnabled = false;
            // Disposing the deferral re-enables updates and runs one UpdateList covering every
            // change made meanwhile.
            return Disposable.Create(() =>
            {
                _isTemplateListUpdateEnabled = true;
                this.UpdateList();
            });
        }

        /// <summary>
        /// Removes any and all search and filter criteria from the view.
        /// </summary>
        /// <remarks>
        /// This method calls <see cref="DeferTemplateListUpdate"/> to update the list of templates only one time.  Without
        /// this call to defer updates, there would be multiple unnecessary calls to <see cref="UpdateList"/>.
        /// </remarks>
        private void ResetSearchAndFilterCriteria()
        {
            using (this.DeferTemplateListUpdate())
            {
                // Both the search clear and the filter change would refresh the list on their own.
                // Inside the deferral, they produce only the single refresh at dispose.
                this.ClearSearchText();

                this.TemplateFilterTypeOption = TemplateFilterTypeOption.All;
            }

            return;
        }

        protected override void RaiseItemSortChangedEvent()
        {
            this.EventAggregator.PublishEvent<TemplateSortChangedEvent, SortChangedEventArgs>(new SortChangedEventArgs(this._itemComparer.SortOrder, this._itemComparer.SortOption));
        }

        #region EventSubscriptionMethods

        public override void SubscribeToEvents()
        {

        }

        public override void UnSubscribeFromEvents()
        {

        }
        #endregion
    }
}
