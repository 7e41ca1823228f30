/*
 * Backs a template picker. The user types or picks a template name, and each change runs a chain
 * of checks against the model; the results drive the edit commands and the warning flags.
 * Validation runs are serialized under a lock by chaining each new run after the one still in
 * progress, and results are applied through the dispatcher captured at construction. Creating a
 * template publishes an event and records the returned task, which later validations await first
 * so they see the new template. Two event-aggregator subscriptions, a template-list update and a
 * file status change, both trigger validation again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;
using Prism.Commands;
using Prism.Events;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using System.Threading.Tasks;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Developer.Common;


namespace EvmeDex.Platform.Views.Developer
{
    public class TemplateSelectorVM : TemplateSelectorBaseVM, ITemplateSelectorVM, ITemplateCreatorVM, INotifyPropertyChanged
    {

        /// <summary>
        /// Shared empty result. The InsertableTemplates setter compares references, so assigning
        /// this same instance again raises no change notification.
        /// </summary>
        private static readonly IList<string> EmptyList = new List<string>();
        protected ISelectionMonitor _selectionMonitor;
        private readonly Dispatcher _uiDispatcher;
        private ICollection<string> _insertableTemplates;
        private bool _isValidTemplate;
        private bool _templateHasErrors;
        private bool _isValidTemplateField;
        private bool _canEditTemplateField;
        private bool _showInvalidTemplateWarningField;
        private bool _showTemplateDoesNotExistWarningField;
        private bool _showTemplateHasErrorsWarningField;
        /// <summary>
        /// Scratch results of one validation pass. Each field is compared with the stored state to
        /// decide whether the UI needs an update.
        /// </summary>
        private class ValidationValues
        {
            public bool isNameEmpty = true;
            public bool isValidName = false;
            public bool isValidNameLength = false;
            public bool isValidTemplate = false;
            public bool isValidInsertType = false;
            public bool templateNameExists = false;
            public bool templateHasErrors = false;
            public bool isValidCreateTemplateType = false;
            public string nameLengthMessage = string.Empty;
        }
        /// <summary>
        /// Starts completed so validation never waits unless a creation is under way; each create
        /// command replaces it.
        /// </summary>
        private Task _creatingTemplateTask = Task.CompletedTask;
        /// <summary>
        /// Null until the first validation, otherwise the tail of the chain of queued validation
        /// runs; it is read and replaced only under _validationLock.
        /// </summary>
        private Task _validationTask = null;
        private object _validationLock = new object();

        public TemplateSelectorVM(ITemplateSelectorModel model, IEventAggregator eventAggregator, IFieldProperty<string> templateName, ISelectionMonitor selectionMonitor)
                : base(model, eventAggregator, templateName)
        {
            if (selectionMonitor == null)
                throw new ArgumentNullException(nameof(selectionMonitor));

            // Dispatcher of the constructing thread. Validated results are applied through it, so
            // the view model must be built on the UI thread.
            _uiDispatcher = Dispatcher.CurrentDispatcher;
            _selectionMonitor = selectionMonitor;
            // CanExecute of the edit and create commands is queried again whenever the observed
            // property raises a change.
            EditTemplateCommand = new DelegateCommand(() => EditTemplate(), () => CanEditTemplate).ObservesProperty(() => CanEditTemplate);
            EditTemplatePropertiesCommand = new DelegateCommand(() => EditTemplateProperties(), () => CanEditTemplate).ObservesProperty(() => CanEditTemplate);
            CreateTemplateCommand = new DelegateCommand(() => ExecuteCreateTemplate(), () => CanCreateTemplate).ObservesProperty(() => CanCreateTemplate);
            // Opening the drop-down reloads the list through the model cache without forcing a
            // refresh.
            DropDownOpenedCommand = new DelegateCommand(() => PopulateInsertableTemplates());
            LostFocusCommand = new DelegateCommand<KeyboardFocusChangedEventArgs>(obj => LostKeyBoardFocus(obj));
            _insertableTemplates = EmptyList;
            SubscribeToEvents();
        }

        /// <summary>
        /// A change in file status can alter whether the file exists or has errors, so the selected
        /// name is checked again.
        /// </summary>
        private void eventAggregator_SCFileStatusChanged()
        {
            ValidateSelectedTemplate();
        }

        public DelegateCommand EditTemplateCommand { get; }

        public DelegateCommand EditTemplatePropertiesCommand { get; }

        public DelegateCommand CreateTemplateCommand { get; }

        public DelegateCommand DropDownOpenedCommand { get; }

        public DelegateCommand<KeyboardFocusChangedEventArgs> LostFocusCommand { get; }

        public ICollection<string> InsertableTemplates
        {
            get
            {
                return _insertableTemplates;
            }
            set
            {
                if (_insertableTemplates != value)
                {
                    // The flag is true only for the duration of the synchronous change
                    // notification and is reset right after it.
                    _programaticNameChange = true;
                    _insertableTemplates = value;
                    RaisePropertyChanged(nameof(InsertableTemplates));
                    _programaticNameChange = false;
                }
            }
        }

        public bool IsValidTemplate
        {
            get
            {
                return _isValidTemplateField;
            }
            private set
            {
                if (_isValidTemplateField != value)
                {
                    _isValidTemplateField = value;
                    RaisePropertyChanged(nameof(IsValidTemplate));
                }
            }
        }

        public bool CanEditTemplate
        {
            get
            {
                return _canEditTemplateField;
            }
            private set
            {
                if (_canEditTemplateField != value)
                {
                    _canEditTemplateField = value;
                    RaisePropertyChanged(nameof(CanEditTemplate));
                }
            }
        }

        public bool ShowInvalidTemplateWarning
        {
            get
            {
                return _showInvalidTemplateWarningField;
            }
            private set
            {
                if (_showInvalidTemplateWarningField != value)
                {
                    _showInvalidTemplateWarningField = value;
                    RaisePropertyChanged(nameof(ShowInvalidTemplateWarning));
                }
            }
        }

        public bool ShowTemplateDoesNotExistWarning
        {
            get
            {
                return _showTemplateDoesNotExistWarningField;
            }
            private set
            {
                if (_showTemplateDoesNotExistWarningField != value)
                {
                    _showTemplateDoesNotExistWarningField = value;
                    RaisePropertyChanged(nameof(ShowTemplateDoesNotExistWarning));
                }
            }
        }

        public bool ShowTemplateHasErrorsWarning
        {
            get
            {
                return _showTemplateHasErrorsWarningField;
            }
            private set
            {
                if (_showTemplateHasErrorsWarningField != value)
                {
                    _showTemplateHasErrorsWarningField = value;
                    RaisePropertyChanged(nameof(ShowTemplateHasErrorsWarning));
                }
            }
        }

        /// <summary>
        /// An async void entry point; failures are swallowed so a failed run cannot surface as an
        /// unhandled exception.
        /// </summary>
        protected async override void ValidateSelectedTemplate()
        {
            try
            {
                lock (_validationLock)
                {
                    // While a run is still in progress, the new run is queued after it instead of
                    // running alongside it. The continuation fires however the earlier run ended.
                    if (_validationTask != null && !_validationTask.IsCompleted && !_validationTask.IsCanceled && !_validationTask.IsFaulted)
                    {
                        // ContinueWith on an async method yields a Task<Task>. It is unwrapped so
                        // the chain waits for the inner task to finish.
                        _validationTask = _validationTask.ContinueWith(_ => ValidateSelectedTemplateAsync()).Unwrap();
                        return;
                    }
                    _validationTask = ValidateSelectedTemplateAsync();
                }
                // Awaited outside the lock, since an await cannot appear inside a lock statement.
                await _validationTask;
            }
            catch
            { }
        }

        /// <summary>
        /// The first pass computes results on whatever thread resumes here and touches the UI
        /// thread only when a result differs from the stored state. For example, retyping the same
        /// name yields identical flags and skips the dispatch.
        /// </summary>
        private async Task ValidateSelectedTemplateAsync()
        {
            var vals = new ValidationValues();
            await ValidateSelectedTemplateAsync(vals);
            // The file name warning is set from the first pass whether or not any other flag
            // changed.
            if (!vals.isNameEmpty && !vals.isValidName)
            {
                InvalidFileNameWarning = string.Format(LocalResources.TemplateChooserViewResources.InvalidFileNameError, TemplateName);
            }
            else
            {
                InvalidFileNameWarning = string.Empty;
            }
            if (vals.isNameEmpty != _isNameEmpty ||
                vals.isValidName != _isValidName ||
                vals.isValidNameLength != _isValidNameLength ||
                vals.isValidTemplate != _isValidTemplate ||
                vals.isValidInsertType != _isValidInsertType ||
                vals.templateNameExists != _templateNameExists ||
                vals.templateHasErrors != _templateHasErrors ||
                vals.isValidCreateTemplateType != _isValidCreateTemplateType)
            {
                // InvokeAsync with an async lambda yields an operation whose result is the
                // lambda's task. The double await waits for the lambda to finish, not just to
                // start.
                await await _uiDispatcher.InvokeAsync(async () =>
                {
                    // Multiple instances can be queued up. We don't need to revalidate template names that
                    // were queued up before the one we are about to execute.
                    try
                    {
                        // The checks run again on the UI thread so the stored flags reflect
                        // TemplateName as it is at dispatch time.
                        await ValidateSelectedTemplateAsync(vals);
                        _isNameEmpty = vals.isNameEmpty;
                        _isValidName = vals.isValidName;
                        _isValidNameLength = vals.isValidNameLength;
                        _isValidTemplate = vals.isValidTemplate;
                        _isValidInsertType = vals.isValidInsertType;
                        _templateNameExists = vals.templateNameExists;
                        _templateHasErrors = vals.templateHasErrors;
                        _isValidCreateTemplateType = vals.isValidCreateTemplateType;
                        // All stored flags are written before SetProperties, which reads only
                        // stored state.
                        SetProperties(vals.nameLengthMessage);
                    }
                    catch
                    { }
                });
            }
        }

        /// <summary>
        /// Cascading checks: each stage runs only if the previous one passed, and every flag is
        /// reset first so a stale true cannot survive in the reused object. For a name that passes
        /// the name, length and type checks and exists on disk but lacks its config file,
        /// isValidTemplate stays false and templateHasErrors is never queried.
        /// </summary>
        private async Task ValidateSelectedTemplateAsync(ValidationValues vals)
        {
            // Waits for any template creation in progress, so the new file and the model's
            // temporary entry are in place before the name is checked.
            await _creatingTemplateTask;
            vals.isNameEmpty = TemplateName == string.Empty;
            vals.isValidName = false;
            vals.isValidNameLength = false;
            vals.isValidTemplate = false;
            vals.isValidInsertType = false;
            vals.templateNameExists = false;
            vals.templateHasErrors = false;
            vals.isValidCreateTemplateType = false;
            vals.nameLengthMessage = string.Empty;
            if (!vals.isNameEmpty)
            {
                vals.isValidName = Model.IsValidFileName(TemplateName);
                if (vals.isValidName)
                {
                    vals.isValidNameLength = Model.IsValidTemplateNameLength(TemplateName, out vals.nameLengthMessage);
                    if (vals.isValidNameLength)
                    {
                        vals.isValidInsertType = Model.IsValidTemplateType(TemplateName);
                        if (vals.isValidInsertType)
                        {
                            // Whether the type can be created is recorded even when the file does
                            // not exist yet.
                            vals.isValidCreateTemplateType = Model.CanCreateTemplateType(TemplateName);
                            vals.templateNameExists = Model.DoesFileNameExist(TemplateName);
                            if (vals.templateNameExists)
                            {
                                // An existing file is not enough; its companion config file must
                                // also exist in the workspace.
                                vals.isValidTemplate = Model.DoesFileNameExist(Util.GetTemplateConfigFilePath(TemplateName));
                                if (vals.isValidTemplate)
                                {
                                    // The model's template list must then contain the name,
                                    // compared ignoring case. That list reloads when the workspace
                                    // folder's write time moves past its last load.
                                    vals.isValidTemplate = await Model.IsValidTemplate(TemplateName);
                                    if (vals.isValidTemplate)
                                    {
                                        // The error state prefers the live tracker of an open
                                        // template and otherwise falls back to the listed
                                        // template's error flag.
                                        vals.templateHasErrors = await Model.DoesTemplateHaveErrors(TemplateName);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps the stored flags to UI properties. Example: a valid name and type with the file
        /// missing gives ShowTemplateDoesNotExistWarning true and CanEditTemplate false. With the
        /// file and config present and errors reported, only ShowTemplateHasErrorsWarning turns on
        /// among the three template warnings, and editing is allowed.
        /// </summary>
        private void SetProperties(string nameLengthMessage)
        {
            IsValidTemplate = _isValidName && _isValidTemplate && _isValidInsertType;
            CanEditTemplate = !_isNameEmpty && _isValidName && _isValidInsertType && _isValidTemplate;
            SetCommonProperties(nameLengthMessage);
            ShowInvalidTemplateWarning = !_isNameEmpty && _isValidName && _isValidNameLength && _templateNameExists && !_isValidTemplate;
            ShowTemplateDoesNotExistWarning = !_isNameEmpty && _isValidName && _isValidNameLength && _isValidInsertType && !_templateNameExists;
            ShowTemplateHasErrorsWarning = !_isNameEmpty && _isValidName && _isValidNameLength && _templateNameExists && _isValidTemplate && _isValidInsertType && _templateHasErrors;
            // Computed last because it reads the warning properties assigned just above, along
            // with the other warning properties.
            ShowWarnings = IsEmpty || ShowInvalidFileNameWarning || !string.IsNullOrEmpty(InvalidLengthWarning) || !string.IsNullOrEmpty(InvalidTemplateTypeWarning) || ShowInvalidTemplateWarning || ShowTemplateDoesNotExistWarning || ShowTemplateHasErrorsWarning;
        }

        private async void PopulateInsertableTemplates()
        {
            try
            {
                var filtered = await Model.GetInsertableTemplates(false);
                // An empty result is swapped for the shared EmptyList, so an empty list is always
                // the same instance and assigning it again raises no notification.
                if (filtered.Count == 0)
                {
                    InsertableTemplates = EmptyList;
                    return;
                }
                InsertableTemplates = filtered;
            }
            catch
            { }
        }

        private async void ExecuteCreateTemplate()
        {
            try
            {
                // The task is stored before awaiting, so validations started in the meantime wait
                // for the creation to finish.
                _creatingTemplateTask = CreateTemplateAsync(_selectionMonitor.SelectionStart, _selectionMonitor.SelectionEnd);
                await _creatingTemplateTask;
            }
            catch
            { }
        }

        public Task CreateTemplateAsync(int selectionStart, int selectionEnd)
        {
            // The model is told about the name before the CanCreateTemplate check. Its next list
            // load then adds a temporary entry for the name even when no creation event is
            // published.
            Model.NotifyOfNewInsertedTemplate(TemplateName);
            if (!CanCreateTemplate)
                return Task.CompletedTask;
            var createTemplateEventParams = new CreateInsertedTemplateEventParam(Model.GetFullTemplatePath(TemplateName), System.IO.Path.GetFileNameWithoutExtension(TemplateName), string.Empty, 
                selectionStart, selectionEnd);
            _eventAggregator.PublishEvent<CreateInsertedTemplateEvent, CreateInsertedTemplateEventParam>(createTemplateEventParams);
            EditTemplateCommand.RaiseCanExecuteChanged();
            // Callers, including ExecuteCreateTemplate, wait on the parameter's CreationTask, so
            // the creation counts as done when that task completes rather than when publishing
            // returns.
            return createTemplateEventParams.CreationTask;
        }

        private void EditTemplate()
        {
            // Publishes the full workspace path rather than the typed name, and only while
            // CanEditTemplate holds.
            if (CanEditTemplate)
            {
                string fullPath = Model.GetFullTemplatePath(TemplateName);
                _eventAggregator.PublishEvent<EditTemplateEvent, string>(fullPath);
            }
        }

        private void EditTemplateProperties()
        {
            // Same guard and path handling as EditTemplate, raised as the properties event
            // instead.
            if (CanEditTemplate)
            {
                string fullPath = Model.GetFullTemplatePath(TemplateName);
                _eventAggregator.PublishEvent<EditTemplatePropertiesEvent, string>(fullPath);
            }
        }

        private void LostKeyBoardFocus(KeyboardFocusChangedEventArgs obj)
        {
            // Only for a name found on disk is the text replaced with the file name the model
            // resolves from the full workspace path.
            if (_templateNameExists)
            {
                TemplateName = Model.EnforceActualFileName(TemplateName);
            }
        }

        /// <summary>
        /// Handles list update events. The payload says whether the model must reload even if its
        /// cache looks current. Validation is then queued the same way ValidateSelectedTemplate
        /// does it, since the list decides whether a name counts as a valid template.
        /// </summary>
        private async void UpdateInsertableTemplates(bool refresh)
        {
            try
            {
                var filtered = await Model.GetInsertableTemplates(refresh);
                if (filtered.Count == 0)
                {
                    InsertableTemplates = EmptyList;
                }
                else
                {
                    InsertableTemplates = filtered;
                }
                lock (_validationLock)
                {
                    if (_validationTask != null && !_validationTask.IsCompleted && !_validationTask.IsCanceled && !_validationTask.IsFaulted)
                    {
                        _validationTask = _validationTask.ContinueWith(_ => ValidateSelectedTemplateAsync()).Unwrap();
                        return;
                    }
                    _validationTask = ValidateSelectedTemplateAsync();
                }
                await _validationTask;
            }
            catch
            { }
        }

        public override void SubscribeToEvents()
        {
            // Both subscriptions pass _refCount by reference to the aggregator, and
            // UnSubscribeFromEvents removes the same pair with the same handlers.
            _eventAggregator.SubscribeToEvent<UpdateTemplatesListEvent, bool>(UpdateInsertableTemplates, ref _refCount);
            _eventAggregator.SubscribeToEvent<SCFileStatusChangedEvent>(eventAggregator_SCFileStatusChanged, ref _refCount);
        }

        public override void UnSubscribeFromEvents()
        {
            _eventAggregator.UnSubscribeFromEvent<UpdateTemplatesListEvent, bool>(UpdateInsertableTemplates, ref _refCount);
            _eventAggregator.UnSubscribeFromEvent<SCFileStatusChangedEvent>(eventAggregator_SCFileStatusChanged, ref _refCount);
        }

    }
}
