/*
 * The view model behind the authoring workspace window. It holds the open IWorkspaceModel, and
 * when that model is swapped it passes the new one to the template list and details view models,
 * moves its event handlers across, and re-raises command availability. Menu commands and Prism
 * aggregator events route into private handlers. Those handlers open dialogs through the Prism
 * dialog service or through interaction request objects, and their callbacks do the file-system,
 * model or source-control work while IsBusy and IsWaiting drive the busy display. A template's
 * .config file and its component .cmp file are created, copied, renamed and removed together with
 * the template. Closing the window clears Model, which disposes the previous workspace model.
 */
namespace EvmeDex.Platform.Author.Views.Workspace;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using EvmeDex.Licensing.Client;
using EvmeDex.Platform.Author.Files;
using EvmeDex.Platform.Author.LocalResources;
using EvmeDex.Platform.Author.Models;
using EvmeDex.Platform.Author.Services;
using EvmeDex.Platform.Author.Triggers;
using EvmeDex.Platform.Author.Views.Authentication;
using EvmeDex.Platform.Author.Views.Import;
using EvmeDex.Platform.Author.Views.Publishing;
using EvmeDex.Platform.Author.Views.Templates;
using EvmeDex.Platform.Author.Views.Upload;
using EvmeDex.Platform.Author.Views.Workspace;
using EvmeDex.Platform.Author.ViewMonitors;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Ipc;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.SourceControl;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Common.Interfaces;
using EvmeDex.Platform.Views.Developer;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.ComponentStudio;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Options;
using EvmeDex.Platform.Views.Triggers;
using EvmeDex.Platform.WorkspaceServices.DataTransferObjects;
using Prism.Events;
using Prism.Commands;
using Prism.Services.Dialogs;

internal class WorkspaceViewModel : ManagedEventsBaseViewModel, IGetOpenDocumentsService, IAdvanceAuthorization
{
    /// <summary>
    /// Looks up this view's localized strings. Every dialog title, error format and import filter
    /// label in the class is fetched through it by key. Static field initializers run in textual
    /// order, and the three import filters below call CreateFileTypeFilter, which uses this
    /// accessor. This declaration must therefore stay above them, or the accessor would still be
    /// null when the filters are built.
    /// </summary>
    private static readonly ResourceAccessor s_resourceAccessor = new ResourceAccessor("WorkspaceViewResources");
    /// <summary>
    /// A second accessor that reads from the developer views' new-template resources. In this class
    /// it is used only to label the single PDF entry returned by GetOpenDocumentsAsync.
    /// </summary>
    private static readonly ResourceAccessor s_viewsDeveloperResourceAccessor = new ResourceAccessor("EvmeDex.Platform.Views.Developer", "NewTemplateViewResources");
    /// <summary>
    /// These two locks guard the static initial-directory fields below. Because those fields are
    /// static, every instance of this view model shares the last folder used by the New Workspace
    /// and Open Workspace dialogs.
    /// </summary>
    private static readonly object s_newWorkspaceInitialDirectoryLock = new object();
    private static readonly object s_openWorkspaceInitialDirectoryLock = new object();
    /// <summary>
    /// Null or whitespace means no folder has been remembered yet. The NewWorkspaceInitialDirectory
    /// and OpenWorkspaceInitialDirectory getters then fill in the default workspace folder lazily.
    /// </summary>
    private static string s_newWorkspaceInitialDirectory;
    private static string s_openWorkspaceInitialDirectory;

    /// <summary>
    /// The file-dialog filter used when importing from Author workspaces, built once when the type
    /// loads. Each entry is a "label|*ext" pair, and CreateImportFilter appends an all-files pair.
    /// With UseHptForms set there are five typed entries before all-files; otherwise there are
    /// four.
    /// </summary>
    private static readonly string s_authorImportFilter = CreateImportFilter(Util.UseHptForms
        ? new[] { CreateFileTypeFilter("DocxTemplates", FileType.MSWordTemplateX), CreateFileTypeFilter("AnswerIntakeTemplates", FileType.IntakeTemplate), CreateFileTypeFilter("ComponentFiles", FileType.ComponentFile), CreateFileTypeFilter("PlainTextTemplates", FileType.PlainTextTemplate), CreateFileTypeFilter("HPTTemplates", FileType.AutomatorPdfTemplate) }
        : new[] { CreateFileTypeFilter("DocxTemplates", FileType.MSWordTemplateX), CreateFileTypeFilter("AnswerIntakeTemplates", FileType.IntakeTemplate), CreateFileTypeFilter("ComponentFiles", FileType.ComponentFile), CreateFileTypeFilter("PlainTextTemplates", FileType.PlainTextTemplate) });

    /// <summary>
    /// The filter for the EvmeDex11 import. It has the same shape as the Author filter, except that
    /// the second entry is labelled InterviewTemplates and maps to the component-file extension.
    /// The component extension therefore appears under two labels.
    /// </summary>
    private static readonly string s_evmeDex11ImportFilter = CreateImportFilter(Util.UseHptForms
        ? new[] { CreateFileTypeFilter("DocxTemplates", FileType.MSWordTemplateX), CreateFileTypeFilter("InterviewTemplates", FileType.ComponentFile), CreateFileTypeFilter("ComponentFiles", FileType.ComponentFile), CreateFileTypeFilter("PlainTextTemplates", FileType.PlainTextTemplate), CreateFileTypeFilter("HPTTemplates", FileType.AutomatorPdfTemplate) }
        : new[] { CreateFileTypeFilter("DocxTemplates", FileType.MSWordTemplateX), CreateFileTypeFilter("InterviewTemplates", FileType.ComponentFile), CreateFileTypeFilter("ComponentFiles", FileType.ComponentFile), CreateFileTypeFilter("PlainTextTemplates", FileType.PlainTextTemplate) });

    /// <summary>
    /// The filter for the pre-11 import. It has no Word template entry, which matches the ".cmp"
    /// default extension that ImportTemplate chooses for this version.
    /// </summary>
    private static readonly string s_preEvmeDex11ImportFilter = CreateImportFilter(Util.UseHptForms
        ? new[] { CreateFileTypeFilter("InterviewTemplates", FileType.ComponentFile), CreateFileTypeFilter("ComponentFiles", FileType.ComponentFile), CreateFileTypeFilter("PlainTextTemplates", FileType.PlainTextTemplate), CreateFileTypeFilter("HPTTemplates", FileType.AutomatorPdfTemplate) }
        : new[] { CreateFileTypeFilter("InterviewTemplates", FileType.ComponentFile), CreateFileTypeFilter("ComponentFiles", FileType.ComponentFile), CreateFileTypeFilter("PlainTextTemplates", FileType.PlainTextTemplate) });

    /// <summary>
    /// The open workspace, or null when none is open. It is replaced only through the Model
    /// property, which moves event handlers and disposes the previous instance.
    /// </summary>
    private IWorkspaceModel _model;
    /// <summary>
    /// IsWaiting is set while a source-control dialog runs, and IsBusy while a long template or
    /// workspace operation runs. Closing cancels the window close while either is true.
    /// </summary>
    private bool _isWaiting;
    private bool _isBusy;
    private bool _isTutorialPaneVisible;
    private string _busyMessage;
    private bool _showWaitingForMessage;
    private string _waitingForMessage;
    /// <summary>
    /// The name of the selected upload destination. The CurrentUploadDestination setter writes
    /// changes through to the model and announces them with ChangeUploadSiteEvent.
    /// </summary>
    private string _currentUploadDestination;
    /// <summary>
    /// The import version picked in the last confirmed import dialog. It starts as Author and
    /// preselects the version the next time the dialog opens.
    /// </summary>
    private TemplateImportVersion _importVersion;
    /// <summary>
    /// The folder the Author import dialog opens in. It is replaced by the folder of the last file
    /// chosen in a successful Author import.
    /// </summary>
    private string _authorImportDirectory;
    /// <summary>
    /// The folder shared by the EvmeDex11 and pre-11 imports. A successful import of either version
    /// overwrites it.
    /// </summary>
    private string _evmeDex11ImportDirectory;
    /// <summary>
    /// The filter indexes remembered for each import version, one per version. Each is read back
    /// from the dialog after a successful selection.
    /// </summary>
    private int _authorImportFilterIndex;
    private int _evmeDex11ImportFilterIndex;
    private int _preEvmeDex11ImportFilterIndex;
    private readonly Prism.Services.Dialogs.IDialogService _dialogService;
    private readonly ILicensing _licensing;
    private readonly IComponentStudioViewMonitor _componentStudioViewMonitor;
    /// <summary>
    /// Set by Dispose, so that a second call returns at once.
    /// </summary>
    private bool _disposed;
    /// <summary>
    /// The Advance destination chosen by the last PublishTemplates call. ShowAuthorizationDialog
    /// reads it to know which authorization URL to use.
    /// </summary>
    private UploadDestination _lastDestination;
    private bool _isMenuOpen;
    private bool _isHelpMenuOpen;

    /// <summary>
    /// Builds one filter pair: the localized label, a pipe, then "*" followed by the type's
    /// extension. For a type whose extension is ".docx" and whose label resolves to L, the result
    /// is "L|*.docx".
    /// </summary>
    private static string CreateFileTypeFilter(string fileTypeResourceName, FileType fileType)
    {
        return s_resourceAccessor.GetLocalizedString(fileTypeResourceName) + "|*" + Util.GetFileExt(fileType);
    }

    /// <summary>
    /// Joins the pairs with pipes and adds an all-files pair at the end, so the last index in every
    /// import filter selects all files. For example, the pairs "A|*.x" and "B|*.y" give
    /// "A|*.x|B|*.y|AllLabel|*.*".
    /// </summary>
    private static string CreateImportFilter(IEnumerable<string> filters)
    {
        return string.Join("|", filters) + "|" + s_resourceAccessor.GetLocalizedString("AllFiles") + "|*.*";
    }

    /// <summary>
    /// Validates the dependencies, creates every command, subscribes to aggregator events, builds
    /// the child view models, and only then assigns the model. This order is required because the
    /// Model setter writes to TemplateListViewModel and TemplateDetailsViewModel and reads
    /// TutorialModel. If model is null, the setter sees no change from the null field and does
    /// nothing, so the window starts with no workspace open.
    /// </summary>
    internal WorkspaceViewModel(
        IWorkspaceModel model,
        IAuthorCreateTemplateService createTemplateService,
        IEditTemplateService editTemplateService,
        IOpenRecentFileService openFileService,
        Prism.Services.Dialogs.IDialogService dialogService,
        Prism.Events.IEventAggregator eventAggregator,
        ISchedulerProvider schedulerProvider,
        ILicensing licensing,
        ITutorialViewModel tutorialViewModel,
        ITutorialCopier tutorialModel,
        IComponentStudioViewMonitor componentStudioViewMonitor)
        : base(eventAggregator)
    {
        // schedulerProvider is not stored. It is only passed on to TemplateListViewModel further
        // down, but it is checked before anything else is built.
        if (schedulerProvider == null)
        {
            throw new ArgumentNullException(nameof(schedulerProvider));
        }

        this.CreateTemplateService = createTemplateService ?? throw new ArgumentNullException(nameof(createTemplateService));
        this.EditTemplateService = editTemplateService ?? throw new ArgumentNullException(nameof(editTemplateService));
        this.OpenFileService = openFileService ?? throw new ArgumentNullException(nameof(openFileService));
        _licensing = licensing ?? throw new ArgumentNullException(nameof(licensing));
        this._componentStudioViewMonitor = componentStudioViewMonitor ?? throw new ArgumentNullException(nameof(componentStudioViewMonitor));

        this.CreateTemplateService = createTemplateService ?? throw new ArgumentNullException(nameof(createTemplateService));
        this.EditTemplateService = editTemplateService ?? throw new ArgumentNullException(nameof(editTemplateService));
        this.OpenFileService = openFileService ?? throw new ArgumentNullException(nameof(openFileService));
        this._dialogService = dialogService;
        this._licensing = licensing ?? throw new ArgumentNullException(nameof(licensing));
        this._componentStudioViewMonitor = componentStudioViewMonitor ?? throw new ArgumentNullException(nameof(componentStudioViewMonitor));

        // Both menus start closed. Most menu handlers below close their menu before doing any
        // work.
        this.IsMenuOpen = false;
        this.IsHelpMenuOpen = false;
        this.ShowAboutCommand = new DelegateCommand(this.ShowAbout);
        this.ShowLicenseInfoCommand = new DelegateCommand(this.ShowLicenseInfo);
        this.ShowOptionsCommand = new DelegateCommand(this.ShowOptions);
        // The legacy options command is enabled only when the internal OldOptions registry flag is
        // set. HasLegacyOptions exposes the same check.
        this.ShowLegacyOptionsCommand = new DelegateCommand(this.ShowLegacyOptions, this.CanShowLegacyOptions);
        this.NewWorkspaceCommand = new DelegateCommand(this.NewWorkspace);
        this.OpenWorkspaceCommand = new DelegateCommand(this.OpenWorkspace);
        this.OpenRecentWorkspaceCommand = new DelegateCommand<RecentFileItem>(this.OpenRecentWorkspace);
        this.SelectUploadSiteCommand = new DelegateCommand<string>(this.SelectUploadSite);
        // ManageUploadDestinations, CreateTemplate and ImportTemplate are enabled only while a
        // workspace is open. Their conditions are re-queried when the Model setter calls
        // RaiseCanExecuteChanged.
        this.ManageUploadDestinationsCommand = new DelegateCommand<UploadDestination>(this.ManageUploadDestinations, _ => this.IsWorkspaceOpen);
        this.CloseWorkspaceCommand = new DelegateCommand(this.CloseWorkspace);
        this.ClosingCommand = new DelegateCommand<CancelEventArgs>(this.Closing);
        // CloseWorkspace does not clear the model itself; it only raises this request. The model
        // is released in Closing, after the checks there pass.
        this.CloseWindowRequest = new CloseWindowRequest();
        this.CreateTemplateCommand = new DelegateCommand(this.CreateTemplate, () => this.IsWorkspaceOpen);
        this.ImportTemplateCommand = new DelegateCommand(this.ImportTemplate, () => this.IsWorkspaceOpen);
        this.ViewTutorialPaneCommand = new DelegateCommand(() => this.IsTutorialPaneVisible = true);
        this.HideTutorialPaneCommand = new DelegateCommand(() => this.IsTutorialPaneVisible = false);
        this.ShowHelpCommand = new DelegateCommand(this.ShowHelp);
        this.SuggestFeaturesCommand = new DelegateCommand(this.SuggestFeatures);
        this.ForceDatabaseRefreshCommand = new DelegateCommand(this.ForceDatabaseRefresh, this.CanForceDatabaseRefresh);
        this.AddToSourceControlCommand = new DelegateCommand<ISourceControlIdentity>(this.ExecuteAddToSourceControl);
        this.OpenFromSourceControlCommand = new DelegateCommand<ISourceControlIdentity>(this.OpenFromSourceControl);
        this.SourceControlDialogRequest = new SourceControlDialogRequest();
        // One command object is built for each global source-control operation in the supported
        // list. Their enabled state is re-polled through RaiseGlobalSrcCtrlCommandStatusChanged
        // whenever the model or its repository changes.
        this.GlobalSrcCtrlCommands = SourceControlRepository.Operations.SupportedCommands
            .Where(cmd => cmd.IsGlobal)
            .Select(cmd => new SourceControlGlobalCommand(cmd, this.ExecuteGlobalSrcCtrlCommand, this.CanExecuteGlobalSrcCtrlCommand))
            .ToArray();
        // Aggregator events are routed to the private handlers listed in SubscribeToEvents.
        // UnSubscribeFromEvents must name the same method groups, because removal matches by
        // delegate.
        this.SubscribeToEvents();
        // One collection is handed to both the list and the details-list view models. Both hold
        // the same instance, so an addition or removal made through one is present in the other.
        var templateList = new ObservableCollection<CheckableTemplateViewModel>();
        this.TemplateListViewModel = new TemplateListViewModel(templateList, eventAggregator, schedulerProvider);
        // The File menu copies or renames the template selected in the list, as the list's own commands do.
        this.CopyTemplateCommand = new DelegateCommand(() => this.TemplateListViewModel.CopyTemplateCommand.Execute(null), () => this.TemplateListViewModel.CurrentItem != null).ObservesProperty(() => this.TemplateListViewModel.CurrentItem);
        this.RenameTemplateCommand = new DelegateCommand(() => this.TemplateListViewModel.RenameTemplateCommand.Execute(null), () => this.TemplateListViewModel.CurrentItem != null).ObservesProperty(() => this.TemplateListViewModel.CurrentItem);
        // The details view model gets no collection. It receives the workspace through its Model
        // property, which the Model setter assigns.
        this.TemplateDetailsViewModel = new TemplateDetailsViewModel(eventAggregator);
        this.TemplateDetailsListViewModel = new TemplateDetailsListViewModel(templateList, eventAggregator);
        // This must be assigned before Model is set, because the Model setter writes
        // TutorialDestinationFolder on TutorialModel.
        this.TutorialViewModel = tutorialViewModel ?? throw new ArgumentNullException("tutorialViewModel");
        this.TutorialModel = tutorialModel;
        // When the workspace-files location option changes, WorkspaceViewModel_OptionChanged
        // resets the shared initial directories. The next dialog then starts in the new default
        // folder.
        OptionsModel.GetStaticInstance().OptionChanged += WorkspaceViewModel_OptionChanged;

        // Assigning through the property attaches the model's event handlers and raises the first
        // round of notifications.
        this.Model = model;
        this._importVersion = TemplateImportVersion.Author;
        // The Author import starts in the default workspace folder. The EvmeDex11 import starts in
        // the "Template Files" folder read from the 11 registry "Locations" section.
        this._authorImportDirectory = AuthorWorkspaceUtilities.GetDefaultWorkspaceFolder();
        this._evmeDex11ImportDirectory = Util.GetHD11RegString("Locations", "Template Files", null);
        // A missing, empty or whitespace registry value falls back to the template files directory
        // reported by HdDir.
        if (string.IsNullOrWhiteSpace(this._evmeDex11ImportDirectory))
        {
            this._evmeDex11ImportDirectory = HdDir.GetDirectory(EvmeDexDirectories.TemplateFiles);
        }
        // All three filter indexes start at 1, so each import dialog first shows its first typed
        // entry rather than all files.
        this._authorImportFilterIndex = 1;
        this._evmeDex11ImportFilterIndex = 1;
        this._preEvmeDex11ImportFilterIndex = 1;
    }

    /// <summary>
    /// Called from the constructor, and sealed so that a derived class cannot change what runs
    /// during construction. Each subscription passes the base class's _refCount by reference. Every
    /// event here maps to exactly one handler method.
    /// </summary>
    public sealed override void SubscribeToEvents()
    {
        this._eventAggregator.SubscribeToEvent<EditTemplateEvent, string>(this.EditTemplate, ref this._refCount);
        this._eventAggregator.SubscribeToEvent<CopyTemplateEvent, string>(this.CopyTemplate, ref this._refCount);
        this._eventAggregator.SubscribeToEvent<RenameTemplateEvent, string>(this.RenameTemplate, ref this._refCount);
        this._eventAggregator.SubscribeToEvent<EditTemplatePropertiesEvent, string>(this.EditTemplateProperties, ref this._refCount);
        this._eventAggregator.SubscribeToEvent<ActivateComponentStudioEvent, string>(this.EditComponentFile, ref this._refCount);
        this._eventAggregator.SubscribeToEvent<GoToErrorLocationEvent, ParserStackEntry>(this.GotoError, ref this._refCount);
        this._eventAggregator.SubscribeToEvent<DisplayTranslationErrorEvent, string>(this.DisplayTranslationError, ref this._refCount);
        this._eventAggregator.SubscribeToEvent<RemoveTemplatesEvent, IEnumerable<string>>(this.RemoveTemplates, ref this._refCount);
        this._eventAggregator.SubscribeToEvent<PublishTemplatesEvent, IEnumerable<string>>(this.PublishTemplates, ref this._refCount);
        this._eventAggregator.SubscribeToEvent<Events.RaiseErrorMessageBoxEvent, string>(this.RaiseErrorMessageBox, ref this._refCount);
        this._eventAggregator.SubscribeToEvent<Events.RaiseSourceControlCommandEvent, Events.SourceControlCommandArgs>(this.ExecuteFileSrcCtrlCommand, ref this._refCount);
        this._eventAggregator.SubscribeToEvent<CloseTutorialPaneEvent>(this.CloseTutorialPane, ref this._refCount);
        this._eventAggregator.SubscribeToEvent<ExtendSelectionEvent, IEnumerable<string>>(this.ExtendSelection, ref this._refCount);
    }

    /// <summary>
    /// Removes the same thirteen subscriptions made in SubscribeToEvents, passing the same method
    /// groups and the same _refCount.
    /// </summary>
    public override void UnSubscribeFromEvents()
    {
        this._eventAggregator.UnSubscribeFromEvent<EditTemplateEvent, string>(this.EditTemplate, ref this._refCount);
        this._eventAggregator.UnSubscribeFromEvent<CopyTemplateEvent, string>(this.CopyTemplate, ref this._refCount);
        this._eventAggregator.UnSubscribeFromEvent<RenameTemplateEvent, string>(this.RenameTemplate, ref this._refCount);
        this._eventAggregator.UnSubscribeFromEvent<EditTemplatePropertiesEvent, string>(this.EditTemplateProperties, ref this._refCount);
        this._eventAggregator.UnSubscribeFromEvent<ActivateComponentStudioEvent, string>(this.EditComponentFile, ref this._refCount);
        this._eventAggregator.UnSubscribeFromEvent<GoToErrorLocationEvent, ParserStackEntry>(this.GotoError, ref this._refCount);
        this._eventAggregator.UnSubscribeFromEvent<DisplayTranslationErrorEvent, string>(this.DisplayTranslationError, ref this._refCount);
        this._eventAggregator.UnSubscribeFromEvent<RemoveTemplatesEvent, IEnumerable<string>>(this.RemoveTemplates, ref this._refCount);
        this._eventAggregator.UnSubscribeFromEvent<PublishTemplatesEvent, IEnumerable<string>>(this.PublishTemplates, ref this._refCount);
        this._eventAggregator.UnSubscribeFromEvent<Events.RaiseErrorMessageBoxEvent, string>(this.RaiseErrorMessageBox, ref this._refCount);
        this._eventAggregator.UnSubscribeFromEvent<Events.RaiseSourceControlCommandEvent, Events.SourceControlCommandArgs>(this.ExecuteFileSrcCtrlCommand, ref this._refCount);
        this._eventAggregator.UnSubscribeFromEvent<CloseTutorialPaneEvent>(this.CloseTutorialPane, ref this._refCount);
        this._eventAggregator.UnSubscribeFromEvent<ExtendSelectionEvent, IEnumerable<string>>(this.ExtendSelection, ref this._refCount);
    }

    /// <summary>
    /// Swapping the model moves handlers from the old instance to the new one, hands the new
    /// instance to the child view models, disposes the old one, and re-raises every property and
    /// command that depends on it. Setting null is how the workspace is closed.
    /// </summary>
    public IWorkspaceModel Model
    {
        get { return this._model; }
        set
        {
            // Assigning the current instance again is a no-op. It neither disposes the model nor
            // raises notifications.
            if (value != this._model)
            {
                // Handlers are detached before the old model is disposed, so that events it raises
                // while disposing or afterwards no longer reach this view model.
                if (this._model != null)
                {
                    this._model.SourceRepositoryChanged -= this.Model_SourceRepositoryChanged;
                    this._model.WorkspacePropertiesChanged -= this.WorkspacePropertiesChanged;
                    this._model.WorkspaceProperties.UploadDestinations.CollectionChanged -= this.UploadDestinationsChanged;
                }

                // The child view models receive the new model before the old one is disposed, so
                // they stop using the old instance before its Dispose runs.
                IWorkspaceModel oldModel = this._model;
                this._model = value;

                this.TemplateListViewModel.Model = this._model;
                this.TemplateDetailsViewModel.Model = this._model;

                // This view model owns every model assigned to it. Replacing or clearing Model
                // disposes the previous instance, so nothing else should dispose a model it has
                // handed over.
                oldModel?.Dispose();

                if (this._model != null)
                {
                    this._model.SourceRepositoryChanged += this.Model_SourceRepositoryChanged;
                    this._model.WorkspacePropertiesChanged += this.WorkspacePropertiesChanged;
                    this._model.WorkspaceProperties.UploadDestinations.CollectionChanged += this.UploadDestinationsChanged;
                    // Re-selects the upload destination for the new workspace, using the one the
                    // model remembers if it still exists.
                    this.SetCurrentUploadDestination();
                }

                // Selects the first template row. This also runs when the model is cleared.
                this.TemplateListViewModel.ItemListView.MoveCurrentToFirst();

                this.RaisePropertyChanged(nameof(WindowTitle));
                this.RaisePropertyChanged(nameof(WorkspaceName));
                this.RaisePropertyChanged(nameof(WorkspaceFolderPath));
                this.RaisePropertyChanged(nameof(IsWorkspaceOpen));
                // The tutorial pane is shown only for the tutorial workspace. With no workspace
                // open, WorkspaceFolderPath is the empty string.
                this.IsTutorialPaneVisible = AuthorWorkspaceUtilities.IsTutorialWorkspace(this.WorkspaceFolderPath);
                this.TutorialModel.TutorialDestinationFolder = this.WorkspaceFolderPath;
                // The tutorial document is installed again if it is missing. The short-circuit
                // skips the file check whenever the pane is hidden, including when no workspace is
                // open.
                if(this.IsTutorialPaneVisible && !File.Exists(Path.Combine(this.WorkspaceFolderPath, EvmeDex.Platform.Views.TutorialCopier.TUTORIAL_DOCUMENT_SUB_DIR, "Sales Agreement.docx")))
                {
                    this.TutorialModel.InstallDocument("Sales Agreement.docx", true);
                }
                // None of these derived properties has a setter. This block is the only place
                // where bindings and command states learn of the new model after a swap.
                this.RaisePropertyChanged(nameof(HasSourceControlModulesLoadedAndIsOpen));
                this.RaisePropertyChanged(nameof(CanAddToSourceControl));
                this.RaisePropertyChanged(nameof(IsUnderSourceControl));
                this.RaisePropertyChanged(nameof(UploadDestinations));
                this.RaisePropertyChanged(nameof(HasUploadDestinations));
                this.CreateTemplateCommand.RaiseCanExecuteChanged();
                this.ImportTemplateCommand.RaiseCanExecuteChanged();
                this.ManageUploadDestinationsCommand.RaiseCanExecuteChanged();
                this.ForceDatabaseRefreshCommand.RaiseCanExecuteChanged();
                this.RaiseGlobalSrcCtrlCommandStatusChanged();
            }
        }
    }

    /// <summary>
    /// Keeps the model's remembered destination if a destination of that name still exists.
    /// Otherwise it falls back to the first destination, or to the empty string if there are none.
    /// For example, remembered "B" with destinations [A, C] gives "A". Because the setter writes
    /// back to the model, the fallback becomes the remembered choice.
    /// </summary>
    private void SetCurrentUploadDestination()
    {
        if (this._model != null)
        {
            string currentDestinationName = this._model.GetCurrentUploadDestination();
            if (this.UploadDestinations.Any(x => x.Name == currentDestinationName))
            {
                this.CurrentUploadDestination = currentDestinationName;
            }
            else
            {
                this.CurrentUploadDestination = this.UploadDestinations.FirstOrDefault()?.Name ?? string.Empty;
            }
        }
    }

    /// <summary>
    /// Prefixes the workspace name when one is open. A workspace named "Sales" gives "Sales - "
    /// followed by the main window name; with no workspace the title is the main window name alone.
    /// </summary>
    public string WindowTitle
    {
        get
        {
            var r = WorkspaceViewResources.MainWindowName;
            return !string.IsNullOrEmpty(this.WorkspaceName) ? $"{this.WorkspaceName} - {r}" : r;
        }
    }

    public TemplateListViewModel TemplateListViewModel { get; }
    public TemplateDetailsViewModel TemplateDetailsViewModel { get; }
    public TemplateDetailsListViewModel TemplateDetailsListViewModel { get; }
    public ITutorialViewModel TutorialViewModel { get; }
    public ITutorialCopier TutorialModel { get; }
    public DelegateCommand ShowLicenseInfoCommand { get; }
    public DelegateCommand ShowAboutCommand { get; }
    public DelegateCommand ShowOptionsCommand { get; }
    public DelegateCommand ShowLegacyOptionsCommand { get; }
    public DelegateCommand NewWorkspaceCommand { get; }
    public DelegateCommand OpenWorkspaceCommand { get; }
    public DelegateCommand<UploadDestination> ManageUploadDestinationsCommand { get; }
    public DelegateCommand<string> SelectUploadSiteCommand { get; }
    public DelegateCommand ForceDatabaseRefreshCommand { get; }

    /// <summary>
    /// Set true by the Model setter for the tutorial workspace, and by ViewTutorialPaneCommand. It
    /// is set false by HideTutorialPaneCommand and CloseTutorialPaneEvent.
    /// </summary>
    public bool IsTutorialPaneVisible
    {
        get { return this._isTutorialPaneVisible; }
        set
        {
            if (value != this._isTutorialPaneVisible)
            {
                this._isTutorialPaneVisible = value;
                this.RaisePropertyChanged(nameof(IsTutorialPaneVisible));
            }
        }
    }

    /// <summary>
    /// True while a source-control dialog spec is being raised. It is reset in finally blocks, so a
    /// failed command does not leave it set.
    /// </summary>
    public bool IsWaiting
    {
        get { return this._isWaiting; }
        set
        {
            if (value != this._isWaiting)
            {
                this._isWaiting = value;
                this.RaisePropertyChanged(nameof(IsWaiting));
            }
        }
    }

    /// <summary>
    /// True while an async template, import or workspace operation runs. Every setter of true in
    /// this class has a finally block that clears it.
    /// </summary>
    public bool IsBusy
    {
        get { return this._isBusy; }
        set
        {
            if (value != this._isBusy)
            {
                this._isBusy = value;
                this.RaisePropertyChanged(nameof(IsBusy));
            }
        }
    }

    /// <summary>
    /// The text shown with the busy state. Callers set it right after IsBusy.
    /// </summary>
    public string BusyMessage
    {
        get { return this._busyMessage; }
        set
        {
            if (value != this._busyMessage)
            {
                this._busyMessage = value;
                this.RaisePropertyChanged(nameof(BusyMessage));
            }
        }
    }

    /// <summary>
    /// When true, WaitingForMessage is shown as well. Only editor-launching operations (create,
    /// edit, go to error) set it true; all other operations reset it to false.
    /// </summary>
    public bool ShowWaitingForMessage
    {
        get { return this._showWaitingForMessage; }
        set
        {
            if (value != this._showWaitingForMessage)
            {
                this._showWaitingForMessage = value;
                this.RaisePropertyChanged(nameof(ShowWaitingForMessage));
            }
        }
    }

    public string WaitingForMessage
    {
        get { return this._waitingForMessage; }
        set
        {
            if (value != this._waitingForMessage)
            {
                this._waitingForMessage = value;
                this.RaisePropertyChanged(nameof(WaitingForMessage));
            }
        }
    }

    /// <summary>
    /// Answers IGetOpenDocumentsService for the new-template dialog, which receives this view model
    /// in CreateTemplate. PDF form templates get a single localized "current PDF" entry. Both Word
    /// template types ask the create-template service for the documents open in Word. Any other
    /// type yields an empty sequence.
    /// </summary>
    public async Task<IEnumerable<string>> GetOpenDocumentsAsync(FileType templateType)
    {
        switch (templateType)
        {
            case FileType.AutomatorPdfTemplate:
                return new List<string>() { s_viewsDeveloperResourceAccessor.GetLocalizedString(nameof(EvmeDex.Platform.Views.Developer.LocalResources.NewTemplateViewResources.CurrentPDF)) };

            case FileType.MSWordTemplate:
            case FileType.MSWordTemplateX:
                return await this.CreateTemplateService.GetOpenWordDocumentsAsync();
        }

        return Enumerable.Empty<string>();
    }

    /// <summary>
    /// Handler for SelectUploadSiteCommand. The command parameter is taken as the destination name,
    /// with no check that such a destination exists.
    /// </summary>
    private void SelectUploadSite(string siteName)
    {
        this.CurrentUploadDestination = siteName;
    }

    /// <summary>
    /// When the value changes, the setter stores it, persists it in the model and publishes
    /// ChangeUploadSiteEvent. PropertyChanged is raised even when the value is unchanged. The
    /// setter dereferences Model, so it needs an open workspace; SetCurrentUploadDestination calls
    /// it only when _model is not null.
    /// </summary>
    public string CurrentUploadDestination
    {
        get => this._currentUploadDestination;
        set
        {
            if (this._currentUploadDestination != value)
            {
                this._currentUploadDestination = value;
                this.Model.SetCurrentUploadDestination(value);
                this._eventAggregator.PublishEvent<ChangeUploadSiteEvent, string>(value);
            }

            this.RaisePropertyChanged(nameof(this.CurrentUploadDestination));
        }
    }

    /// <summary>
    /// Null when no workspace is open. HasUploadDestinations treats null the same as an empty
    /// collection.
    /// </summary>
    public ObservableCollection<UploadDestination> UploadDestinations => this._model?.WorkspaceProperties.UploadDestinations;
    public bool HasUploadDestinations => this.UploadDestinations != null && this.UploadDestinations.Count > 0;
    /// <summary>
    /// Read from the registry "Recent" section on every access, so a value written by
    /// ShowAuthorizationDialog is seen at once.
    /// </summary>
    public string LastToken => Util.GetHDRegString("Recent", "Upload Token", null);

    /// <summary>
    /// Asks the hub for a token for _lastDestination and stores it in the registry "Upload Token"
    /// value. A null or whitespace result, or having no destination, stores the empty string.
    /// PublishTemplates re-reads LastToken straight afterwards to decide whether to continue.
    /// </summary>
    public void ShowAuthorizationDialog()
    {
        var token = _lastDestination != null ? GetAdvanceAuthorizationTokenUsingImplicitFlow(_lastDestination) : string.Empty;
        Util.WriteHDRegString("Recent", "Upload Token", !string.IsNullOrWhiteSpace(token) ? token : string.Empty);
    }
    /// <summary>
    /// Workspace properties may have been replaced as a whole, so bindings to the destinations are
    /// refreshed and the selection is resynced. The model is then asked to raise
    /// SourceRepositoryChanged, which reaches Model_SourceRepositoryChanged here.
    /// </summary>
    private void WorkspacePropertiesChanged(object sender, EventArgs e)
    {
        this.RaisePropertyChanged(nameof(this.UploadDestinations));
        this.RaisePropertyChanged(nameof(this.HasUploadDestinations));
        this.SetCurrentUploadDestination();
        this.Model.RaiseSourceRepositoryChanged();
    }

    /// <summary>
    /// Any change to the destinations collection resyncs the selection. If the current destination
    /// is removed, the first remaining one is selected.
    /// </summary>
    private void UploadDestinationsChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        this.SetCurrentUploadDestination();
    }

    /// <summary>
    /// Opens the workspace properties file for editing and shows the destinations dialog on it.
    /// When confirmed and the file is writable, the changes are written; write errors are logged
    /// and shown. The file is disposed whether or not the dialog was confirmed, and a confirmed
    /// dialog triggers a reload of the model's properties, even when the write failed or the file
    /// was read-only.
    /// </summary>
    private async void ManageUploadDestinations(UploadDestination uploadDestination)
    {
        if (this.Model != null)
        {
            try
            {
                // A null result means there is nothing to edit, and no dialog is shown.
                var propertiesFile = await this.Model.EditWorkspacePropertiesAsync();
                if (propertiesFile != null)
                {
                    var context = new ManageUploadDestinationsRequestContext(WorkspaceViewResources.UploadDestinations, propertiesFile.Properties, propertiesFile.IsReadOnly)
                    {
                        UploadDestination = uploadDestination
                    };
                    // The callback is async, so its awaits are not covered by the outer try. The
                    // write step has its own try for that reason.
                    this._dialogService.ShowNotification("UploadDestinationsView", context, async r =>
                    {
                        if (context.Confirmed && !propertiesFile.IsReadOnly)
                        {
                            try
                            {
                                await propertiesFile.WriteChangesAsync();
                            }
                            catch (Exception wpfEx)
                            {
                                Logger.Log.Exception(wpfEx);
                                this.RaiseErrorMessageBox(wpfEx.Message);
                            }
                        }

                        propertiesFile.Dispose();   // Dispose of the original file reference and reload the properties

                        if (context.Confirmed)
                        {
                            await this.Model.RefreshWorkspacePropertiesAsync();
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Exception(ex);
                this.RaiseErrorMessageBox(ex.Message);
            }
        }
    }

    public DelegateCommand<RecentFileItem> OpenRecentWorkspaceCommand { get; }
    public DelegateCommand CloseWorkspaceCommand { get; }
    public DelegateCommand<CancelEventArgs> ClosingCommand { get; }
    public DelegateCommand CreateTemplateCommand { get; }
    public DelegateCommand CopyTemplateCommand { get; }
    public DelegateCommand RenameTemplateCommand { get; }
    public CloseWindowRequest CloseWindowRequest { get; }
    public DelegateCommand ImportTemplateCommand { get; }
    public DelegateCommand ViewTutorialPaneCommand { get; }
    public DelegateCommand HideTutorialPaneCommand { get; }
    public DelegateCommand ShowHelpCommand { get; }
    public DelegateCommand SuggestFeaturesCommand { get; private set; }
    public IEnumerable<SourceControlGlobalCommand> GlobalSrcCtrlCommands { get; private set; }
    public DelegateCommand<ISourceControlIdentity> AddToSourceControlCommand { get; }
    public DelegateCommand<ISourceControlIdentity> OpenFromSourceControlCommand { get; }

    public bool IsMenuOpen
    {
        get { return this._isMenuOpen; }
        set
        {
            if (value != this._isMenuOpen)
            {
                this._isMenuOpen = value;
                this.RaisePropertyChanged(nameof(IsMenuOpen));
            }
        }
    }

    public bool IsHelpMenuOpen
    {
        get { return this._isHelpMenuOpen; }
        set
        {
            if (value != this._isHelpMenuOpen)
            {
                this._isHelpMenuOpen = value;
                this.RaisePropertyChanged(nameof(IsHelpMenuOpen));
            }
        }
    }

    /// <summary>
    /// These computed properties read Model on each access. The Model setter raises PropertyChanged
    /// for the ones the view binds.
    /// </summary>
    public bool IsWorkspaceOpen => this.Model != null;
    public string WorkspaceFolderPath => !this.IsWorkspaceOpen ? string.Empty : this.Model.WorkspaceFolderPath;
    public string WorkspaceName => !this.IsWorkspaceOpen ? string.Empty : this.Model.WorkspaceName;
    public bool HasSourceControlModulesLoaded => SourceControlResolver.HasModulesLoaded;
    public bool HasSourceControlModulesLoadedAndIsOpen => this.IsWorkspaceOpen && this.HasSourceControlModulesLoaded;
    public IEnumerable<ISourceControlIdentity> SourceControlModules => SourceControlResolver.GetModuleIdentities();
    public ISourceControlIdentity SourceControlModule => this.Model?.SourceRepository?.Identity;
    public bool IsUnderSourceControl => this.Model?.SourceRepository != null;
    /// <summary>
    /// Adding to source control is offered only when modules are loaded, a workspace is open, and
    /// the workspace has no repository yet.
    /// </summary>
    public bool CanAddToSourceControl => this.HasSourceControlModulesLoadedAndIsOpen && !this.IsUnderSourceControl;
    public IEnumerable<RecentFileItem> RecentWorkspaces => this.OpenFileService?.RecentFiles;

    /// <summary>
    /// Reloads the template list and re-polls the global source-control commands when a repository
    /// exists. It then starts a database refresh in the background, which is not awaited.
    /// </summary>
    internal void RefreshWorkspace()
    {
        this.TemplateListViewModel.RefreshTemplateList();

        if (this.IsUnderSourceControl)
        {
            this.RaiseGlobalSrcCtrlCommandStatusChanged();
        }

        this.BackgroundDatabaseRefresh();
    }

    /// <summary>
    /// Runs without blocking the caller. Any failure, including having no model, is only logged and
    /// never shown to the user. The false argument distinguishes it from the user-confirmed forced
    /// refresh, which passes true.
    /// </summary>
    private async void BackgroundDatabaseRefresh()
    {
        try
        {
            await this.Model.RefreshDatabaseAsync(false);
        }
        catch (Exception ex)
        {
            Logger.Log.Exception(ex);
        }
    }

    private IAuthorCreateTemplateService CreateTemplateService { get; }
    private IEditTemplateService EditTemplateService { get; }
    private IOpenRecentFileService OpenFileService { get; }
    private string ApplicationName => WorkspaceViewModel.s_resourceAccessor.GetLocalizedString("ApplicationName");

    /// <summary>
    /// Raised when the workspace's repository is set or changes state. The add/under-control
    /// bindings, the module identity and the enabled state of the global commands are refreshed.
    /// </summary>
    private void Model_SourceRepositoryChanged(object sender, EventArgs e)
    {
        this.RaisePropertyChanged(nameof(CanAddToSourceControl));
        this.RaisePropertyChanged(nameof(IsUnderSourceControl));
        this.RaisePropertyChanged(nameof(SourceControlModule));
        this.RaiseGlobalSrcCtrlCommandStatusChanged();
    }

    private void ShowLicenseInfo()
    {
        this._licensing.ShowLicensingInfo();
    }

    /// <summary>
    /// Closes the Help menu, then shows the About dialog, titled from resources and built from the
    /// executing assembly with the application name and icon.
    /// </summary>
    private void ShowAbout()
    {
        this.IsHelpMenuOpen = false;
        var assembly = Assembly.GetExecutingAssembly();
        BitmapFrame bitmap = BitmapFrame.Create(new Uri("pack://application:,,,/Images/hd12_temp.ico", UriKind.RelativeOrAbsolute));
        var requestContext = new AboutDialogInteractionRequest(s_resourceAccessor.GetLocalizedString("AboutDialog_Title"), assembly) { DisplayName = ApplicationName, DisplayIcon = bitmap };
        this._dialogService.ShowNotification("AboutDialogView", requestContext, r => { });
    }

    /// <summary>
    /// Shows the options dialog. The confirmation result is read but not acted on; applied options
    /// reach this class only through OptionChanged.
    /// </summary>
    private void ShowOptions()
    {
        var context = new OptionsRequestContext(s_resourceAccessor.GetLocalizedString("EvmeDexOptions"));

        this._dialogService.ShowNotification("OptionsView", context, r =>
        {
            var accepted = context.Confirmed;
        });
    }

    /// <summary>
    /// Reads the internal OldOptions registry flag, defaulting to false. DelegateCommand evaluates
    /// it to enable the legacy options command.
    /// </summary>
    private bool CanShowLegacyOptions()
    {
        return Util.GetHDRegBool("Internal", "OldOptions", false);
    }

    public bool HasLegacyOptions => CanShowLegacyOptions();

    /// <summary>
    /// Loads the helper library first. If loading fails, the error is logged and no dialog is
    /// shown. IntPtr.Zero passes no owner window.
    /// </summary>
    private void ShowLegacyOptions()
    {
        string errorMessage;
        if (!UIHelper.Load(out errorMessage))
        {
            Logger.Log.Error(SubSystem.AuthorProcess, "Error loading UIHelper dll: {ErrorMessage}", errorMessage);
            return;
        }
        UIHelper.ShowOptionsDialog(IntPtr.Zero);
    }

    /// <summary>
    /// Shows the New Workspace dialog, prefilled with the last parent folder, an empty name and the
    /// available source-control modules. On confirmation it creates the folder, the properties file
    /// and the fixed subfolders, optionally adds source control, and then opens the new workspace.
    /// The parent folder is remembered only after the open succeeds.
    /// </summary>
    private void NewWorkspace()
    {
        this.IsMenuOpen = false;

        var requestContext = new NewWorkspaceRequestContext(WorkspaceViewModel.s_resourceAccessor.GetLocalizedString("NewWorkspaceWindowTitle"))
        {
            WorkspaceFolderLocation = this.NewWorkspaceInitialDirectory,
            WorkspaceFolderName = string.Empty,
            AvailableSourceControls = SourceControlResolver.GetModuleIdentities()
        };

        this._dialogService.ShowNotification("NewWorkspaceView", requestContext, async r =>
        {
            if (requestContext.Confirmed)
            {
                // The workspace folder is the chosen location plus the entered name. For example,
                // location "Work" and name "Demo" give "Work\Demo", and the properties file
                // becomes "Work\Demo\AuthorWorkspace.hdw".
                string workspaceFolderPath = Path.Combine(requestContext.WorkspaceFolderLocation, requestContext.WorkspaceFolderName);

                try
                {
                    // An existing folder is reused rather than rejected.
                    if (!Directory.Exists(workspaceFolderPath))
                    {
                        Directory.CreateDirectory(workspaceFolderPath);
                    }

                    // The busy state starts only after the folder exists. A failure creating the
                    // folder goes straight to the catch.
                    this.IsBusy = true;
                    this.BusyMessage = string.Format(WorkspaceViewModel.s_resourceAccessor.GetLocalizedString("CreatingNewWorkspaceMessage"), workspaceFolderPath);
                    this.ShowWaitingForMessage = false;
                    await WorkspacePropertiesFile.CreateWorkspacePropertiesFile(Path.Combine(workspaceFolderPath, "AuthorWorkspace.hdw"));

                    string evmeDexSubFolder = AuthorWorkspaceUtilities.GetEvmeDexSubFolder(workspaceFolderPath);   // Create the EvmeDex folder for the workspace hidden
                    if (!Directory.Exists(evmeDexSubFolder))
                    {
                        // The hidden attribute is applied only when the folder is newly created.
                        // An existing folder keeps its current attributes.
                        Directory.CreateDirectory(evmeDexSubFolder).Attributes |= FileAttributes.Hidden;
                    }

                    string generatedFilesPath = AuthorWorkspaceUtilities.GetGeneratedFilesPath(workspaceFolderPath);               // Create the generated files folder for the workspace
                    if (!Directory.Exists(generatedFilesPath))
                    {
                        Directory.CreateDirectory(generatedFilesPath);
                    }

                    string databasePath = AuthorWorkspaceUtilities.GetDatabasePath(workspaceFolderPath);                           // Create the database folder for the workspace
                    if (!Directory.Exists(databasePath))
                    {
                        Directory.CreateDirectory(databasePath);
                    }

                    string removedTemplatesPath = AuthorWorkspaceUtilities.GetRemovedTemplatesPath(workspaceFolderPath);          // Create the removed templates folder for the workspace
                    if (!Directory.Exists(removedTemplatesPath))
                    {
                        Directory.CreateDirectory(removedTemplatesPath);
                    }

                    // Create the local template packages folder
                    var localTemplatePackagesPath = AuthorWorkspaceUtilities.GetLocalTemplatePackagesPath(workspaceFolderPath);
                    if (!Directory.Exists(localTemplatePackagesPath))
                    {
                        Directory.CreateDirectory(localTemplatePackagesPath);
                    }
                    // Source control is added before the workspace is opened. The returned
                    // repository is not kept here.
                    if (requestContext.AddToSourceControl && requestContext.SelectedSourceControl != null)
                    {
                        this.AddToSourceControl(requestContext.SelectedSourceControl, workspaceFolderPath);
                    }

                    // All done, let's load this thing!
                    CommandSwitchParser parser = new CommandSwitchParser(CommandSwitchParserType.AuthorSwitchParser, Path.Combine(workspaceFolderPath, "AuthorWorkspace.hdw"));
                    // The second argument tells the open service whether a workspace is already
                    // open in this window.
                    await this.OpenFileService.OpenFileAsync(parser, this.Model != null);
                    // Remembered only after a successful open, so a failed creation leaves the
                    // previous location as the default.
                    this.NewWorkspaceInitialDirectory = requestContext.WorkspaceFolderLocation;
                }
                catch (Exception ex)
                {
                    // Busy is cleared before the error box is raised, so the busy state is gone
                    // while the error is shown. The finally block clears it again on every path.
                    this.IsBusy = false;
                    Logger.Log.Exception(ex);
                    this.RaiseErrorMessageBox(string.Format(WorkspaceViewModel.s_resourceAccessor.GetLocalizedString("CreateWorkspaceError"), workspaceFolderPath, ex.Message));
                }
                finally
                {
                    this.IsBusy = false;
                }
            }
        });
    }

    /// <summary>
    /// Shows a folder picker that starts in the last parent folder. The validator returns null for
    /// a valid workspace folder, and otherwise a message describing why it is invalid. DialogResult
    /// is read as soon as Raise returns.
    /// </summary>
    private async void OpenWorkspace()
    {
        this.IsMenuOpen = false;

        var title = WorkspaceViewModel.s_resourceAccessor.GetLocalizedString("OpenWorkspaceTitle");
        var context = new OpenFileDialogRequestContext(title)
        {
            IsFolderSelect = true,
            InitialDirectory = this.OpenWorkspaceInitialDirectory,
            FolderValidator = (folderPath) =>
            {
                string validationMessage;
                return AuthorWorkspaceUtilities.IsWorkspaceFolderPathValid(folderPath, out validationMessage) ? null : validationMessage;
            },
        };

        this.OpenFileDialogRequest.Raise(context);

        if (context.DialogResult)
        {
            // Errors are handled inside OpenWorkspaceAsync, so the remembered folder below is
            // updated even when the open fails.
            await this.OpenWorkspaceAsync(context.FileName);

            // Don't set the location to the actual workspace folder selected but rather one up.
            this.OpenWorkspaceInitialDirectory = Path.GetDirectoryName(context.FileName);
        }
    }

    /// <summary>
    /// Opens the workspace in the given folder through the open-file service. A failure is logged
    /// and shown with the folder path.
    /// </summary>
    private async Task OpenWorkspaceAsync(string workspaceFolderPath)
    {
        // If we're asking to open the workspace that is currently open, simply ignore it.  This allows us
        // an easy way to do a no-op refresh of the workspace.
        if (this.Model == null || !this.WorkspaceFolderPath.Equals(workspaceFolderPath, StringComparison.OrdinalIgnoreCase))
        {
            try
            {
                // New, Open and Recent all build the same parser on the folder's
                // AuthorWorkspace.hdw, so a workspace is opened by that file's path.
                CommandSwitchParser parser = new CommandSwitchParser(CommandSwitchParserType.AuthorSwitchParser, Path.Combine(workspaceFolderPath, "AuthorWorkspace.hdw"));
                await this.OpenFileService.OpenFileAsync(parser, this.Model != null);
            }
            catch (Exception ex)
            {
                Logger.Log.Exception(ex);
                this.RaiseErrorMessageBox(string.Format(WorkspaceViewModel.s_resourceAccessor.GetLocalizedString("OpenWorkspaceError"), workspaceFolderPath, ex.Message));
            }
        }
    }

    /// <summary>
    /// The recent item's FullFilePath is passed on as the workspace folder path.
    /// </summary>
    private async void OpenRecentWorkspace(RecentFileItem recentWorkspace)
    {
        this.IsMenuOpen = false;
        await this.OpenWorkspaceAsync(recentWorkspace.FullFilePath);
    }

    /// <summary>
    /// Closes the File menu and asks the view to close the window. Nothing is released here.
    /// </summary>
    private void CloseWorkspace()
    {
        this.IsMenuOpen = false;
        this.CloseWindowRequest.Raise();
    }

    private bool IsComponentStudioWindowOpen(string componentFilePath) =>
        _componentStudioViewMonitor.IsComponentStudioWindowOpen(componentFilePath);

    /// <summary>
    /// Cancels the close while a busy or waiting operation runs. Otherwise it closes every
    /// Component Studio window editing a file directly in this workspace folder. If any of them is
    /// still open afterwards, the close is cancelled and the model is kept. Only when all pass is
    /// Model cleared, which disposes the workspace.
    /// </summary>
    private void Closing(CancelEventArgs args)
    {
        if (this.IsWaiting || this.IsBusy)
        {
            args.Cancel = true;
            return;
        }

        var workspaceFolderPath = this.Model?.WorkspaceFolderPath;
        if (!string.IsNullOrEmpty(workspaceFolderPath))
        {
            // Keyed by component file path, so if two windows edit the same file, only the one
            // found last is recorded.
            var componentViews = new Dictionary<string, ComponentStudioView>();
            string cmpFilePath;

            foreach (var item in Application.Current.Windows)
            {
                if (item is ComponentStudioView view && view.DataContext is WorkspaceComponentStudioViewModel viewModel)
                {
                    cmpFilePath = viewModel.ComponentFilePath;
                    // Only files whose directory equals the workspace folder, compared
                    // case-insensitively, are matched. Files in subfolders are not.
                    if (!string.IsNullOrEmpty(cmpFilePath) && string.Equals(workspaceFolderPath, Path.GetDirectoryName(cmpFilePath), StringComparison.OrdinalIgnoreCase))
                    {
                        componentViews[cmpFilePath] = view;
                    }
                }
            }
            // Windows are closed one at a time. If a later one stays open, the earlier ones remain
            // closed even though the window close is cancelled.
            foreach (var item in componentViews)
            {
                item.Value.Close();
                if (IsComponentStudioWindowOpen(item.Key))
                {
                    args.Cancel = true;
                    return;
                }
            }
        }
        this.Model = null;
    }

    /// <summary>
    /// Closes the Help menu before opening the main Author help topic.
    /// </summary>
    private void ShowHelp()
    {
        this.IsHelpMenuOpen = false;
        HelpFileHelper.ShowHelp(HDHelp.Author_Main);
    }

    /// <summary>
    /// Closes the Help menu before starting the feature-suggestion action.
    /// </summary>
    private void SuggestFeatures()
    {
        this.IsHelpMenuOpen = false;
        HelpFileHelper.SuggestFeatures();
    }

    /// <summary>
    /// Asks for confirmation, then runs a forced database refresh under the busy state. Failures
    /// are logged and shown with the error text.
    /// </summary>
    private void ForceDatabaseRefresh()
    {
        if (this.Model == null)
        {
            return;
        }

        var requestContext = new ConfirmationInteractionRequest(s_resourceAccessor.GetLocalizedString("ForceDatabaseRefreshConfirmation_Title"), s_resourceAccessor.GetLocalizedString("ForceDatabaseRefreshConfirmation_Message"));

        this._dialogService.ShowNotification("ConfirmationView", requestContext, async r =>
        {
            if (!requestContext.Confirmed)
            {
                return;
            }

            this.IsBusy = true;
            // The message includes the workspace folder, read from Model when the confirmation
            // callback runs.
            this.BusyMessage = string.Format(s_resourceAccessor.GetLocalizedString("ForceDatabaseRefreshConfirmation_BusyMessage"), this.Model.WorkspaceFolderPath);
            this.ShowWaitingForMessage = false;

            try
            {
                await this.Model.RefreshDatabaseAsync(true);
            }
            catch (Exception ex)
            {
                Logger.Log.Exception(ex);
                this.RaiseErrorMessageBox(string.Format(s_resourceAccessor.GetLocalizedString("ForceDatabaseRefresh_Error"), ex.Message));
            }
            finally
            {
                this.IsBusy = false;
            }
        });
    }

    /// <summary>
    /// Re-queried only when the Model setter calls RaiseCanExecuteChanged.
    /// </summary>
    private bool CanForceDatabaseRefresh()
    {
        return this.Model != null;
    }

    /// <summary>
    /// Shows the new-template dialog, which is given the content repository, fresh template
    /// properties and this view model as the open-documents source. On confirmation it checks the
    /// path length, ensures the Word add-in, blocks background translation, creates the file for
    /// the template type, adds the list row and opens the editor. Translation is unblocked again in
    /// finally.
    /// </summary>
    private void CreateTemplate()
    {
        if (this.Model == null)
        {
            return;
        }

        // The properties start for an unknown file type. The actual type is taken later from the
        // extension of the chosen file name.
        var templateProps = new TemplateProperties();
        templateProps.SetInitialTemplateProps(FileType.UnknownFileType);
        var context = new WorkspaceNewTemplateRequestContext(WorkspaceViewModel.s_resourceAccessor.GetLocalizedString("NewTemplateWindowTitle"), this.Model.ContentRepository, templateProps, this) { WorkspaceFolderPath = this.WorkspaceFolderPath };

        this._dialogService.ShowNotification("WorkspaceNewTemplateView", context, async r =>
        {
            if (context.Confirmed)
            {
                // Records whether the block call succeeded, so the finally block unblocks only
                // what was actually blocked.
                bool backgroundTranslationBlocked = false;

                try
                {
                    string pathLengthError;
                    // The length is checked on the full path inside the workspace. A failure is
                    // thrown into the general catch and shown with the NewTemplateError format.
                    if (!AuthorWorkspaceUtilities.IsTemplateFilePathLengthValid(Path.Combine(this.WorkspaceFolderPath, context.TemplateFileName), out pathLengthError))
                    {
                        throw new InvalidOperationException(pathLengthError);
                    }

                    // Let's make sure the add-in is in play before we try to create a new .docx.
                    if (this.TryEnableAddIn())
                    {
                        try
                        {
                            this.IsBusy = true;
                            this.BusyMessage = string.Format(WorkspaceViewModel.s_resourceAccessor.GetLocalizedString("CreatingTemplateBusyMessage"), context.TemplateFileName);
                            this.ShowWaitingForMessage = true;
                            this.WaitingForMessage = this.GetWaitingForMessage(context.TemplateFileName);

                            await this.CreateTemplateService.BlockBackgroundTranslationAsync(this.Model.WorkspaceFolderPath, context.TemplateFileName);
                            backgroundTranslationBlocked = true;

                            // If there's no PointedToCmp field on the TemplateProperties, set one that matches the template file name.
                            // It might be easier to do this in the ViewModel, but there's no clean way to access the TemplateProperties
                            // without exposing it as a public tunnel property from WorkspaceNewTemplateRequestContext.
                            if (string.IsNullOrWhiteSpace(context.TemplateProperties.PointedToCmp))
                            {
                                // For example, "Contract.docx" gives the PointedToCmp value
                                // "Contract".
                                context.TemplateProperties.PointedToCmp = Path.GetFileNameWithoutExtension(context.TemplateFileName);
                            }

                            // A source file is passed only when the dialog chose to build from an
                            // existing file. Intake templates ignore it.
                            string sourceFileName = context.UseExistingFile ? context.ExistingFileName : null;
                            // Only these four types can be created. Anything else, including the
                            // older Word template type, is rejected with the type named in the
                            // error.
                            switch (Util.GetTemplateType(context.TemplateFileName))
                            {
                                case FileType.MSWordTemplateX:
                                    await this.CreateTemplateService.CreateWordTemplateAsync(this.Model.WorkspaceFolderPath, context.TemplateFileName, context.TemplateProperties, sourceFileName);
                                    break;

                                case FileType.AutomatorPdfTemplate:
                                    await this.CreateTemplateService.CreateFormTemplateAsync(this.Model.WorkspaceFolderPath, context.TemplateFileName, context.TemplateProperties, sourceFileName);
                                    break;

                                case FileType.PlainTextTemplate:
                                    await this.CreateTemplateService.CreatePlainTextTemplateAsync(this.Model.WorkspaceFolderPath, context.TemplateFileName, context.TemplateProperties, sourceFileName);
                                    break;

                                case FileType.IntakeTemplate:
                                    await this.CreateTemplateService.CreateIntakeTemplateAsync(this.Model.WorkspaceFolderPath, context.TemplateFileName, context.TemplateProperties);
                                    break;

                                default:
                                    throw new InvalidOperationException("Cannot create a template of type '" + Util.GetTemplateType(context.TemplateFileName) + "'");
                            }

                            // The row is added before the editor opens. If opening the editor
                            // fails, the template stays in the list while the error is shown.
                            this.TemplateListViewModel.AddTemplate(context.TemplateFileName, context.TemplateProperties.TemplateTitle, context.TemplateProperties.TemplateDescription, SCFileStatus.None);
                            await this.EditTemplateInnerAsync(context.TemplateFileName);
                        }
                        finally
                        {
                            this.IsBusy = false;
                        }
                    }
                }
                catch (IpcProcessTerminatedException)
                {
                    // Hide IPC exception due to closing behaviors.
                    // The exception almost always means the user closed the window while we were accessing it.
                }
                catch (Exception exception)
                {
                    Logger.Log.Exception(exception);
                    this.RaiseErrorMessageBox(string.Format(WorkspaceViewModel.s_resourceAccessor.GetLocalizedString("NewTemplateError"), exception.Message));
                }
                finally
                {
                    if (backgroundTranslationBlocked)
                    {
                        await this.CreateTemplateService.AllowBackgroundTranslationAsync(this.Model.WorkspaceFolderPath, context.TemplateFileName);
                    }
                }
            }
        });
    }

    /// <summary>
    /// Handler for EditTemplateEvent. The async void wrapper lets the aggregator call the awaitable
    /// EditTemplateAsync.
    /// </summary>
    private async void EditTemplate(string templatefilename)
    {
        await EditTemplateAsync(templatefilename);
    }

    /// <summary>
    /// Ensures the Word add-in, shows the busy and waiting messages for the template's editor, and
    /// opens the template. IPC termination is ignored; any other error is logged and shown with the
    /// file name.
    /// </summary>
    private async Task EditTemplateAsync(string templateFileName)
    {
        try
        {
            // Let's make sure the add-in is in play before we try to edit a .docx.
            if (this.TryEnableAddIn())
            {
                try
                {
                    this.IsBusy = true;
                    this.BusyMessage = string.Format(WorkspaceViewModel.s_resourceAccessor.GetLocalizedString("EditingTemplateBusyMessage"), templateFileName);
                    this.ShowWaitingForMessage = true;
                    this.WaitingForMessage = this.GetWaitingForMessage(templateFileName);

                    await this.EditTemplateInnerAsync(templateFileName);
                }
                finally
                {
                    this.IsBusy = false;
                }
            }
        }
        catch (IpcProcessTerminatedException)
        {
            // Hide IPC exception related to closing behaviors.
        }
        catch (Exception ex)
        {
            Logger.Log.Exception(ex);
            this.RaiseErrorMessageBox(string.Format(WorkspaceViewModel.s_resourceAccessor.GetLocalizedString("EditTemplateError"), templateFileName, ex.Message));
        }
    }

    /// <summary>
    /// Only the file-name part of the argument is used, so the template is always resolved inside
    /// the workspace folder. After the editor call returns, the model raises
    /// SourceRepositoryChanged so source-control state is refreshed.
    /// </summary>
    private async Task EditTemplateInnerAsync(string templateFileName)
    {
        string templateFilePath = Path.Combine(this.Model.WorkspaceFolderPath, Path.GetFileName(templateFileName));
        templateFilePath = Util.EnforceActualFileName(templateFilePath);
        await this.EditTemplateService.EditTemplateAsync(templateFilePath);
        this.Model.RaiseSourceRepositoryChanged();
    }

    /// <summary>
    /// Refuses if the template is locked, or if its config cannot be read or names an invalid
    /// component file. The copy dialog then collects the new name. New files are created in this
    /// order: the component file if requested, then the config, then the template. A failure at any
    /// step deletes the files this copy had created so far.
    /// </summary>
    private void CopyTemplate(string templateFileName)
    {
        if (this.Model == null)
        {
            return;
        }

        string dialogTitle = WorkspaceViewModel.s_resourceAccessor.GetLocalizedString("CopyTemplateWindowTitle");
        string templateFilePath = Path.Combine(this.Model.WorkspaceFolderPath, templateFileName);
        // The config sits next to the template under the template's full name plus ".config". For
        // example, "Lease.docx" has "Lease.docx.config".
        var configFilePath = templateFilePath + ".config";
        string cmpFilePath = null;

        if (Util.IsTemplateLocked(templateFilePath))
        {
            this.ShowError(string.Format(s_resourceAccessor.GetLocalizedString("TemplateIsLocked"), templateFileName), dialogTitle);
            return;
        }

        TemplateProperties templateProperties;
        try
        {
            templateProperties = TemplatePropertiesXmlSerializer.DeserializeTemplateProperties(configFilePath);
        }
        catch (Exception e)
        {
            this.ShowError(string.Format(s_resourceAccessor.GetLocalizedString("ReadFileFailed"), Path.GetFileName(configFilePath), e.Message), dialogTitle);
            return;
        }

        if (!Util.IsValidPointedToCmp(templateProperties.PointedToCmp, out string pointedToCmpFileName, out string cmpValidationError))
        {
            this.ShowError(string.Format(s_resourceAccessor.GetLocalizedString("ConfigInvalidPointedToCmp"), Path.GetFileName(configFilePath), templateProperties.PointedToCmp, cmpValidationError), dialogTitle);
            return;
        }

        // The component path is built from the validated file name returned by
        // IsValidPointedToCmp, not from the raw PointedToCmp text.
        cmpFilePath = Path.Combine(this.Model.WorkspaceFolderPath, pointedToCmpFileName);

        var context = new CopyTemplateRequestContext(dialogTitle, templateProperties)
        {
            WorkspaceFolderPath = this.WorkspaceFolderPath,
            TemplateFileName = templateFileName,
            CopyComponentFileIsVisible = true,
            CopyComponentFile = true
        };

        this._dialogService.ShowNotification("CopyTemplateView", context, r =>
        {
            if (context.Confirmed)
            {
                string newTemplateFilePath = Path.Combine(this.WorkspaceFolderPath, context.TemplateFileName);
                string newConfigFilePath = newTemplateFilePath + ".config";
                string newCmpFilePath = null;

                // Unset the template ID to ensure the copy will have a new TemplateID
                templateProperties.GenerateNewTemplateId();

                if (context.CopyComponentFile)
                {
                    // The copied component takes the new template's base name. For example,
                    // "Copy.docx" gives "Copy.cmp", and PointedToCmp becomes "Copy".
                    newCmpFilePath = Path.ChangeExtension(newTemplateFilePath, ".cmp");
                    templateProperties.PointedToCmp = Path.GetFileNameWithoutExtension(newCmpFilePath);

                    // Copy component file
                    if (!this.TryCopyFile(cmpFilePath, newCmpFilePath, dialogTitle))
                    {
                        return;
                    }
                }

                // Write the new TemplateProperties to disk
                try
                {
                    // If writing the config fails, both the config and the component copied just
                    // before are deleted.
                    TemplatePropertiesXmlSerializer.SerializeTemplateProperties(newConfigFilePath, templateProperties);
                }
                catch (Exception e)
                {
                    this.ShowError(string.Format(s_resourceAccessor.GetLocalizedString("WriteFileFailed"), Path.GetFileName(newConfigFilePath), e.Message), dialogTitle);
                    Util.TryDeleteFile(newConfigFilePath);
                    if (!string.IsNullOrEmpty(newCmpFilePath))
                    {
                        Util.TryDeleteFile(newCmpFilePath);
                    }
                    return;
                }

                // Copy the new template file
                if (!this.TryCopyFile(templateFilePath, newTemplateFilePath, dialogTitle))
                {
                    Util.TryDeleteFile(newTemplateFilePath);
                    Util.TryDeleteFile(newConfigFilePath);
                    if (!string.IsNullOrEmpty(newCmpFilePath))
                    {
                        Util.TryDeleteFile(newCmpFilePath);
                    }
                    return;
                }

                this.TemplateListViewModel.AddTemplate(context.TemplateFileName, context.TemplateProperties.TemplateTitle, context.TemplateProperties.TemplateDescription, SCFileStatus.None);
            }
        });
    }

    /// <summary>
    /// Refuses if this template is locked, if any template in the workspace is open, or if any
    /// Component Studio window is editing a file in the workspace folder. It then reads and
    /// validates the config and shows the rename dialog with reference updating on. The actual file
    /// work happens in RenameTemplateInternal.
    /// </summary>
    private void RenameTemplate(string templateFileName)
    {
        if (this.Model == null || string.IsNullOrEmpty(templateFileName))
        {
            return;
        }

        TemplateProperties templateProperties;
        string dialogTitle = WorkspaceViewModel.s_resourceAccessor.GetLocalizedString("RenameTemplateWindowTitle");
        string workspaceFolderPath = this.WorkspaceFolderPath;
        string templateFilePath = Path.Combine(workspaceFolderPath, templateFileName);
        string configFilePath = templateFilePath + ".config";
        string cmpFileName = null;
        string cmpFilePath = null;

        if (Util.IsTemplateLocked(templateFilePath))
        {
            this.ShowError(string.Format(s_resourceAccessor.GetLocalizedString("TemplateIsLockedCannotRename"), templateFileName), dialogTitle);
            return;
        }
        if (HasOpenedTemplate(workspaceFolderPath, out string openedTemplateFileName))
        {
            this.ShowError(string.Format(s_resourceAccessor.GetLocalizedString("TemplateIsLockedCannotRenameOther"), openedTemplateFileName), dialogTitle);
            return;
        }
        if (HasOpenedComponentFile(workspaceFolderPath, out string componentFileName))
        {
            this.ShowError(string.Format(s_resourceAccessor.GetLocalizedString("ComponentFileIsOpened"), componentFileName), dialogTitle);
            return;
        }

        try
        {
            templateProperties = TemplatePropertiesXmlSerializer.DeserializeTemplateProperties(configFilePath);
        }
        catch (Exception e)
        {
            this.ShowError(string.Format(s_resourceAccessor.GetLocalizedString("ReadFileFailed"), Path.GetFileName(configFilePath), e.Message), dialogTitle);
            return;
        }

        if (!Util.IsValidPointedToCmp(templateProperties.PointedToCmp, out cmpFileName, out string cmpValidationError))
        {
            this.ShowError(string.Format(s_resourceAccessor.GetLocalizedString("ConfigInvalidPointedToCmp"), Path.GetFileName(configFilePath), templateProperties.PointedToCmp, cmpValidationError), dialogTitle);
            return;
        }

        cmpFilePath = Path.Combine(workspaceFolderPath, cmpFileName);

        var context = new CopyTemplateRequestContext(dialogTitle, templateProperties)
        {
            WorkspaceFolderPath = workspaceFolderPath,
            TemplateFileName = templateFileName,
            RenameComponentFileIsVisible = true,
            RenameComponentFile = String.Equals(Path.GetFileNameWithoutExtension(templateFilePath), Path.GetFileNameWithoutExtension(cmpFilePath), StringComparison.OrdinalIgnoreCase),
            UpdateReferencesIsVisible = true,
            UpdateReferences = true
        };

        this._dialogService.ShowNotification("CopyTemplateView", context, r =>
        {
            if (context.Confirmed)
            {
                // The dialog choices are copied out before the call. RenameTemplateInternal is
                // async void, so the callback returns at its first await.
                bool renameCmp = context.RenameComponentFile;
                bool updateRefs = context.UpdateReferences;
                var newTemplateFileName = context.TemplateFileName;
                this.RenameTemplateInternal(dialogTitle, workspaceFolderPath, templateFileName, newTemplateFileName, cmpFileName, renameCmp, updateRefs, templateProperties);
            }
        });
    }

    /// <summary>
    /// Runs the rename under a progress dialog. It updates references first, then renames the
    /// component, writes the new config, and renames the template last. Each failure after the
    /// reference step moves back the files already moved and deletes the new config, then reports
    /// the error message through progress.
    /// </summary>
    private async void RenameTemplateInternal(string dlgTitle, string workspaceFolderPath, string templateFileName, string newTemplateFileName, string cmpFileName, bool renameCmp, bool updateRefs, TemplateProperties templateProperties)
    {
        string templateFilePath = Path.Combine(workspaceFolderPath, templateFileName);
        string configFilePath = templateFilePath + ".config";
        string cmpFilePath = Path.Combine(workspaceFolderPath, cmpFileName);
        string newTemplateFilePath = Path.Combine(workspaceFolderPath, newTemplateFileName);
        string newConfigFilePath = newTemplateFilePath + ".config";
        // The component is renamed to the new template's base name. For example, "New.docx" gives
        // "New.cmp".
        string newCmpFilePath = renameCmp ? Path.ChangeExtension(newTemplateFilePath, ".cmp") : null;
        string tempConfigFilePath = null;
        // True for a case-only rename such as "lease.docx" to "Lease.docx". There the new config
        // path names the same file as the old one, so the old config is first moved aside to a
        // temporary name.
        bool equalsIgnoreCase = string.Equals(templateFileName, newTemplateFileName, StringComparison.OrdinalIgnoreCase);
        string renameSuccessMsg = s_resourceAccessor.GetLocalizedString("RenameTemplateComplete");
        string renameErrorMsg = s_resourceAccessor.GetLocalizedString("RenameTemplateError");

        var renameProgressContext = new RenameComponentsProgressRequestContext(
            new RenameComponentsProgressReporter(), s_resourceAccessor.GetLocalizedString("TemplateRenameProgress"))
        {
            TotalCount = renameCmp ? 3 : 2
        };

        var progress = new RenameFileProgress(renameProgressContext.Reporter);
        // The progress dialog is shown, and the reporter then receives updates as the steps below
        // run.
        this._dialogService.Show("RenameComponentsProgressView", renameProgressContext, r => { });

        // Update references
        progress.Start("");
        // References are updated before any file is moved. If the update fails, no file has been
        // renamed and the method stops.
        if (updateRefs)
        {
            List<Tuple<string, string>> map = new List<Tuple<string, string>>();
            map.Add(Tuple.Create(templateFilePath, newTemplateFilePath));
            if (renameCmp)
            {
                map.Add(Tuple.Create(cmpFilePath, newCmpFilePath));
            }
            FileReferenceUpdater fileUpdater = new FileReferenceUpdater();
            if (!await fileUpdater.UpdateAsync(workspaceFolderPath, map, configFilePath, templateProperties, progress, CancellationToken.None))
            {
                progress.Finished(renameErrorMsg);
                return;
            }
        }
        if (renameCmp)
        {
            // PointedToCmp is changed in memory before the move, so the config written below names
            // the new component.
            templateProperties.PointedToCmp = Path.GetFileNameWithoutExtension(newCmpFilePath);
            if (!this.TryRenameFile(cmpFilePath, newCmpFilePath, progress))
            {
                progress.Finished(renameErrorMsg);
                return;
            }
        }
        try
        {
            if (equalsIgnoreCase)
            {
                // For example, "Lease.docx.config" becomes "Lease.docx.tmp".
                tempConfigFilePath = Path.ChangeExtension(configFilePath, ".tmp");
                if (!this.TryRenameFile(configFilePath, tempConfigFilePath, progress))
                {
                    // Fix up cmp filename
                    if (!string.IsNullOrEmpty(newCmpFilePath))
                    {
                        this.TryRenameFile(newCmpFilePath, cmpFilePath, progress);
                    }
                    progress.Finished(renameErrorMsg);
                    return;
                }
                // Pause to give file system (anti-virus software?) time to get out the way.
                await Task.Delay(1000);
            }
            // In a normal rename the old config still exists at this point. It is deleted only
            // after the template rename succeeds.
            TemplatePropertiesXmlSerializer.SerializeTemplateProperties(newConfigFilePath, templateProperties);
        }
        catch (Exception e)
        {
            string msg = string.Format(s_resourceAccessor.GetLocalizedString("WriteFileFailed"), Path.GetFileName(newConfigFilePath), e.Message);
            progress.FileError(newConfigFilePath, msg);
            // Undo runs in reverse: the new config is deleted, the old config is restored from its
            // temporary name, and then the component is moved back.
            Util.TryDeleteFile(newConfigFilePath);
            if (tempConfigFilePath != null)
            {
                this.TryRenameFile(tempConfigFilePath, configFilePath, progress);
            }
            if (!string.IsNullOrEmpty(newCmpFilePath))
            {
                this.TryRenameFile(newCmpFilePath, cmpFilePath, progress);
            }
            progress.Finished(renameErrorMsg);
            return;
        }
        // The template is renamed last, so a failure here has everything else to roll back.
        if (!this.TryRenameFile(templateFilePath, newTemplateFilePath, progress))
        {
            Util.TryDeleteFile(newConfigFilePath);
            if (tempConfigFilePath != null)
            {
                this.TryRenameFile(tempConfigFilePath, configFilePath, progress);
            }
            if (!string.IsNullOrEmpty(newCmpFilePath))
            {
                this.TryRenameFile(newCmpFilePath, cmpFilePath, progress);
            }
            progress.Finished(renameErrorMsg);
            return;
        }
        // In a case-only rename the new config occupies the old config's path, so it must not be
        // deleted.
        if (!equalsIgnoreCase)
        {
            Util.TryDeleteFile(configFilePath);
        }
        if (tempConfigFilePath != null)
        {
            Util.TryDeleteFile(tempConfigFilePath);
        }
        // Completion is reported per file only after every step has succeeded.
        var msgFmt = s_resourceAccessor.GetLocalizedString("FileRenamed");
        progress.FileDone(templateFilePath, string.Format(msgFmt, Path.GetFileName(newTemplateFilePath)));
        progress.FileDone(configFilePath, string.Format(msgFmt, Path.GetFileName(newConfigFilePath)));
        if (renameCmp)
        {
            progress.FileDone(cmpFilePath, string.Format(msgFmt, Path.GetFileName(newCmpFilePath)));
        }
        // For a case-only rename, the row under the old spelling is removed before the row under
        // the new spelling is added.
        if (equalsIgnoreCase)
        {
            this.TemplateListViewModel.RemoveTemplate(templateFileName);
        }
        this.TemplateListViewModel.AddTemplate(newTemplateFileName, templateProperties.TemplateTitle, templateProperties.TemplateDescription, SCFileStatus.None);
        progress.Finished(renameSuccessMsg);
    }

    /// <summary>
    /// Shows a blocking message box directly, unlike RaiseErrorMessageBox, which goes through the
    /// interaction request. The title defaults to "Error".
    /// </summary>
    private void ShowError(string message, string title = null)
    {
        MessageBox.Show(message, title ?? "Error", MessageBoxButton.OK, MessageBoxImage.Error);
    }

    /// <summary>
    /// File.Copy is called without overwrite, so an existing target makes the copy fail. Errors are
    /// shown in a message box with both file names.
    /// </summary>
    private bool TryCopyFile(string fromFilePath, string toFilePath, string title = null)
    {
        try
        {
            File.Copy(fromFilePath, toFilePath);
            return true;
        }
        catch (Exception exception)
        {
            this.ShowError(string.Format(s_resourceAccessor.GetLocalizedString("CopyFileFailed"), Path.GetFileName(fromFilePath), Path.GetFileName(toFilePath), exception.Message), title);
            return false;
        }
    }

    /// <summary>
    /// Moves the file. A failure is reported to progress when one is given, and otherwise only the
    /// false result remains.
    /// </summary>
    private bool TryRenameFile(string fromFilePath, string toFilePath, IFileProgress progress = null)
    {
        try
        {
            File.Move(fromFilePath, toFilePath);
            return true;
        }
        catch (Exception exception)
        {
            var msg = string.Format(s_resourceAccessor.GetLocalizedString("RenameFileFailed"), Path.GetFileName(fromFilePath), Path.GetFileName(toFilePath), exception.Message);
            if (progress != null)
            {
                progress.FileError(fromFilePath, msg);
            }
            return false;
        }
    }

    /// <summary>
    /// Scans the top level of the workspace for ".lock" files and strips that extension to get the
    /// template name. For example, "A.docx.lock" gives "A.docx". A lock file whose template
    /// IsTemplateLocked does not report as locked is skipped. The first locked template found is
    /// returned.
    /// </summary>
    private bool HasOpenedTemplate(string workspaceFolderPath, out string templateFileName)
    {
        string lockedFile;
        foreach (var i in Directory.GetFiles(workspaceFolderPath, "*.lock"))
        {
            lockedFile = Path.ChangeExtension(i, null);
            if (Util.IsTemplateLocked(lockedFile))
            {
                templateFileName = Path.GetFileName(lockedFile);
                return true;
            }
        }
        templateFileName = null;
        return false;
    }

    /// <summary>
    /// Returns the first Component Studio window whose component file lies directly in the
    /// workspace folder, compared case-insensitively.
    /// </summary>
    private bool HasOpenedComponentFile(string workspaceFolderPath, out string cmpFileName)
    {
        foreach (var item in Application.Current.Windows)
        {
            if (item is ComponentStudioView componentView && componentView.DataContext is ComponentStudioViewModel viewModel)
            {
                string cmpFilePath = viewModel.ComponentFilePath;
                if (!string.IsNullOrEmpty(cmpFilePath) && string.Equals(workspaceFolderPath, Path.GetDirectoryName(cmpFilePath), StringComparison.OrdinalIgnoreCase))
                {
                    cmpFileName = Path.GetFileName(cmpFilePath);
                    return true;
                }
            }
        }
        cmpFileName = null;
        return false;
    }

    /// <summary>
    /// Picks the waiting text from the template type: the PDF form type, the Word template type,
    /// and the composer message for every other type.
    /// </summary>
    private string GetWaitingForMessage(string templateFileName)
    {
        switch (Util.GetTemplateType(templateFileName))
        {
            case FileType.AutomatorPdfTemplate:
                return WorkspaceViewModel.s_resourceAccessor.GetLocalizedString("WaitingForAutomatorMessage");

            case FileType.MSWordTemplateX:
                return WorkspaceViewModel.s_resourceAccessor.GetLocalizedString("WaitingForWordAddInMessage");

            default:
                return WorkspaceViewModel.s_resourceAccessor.GetLocalizedString("WaitingForComposerMessage");
        }
    }

    /// <summary>
    /// Shared across instances under a lock. When unset, the getter fills in the default workspace
    /// folder. Setting null clears it, so the next read returns the default again.
    /// </summary>
    private string NewWorkspaceInitialDirectory
    {
        get
        {
            lock (s_newWorkspaceInitialDirectoryLock)
            {
                if (string.IsNullOrWhiteSpace(s_newWorkspaceInitialDirectory))
                {
                    s_newWorkspaceInitialDirectory = AuthorWorkspaceUtilities.GetDefaultWorkspaceFolder();
                }

                return s_newWorkspaceInitialDirectory;
            }
        }

        set
        {
            lock (s_newWorkspaceInitialDirectoryLock)
            {
                if (s_newWorkspaceInitialDirectory != value)
                {
                    s_newWorkspaceInitialDirectory = value;
                }
            }
        }
    }

    /// <summary>
    /// Same scheme as NewWorkspaceInitialDirectory, but for the Open Workspace dialog. It holds the
    /// parent of the last opened workspace.
    /// </summary>
    private string OpenWorkspaceInitialDirectory
    {
        get
        {
            lock (s_openWorkspaceInitialDirectoryLock)
            {
                if (string.IsNullOrWhiteSpace(s_openWorkspaceInitialDirectory))
                {
                    s_openWorkspaceInitialDirectory = AuthorWorkspaceUtilities.GetDefaultWorkspaceFolder();
                }

                return s_openWorkspaceInitialDirectory;
            }
        }

        set
        {
            lock (s_openWorkspaceInitialDirectoryLock)
            {
                if (s_openWorkspaceInitialDirectory != value)
                {
                    s_openWorkspaceInitialDirectory = value;
                }
            }
        }
    }

    /// <summary>
    /// Reacts only to the "Workspace Files" entry of "Locations". Both remembered directories are
    /// cleared so that the next dialogs use the new default.
    /// </summary>
    private void WorkspaceViewModel_OptionChanged(object sender, OptionChangedEventArg e)
    {
        if (e.Section == "Locations" && e.Entry == "Workspace Files")
        {
            // Clear out the singletons.
            this.NewWorkspaceInitialDirectory = null;
            this.OpenWorkspaceInitialDirectory = null;
        }
    }

    /// <summary>
    /// Each import version keeps its own filter index, while EvmeDex11 and PreEvmeDex11 share one
    /// remembered folder; the chosen version is kept for the next import.
    /// </summary>
    private void ImportTemplate()
    {
        // Shows the import dialog preselected with the last version. On confirmation it opens a
        // multi-select file dialog with that version's filter, index and folder. After the user
        // selects files, it remembers their folder and filter index, then imports the selection or
        // the files named in a single .filelist.txt.
        if (this.Model == null)
        {
            return;
        }

        var importContext = new ImportTemplatesRequestContext(WorkspaceViewModel.s_resourceAccessor.GetLocalizedString("TemplateImportTitle"))
        {
            TemplateImportVersion = this._importVersion,    // Store a singleton template import version.
        };

        this._dialogService.ShowNotification("ImportTemplatesView", importContext, r =>
        {
            if (importContext.Confirmed)
            {
                this._importVersion = importContext.TemplateImportVersion;

                string defaultExt;
                string filterString;
                int filterIndex;
                string initialDirectory;
                // An unknown version gets an empty filter and folder, and index 0.
                switch (this._importVersion)
                {
                    case TemplateImportVersion.Author:
                        defaultExt = ".docx";
                        filterString = WorkspaceViewModel.s_authorImportFilter;
                        filterIndex = this._authorImportFilterIndex;
                        initialDirectory = this._authorImportDirectory;
                        break;

                    case TemplateImportVersion.EvmeDex11:
                        defaultExt = ".docx";
                        filterString = WorkspaceViewModel.s_evmeDex11ImportFilter;
                        filterIndex = this._evmeDex11ImportFilterIndex;
                        initialDirectory = this._evmeDex11ImportDirectory;
                        break;

                    // The pre-11 import reads and updates the EvmeDex11 folder, since both use
                    // _evmeDex11ImportDirectory.
                    case TemplateImportVersion.PreEvmeDex11:
                        defaultExt = ".cmp";
                        filterString = WorkspaceViewModel.s_preEvmeDex11ImportFilter;
                        filterIndex = this._preEvmeDex11ImportFilterIndex;
                        initialDirectory = this._evmeDex11ImportDirectory;
                        break;

                    default:
                        defaultExt = string.Empty;
                        filterString = string.Empty;
                        filterIndex = 0;
                        initialDirectory = string.Empty;
                        break;
                }

                var context = new OpenFileDialogRequestContext(WorkspaceViewModel.s_resourceAccessor.GetLocalizedString("ChooseTemplatesToImport"))
                {
                    AddExtension = false,
                    CheckFileExists = true,
                    CheckPathExists = true,
                    DereferenceLinks = true,
                    DefaultExt = defaultExt,
                    Filter = filterString,
                    FilterIndex = filterIndex,
                    ValidateNames = true,
                    Multiselect = true,
                    ShowReadOnly = true,
                    InitialDirectory = initialDirectory
                };

                this.OpenFileDialogRequest.Raise(context);

                if (context.DialogResult)
                {
                    // Remember the most recent file selection for each import version.

                    string lastSelectedFileName = context.FileNames.Last();
                    string lastSelectedFileDirectory = Path.GetDirectoryName(lastSelectedFileName);

                    switch(this._importVersion)
                    {
                        case TemplateImportVersion.Author:
                            this._authorImportDirectory = lastSelectedFileDirectory;
                            this._authorImportFilterIndex = context.FilterIndex;
                            break;

                        case TemplateImportVersion.EvmeDex11:
                            this._evmeDex11ImportDirectory = lastSelectedFileDirectory;
                            this._evmeDex11ImportFilterIndex = context.FilterIndex;
                            break;

                        case TemplateImportVersion.PreEvmeDex11:
                            this._evmeDex11ImportDirectory = lastSelectedFileDirectory;
                            this._preEvmeDex11ImportFilterIndex = context.FilterIndex;
                            break;
                    }

                    // Support importing files identified in a .filelist.txt file.

                    if (context.FileNames.Length == 1 && context.FileNames[0].EndsWith(".filelist.txt", StringComparison.OrdinalIgnoreCase) && File.Exists(context.FileNames[0]))
                    {
                        // We have 1 &*.filelist.txt file
                        // Read the file, and add each file found in the file list to the list of selected files and then import each one.

                        this.ProcessTemplatesForImport(

                            Util.ReadAllLines(context.FileNames[0])                                 // Read the lines of the text file

                                .Select(s => Util.TextLineToExistingFilePath(s))                    // Resolve & embedded variables

                                .Where(fn => !string.IsNullOrEmpty(fn))                             // Ignore null or empty lines that had no embedded variables

                                .Distinct()                                                         // Ensure we are dealing with a distinct list
                                .ToArray());                                                        // Save as a new filePaths array
                    }
                    else
                    {
                        this.ProcessTemplatesForImport(context.FileNames);
                    }
                }
            }
        });
    }

    /// <summary>
    /// Does nothing for a null or empty list. Otherwise it imports under the busy state and raises
    /// OpenImportReport with the report file name the model returns. Failures are shown but not
    /// logged.
    /// </summary>
    private async void ProcessTemplatesForImport(string[] files)
    {
        if (files == null || files.Length == 0)
        {
            return;
        }

        try
        {
            this.IsBusy = true;
            this.BusyMessage = WorkspaceViewModel.s_resourceAccessor.GetLocalizedString("ImportingTemplatesBusyMessage");
            this.ShowWaitingForMessage = false;
            string fileName = await this.Model.ImportFilesAsync(files);
            this.OpenImportReport.Raise(fileName);
        }
        catch (Exception exception)
        {
            this.IsBusy = false;
            this.RaiseErrorMessageBox(exception.Message);
        }
        finally
        {
            this.IsBusy = false;
        }
    }

    /// <summary>
    /// Reads the template's properties, shows the properties dialog, and writes the properties back
    /// only when the dialog is confirmed, the properties are not read-only, and they were modified.
    /// Because this is async void, the no-workspace exception below is not returned to the event
    /// publisher; it is raised on the captured synchronization context.
    /// </summary>
    private async void EditTemplateProperties(string templateFileName)
    {
        if (this.Model == null)
        {
            throw new InvalidOperationException("Attempt to edit a template's properties when no workspace is open.");
        }

        TemplateProperties templateProperties = null;

        try
        {
            templateProperties = await this.Model.ReadTemplatePropertiesAsync(templateFileName);
        }
        catch (Exception exception)
        {
            Logger.Log.Exception(exception);
            this.RaiseErrorMessageBox(string.Format(s_resourceAccessor.GetLocalizedString("ReadTemplateConfigFileError"), templateFileName, exception.Message));
        }

        // A failed read leaves the properties null, and no dialog is shown.
        if (templateProperties != null)
        {
            string templateFilePath = Path.Combine(this.WorkspaceFolderPath, templateFileName);
            var context = new EditTemplatePropertiesRequestContext(templateFilePath, templateProperties, templateProperties.IsReadOnly, this.Model.ContentRepository, false);

            this._dialogService.ShowNotification("TemplatePropertiesView", context, async r =>
            {
                if (context.Confirmed && !context.TemplateProperties.IsReadOnly && context.TemplateProperties.IsModified)
                {
                    try
                    {
                        await this.Model.WriteTemplatePropertiesAsync(templateFileName, context.TemplateProperties);
                    }
                    catch (Exception exception)
                    {
                        Logger.Log.Exception(exception);
                        this.RaiseErrorMessageBox(string.Format(s_resourceAccessor.GetLocalizedString("WriteTemplateConfigFileError"), templateFileName, exception.Message));
                    }
                }
            });
        }
    }

    /// <summary>
    /// Resolves the component name inside the workspace folder and asks the monitor whether a
    /// Component Studio window has that file open.
    /// </summary>
    private bool IsCmpInUse(string cmpFileName)
    {
        string cmpFilePath = Path.Combine(WorkspaceFolderPath, cmpFileName);
        return this.IsComponentStudioWindowOpen(cmpFilePath);
    }

    /// <summary>
    /// Refuses if any selected template is locked, or if any component file that deletion would
    /// orphan is open. Otherwise it shows a confirmation listing the deletion details and then
    /// removes the templates together with those orphaned components. The error text is singular or
    /// plural according to how many templates were requested.
    /// </summary>
    private async void RemoveTemplates(IEnumerable<string> templateFileNames)
    {
        if (this.Model != null)
        {
            try
            {
                // Check if there are locked templates.
                if (templateFileNames.Any(f => this.Model.IsTemplateLocked(f)))
                {
                    throw new Exception(templateFileNames.Count() == 1 ? WorkspaceViewModel.s_resourceAccessor.GetLocalizedString("DeleteLockedTemplateErrorMessage") : WorkspaceViewModel.s_resourceAccessor.GetLocalizedString("DeleteLockedTemplatesErrorMessage"));
                }
            }
            catch (Exception exception)
            {
                Logger.Log.Exception(exception);
                this.RaiseErrorMessageBox(exception.Message);
                return;
            }

            TemplateDeletionResultDTO templateDeletionInfo;
            try
            {
                templateDeletionInfo = await this.Model.GetTemplateDetailsFilteredForDeletionAsync(templateFileNames);

                // Check if there open component file(s).
                if (templateDeletionInfo.OrphanedComponentFiles.Any(f => this.IsCmpInUse(f)))
                {
                    throw new Exception(templateFileNames.Count() == 1 ? WorkspaceViewModel.s_resourceAccessor.GetLocalizedString("DeleteTemplateCmpInUseErrorMessage") : WorkspaceViewModel.s_resourceAccessor.GetLocalizedString("DeleteTemplatesCmpInUseErrorMessage"));
                }
            }
            catch (Exception exception)
            {
                Logger.Log.Exception(exception);
                this.RaiseErrorMessageBox(exception.Message);
                return;
            }

            var context = new ConfirmRemoveTemplatesRequestContext(WorkspaceViewModel.s_resourceAccessor.GetLocalizedString("ConfirmRemoveWindowTitle"), templateDeletionInfo, templateFileNames.Count());

            this._dialogService.ShowNotification("ConfirmRemoveTemplatesView", context, async r =>
            {
                string saveTemplateName = String.Empty;
                if (context.Confirmed)
                {
                    try
                    {
                        this.IsBusy = true;
                        this.BusyMessage = WorkspaceViewModel.s_resourceAccessor.GetLocalizedString("BusyDeletingTemplates");
                        this.ShowWaitingForMessage = false;
                        // Union merges the template names with the orphaned component names and
                        // drops duplicates before removal.
                        await this.Model.RemoveWorkspaceFilesAsync(templateFileNames.Union(context.TemplateDeletionInfo.OrphanedComponentFiles));
                        this.TemplateListViewModel.RefreshTemplateList();
                    }
                    catch (Exception exception)
                    {
                        Logger.Log.Exception(exception);
                        this.IsBusy = false;
                        this.RaiseErrorMessageBox(string.Format(WorkspaceViewModel.s_resourceAccessor.GetLocalizedString("RemoveTemplatesError"), saveTemplateName, exception.Message));
                    }
                    finally
                    {
                        this.IsBusy = false;
                    }
                }
            });
        }
    }

    /// <summary>
    /// Handler for ActivateComponentStudioEvent. The model opens the component file for the given
    /// template name, and failures are logged and shown.
    /// </summary>
    private async void EditComponentFile(string templateFileName)
    {
        try
        {
            await this.Model.EditComponentFileAsync(templateFileName);
        }
        catch (Exception exception)
        {
            Logger.Log.Exception(exception);
            this.RaiseErrorMessageBox(string.Format(s_resourceAccessor.GetLocalizedString("EditComponentError"), templateFileName, exception.Message));
        }
    }

    /// <summary>
    /// Handler for GoToErrorLocationEvent. It takes the template name from the parser entry's path,
    /// ensures the Word add-in, and asks the model to show the error location under the busy state.
    /// IPC termination is ignored, as in EditTemplateAsync.
    /// </summary>
    private async void GotoError(ParserStackEntry parserStackEntry)
    {
        string templateFileName = Path.GetFileName(parserStackEntry.FilePath);

        try
        {
            // Let's make sure the add-in is in play before we try to edit a .docx.
            if (this.TryEnableAddIn())
            {
                try
                {
                    this.IsBusy = true;
                    this.BusyMessage = string.Format(WorkspaceViewModel.s_resourceAccessor.GetLocalizedString("GoingToErrorBusyMessage"), templateFileName);
                    this.ShowWaitingForMessage = true;
                    this.WaitingForMessage = this.GetWaitingForMessage(templateFileName);

                    await this.Model.GotoErrorAsync(parserStackEntry);
                }
                finally
                {
                    this.IsBusy = false;
                }
            }
        }
        catch (IpcProcessTerminatedException)
        {
            // Hide IPC exception related to closing behaviors.
        }
        catch (Exception ex)
        {
            Logger.Log.Exception(ex);
            this.RaiseErrorMessageBox(string.Format(WorkspaceViewModel.s_resourceAccessor.GetLocalizedString("GoToErrorLocationError"), templateFileName, ex.Message));
        }
    }

    /// <summary>
    /// Returns true only when the Word version is known and the add-in is already enabled, or the
    /// user agrees and enabling succeeds. Every false result has shown a message box first. Each
    /// Result is read as soon as Raise returns.
    /// </summary>
    private bool TryEnableAddIn()
    {
        MessageBoxRequestContext requestContext;

        // First see if it's possible to figure out the version of the installed Word application.
        if (WordUtil.InstalledWordVersion == WordVersion.Unknown)
        {
            requestContext = new MessageBoxRequestContext(WorkspaceViewModel.s_resourceAccessor.GetLocalizedString("WordNotInstalledMessage"))
            {
                Image = MessageBoxImage.Exclamation,
                Button = MessageBoxButton.OK
            };

            MessageBoxRequest.Raise(requestContext);
            return false;
        }

        // Word is installed, but it might be the case that the .docx editing add-in is disabled.  See if we can enable it.
        if (WordUtil.IsWordAddInEnabled)
        {
            return true;
        }

        // Word editing add-in is disabled.  Let the user know and ask them if we should enable it.
        requestContext = new MessageBoxRequestContext(WorkspaceViewModel.s_resourceAccessor.GetLocalizedString("WordAddInDisabledMessage"))
        {
            Image = MessageBoxImage.Exclamation,
            Button = MessageBoxButton.OKCancel
        };

        MessageBoxRequest.Raise(requestContext);

        if (requestContext.Result == MessageBoxResult.Cancel)
        {
            return false;
        }

        // Try to enable the add-in;  Return if we're successful...
        try
        {
            // A false result and an exception both fall through to the "cannot enable" message
            // below.
            if (WordUtil.TryEnableWordAddIn())
            {
                return true;
            }
        }
        catch
        {
            // Ignore it.  We will tell the user below.
        }

        // At this point we know not to proceed with whatever action was commanded because the add-in isn't enabled.
        requestContext = new MessageBoxRequestContext(WorkspaceViewModel.s_resourceAccessor.GetLocalizedString("CannotEnableWordAddInMessage"))
        {
            Image = MessageBoxImage.Exclamation,
            Button = MessageBoxButton.OK
        };

        MessageBoxRequest.Raise(requestContext);
        return false;
    }

    /// <summary>
    /// Handler for DisplayTranslationErrorEvent. It wraps the error text in the localized
    /// translation-error format.
    /// </summary>
    private void DisplayTranslationError(string errorText)
    {
        this.RaiseErrorMessageBox(string.Format(WorkspaceViewModel.s_resourceAccessor.GetLocalizedString("TranslationError"), errorText));
    }

    /// <summary>
    /// Looks up the selected destination by name and logs and stops when none matches. For an
    /// Advance destination it uses the stored token, or asks for one when the stored value is
    /// blank, and stops if the token is still blank. It then shows the publish dialog with the
    /// chosen templates, the model, the destination and this view model as the authorization
    /// source.
    /// </summary>
    private void PublishTemplates(IEnumerable<string> templateFileNames)
    {
        if (this.Model == null)
        {
            Logger.Log.Error(SubSystem.AuthorProcess, "Trying to publish templates; WorkspaceViewModel is null");
            return;
        }

        var destination = UploadDestinations.FirstOrDefault(d => d.Name == CurrentUploadDestination);
        if (destination == null)
        {
            Logger.Log.Error(SubSystem.AuthorProcess, "Trying to publish templates; upload destination is null");
            return;
        }

        if (destination.HubProductType == TemplateHubType.EvmeDexAdvance)
        {
            _lastDestination = destination;
            if (string.IsNullOrWhiteSpace(LastToken))
            {
                ShowAuthorizationDialog();
            }

            // If the token is still blank, bail out.
            if (string.IsNullOrWhiteSpace(LastToken))
            {
                return;
            }
        }

        var context = new PublishTemplatesRequestContext(WorkspaceViewModel.s_resourceAccessor.GetLocalizedString("UploadTemplatesWindowTitle"), templateFileNames, this.Model, destination, this);

        this._dialogService.ShowNotification("PublishTemplatesView", context, r => { });
    }

    /// <summary>
    /// Shows the hub sign-in dialog built from the destination's authorization and return URLs. The
    /// token is assigned inside the dialog callback, so the returned value holds it only if that
    /// callback has run by the time ShowNotification returns; otherwise the empty string is
    /// returned. A malformed URL makes the Uri constructor throw, which is logged and yields the
    /// empty string.
    /// </summary>
    private string GetAdvanceAuthorizationTokenUsingImplicitFlow(UploadDestination destination)
    {
        string token = string.Empty;
        try
        {
            var request = new HubAuthenticationRequestContext(WorkspaceViewModel.s_resourceAccessor.GetLocalizedString("HubAuthorizationWindowTitle"))
            {
                AuthorizationUri = new Uri(destination.AuthorizationUrl),
                RedirectUri = new Uri(destination.ReturnUrl)
            };

            Logger.Log.Debug(SubSystem.AuthorProcess, "Template upload: sending authorization request to Advance using authorization URL {AuthorizationUrl}", destination.AuthorizationUrl);

            this._dialogService.ShowNotification("HubAuthenticationView", request, r =>
            {
                if (!request.Confirmed)
                {
                    Logger.Log.Error(SubSystem.AuthorProcess, "Template upload: trying to get authorization token from Advance using authorization URL {AuthorizationUrl}; request not confirmed", destination.AuthorizationUrl);
                    this.RaiseErrorMessageBox(WorkspaceViewModel.s_resourceAccessor.GetLocalizedString("HubAuthorizationError"));
                    return;
                }

                Logger.Log.Debug(SubSystem.AuthorProcess, "Template upload: authorization request to Advance succeeded.");

                if (!string.IsNullOrWhiteSpace(request.AuthorizationToken))
                {
                    token = request.AuthorizationToken;
                    Logger.Log.Debug(SubSystem.AuthorProcess, "Template upload: authorization token received.");
                }

                // Reached when the dialog was confirmed but delivered no usable token. The same
                // authorization error is shown as for a cancelled dialog.
                if (string.IsNullOrWhiteSpace(token))
                {
                    Logger.Log.Error(SubSystem.AuthorProcess, "Template upload: trying to get authorization token from Advance; received token is null or empty");
                    this.RaiseErrorMessageBox(WorkspaceViewModel.s_resourceAccessor.GetLocalizedString("HubAuthorizationError"));
                }
            });
        }
        catch (Exception ex)
        {
            Logger.Log.Exception(ex);
        }

        return token;
    }

    // A named handler, so that unsubscribing removes the very delegate subscribed.
    private void CloseTutorialPane() => this.IsTutorialPaneVisible = false;

    /// <summary>
    /// Checks exactly the templates that the model reports as related to the given ones and
    /// unchecks every other row, comparing names case-insensitively. For example, the result
    /// {"a.docx"} over rows A.docx and B.docx checks A and unchecks B. Failures are only logged.
    /// </summary>
    private async void ExtendSelection(IEnumerable<string> templateFileNames)
    {
        try
        {
            this.IsBusy = true;
            this.BusyMessage = WorkspaceViewModel.s_resourceAccessor.GetLocalizedString("ExtendSelectionWaitMessage");
            this.ShowWaitingForMessage = false;

            var usedInTemplates = await Model.GetAllUsedInTemplatesAsync(templateFileNames);

            HashSet<string> selected = new HashSet<string>(usedInTemplates, StringComparer.OrdinalIgnoreCase);

            foreach (var i in this.TemplateListViewModel.ItemList)
            {
                if (selected.Contains(i.FileName))
                {
                    i.IsChecked = true;
                }
                else
                {
                    i.IsChecked = false;
                }
            }
        }
        catch (Exception exception)
        {
            Logger.Log.Exception(exception);
        }
        finally
        {
            this.IsBusy = false;
        }
    }

    /// <summary>
    /// Shows an error-icon message box through MessageBoxRequest. It is also the handler for
    /// RaiseErrorMessageBoxEvent.
    /// </summary>
    private void RaiseErrorMessageBox(string message)
    {
        MessageBoxRequestContext requestContext = new MessageBoxRequestContext(message) { Image = MessageBoxImage.Error };
        this.MessageBoxRequest.Raise(requestContext);
    }

    /// <summary>
    /// Interaction requests raised by handlers in this class: file pickers, message boxes and the
    /// import report.
    /// </summary>
    public OpenFileDialogRequest OpenFileDialogRequest { get; } = new OpenFileDialogRequest();
    public MessageBoxRequest MessageBoxRequest { get; } = new MessageBoxRequest();
    public OpenImportReportRequest OpenImportReport { get; } = new OpenImportReportRequest();

    /// <summary>
    /// Closes the File menu and runs a repository-wide command through the source-control dialog
    /// under the waiting state. An error captured on the spec is logged and shown with the module's
    /// identifier and specifier. The model then raises SourceRepositoryChanged whether or not the
    /// command failed.
    /// </summary>
    private void ExecuteGlobalSrcCtrlCommand(string command)
    {
        this.IsMenuOpen = false;

        if (_model.SourceRepository == null)
        {
            return;
        }

        try
        {
            this.IsWaiting = true;

            var spec = new SourceControlDialogSpecification(handle => _model.SourceRepository.ExecuteRepositoryCommand(handle, command));
            this.SourceControlDialogRequest.Raise(spec);

            if (spec.Error != null)
            {
                Logger.Log.Exception(spec.Error);
                this.RaiseErrorMessageBox(string.Format(s_resourceAccessor.GetLocalizedString("SourceControlPlugInError"), _model.SourceRepository.Identity.Identifier, _model.SourceRepository.Identity.Specifier, spec.Error.Message));
            }

            this.Model.RaiseSourceRepositoryChanged();
        }
        finally
        {
            this.IsWaiting = false;
        }
    }

    /// <summary>
    /// Disabled when there is no workspace or no repository. Otherwise the repository decides the
    /// command's status.
    /// </summary>
    private CommandStatus CanExecuteGlobalSrcCtrlCommand(string command)
    {
        if (_model == null || _model.SourceRepository == null)
        {
            return CommandStatus.Disabled;
        }

        return _model.SourceRepository.RepositoryCommandStatus(command);
    }

    /// <summary>
    /// Asks each global command to re-query CanExecuteGlobalSrcCtrlCommand.
    /// </summary>
    private void RaiseGlobalSrcCtrlCommandStatusChanged()
    {
        foreach (var cmd in this.GlobalSrcCtrlCommands)
        {
            cmd.RaiseCommandStatusChanged();
        }
    }

    public SourceControlDialogRequest SourceControlDialogRequest { get; }

    /// <summary>
    /// The result replaces the workspace's repository. A null result, when there is no module or
    /// the dialog produced no repository, leaves the workspace with no repository.
    /// </summary>
    private void ExecuteAddToSourceControl(ISourceControlIdentity sourceControl)
    {
        this.IsMenuOpen = false;

        _model.SourceRepository = this.AddToSourceControl(sourceControl, this.WorkspaceFolderPath);
    }

    /// <summary>
    /// Returns null when the module cannot be resolved. Otherwise it runs the module's add
    /// operation through the source-control dialog. A result that is not a SourceControlRepository
    /// also yields null.
    /// </summary>
    private SourceControlRepository AddToSourceControl(ISourceControlIdentity sourceControl, string localPath)
    {
        SourceControlModule module = SourceControlResolver.GetSourceControlModule(sourceControl);
        if (module == null)
        {
            return null;
        }

        try
        {
            this.IsWaiting = true;

            var spec = new SourceControlDialogSpecification(handle => module.AddToSourceControl(handle, localPath));
            this.SourceControlDialogRequest.Raise(spec);

            return spec.Result as SourceControlRepository;
        }
        finally
        {
            this.IsWaiting = false;
        }
    }

    /// <summary>
    /// Retrieves a workspace into the remembered new-workspace folder and opens it, then remembers
    /// the parent of its local path for the Open dialog. An exception is logged and shown with the
    /// localized error format.
    /// </summary>
    private async void OpenFromSourceControl(ISourceControlIdentity sourceControl)
    {
        this.IsMenuOpen = false;

        SourceControlModule module = SourceControlResolver.GetSourceControlModule(sourceControl);
        if (module == null)
        {
            return;
        }

        try
        {
            this.IsWaiting = true;

            var spec = new SourceControlDialogSpecification(handle => module.RetrieveFromSourceControl(handle, this.NewWorkspaceInitialDirectory));
            this.SourceControlDialogRequest.Raise(spec);

            if (spec.Result is SourceControlRepository repository)
            {
                await this.OpenWorkspaceAsync(repository.LocalWorkspacePath);
                this.OpenWorkspaceInitialDirectory = Path.GetDirectoryName(repository.LocalWorkspacePath);
            }
        }
        catch (Exception ex)
        {
            Logger.Log.Exception(ex);
            this.RaiseErrorMessageBox(string.Format(WorkspaceViewModel.s_resourceAccessor.GetLocalizedString("ErrorOpeningFromSourceControl"), ex.Message));
        }
        finally
        {
            this.IsWaiting = false;
        }
    }

    /// <summary>
    /// Handler for RaiseSourceControlCommandEvent. It runs a file-level command with the event's
    /// parameters, in the same way as the global commands, and then refreshes the repository state.
    /// </summary>
    private void ExecuteFileSrcCtrlCommand(Events.SourceControlCommandArgs args)
    {
        if (_model.SourceRepository == null)
        {
            return;
        }

        try
        {
            this.IsWaiting = true;

            var spec = new SourceControlDialogSpecification(handle => _model.SourceRepository.ExecuteFileCommand(handle, args.Command, args.Parameters));
            this.SourceControlDialogRequest.Raise(spec);

            if (spec.Error != null)
            {
                Logger.Log.Exception(spec.Error);
                this.RaiseErrorMessageBox(string.Format(s_resourceAccessor.GetLocalizedString("SourceControlPlugInError"), _model.SourceRepository.Identity.Identifier, _model.SourceRepository.Identity.Specifier, spec.Error.Message));
            }

            this.Model.RaiseSourceRepositoryChanged();
        }
        finally
        {
            this.IsWaiting = false;
        }
    }

    /// <summary>
    /// Safe to call more than once. On managed disposal it disposes the two detail view models
    /// before the base class cleanup.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (this._disposed)
        {
            return;
        }

        if (disposing)
        {
            this.TemplateDetailsListViewModel.Dispose();
            this.TemplateDetailsViewModel.Dispose();
        }

        this._disposed = true;
        base.Dispose(disposing);
    }
}
