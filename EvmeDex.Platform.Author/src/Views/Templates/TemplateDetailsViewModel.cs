/*
 * Drives the details panel for one selected template in a workspace. It listens for
 * template-selection, upload-site and sort-change events on the event aggregator, and for update,
 * add, delete and repository-change events on the assigned workspace model. When a template is
 * selected it loads that template's details from the model asynchronously. It then fills bindable
 * properties for title, type, icon, file names, the two dependency lists, parse errors and the
 * translation error, and re-evaluates every command. Most commands only publish aggregator events
 * carrying the template file name; the three open-location commands start Explorer themselves.
 * Model must be assigned first: setting it clears the panel, and nearly every CanExecute check
 * requires it.
 */
using EvmeDex.Platform.Author.Events;
using EvmeDex.Platform.Author.LocalResources;
using EvmeDex.Platform.Author.Models;
using EvmeDex.Platform.Author.Sorting;
using EvmeDex.Platform.Author.Views.Workspace;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.SourceControl;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.WorkspaceServices.DataTransferObjects;
using Prism.Commands;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;

namespace EvmeDex.Platform.Author.Views.Templates {

  /// <summary>
  /// View model bound to the template details view; the base class supplies _eventAggregator and
  /// _refCount, and it manages event subscriptions through SubscribeToEvents and
  /// UnSubscribeFromEvents.
  /// </summary>
  internal class TemplateDetailsViewModel : ManagedEventsBaseViewModel {
    #region Fields

    /// <summary>
    /// Workspace model whose events are hooked in the Model setter; while it is null, every command
    /// predicate returns false.
    /// </summary>
    private IWorkspaceModel _model;
    /// <summary>
    /// Pack URI of the default icon; it is reset to this at each load and in InitializeContent,
    /// before the type switch may replace it.
    /// </summary>
    private string _templateIcon = "pack://application:,,,/Images/doc_text_lrg.png";
    /// <summary>
    /// Site name last received through ChangeUploadSiteEvent; while it is null or empty, publishing
    /// is disabled and the label falls back to the plain upload text.
    /// </summary>
    private string _uploadSiteName;

    /// <summary>
    /// Shared by both collection views, so changing its SortOrder and SortOption in
    /// TemplateSortChanged re-sorts both lists once they are refreshed; it starts ascending by
    /// status.
    /// </summary>
    private readonly TemplateViewModelComparer _templateViewModelComparer;

    /// <summary>
    /// True only after a load has filled the panel; HasTemplateFileName and HasComponentFileName
    /// read it, so commands stay disabled while a load is running.
    /// </summary>
    private bool _hasContent;
    private bool _isBusy;
    private bool _showTemplateMetadata;
    private string _templateTitle;
    private string _templateTypeName;
    private string _templateDescription;
    private string _templateFileName;
    private SCFileStatus _templateFileSourceControlStatus;
    private string _templateConfigFileName;
    private SCFileStatus _templateConfigFileSourceControlStatus;
    private string _templateComponentFile;
    private SCFileStatus _componentFileSourceControlStatus;
    private string _translationError;
    /// <summary>
    /// Created in the constructor, so Errors is non-null unless the private setter replaces it.
    /// </summary>
    private ObservableCollection<ParseErrorViewModel> _errors;

    #endregion Fields

    #region Constructor

    internal TemplateDetailsViewModel(IEventAggregator eventAggregator) : base(eventAggregator) {
      _errors = new ObservableCollection<ParseErrorViewModel>();
      // Hooked here directly rather than through the Errors setter, so every add, remove or clear
      // raises HasErrors and ErrorCountText.
      _errors.CollectionChanged += ErrorList_CollectionChanged;

      _templateViewModelComparer = new TemplateViewModelComparer() { SortOrder = SortOrder.Ascending, SortOption = SortOption.Status };
      UsedInTemplates = new ObservableCollection<WorkspaceTemplateViewModel>();
      // CustomSort makes the displayed order come from the shared comparer rather than from
      // insertion order; the same holds for the auxiliary view below.
      UsedInTemplatesView = new ListCollectionView(UsedInTemplates) { CustomSort = _templateViewModelComparer };
      AuxiliaryTemplates = new ObservableCollection<WorkspaceTemplateViewModel>();
      AuxiliaryTemplatesView = new ListCollectionView(AuxiliaryTemplates) { CustomSort = _templateViewModelComparer };

      // Registers the three aggregator handlers; UnSubscribeFromEvents releases the same handlers.
      SubscribeToEvents();

      // Each predicate is queried again only when RaiseCanExecuteChanged is called, which
      // RaiseAllCommandsCanExecute does after every load or clear.
      EditTemplateCommand = new DelegateCommand(EditTemplate, CanEditTemplate);
      CopyTemplateCommand = new DelegateCommand(CopyTemplate, CanCopyTemplate);
      RenameTemplateCommand = new DelegateCommand(RenameTemplate, CanRenameTemplate);
      EditTemplatePropertiesCommand = new DelegateCommand(EditTemplateProperties, CanEditTemplateProperties);
      PublishTemplateCommand = new DelegateCommand(PublishTemplates, CanPublishTemplates);
      EditComponentFileCommand = new DelegateCommand(EditComponentFile, CanEditComponentFile);
      RemoveTemplateCommand = new DelegateCommand(RemoveTemplate, CanRemoveTemplate);
      OpenTemplateFileLocationCommand = new DelegateCommand(OpenTemplateFileLocation, CanOpenTemplateFileLocation);
      OpenTemplateConfigFileLocationCommand = new DelegateCommand(OpenTemplateConfigFileLocation, CanOpenTemplateConfigFileLocation);
      OpenComponentFileLocationCommand = new DelegateCommand(OpenComponentFileLocation, CanOpenComponentFileLocation);
      ExtendSelectionCommand = new DelegateCommand(ExtendSelection, CanExtendSelection);

      // This builds a command for each supported operation we find in the SourceControlRepository. As more operations
      // are added, so will they available in this dynamic command list.
      SrcCtrlCommands = SourceControlRepository.Operations.SupportedCommands.Where(cmd => cmd.IsSingleFile).
                                                         Select(cmd => new SourceControlFileCommand(cmd,
                                                                                                    (command, parameter) => ExecuteSrcCtrlCommand(command, parameter),
                                                                                                    (command, parameter) => CanExecuteSrcCtrlCommand(command, parameter))).ToArray();

      // The statuses are set through their properties so bindings get notified; all three start at
      // None.
      _hasContent = false;
      _isBusy = false;
      TemplateFileSourceControlStatus = SCFileStatus.None;
      TemplateConfigFileSourceControlStatus = SCFileStatus.None;
      TemplateComponentFileSourceControlStatus = SCFileStatus.None;
    }

    #endregion Constructor

    #region Non-Virtual properties

    #region Commands

    public DelegateCommand EditTemplateCommand { get; }

    /// <summary>
    /// Needs a model plus a loaded, non-blank template file name; the copy, rename, properties,
    /// remove and extend-selection predicates use the same test.
    /// </summary>
    private bool CanEditTemplate() {
      return Model != null && HasTemplateFileName;
    }

    private void EditTemplate() {
      // The subscriber of EditTemplateEvent opens the editor; this class only passes the file name
      // along.
      EventAggregator.PublishEvent<EditTemplateEvent, string>(TemplateFileName);
    }

    public DelegateCommand CopyTemplateCommand { get; }

    private bool CanCopyTemplate()
    {
      return Model != null && HasTemplateFileName;
    }

    private void CopyTemplate() {
      EventAggregator.PublishEvent<CopyTemplateEvent, string>(TemplateFileName);
    }

    public DelegateCommand RenameTemplateCommand { get; }

    private bool CanRenameTemplate() {
      return Model != null && HasTemplateFileName;
    }

    private void RenameTemplate() {
      EventAggregator.PublishEvent<RenameTemplateEvent, string>(TemplateFileName);
    }

    public DelegateCommand EditTemplatePropertiesCommand { get; }

    private bool CanEditTemplateProperties() {
      return Model != null && HasTemplateFileName;
    }

    private void EditTemplateProperties() {
      EventAggregator.PublishEvent<EditTemplatePropertiesEvent, string>(TemplateFileName);
    }

    public DelegateCommand PublishTemplateCommand { get; }

    private bool CanPublishTemplates() {
      // Also needs an upload site; UploadSiteChanged queries this predicate again whenever the
      // site changes.
      return Model != null && !string.IsNullOrEmpty(_uploadSiteName) && HasTemplateFileName;
    }

    private void PublishTemplates() {
      // The single file name is wrapped in an array because the event carries a list of names.
      EventAggregator.PublishEvent<PublishTemplatesEvent, IEnumerable<string>>(new[] { TemplateFileName });
    }

    /// <summary>
    /// Handler for ChangeUploadSiteEvent; both the button label and the publish predicate depend on
    /// the stored site name, so both are refreshed.
    /// </summary>
    private void UploadSiteChanged(string obj) {
      _uploadSiteName = obj;
      RaisePropertyChanged(nameof(UploadTemplateCommandLabel));
      PublishTemplateCommand.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Handler for TemplateSortChangedEvent; null args are ignored. Updating the comparer in place
    /// and calling Refresh re-sorts the views without rebuilding them, and an empty list skips its
    /// refresh.
    /// </summary>
    private void TemplateSortChanged(SortChangedEventArgs args) {
      if (args == null) {
        return;
      }

      _templateViewModelComparer.SortOrder = args.SortOrder;
      _templateViewModelComparer.SortOption = args.SortOption;
      if (HasUsedInTemplates) {
        UsedInTemplatesView.Refresh();
      }
      if (HasAuxiliaryTemplates) {
        AuxiliaryTemplatesView.Refresh();
      }
    }

    public string UploadTemplateCommandLabel {
      get {
        // For example, with site name "Main" the label is the UploadToSiteName resource formatted
        // with "Main"; with no site it is the plain Upload resource.
        return string.IsNullOrEmpty(_uploadSiteName) ? TemplateDetailsViewResources.Upload : string.Format(TemplateDetailsViewResources.UploadToSiteName, _uploadSiteName);
      }
    }

    public DelegateCommand EditComponentFileCommand { get; }

    private bool CanEditComponentFile() {
      // Also needs a non-blank component file name, which is only present after a load has set
      // TemplateComponentFile.
      return Model != null && HasTemplateFileName && HasComponentFileName;
    }

    private void EditComponentFile() {
      // The event carries the template file name, not the component file name.
      EventAggregator.PublishEvent<ActivateComponentStudioEvent, string>(TemplateFileName);
    }

    public DelegateCommand RemoveTemplateCommand { get; }

    private bool CanRemoveTemplate() {
      return Model != null && HasTemplateFileName;
    }

    private void RemoveTemplate() {
      EventAggregator.PublishEvent<RemoveTemplatesEvent, IEnumerable<string>>(new[] { TemplateFileName });
    }

    public DelegateCommand OpenTemplateFileLocationCommand { get; }

    private bool CanOpenTemplateFileLocation() {
      // Only a model is required, so this command stays enabled even when no template is loaded;
      // the other two open-location predicates behave the same way.
      return Model != null;
    }

    private void OpenTemplateFileLocation() {
      // The /select, switch makes Explorer open the containing folder with the file highlighted;
      // the path is the workspace folder joined with the relative template file name.
      var selectedFile = $"/select,{Path.Combine(Model.WorkspaceFolderPath, TemplateFileName)}";
      Process.Start("explorer.exe", selectedFile);
    }

    public DelegateCommand OpenTemplateConfigFileLocationCommand { get; }

    private bool CanOpenTemplateConfigFileLocation() {
      return Model != null;
    }

    private void OpenTemplateConfigFileLocation() {
      // The config extension is appended to the whole template file name rather than replacing its
      // extension, matching TemplateConfigFileName set during a load.
      var selectedFile = $"/select,{Path.Combine(Model.WorkspaceFolderPath, TemplateFileName + Util.GetFileExt(FileType.ConfigFile))}";
      Process.Start("explorer.exe", selectedFile);
    }

    public DelegateCommand OpenComponentFileLocationCommand { get; }

    private bool CanOpenComponentFileLocation() {
      return Model != null;
    }

    private void OpenComponentFileLocation() {
      var selectedFile = $"/select,{Path.Combine(Model.WorkspaceFolderPath, TemplateComponentFile)}";
      Process.Start("explorer.exe", selectedFile);
    }

    public DelegateCommand ExtendSelectionCommand { get; }

    private bool CanExtendSelection() {
      return Model != null && HasTemplateFileName;
    }

    private void ExtendSelection() {
      // Repeats the CanExtendSelection test, so a direct Execute call with no loaded template
      // publishes nothing.
      if (Model == null || !HasTemplateFileName) {
        return;
      }

      EventAggregator.PublishEvent<ExtendSelectionEvent, IEnumerable<string>>(new[] { TemplateFileName });
    }

    #endregion Commands

    /// <summary>
    /// Built once in the constructor; each entry calls back into CanExecuteSrcCtrlCommand and
    /// ExecuteSrcCtrlCommand with its command name.
    /// </summary>
    public IEnumerable<SourceControlFileCommand> SrcCtrlCommands { get; private set; }

    /// <summary>
    /// Requiring HasContent means the file name assigned at the start of a load does not enable
    /// commands until the details have arrived.
    /// </summary>
    bool HasTemplateFileName { get { return HasContent && !string.IsNullOrWhiteSpace(TemplateFileName); } }

    bool HasComponentFileName { get { return HasContent && !string.IsNullOrWhiteSpace(TemplateComponentFile); } }

    /// <summary>
    /// Returns Unavailable for a blank parameter or when there is no repository. Otherwise the
    /// repository returns one status for the template, its config file and the component file as a
    /// group.
    /// </summary>
    private CommandStatus CanExecuteSrcCtrlCommand(string command, string parameter) {
      if (string.IsNullOrWhiteSpace(parameter)) {
        return CommandStatus.Unavailable;
      }

      if (_model?.SourceRepository == null) {
        return CommandStatus.Unavailable;
      }

      var templateAndConfigFiles = new[] { TemplateFileName, TemplateFileName + Util.GetFileExt(FileType.ConfigFile), TemplateComponentFile };

      return _model.SourceRepository.FileCommandStatus(command, templateAndConfigFiles);
    }

    private void ExecuteSrcCtrlCommand(string command, string parameter) {
      // All three names are always sent, and the component entry may be an empty string when the
      // template has no component file.
      var templateAndConfigFiles = new[] { TemplateFileName, TemplateFileName + Util.GetFileExt(FileType.ConfigFile), TemplateComponentFile };

      // The handler of RaiseSourceControlCommandEvent carries out the operation; this method only
      // builds its arguments.
      EventAggregator.PublishEvent<RaiseSourceControlCommandEvent, SourceControlCommandArgs>(new SourceControlCommandArgs() { Command = command, Parameters = templateAndConfigFiles });
    }


    /// <summary>
    /// Private setter that notifies only on an actual change; it is set false at the start of each
    /// load and clear, and true only at the end of a successful load.
    /// </summary>
    public bool HasContent {
      get { return _hasContent; }
      private set {
        if (_hasContent != value) {
          _hasContent = value;
          RaisePropertyChanged();
        }
      }
    }

    /// <summary>
    /// True while a load or a clear is in progress, so the view can show a busy state.
    /// </summary>
    public bool IsBusy {
      get { return _isBusy; }
      private set {
        if (_isBusy != value) {
          _isBusy = value;
          RaisePropertyChanged();
        }
      }
    }

    public string TemplateIcon {
      get { return _templateIcon; }
      set {
        if (_templateIcon != value) {
          _templateIcon = value;
          RaisePropertyChanged();
        }
      }
    }

    public bool ShowTemplateMetadata {
      get { return _showTemplateMetadata; }
      set {
        if (value != _showTemplateMetadata) {
          _showTemplateMetadata = value;
          RaisePropertyChanged();
        }
      }
    }

    public string TemplateTitle {
      get { return _templateTitle; }
      set {
        if (_templateTitle != value) {
          _templateTitle = value;
          RaisePropertyChanged();
        }
      }
    }

    public string TemplateTypeName {
      get { return _templateTypeName; }
      set {
        if (_templateTypeName != value) {
          _templateTypeName = value;
          RaisePropertyChanged();
        }
      }
    }

    public string TemplateDescription {
      get { return _templateDescription; }
      set {
        if (_templateDescription != value) {
          _templateDescription = value;
          RaisePropertyChanged();
        }
      }
    }

    /// <summary>
    /// Besides notifying, the setter queries EditTemplatePropertiesCommand again at once. The value
    /// also identifies the current load: ReloadTemplateDetailsAsync compares it after its await to
    /// detect a newer selection.
    /// </summary>
    public string TemplateFileName {
      get { return _templateFileName; }
      private set {
        if (_templateFileName != value) {
          _templateFileName = value;
          RaisePropertyChanged();
          EditTemplatePropertiesCommand.RaiseCanExecuteChanged();
        }
      }
    }

    public SCFileStatus TemplateFileSourceControlStatus {
      get { return _templateFileSourceControlStatus; }
      set {
        if (_templateFileSourceControlStatus != value) {
          _templateFileSourceControlStatus = value;
          RaisePropertyChanged();
        }
      }
    }

    public string TemplateConfigFileName {
      get { return _templateConfigFileName; }
      private set {
        if (_templateConfigFileName != value) {
          _templateConfigFileName = value;
          RaisePropertyChanged();
        }
      }
    }

    public SCFileStatus TemplateConfigFileSourceControlStatus {
      get { return _templateConfigFileSourceControlStatus; }
      set {
        if (_templateConfigFileSourceControlStatus != value) {
          _templateConfigFileSourceControlStatus = value;
          RaisePropertyChanged();
        }
      }
    }

    public string TemplateComponentFile {
      get { return _templateComponentFile; }
      private set {
        if (_templateComponentFile != value) {
          _templateComponentFile = value;
          RaisePropertyChanged();
        }
      }
    }

    public SCFileStatus TemplateComponentFileSourceControlStatus {
      get { return _componentFileSourceControlStatus; }
      set {
        if (_componentFileSourceControlStatus != value) {
          _componentFileSourceControlStatus = value;
          RaisePropertyChanged();
        }
      }
    }

    public string TranslationError {
      get {
        return _translationError;
      }
      set {
        if (_translationError != value) {
          _translationError = value;
          RaisePropertyChanged();
        }
      }
    }

    /// <summary>
    /// Swapping models first detaches this instance's four handlers from the old model, so the old
    /// model no longer drives the panel. TemplateAdded and TemplateUpdated share one handler. Any
    /// change, including a change to null, clears the panel.
    /// </summary>
    internal IWorkspaceModel Model {
      get { return _model; }
      set {
        if (_model != value) {
          if (_model != null) {
            _model.TemplateUpdated -= OnTemplateUpdated;
            _model.TemplateAdded -= OnTemplateUpdated;
            _model.TemplateDeleted -= OnTemplateDeleted;
            _model.SourceRepositoryChanged -= OnSourceRepositoryChanged;
          }
          _model = value;
          if (_model != null) {
            _model.TemplateUpdated += OnTemplateUpdated;
            _model.TemplateAdded += OnTemplateUpdated;
            _model.TemplateDeleted += OnTemplateDeleted;
            _model.SourceRepositoryChanged += OnSourceRepositoryChanged;
          }
          ClearContent();
        }
      }
    }

    public bool IsUnderSourceControl {
      get { return _model?.SourceRepository != null; }
    }

    /// <summary>
    /// Empty when there is no repository; otherwise it is the identifier of the repository's
    /// identity.
    /// </summary>
    public string SourceControlModuleName {
      get {
        if (!IsUnderSourceControl) {
          return string.Empty;
        } else {
          return _model.SourceRepository.Identity.Identifier;
        }
      }
    }

    /// <summary>
    /// With null errors the comparison is null &gt; 0, which is false.
    /// </summary>
    public bool HasErrors { get { return (_errors?.Count > 0); } }

    public ObservableCollection<ParseErrorViewModel> Errors {
      get { return _errors; }
      private set {
        // Replacing the list unhooks the old collection and hooks the new one, so count
        // notifications follow only the current list.
        if (_errors != value) {
          if (_errors != null) {
            _errors.CollectionChanged -= ErrorList_CollectionChanged;
          }
          _errors = value;
          RaisePropertyChanged();
          RaisePropertyChanged(nameof(HasErrors));
          RaisePropertyChanged(nameof(ErrorCountText));
          if (_errors != null) {
            _errors.CollectionChanged += ErrorList_CollectionChanged;
          }
        }
      }
    }
    public string ErrorCountText {
      get {
        // Formats the count with the ParenTextParen resource and uses 0 when the list is null.
        int count = (_errors != null) ? _errors.Count : 0;
        return string.Format(TemplateDetailsViewResources.ParenTextParen, count);
      }
    }

    private void ErrorList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
      RaisePropertyChanged(nameof(HasErrors));
      RaisePropertyChanged(nameof(ErrorCountText));
    }

    public bool HasUsedInTemplates { get { return UsedInTemplates.Count > 0; } }

    public bool HasUsedInTemplateError {
      get {
        // True if any listed template has the Error or Missing status; the auxiliary version below
        // applies the same test.
        return UsedInTemplates.Any(t => t.TemplateStatus == TemplateStatus.Error || t.TemplateStatus == TemplateStatus.Missing);
      }
    }

    /// <summary>
    /// Count formatted with the ParenTextParen resource; it is raised by hand after every rebuild
    /// of the list.
    /// </summary>
    public string UsedInHeaderAdditionalText { get { return string.Format(TemplateDetailsViewResources.ParenTextParen, UsedInTemplates.Count); } }

    public ICollectionView UsedInTemplatesView { get; }

    ObservableCollection<WorkspaceTemplateViewModel> UsedInTemplates { get; }

    public bool HasAuxiliaryTemplates { get { return AuxiliaryTemplates.Count > 0; } }

    public bool HasAuxiliaryTemplateError {
      get {
        return AuxiliaryTemplates.Any(t => t.TemplateStatus == TemplateStatus.Error || t.TemplateStatus == TemplateStatus.Missing);
      }
    }

    public string AuxiliaryHeaderAdditionalText { get { return string.Format(TemplateDetailsViewResources.ParenTextParen, AuxiliaryTemplates.Count); } }

    public ICollectionView AuxiliaryTemplatesView { get; }

    ObservableCollection<WorkspaceTemplateViewModel> AuxiliaryTemplates { get; }


    #endregion Non-Virtual properties

    #region Public methods

    /// <summary>
    /// Handler for TemplateSelectedEvent. Selecting the file already shown (compared
    /// case-insensitively) does not reload it. A missing model, a null template or a blank file
    /// name clears the panel instead.
    /// </summary>
    async void SelectedTemplateChanged(TemplateIdentifier template) {
      if (Model != null && template != null && !string.IsNullOrWhiteSpace(template.FileName)) {
        if (!template.FileName.Equals(TemplateFileName, StringComparison.OrdinalIgnoreCase)) {
          await ReloadTemplateDetailsAsync(template.FileName);
        }
      } else {
        ClearContent();
      }
    }

    /// <summary>
    /// Clears HasContent so commands disable, marks the panel busy and records the requested path
    /// before awaiting the model. On success it fills every field and sets HasContent last. If no
    /// content resulted, it resets the fields afterwards and then re-queries all commands.
    /// </summary>
    internal async Task ReloadTemplateDetailsAsync(string templatePath) {
      HasContent = false;
      try {
        IsBusy = true;
        // Assigned before the await, so ClearContent or a newer load that changes the name in the
        // meantime can be detected afterwards.
        TemplateFileName = templatePath;
        var td = await Model.GetTemplateDetailsAsync(templatePath);
        // A later selection, or a cleared panel, has moved TemplateFileName on while this load ran:
        // its details are dropped so they don't overwrite the newer panel.
        if (!templatePath.Equals(TemplateFileName, StringComparison.OrdinalIgnoreCase)) {
          // This return still runs the finally that clears IsBusy, but it skips the field reset
          // and the command re-query below and leaves them to the newer load.
          return;
        }
        if (td != null) {
          TemplateIcon = "pack://application:,,,/Images/doc_text_lrg.png"; // local default
          // A blank title falls back to the file name without its extension, for example
          // "Letters/Offer.docx" gives "Offer".
          if (string.IsNullOrWhiteSpace(td.Title)) {
            TemplateTitle = Path.GetFileNameWithoutExtension(td.TemplateFilePath);
          } else {
            TemplateTitle = td.Title;
          }
          // For auxiliary-only templates the metadata is hidden and TemplateDescription is left
          // unchanged.
          if (td.IsAuxiliaryOnly) {
            ShowTemplateMetadata = false;
          } else {
            TemplateDescription = td.Description;
            ShowTemplateMetadata = true;
          }
          TemplateFileName = td.TemplateFilePath; // this calls edittemplateproperties.canexecutechanged
          TemplateConfigFileName = td.TemplateFilePath + Util.GetFileExt(FileType.ConfigFile);
          // Null becomes an empty string, which makes HasComponentFileName false and disables the
          // component command.
          TemplateComponentFile = td.EffectiveCmpFileName ?? string.Empty;


          // icons/labels
          switch (Util.GetTemplateType(TemplateFileName)) {
            case FileType.MSWordTemplateX:
              TemplateIcon = "pack://application:,,,/Images/doc_word_lrg.png";
              TemplateTypeName = TemplateDetailsViewResources.TemplateTypeText_Word;
              break;
            case FileType.PlainTextTemplate:
              TemplateIcon = "pack://application:,,,/Images/doc_text_lrg.png";
              TemplateTypeName = TemplateDetailsViewResources.TemplateTypeText_PlainText;
              break;
            case FileType.AutomatorPdfTemplate:
              TemplateIcon = "pack://application:,,,/Images/pdf_lrg.png";
              TemplateTypeName = TemplateDetailsViewResources.TemplateTypeText_PDF;
              break;
            case FileType.IntakeTemplate:
              TemplateIcon = "pack://application:,,,/Images/intake_lrg.png";
              TemplateTypeName = TemplateDetailsViewResources.TemplateTypeText_InterviewTemplate;
              break;
          }

          // used in templates
          UsedInTemplates.Clear();
          // Only template-insert, assemble (with or without interview) and additional-template dependencies are listed; every other
          // dependency type is left out. The same filter applies to the auxiliary list.
          td.HaveDependencyOnFiles.ForEach(dep => {
            if (dep.DependencyType == FileDependencyType.TemplateInsert || dep.DependencyType == FileDependencyType.Assemble || dep.DependencyType == FileDependencyType.AssembleWithInterview || dep.DependencyType == FileDependencyType.AdditionalTemplate) {
              // Each kept dependency becomes a row with status None; the related properties are
              // raised by hand below because they are computed from the collection.
              UsedInTemplates.Add(new WorkspaceTemplateViewModel(dep, SCFileStatus.None, EventAggregator));
            }
          });
          RaisePropertyChanged(nameof(HasUsedInTemplates));
          RaisePropertyChanged(nameof(HasUsedInTemplateError));
          RaisePropertyChanged(nameof(UsedInHeaderAdditionalText));

          // auxiliary templates
          AuxiliaryTemplates.Clear();
          // The same four dependency types are kept here, this time taken from DependentFiles.
          td.DependentFiles.ForEach(dep => {
            if (dep.DependencyType == FileDependencyType.TemplateInsert || dep.DependencyType == FileDependencyType.Assemble || dep.DependencyType == FileDependencyType.AssembleWithInterview || dep.DependencyType == FileDependencyType.AdditionalTemplate) {
              AuxiliaryTemplates.Add(new WorkspaceTemplateViewModel(dep, SCFileStatus.None, EventAggregator));
            }
          });
          RaisePropertyChanged(nameof(HasAuxiliaryTemplates));
          RaisePropertyChanged(nameof(HasAuxiliaryTemplateError));
          RaisePropertyChanged(nameof(AuxiliaryHeaderAdditionalText));

          // errors
          Errors.Clear();
          // The list is cleared and refilled in place, so the CollectionChanged hook stays
          // attached; each parser error carries its stack converted into an immutable array of
          // parser stack entries.
          Errors.AddRange(td.ParserErrors.Select(pe => {
            return new ParseErrorViewModel(pe.Error, EventAggregator, pe.ErrorStack.Select(se => se.ToParserStackEntry()).ToImmutableArray());
          }));

          // translation error
          TranslationError = td.TranslationError ?? string.Empty;

          // Set last, so an exception anywhere above leaves HasContent false and the fields are
          // reset after the try.
          HasContent = true;
        }
      } catch (Exception e) {
        // The exception is logged and reported through a message-box event rather than rethrown.
        IsBusy = false;
        Logging.Logger.Log.Exception(e);
        EventAggregator.PublishEvent<RaiseErrorMessageBoxEvent, string>(TemplateDetailsViewResources.TemplateDetailsErrorMessage);
      } finally {
        IsBusy = false;
      }

      // Covers both a null details result and a failed load. The reset leaves TemplateFileName
      // holding the requested path.
      if (!HasContent) {
        InitializeContent();
      }

      // Runs after HasContent and TemplateFileName are final, because every predicate reads them.
      RaiseAllCommandsCanExecute();
    }

    /// <summary>
    /// Handles both TemplateUpdated and TemplateAdded. It reloads only when the event names the
    /// template on display (compared case-insensitively), and it clears the panel if the model is
    /// gone or the name is blank.
    /// </summary>
    private async void OnTemplateUpdated(object sender, TemplateInfoDTO templateInfo) {
      if (templateInfo == null) {
        return;
      }

      if (Model == null || string.IsNullOrWhiteSpace(templateInfo.FileName)) {
        ClearContent();
      } else if (templateInfo.FileName.Equals(TemplateFileName, StringComparison.OrdinalIgnoreCase)) {
        await ReloadTemplateDetailsAsync(templateInfo.FileName);
      }
    }

    private void OnTemplateDeleted(object sender, string templateFileName) {
      // Uses an exact, case-sensitive comparison; only a delete of the template on display clears
      // the panel.
      if (string.IsNullOrWhiteSpace(templateFileName) || templateFileName != TemplateFileName) {
        return;
      }
      ClearContent();
    }

    /// <summary>
    /// Exposes the base class's _eventAggregator field to the code above.
    /// </summary>
    private IEventAggregator EventAggregator { get { return _eventAggregator; } }

    /// <summary>
    /// Resets the display fields and both lists to empty. TemplateFileName, TemplateTypeName,
    /// ShowTemplateMetadata and HasContent are left to the callers.
    /// </summary>
    private void InitializeContent() {
      TemplateIcon = "pack://application:,,,/Images/doc_text_lrg.png";
      TemplateTitle = string.Empty;
      TemplateDescription = string.Empty;
      TemplateConfigFileName = string.Empty;
      TemplateComponentFile = string.Empty;

      UsedInTemplates.Clear();
      RaisePropertyChanged(nameof(HasUsedInTemplates));
      RaisePropertyChanged(nameof(HasUsedInTemplateError));
      RaisePropertyChanged(nameof(UsedInHeaderAdditionalText));

      AuxiliaryTemplates.Clear();
      RaisePropertyChanged(nameof(HasAuxiliaryTemplates));
      RaisePropertyChanged(nameof(HasAuxiliaryTemplateError));
      RaisePropertyChanged(nameof(AuxiliaryHeaderAdditionalText));

      Errors.Clear();

      TranslationError = string.Empty; // clear left over translation error
    }

    /// <summary>
    /// Re-queries every fixed command, then refreshes the source-control properties and the file
    /// statuses through RaiseSrcCtrlCommandStatusChanged.
    /// </summary>
    private void RaiseAllCommandsCanExecute() {
      EditTemplateCommand.RaiseCanExecuteChanged();
      CopyTemplateCommand.RaiseCanExecuteChanged();
      EditTemplatePropertiesCommand.RaiseCanExecuteChanged();
      PublishTemplateCommand.RaiseCanExecuteChanged();
      RenameTemplateCommand.RaiseCanExecuteChanged();
      EditComponentFileCommand.RaiseCanExecuteChanged();
      RemoveTemplateCommand.RaiseCanExecuteChanged();
      OpenTemplateFileLocationCommand.RaiseCanExecuteChanged();
      OpenTemplateConfigFileLocationCommand.RaiseCanExecuteChanged();
      OpenComponentFileLocationCommand.RaiseCanExecuteChanged();
      ExtendSelectionCommand.RaiseCanExecuteChanged();
      RaisePropertyChanged(nameof(IsUnderSourceControl));
      RaisePropertyChanged(nameof(SourceControlModuleName));
      RaiseSrcCtrlCommandStatusChanged();
    }

    /// <summary>
    /// Model handler for repository changes; only the source-control properties and statuses are
    /// refreshed, and the other commands are not queried again.
    /// </summary>
    private void OnSourceRepositoryChanged(object sender, EventArgs e) {
      RaisePropertyChanged(nameof(IsUnderSourceControl));
      RaisePropertyChanged(nameof(SourceControlModuleName));
      RaiseSrcCtrlCommandStatusChanged();
    }

    /// <summary>
    /// Asks each dynamic command to re-query its status, then reads the status of the three files
    /// from the repository in one call. When a file has no matching key, SingleOrDefault yields the
    /// default entry and so the default status value.
    /// </summary>
    void RaiseSrcCtrlCommandStatusChanged() {
      foreach (var cmd in SrcCtrlCommands) {
        cmd.RaiseCommandStatusChanged();
      }

      var rp = _model?.SourceRepository;

      if (rp != null) {
        var files = new[] { TemplateFileName, TemplateConfigFileName, TemplateComponentFile };
        var KVPs = rp.GetFileStatus(files);
        TemplateFileSourceControlStatus = KVPs.SingleOrDefault((x) => x.Key == TemplateFileName).Value;
        TemplateConfigFileSourceControlStatus = KVPs.SingleOrDefault((x) => x.Key == TemplateConfigFileName).Value;
        // The component status is read only when content is loaded and a component file exists;
        // otherwise it is None.
        TemplateComponentFileSourceControlStatus = HasComponentFileName ? KVPs.SingleOrDefault((x) => x.Key == TemplateComponentFile).Value : SCFileStatus.None;
      } else {
        TemplateFileSourceControlStatus = SCFileStatus.None;
        TemplateConfigFileSourceControlStatus = SCFileStatus.None;
        TemplateComponentFileSourceControlStatus = SCFileStatus.None;
      }
    }

    /// <summary>
    /// Called when the model changes, the selection is cleared or the shown template is deleted.
    /// Setting TemplateFileName to empty makes an in-flight load see a different name after its
    /// await and discard its result.
    /// </summary>
    private void ClearContent() {
      HasContent = false;
      try {
        IsBusy = true;
        TemplateFileName = string.Empty;
        InitializeContent();
        RaiseAllCommandsCanExecute();
      } finally {
        IsBusy = false;
      }
    }

    #endregion Public methods

    /// <summary>
    /// Called from the constructor; each subscription passes the base class's _refCount by
    /// reference to the aggregator helper.
    /// </summary>
    public sealed override void SubscribeToEvents() {
      _eventAggregator.SubscribeToEvent<TemplateSelectedEvent, TemplateIdentifier>(SelectedTemplateChanged, ref _refCount);
      _eventAggregator.SubscribeToEvent<ChangeUploadSiteEvent, string>(UploadSiteChanged, ref _refCount);
      _eventAggregator.SubscribeToEvent<TemplateSortChangedEvent, SortChangedEventArgs>(TemplateSortChanged, ref _refCount);
    }

    /// <summary>
    /// Releases the same three aggregator handlers; the handlers on the model are detached only
    /// through the Model setter.
    /// </summary>
    public override void UnSubscribeFromEvents() {
      _eventAggregator.UnSubscribeFromEvent<TemplateSelectedEvent, TemplateIdentifier>(SelectedTemplateChanged, ref _refCount);
      _eventAggregator.UnSubscribeFromEvent<ChangeUploadSiteEvent, string>(UploadSiteChanged, ref _refCount);
      _eventAggregator.UnSubscribeFromEvent<TemplateSortChangedEvent, SortChangedEventArgs>(TemplateSortChanged, ref _refCount);
    }
  }
}
