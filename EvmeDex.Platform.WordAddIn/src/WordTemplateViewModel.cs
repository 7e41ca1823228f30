/*
 * Connects one Word template's model to the add-in's panes and dialogs, and routes Word's save and
 * close events through the template's related files. The constructor builds the child view models,
 * wraps each action in a command and subscribes to aggregator, model and tracking-database events;
 * UnSubscribeFromEvents removes the same handlers. Word's before-save and before-close events
 * arrive through the two argument-taking commands. These raise the model's before-save
 * notification, save the related files either at once or queued on a dispatcher, and follow each
 * before-save that goes ahead with RaiseAfterSave. Two flags carry state between these calls: one
 * silences BeforeSave during programmatic saves, and the other, set on close, makes the next save
 * or selection change finish a pending synchronous save. The service calls initialize the template
 * view's synchronization context before awaiting and report failures through message boxes.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Diagnostics;
using System.Text;

using EvmeDex.Platform;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Ipc;
using EvmeDex.Platform.Views;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Common.Interfaces;
using EvmeDex.Platform.Views.Developer;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.Services;
using EvmeDex.Platform.Views.Triggers;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.WordInterface;
using EvmeDex.Platform.Logging;

using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;
using SaveFileDialogRequest = EvmeDex.Platform.Views.Triggers.SaveFileDialogRequest;
using OpenFileDialogRequest = EvmeDex.Platform.Views.Triggers.OpenFileDialogRequest;
using System.ServiceModel;

namespace EvmeDex.Platform.WordAddIn
{
    /// <summary>
    /// Word template view model, responsible for handling event triggers from the UI and calling populating the triggers that the UI is monitoring
    /// </summary>
    internal sealed class WordTemplateViewModel : TemplateViewModelBase<IDocxTemplateModel>
    {
        /// <summary>
        /// Shared by every instance; all localized strings looked up by key in this class, such as
        /// splash, prompt and error texts, come through it.
        /// </summary>
        private static readonly ResourceAccessor s_resourceAccessor = new ResourceAccessor("Resources");
        /// <summary>
        /// A static initializer runs on the thread that first touches this class, so this is that
        /// thread's dispatcher; BeforeSave queues its asynchronous saves here so they start after
        /// Word's before-save call has returned.
        /// </summary>
        private static readonly Dispatcher s_uiDispatcher = Dispatcher.CurrentDispatcher;
        /// <summary>
        /// Set by BeforeClose when the template file itself is modified and no before-save listener
        /// cancelled. The next BeforeSave, or failing that the next SelectionChanged, saves the
        /// related files, raises after-save and clears it.
        /// </summary>
        private bool _inSynchronousSave;
        /// <summary>
        /// True between the model's BeginProgramaticSave and EndProgramaticSave events and while a
        /// Save As queued by BeforeSave runs. While it is set, BeforeSave only sends the throttled
        /// component data event and ignores the save.
        /// </summary>
        private bool _inProgramaticSave;

        #region Constructor

        /// <summary>
        /// Construct a new view model
        /// </summary>
        /// <param name="contentRepository">content repository</param>
        /// <param name="model">template model</param>
        /// <param name="dialogService">prism dialog service for showing dialog boxes</param>
        /// <param name="mergeTextService">merge text service for resolving merge field text</param>
        /// <param name="advancedMergeFieldService">advanced merge field service, for populating advanced merge field lists</param>
        /// <param name="componentManagementService">component management service for activating component studio</param>
        /// <param name="eventAggregator">event aggregator</param>
        /// <param name="createTemplateService">create template service for processing insert-in-place requests</param>
        /// <param name="editTemplateService">edit template service for processing templates that contain inserted templates with a title or description</param>
        /// <param name="templateTranslationService">service for translating components</param>
        /// <param name="testBrowserService">test browser service for starting interviews</param>
        /// <param name="baseWebServiceUrl">base URL for the tutorial web service</param>
        internal WordTemplateViewModel(IContentRepository contentRepository, IDocxTemplateModel model, IDialogService dialogService, IMergeTextService mergeTextService, IAdvancedMergeFieldService advancedMergeFieldService, IComponentManagementService componentManagementService, IEventAggregator eventAggregator, IWordCreateTemplateService createTemplateService, IEditTemplateService editTemplateService, ITemplateTranslationService templateTranslationService, ITestBrowserService testBrowserService, Uri baseWebServiceUrl)
            : base(dialogService, mergeTextService, advancedMergeFieldService, componentManagementService, contentRepository, model, eventAggregator, editTemplateService, templateTranslationService, testBrowserService)
        {
            // The property is get-only, so it can only be assigned in the constructor; BeforeSave
            // raises it to show the add-in's own Save As dialog in place of Word's.
            SaveTemplateDialogRequest = new SaveFileDialogRequest();

            //Record logging for performance measurement
            System.Diagnostics.Stopwatch constructorStopWatch = new System.Diagnostics.Stopwatch();
            constructorStopWatch.Start();
            // Paired with the ClosingWordTemplate log in Dispose, both keyed by the same template
            // path.
            Logger.Log.OpeningWordTemplate(this.Model.TemplateFilePath);

            // Used later for inserted-template creation and for Save As, both of which go through
            // this service rather than the model.
            this.CreateTemplateService = createTemplateService;

            // The outline pane shares the same model and aggregator, so its events reach the same
            // subscribers as this view model's.
            this.OutlineViewModel = new OutlineViewModel(Model, this.EventAggregator);

            //create field editor template model to wrap Word view, words field editor functionality
            FieldEditorTemplateModel fieldEditorTemplateModel = new FieldEditorTemplateModel(this.Model);

            // The splash screen gets a status message before the fields view model, the step the
            // message names, is built.
            eventAggregator.GetEvent<SplashStatusUpdateMessageEvent>().Publish(s_resourceAccessor.GetLocalizedString("InitializingFieldEditor"));
            // create fields view model
            this.FieldsViewModel = new FieldsViewModel(Model, fieldEditorTemplateModel, dialogService, mergeTextService, base.EventAggregator, advancedMergeFieldService, base.TemplateTranslationService, base.TemplateTranslationService, base.TestBrowserService);

            // The shortcut view model is attached to the template repository context's Changed
            // event, so it is called each time that context raises it.
            this.MergeFieldShortcutViewModel = new MergeFieldShortcutViewModel(Model);
            this.Model.TemplateRepositoryContext.Changed += MergeFieldShortcutViewModel.RepositoryChanged;

            // tutorial view model
            var tutorialCopier = new TutorialCopier(eventAggregator, false);
            // The copier and the tutorial view model refer to each other: the copier is built
            // first, handed to the view model, and then given the view model back as its tutorial
            // user.
            this.TutorialViewModel = new TutorialViewModel(tutorialCopier, baseWebServiceUrl);
            tutorialCopier.TutorialUser = this.TutorialViewModel;
            // Tutorials are copied next to the template; for a template at Work\Letter.dotx the
            // destination folder is Work.
            tutorialCopier.TutorialDestinationFolder = Path.GetDirectoryName(this.TemplateFilePath);

            //Commands
            this.ShowAboutDialogCommand = new TemplateCommand(this.ShowAboutDialog);
            this.ShowComponentStudioCommand = new TemplateCommand(this.ShowComponentStudio);
            this.GotoWorkspaceCommand = new TemplateCommand(this.GotoWorkspace);
            // The only command built here with a can-execute guard other than the direct field
            // editor; OnInTestPreparationChanged re-queries it when test preparation starts or
            // ends.
            this.TestCommand = new TemplateCommand(this.Test, this.CanTest);
            this.EditFieldAppearanceCommand = new TemplateCommand(this.EditFieldAppearance);
            this.EditTemplatePropertiesCommand = new TemplateCommand(this.EditTemplateProperties);

            // Word calls these three around its own save and close. BeforeSave and BeforeClose can
            // set Cancel on the arguments to stop Word, and Close ends in Dispose.
            this.BeforeSaveCommand = new TemplateCommand<WordBeforeSaveArgs>(this.BeforeSave);
            this.BeforeCloseCommand = new TemplateCommand<WordBeforeCloseArgs>(this.BeforeClose);
            this.CloseCommand = new TemplateCommand(this.Close);

            // direct field edit command
            this.DirectFieldEditCommand = new TemplateCommand(this.OpenDirectFieldEditor, this.CanOpenDirectFieldEditor);

            //Subscribe to event handlers
            this.SubscribeToEvents();
            constructorStopWatch.Stop();
        }

        #endregion //Constructor
        
        #region View Model Commands

        /// <summary>
        /// Displays the platform component studio
        /// </summary>
        internal TemplateCommand ShowComponentStudioCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Goes to the current template's workspace.
        /// </summary>
        internal TemplateCommand GotoWorkspaceCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Interviews the user
        /// </summary>
        internal TemplateCommand TestCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Edit field appearance.
        /// </summary>
        internal TemplateCommand EditFieldAppearanceCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Edit template properties
        /// </summary>
        internal TemplateCommand EditTemplatePropertiesCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Show an about dialog
        /// </summary>
        internal TemplateCommand ShowAboutDialogCommand
        {
            get;
        }

        /// <summary>
        /// Occurs prior to the template saving to disk, called by word when performing a save request
        /// </summary>
        internal TemplateCommand<WordBeforeSaveArgs> BeforeSaveCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Occurs prior to the template closing by user or application exit, called by word when template is about to close
        /// </summary>
        internal TemplateCommand<WordBeforeCloseArgs> BeforeCloseCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Occurs after the template has closed, also called by word to cleanup/dispose of managed resources since destructors not called.
        /// </summary>
        internal TemplateCommand CloseCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Open direct field editor
        /// </summary>
        internal TemplateCommand DirectFieldEditCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// The view listens to this request. BeforeSave fills a SaveFileDialogRequestContext,
        /// raises it, and reads DialogResult and FileName back as soon as Raise returns.
        /// </summary>
        internal SaveFileDialogRequest SaveTemplateDialogRequest { get; }

        /// <summary>
        /// The view model for the outline pane in the UI
        /// </summary>
        internal OutlineViewModel OutlineViewModel { get; }

        /// <summary>
        /// The view model for the Fields view pane
        /// </summary>
        internal FieldsViewModel FieldsViewModel { get; }

        /// <summary>
        /// Built in the constructor together with the copier that writes tutorials into the
        /// template's folder.
        /// </summary>
        internal TutorialViewModel TutorialViewModel { get; }

        /// <summary>
        /// Receives the template repository context's Changed notifications wired in the
        /// constructor.
        /// </summary>
        internal MergeFieldShortcutViewModel MergeFieldShortcutViewModel { get; }

        /// <summary>
        /// The aggregator this view model and its panes publish on; its template view relays the direct field editor's requests through it.
        /// </summary>
        internal IEventAggregator Events => EventAggregator;


        /// <summary>
        /// Is field appearance up to date.
        /// </summary>
        internal bool IsFieldAppearanceUpToDate
        {
            // Read straight from the model each time; nothing is cached here.
            get { return Model.IsFieldAppearanceUpToDate; }
        }

        /// <summary>
        /// Field Appearance can also be changed from the Word main menu, so this allows updating of the field appearance when not doing so through the FieldAppearanceView
        /// </summary>
        /// <param name="force">if true, the updates are forced, even if the field appearance is up to date</param>
        /// <returns></returns>
        internal async Task UpdateFieldAppearanceAsync(bool force = false)
        {
            // The wait dialog, window lock and cancellation are used only for templates with more
            // than 50 fields; with exactly 50 fields the update runs with no dialog and cannot be
            // cancelled.
            bool showWaitIndicator = Model.GetFieldCount() > 50;

            // These start out empty so the finally block compiles. They are only filled when
            // showWaitIndicator is true, and the finally block tests the same flag before using
            // them.
            CancellationTokenSource cts = null;
            WaitRequestContext context = null;
            IntPtr winHandle = IntPtr.Zero;

            // Create a progress reporter for the function to update wait dialog
            Progress<string> progress = null;

            // The finally block closes the dialog and re-enables Word's window whether the update
            // completes, throws or is cancelled.
            try
            {
                if (showWaitIndicator)
                {
                    // The dialog's result callback cancels this source, which is how closing the
                    // wait dialog stops the update.
                    cts = new CancellationTokenSource();
                    context = new WaitRequestContext(Properties.Resources.ApplicationName, Properties.Resources.UpdateFieldAppearenceProgressMessage);
                    // Show wait indicator on Word thread
                    Globals.ThisAddIn.DialogService.Show("WaitDialogView", context, (r) => cts.Cancel());

                    // Disable the Word window directly while the update is running
                    winHandle = Globals.ThisAddIn.GetActiveWindowHandle();
                    // Word's active window is disabled through the native EnableWindow call, so
                    // the document cannot be edited while fields are rewritten; the same handle is
                    // re-enabled in finally.
                    NativeMethods.EnableWindow(winHandle, false);

                    // Capture the current context, same to the constructor
                    progress = new Progress<string>((s) => context.Message = s);
                }

                // Without the wait dialog the token is CancellationToken.None and the progress
                // reporter is null, so a small update cannot be cancelled and reports nothing.
                // With it, the messages sent to the reporter are posted through the context
                // captured when the reporter was created and then shown in the dialog.
                await Model.UpdateFieldAppearanceAsync(force, showWaitIndicator ? cts.Token : CancellationToken.None, progress);
            }
            finally
            {
                if (showWaitIndicator)
                {
                    // Closes the wait dialog through its data context, re-enables the window
                    // handle captured before the update, and then disposes the token source.
                    context.DataContext.RaiseRequestClose();
                    NativeMethods.EnableWindow(winHandle, true);

                    cts.Dispose();
                }
            }
        }

        /// <summary>
        /// UndoClear, SetFocusToDoc and DoInitialInterviewUpdate hand their calls straight to the
        /// model with no checks of their own.
        /// </summary>
        internal void UndoClear()
        {
            Model.UndoClear();
        }

        internal void SetFocusToDoc()
        {
            Model.SetFocusToDoc();
        }

        internal void DoInitialInterviewUpdate()
        {
            Model.DoInitialInterviewUpdate();
        }

        /// <summary>
        /// Returns Rect.Empty when no field is selected, so callers can test for that rather than
        /// for null; otherwise returns the model's position for the selected field.
        /// </summary>
        internal Rect GetSelectedFieldRect()
        {
            Field field = Model.SelectedField;
            if (field == null)
            {
                return Rect.Empty;
            }

            return Model.GetFieldPosition(field);
        }

        internal void PromptToSaveTemplateRelatedFiles()
        {
            // Prompts only when the component repository is writable, modified, and referenced by
            // exactly one template context. With a reference count of 2, another open template
            // still shares the context and no prompt appears here.
            if (!Model.ComponentRepositoryContext.IsReadOnly && (Model.ComponentRepositoryContext.IsModified && ContentRepository.GetComponentRepositoryContextReferenceCount(Model.ComponentRepositoryContext) == 1))
            {
                MessageBoxRequestContext message = new MessageBoxRequestContext(s_resourceAccessor.GetLocalizedString("SaveComponentsMessage"));
                message.Button = System.Windows.MessageBoxButton.YesNo;
                message.Image = MessageBoxImage.Question;
                MessageBoxRequest.Raise(message);
                // Any answer other than Yes leaves the components unsaved and raises neither
                // before-save nor after-save.
                if (message.Result == System.Windows.MessageBoxResult.Yes)
                {
                    // Before-save and, in finally, after-save enclose the save so listeners see
                    // both notifications. SaveTemplateRelatedFiles reports its own errors, so it
                    // does not throw out of here.
                    IBeforeSaveEventArgs beforeSaveEventArgs   = new BeforeSaveEventArgs(false);
                    Model.RaiseBeforeSave(beforeSaveEventArgs);

                    try
                    {
                        SaveTemplateRelatedFiles();
                    }
                    finally
                    {
                        Model.RaiseAfterSave();
                    }
                }
            }
        }

        internal FindReplaceRefsResult FindReplaceRefs(FindReplaceNameList findReplaceNameList, FindReplaceTmplList findReplaceTmplList, string parentComponentName, bool convertMultipleChoice, bool createTextVar, bool readOnly)
        {
            // Passed through unchanged; the model does the work of finding and replacing the
            // references.
            return Model.FindReplaceReferences(findReplaceNameList, findReplaceTmplList, parentComponentName, convertMultipleChoice, createTextVar, readOnly);
        }

        #endregion //View Model Commands

        #region Event Management

        /// <summary>
        /// Each aggregator subscription goes through the extension that takes _refCount by
        /// reference, and UnSubscribeFromEvents mirrors every one of them. EditTemplate handles
        /// both EditTemplateEvent and CleanTemplateInstalledEvent, so installing a clean template
        /// opens it the same way an edit request does.
        /// </summary>
        public override void SubscribeToEvents()
        {
            _eventAggregator.SubscribeToEvent<CreateInsertedTemplateEvent, CreateInsertedTemplateEventParam>(CreateInsertedTemplate, ref _refCount);
            _eventAggregator.SubscribeToEvent<EditTemplateEvent, string>(this.EditTemplate, ref _refCount); 
            _eventAggregator.SubscribeToEvent<EditTemplatePropertiesEvent, string>(this.EditTemplatePropertiesForPath, ref _refCount);
            _eventAggregator.SubscribeToEvent<ActivateComponentStudioEvent, string>(this.ShowComponentStudio, ref _refCount);
            _eventAggregator.SubscribeToEvent<GoToErrorLocationEvent, ParserStackEntry>(this.InProcessGoToErrorLocation, ref _refCount);
            _eventAggregator.SubscribeToEvent<DisplayTranslationErrorEvent, string>(this.DisplayTranslationError, ref _refCount);
            _eventAggregator.SubscribeToEvent<CleanTemplateInstalledEvent, string>(this.EditTemplate, ref _refCount);
            _eventAggregator.SubscribeToEvent<DirectFieldEditorShowEvent, DirectFieldEditorRequestContext>(this.ShowSizedDirectFieldEditor, ref _refCount);

            //Subscribe to model events
            Model.SelectionChanged += new EventHandler<EventArgs>(Model_SelectionChanged);
            Model.FieldAppearanceSettingChanged += Model_FieldAppearanceSettingChanged;
            // These two handlers set and clear _inProgramaticSave, which BeforeSave checks before
            // handling a save from Word.
            Model.BeginProgramaticSave += Model_BeginProgramaticSave;
            Model.EndProgramaticSave += Model_EndProgramaticSave;

            // The tracking database manager is a singleton instance, so its event keeps a
            // reference to this view model until the handler is removed in UnSubscribeFromEvents.
            TrackingDatabaseManager.Instance.WorkspaceUpdated += this.WorkspaceUpdated;

            // The base subscriptions are made after this class's own.
            base.SubscribeToEvents();
        }

        public override void UnSubscribeFromEvents()
        {
            // Removes the same eight aggregator handlers in the same order, with the same
            // _refCount passed by reference.
            _eventAggregator.UnSubscribeFromEvent<CreateInsertedTemplateEvent, CreateInsertedTemplateEventParam>(CreateInsertedTemplate, ref _refCount);
            _eventAggregator.UnSubscribeFromEvent<EditTemplateEvent, string>(this.EditTemplate, ref _refCount);
            _eventAggregator.UnSubscribeFromEvent<EditTemplatePropertiesEvent, string>(this.EditTemplatePropertiesForPath, ref _refCount);
            _eventAggregator.UnSubscribeFromEvent<ActivateComponentStudioEvent, string>(this.ShowComponentStudio, ref _refCount);
            _eventAggregator.UnSubscribeFromEvent<GoToErrorLocationEvent, ParserStackEntry>(this.InProcessGoToErrorLocation, ref _refCount);
            _eventAggregator.UnSubscribeFromEvent<DisplayTranslationErrorEvent, string>(this.DisplayTranslationError, ref _refCount);
            _eventAggregator.UnSubscribeFromEvent<CleanTemplateInstalledEvent, string>(this.EditTemplate, ref _refCount);
            _eventAggregator.UnSubscribeFromEvent<DirectFieldEditorShowEvent, DirectFieldEditorRequestContext>(this.ShowSizedDirectFieldEditor, ref _refCount);

            // Removing SelectionChanged with a newly created delegate still detaches the original,
            // because delegate equality compares target and method.
            Model.FieldAppearanceSettingChanged -= Model_FieldAppearanceSettingChanged;
            Model.BeginProgramaticSave -= Model_BeginProgramaticSave;
            Model.EndProgramaticSave -= Model_EndProgramaticSave;
            // Unsibscribe model events
            Model.SelectionChanged -= new EventHandler<EventArgs>(Model_SelectionChanged);

            TrackingDatabaseManager.Instance.WorkspaceUpdated -= this.WorkspaceUpdated;

            // The base subscriptions are removed last, mirroring SubscribeToEvents.
            base.UnSubscribeFromEvents();
        }
        #endregion // Event Management

        #region Public/Internal Properties
        /// <summary>
        /// Set once in the constructor; used by CreateInsertedTemplateAsync and SaveTemplateAs.
        /// </summary>
        private IWordCreateTemplateService CreateTemplateService { get; }

        #endregion //Public/internal Properties

        #region Service calls

        /// <summary>
        /// Create an inserted template.
        /// </summary>
        /// <param name="eventParam">The parameter for call back.</param>
        private void CreateInsertedTemplate(CreateInsertedTemplateEventParam eventParam)
        {
            // The file path is split into folder and file name. The running task is stored on the
            // event parameter so whoever published the event can observe it through that object,
            // and this handler returns without waiting.
            eventParam.CreationTask = CreateInsertedTemplateAsync(Path.GetDirectoryName(eventParam.TemplateFilePath),
                                                                  Path.GetFileName(eventParam.TemplateFilePath),
                                                                  eventParam.Title, eventParam.Description,
                                                                  eventParam.RangeStart, eventParam.RangeEnd);
        }

        /// <summary>
        /// The async method to create the inserted template.
        /// </summary>
        /// <param name="workspaceFolderPath">The template folder.</param>
        /// <param name="templateFileName">Name of the template file</param>
        /// <param name="title">The template title</param>
        /// <param name="description">The template description</param>
        /// <param name="rangeStart">The insertion range start</param>
        /// <param name="rangeEnd">The insertion range end</param>
        private async Task CreateInsertedTemplateAsync(string workspaceFolderPath, string templateFileName, string title,
                                                       string description, int rangeStart, int rangeEnd)
        {
            // Records whether blocking succeeded, so the finally block only re-allows background
            // translation when it was actually blocked; if the block call itself throws, nothing
            // is unblocked.
            bool backgroundTranslationBlocked = false;
            try
            {
                // Every service entry point in this class calls this before its first await.
                WordTemplateView.InitializeSynchronizationContext();

                // block background translation
                await CreateTemplateService.BlockBackgroundTranslationAsync(workspaceFolderPath, templateFileName);
                backgroundTranslationBlocked = true;

                // The new template takes the requested title and description and the initial
                // settings for the Word template file type. It points to the same component as the
                // current template and is marked auxiliary-only.
                TemplateProperties templateProperties = new TemplateProperties
                {
                    TemplateTitle = title,
                    TemplateDescription = description,
                };
                templateProperties.SetInitialTemplateProps(FileType.MSWordTemplateX);
                templateProperties.PointedToCmp = this.Model.TemplateRepositoryContext.TemplateProperties.PointedToCmp;
                templateProperties.AuxiliaryTemplateOnly = true;

                // Inserting the child changes the source template's properties, so the templates
                // list is refreshed afterwards through UpdateTemplatesListEvent.
                await CreateTemplateService.CreateInsertedTemplateAsync(workspaceFolderPath, templateFileName, templateProperties, rangeStart, rangeEnd);
                // The source template properties was changed when we inserted the child template. We need to update its json.
                EventAggregator.GetEvent<Views.Developer.UpdateTemplatesListEvent>().Publish(true);
            }
            catch (Exception ex)
            {
                Logger.Log.Exception(ex);
                // The error message is formatted from the full target path and the exception text.
                // Nothing is rethrown, so the task stored on the event parameter completes
                // normally even on failure.
                MessageBoxRequest.Raise(new MessageBoxRequestContext(String.Format(s_resourceAccessor.GetLocalizedString("CreateTemplateError"), Path.Combine(workspaceFolderPath, templateFileName), ex.Message))
                    {Button = MessageBoxButton.OK, Image = MessageBoxImage.Hand});
            }
            finally
            {
                if (backgroundTranslationBlocked)
                {
                    // Runs after success or failure, but only when the earlier block call
                    // succeeded.
                    await CreateTemplateService.AllowBackgroundTranslationAsync(workspaceFolderPath, templateFileName);    
                }
            }
        }

        /// <summary>
        /// Async method to prepare EvmeDex with templateFilePath loaded.
        /// </summary>
        /// <param name="templateFilePath">The template file path.</param>
        /// <returns>The Task object.</returns>
        private async Task EditTemplateAsync(string templateFilePath)
        {
            // The argument check throws before the try, so a null or empty path is not turned into
            // a message box. Because it sits in an async method the exception is stored on the
            // returned task, and EditTemplate then rethrows it from its async void body.
            if (String.IsNullOrEmpty(templateFilePath))
                throw new ArgumentException("templateFilePath");

            try
            {
                WordTemplateView.InitializeSynchronizationContext();

                // An IpcProcessTerminatedException is dropped without logging or a message; any
                // other exception is logged and shown with the path.
                await EditTemplateService.EditTemplateAsync(templateFilePath);
            }
            catch (IpcProcessTerminatedException)
            {
                // swallow
            }
            catch (Exception ex)
            {
                Logger.Log.Exception(ex);
                MessageBoxRequest.Raise(new MessageBoxRequestContext(String.Format(s_resourceAccessor.GetLocalizedString("EditTemplateError"), templateFilePath, ex.Message))
                    { Button = MessageBoxButton.OK, Image = MessageBoxImage.Hand });
            }
        }

        /// <summary>
        /// Sync method for WordTemplateView to handle the EditTemplate event sent across pub sub event aggregator
        /// </summary>
        /// <param name="templateFilePath">The template file path.</param>
        private async void EditTemplate(string templateFilePath)
        {
            // Aggregator handlers take an action with no result, so this async void wrapper starts
            // the task and awaits it.
            await EditTemplateAsync(templateFilePath);
        }

        /// <summary>
        /// Displays the component studio at the current component.
        /// </summary>
        private void ShowComponentStudio()
        {
            // The wait cursor stays for the whole synchronous base call and is restored when the
            // using block disposes it.
            using (new WaitCursor())
            {
                WordTemplateView.InitializeSynchronizationContext();
                base.ShowComponentStudio(null);
            }
        }

        /// <summary>
        /// Declared with new, so it hides the base method of the same name. Both the
        /// ActivateComponentStudioEvent subscription and the parameterless overload end in
        /// base.ShowComponentStudio wrapped in a wait cursor.
        /// </summary>
        private new void ShowComponentStudio(string componentName = null)
        {
            using (new WaitCursor())
            {
                WordTemplateView.InitializeSynchronizationContext();
                base.ShowComponentStudio(componentName);
            }
        }

        /// <summary>
        /// Shows the template properties dialog.
        /// </summary>
        private void EditTemplateProperties()
        {
            WordTemplateView.InitializeSynchronizationContext();
            // The cast to string selects the string overload of EditTemplateProperties; a null
            // path passes no explicit template path.
            EditTemplateProperties((string)null);
        }

        /// <summary>
        /// Shown as the display name in the about dialog.
        /// </summary>
        protected override string ApplicationName => "EvmeDex Author Add-in for Word";

        private void ShowAboutDialog()
        {
            Assembly thisExe = Assembly.GetExecutingAssembly();
            ImageSource imageSource = null;
            try
            {
                // The icon is loaded from a pack URI inside the add-in assembly. Any failure is
                // swallowed and leaves imageSource null, so the about dialog still opens without
                // an icon.
                imageSource = BitmapFrame.Create(new Uri("pack://application:,,,/EvmeDex.Platform.WordAddIn;component/Resources/HD6_256.ico", UriKind.RelativeOrAbsolute));
            }
            catch
            {
            }
            AboutDialogInteractionRequest aboutWindowRequest = new AboutDialogInteractionRequest(EvmeDex.Platform.WordAddIn.Properties.Resources.AboutDialogTitle, thisExe)
            {
                DisplayName = this.ApplicationName,
                DisplayIcon = imageSource
            };

            // The dialog returns nothing to act on, so its callback is empty.
            _dialogService.ShowNotification("AboutDialogView", aboutWindowRequest, r => {});
        }

        /// <summary>
        /// Sync method to call the open workspace task with unknown window handle
        /// </summary>
        private async void GotoWorkspace()
        {
            // Same pattern as the other entry points: set the synchronization context, await, drop
            // IpcProcessTerminatedException, and log and show any other exception with the
            // application name as the caption.
            try
            {
                WordTemplateView.InitializeSynchronizationContext();
                await OpenWorkspaceAsync();
            }
            catch (IpcProcessTerminatedException)
            {
                // swallow
            }
            catch (Exception ex)
            {
                Logger.Log.Exception(ex);
                MessageBoxRequest.Raise(new MessageBoxRequestContext(String.Format(WordAddIn.Properties.Resources.GoToWorkspaceError, ex.Message), WordAddIn.Properties.Resources.ApplicationName)
                    { Button = MessageBoxButton.OK, Image = MessageBoxImage.Hand });
            }
        }
        private bool CanTest()
        {
            // Test stays disabled while test preparation is running; OnInTestPreparationChanged
            // makes the command read this again.
            return Model != null && !InTestPreparation;
        }

        /// <summary>
        /// Sync method to call interview
        /// </summary>
        private async void Test()
        {
            try
            {
                WordTemplateView.InitializeSynchronizationContext();
                // Termination of the IPC process and user cancellation are both dropped silently;
                // the other exceptions are handled by type below.
                await TestAsync();
            }
            catch (IpcProcessTerminatedException)
            {
                // swallow
            }
            catch (OperationCanceledException)
            {
                // swallow - user cancelled
            }
            catch (ComponentFileSaveException ex)
            {
                Logger.Log.Exception(ex);

                // When component data cannot be saved, a recovery file is written and its path is
                // put into the message, so the user can find the data that was kept.
                string templateOnlyFile = Model.WriteRecoveryComponentFile();

                MessageBoxRequest.Raise(new MessageBoxRequestContext(String.Format(WordAddIn.Properties.Resources.SaveTemplateErrorWithRecovery, ex.Message, templateOnlyFile))
                    { Button = MessageBoxButton.OK, Image = MessageBoxImage.Hand });
            }
            catch (Exception ex)
            {
                string errorMsg = null;

                FaultException<ExceptionDetail> fe;
                // A service fault carries the remote exception's details. Its type and message are
                // logged together with the stack trace, and shown as, for example, "Exception
                // type: X", a newline, then "Error message: Y".
                if ((fe = ex as FaultException<ExceptionDetail>) != null)
                {
                    Logger.Log.FaultException(fe.Detail.Type, fe.Detail.Message, fe.Detail.StackTrace);

                    errorMsg = "Exception type: " + fe.Detail.Type.ToString() + "\nError message: " + fe.Detail.Message;
                }
                else
                {
                    Logger.Log.Exception(ex);
                    errorMsg = ex.Message;
                }

                // Any other exception is logged and shown with its own message; both kinds use the
                // TestInterviewError format.
                MessageBoxRequest.Raise(new MessageBoxRequestContext(String.Format(WordAddIn.Properties.Resources.TestInterviewError, errorMsg), s_resourceAccessor.GetLocalizedString("ApplicationName"))
                    { Button = MessageBoxButton.OK, Image = MessageBoxImage.Hand });
            }
        }

        internal void DeleteCurrentField()
        {
            // Handed straight to the model, which removes the field at the current position.
            Model.DeleteCurrentField();
        }

        private void EditFieldAppearance()
        {
            // The dialog edits a clone of the field appearance model, so cancelling leaves the
            // model's settings unchanged.
            var requestContext = new EditFieldAppearanceRequestContext(s_resourceAccessor.GetLocalizedString("FieldAppearanceTitle"), this.Model.FieldAppearanceModel.Clone());

            // The callback is async and nothing awaits it, so failures in the forced update are
            // caught and reported inside it.
            _dialogService.ShowNotification("FieldAppearanceView", requestContext, async r =>
            {
                if (requestContext.Confirmed)
                {
                    // When the settings differ, only the model property is assigned. When they are
                    // equal, fields are updated only if the user asked for it through
                    // ForceFieldUpdate.
                    if (!requestContext.FieldAppearanceModel.Equals(Model.FieldAppearanceModel))
                    {
                        Model.FieldAppearanceModel = requestContext.FieldAppearanceModel;
                    }
                    else if (requestContext.ForceFieldUpdate)
                    {
                        try
                        {
                            await UpdateFieldAppearanceAsync();
                        }
                        catch (Exception err)
                        {
                            Logger.Log.Exception(err);
                            // The exception is logged and only its message is shown, with no
                            // caption or icon set.
                            MessageBoxRequest.Raise(new MessageBoxRequestContext(err.Message));
                        }
                    }
                }
            });
        }

        /// <summary>
        /// An async void event handler cannot pass exceptions back to the model, so every failure
        /// is logged and shown here.
        /// </summary>
        private async void Model_FieldAppearanceSettingChanged(object sender, EventArgs e)
        {
            try
            {
                await UpdateFieldAppearanceAsync();
            }
            catch (Exception err)
            {
                Logger.Log.Exception(err);
                MessageBoxRequest.Raise(new MessageBoxRequestContext(err.Message));
            }
        }

        private void Model_BeginProgramaticSave(object sender, EventArgs e)
        {
            // Raised by the model around saves it starts itself; BeforeSave ignores saves while
            // this is set.
            _inProgramaticSave = true;
        }

        private void Model_EndProgramaticSave(object sender, EventArgs e)
        {
            _inProgramaticSave = false;
        }

        private void Model_SelectionChanged(object sender, EventArgs e)
        {
            // A synchronous save left pending by BeforeClose is closed off here. After-save is
            // raised once and the flag cleared even if a handler throws, so the before-save raised
            // in BeforeClose still gets its after-save.
            if (_inSynchronousSave)
            {
                try
                {
                    Model.RaiseAfterSave();
                }
                finally
                {
                    _inSynchronousSave = false;
                }
            }
        }

        private void MessageBoxRequest_DisplayMessageBox(object sender, MessageBoxEventArgs e)
        {
            // Passes the specification on unchanged to this view model's MessageBoxRequest.
            MessageBoxRequest.Raise(e.MessageBoxSpecification);
        }

        private void WorkspaceUpdated(object sender, WorkspaceUpdatedEventArgs e)
        {
            // Matches when the template's folder equals the updated workspace folder ignoring
            // case, for example Work\Letters and work\letters; other workspaces are ignored.
            if (Path.GetDirectoryName(Model.TemplateFilePath).Equals(e.WorkspaceFolderPath, StringComparison.OrdinalIgnoreCase))
            {
                // The workspace of this template was updated, so refresh the templates list.
                EventAggregator.GetEvent<Views.Developer.UpdateTemplatesListEvent>().Publish(true);
            }
        }

        /// <summary>
        /// Retrieves the pending toolpane state and saves it to the registry. Called before the template or word is saved.
        /// </summary>
        private void BeforeSave(WordBeforeSaveArgs args)
        {
            // Component data is requested before every save, including programmatic ones, which
            // the check below otherwise ignores.
            SendThrottledComponentDataRequestedEvent();

            // Saves started by the model or by the Save As below fall through with nothing more
            // done.
            if (!_inProgramaticSave)
            {
                if (args.ShowSaveAsDialog)
                {
                    // workaround being unable to control the Save As dialog
                    args.ShowSaveAsDialog = false;
                    // Word's save is cancelled and its Save As dialog suppressed, so the add-in's
                    // own dialog and SaveTemplateAs handle the new file name.
                    args.Cancel = true;

                    IBeforeSaveEventArgs beforeSaveArgs = new BeforeSaveEventArgs(false);
                    // If a before-save listener cancels, no dialog is shown and no after-save is
                    // raised.
                    Model.RaiseBeforeSave(beforeSaveArgs);

                    if (!beforeSaveArgs.Cancel)
                    {
                        // The dialog proposes the current file name in the template's folder.
                        // OverwritePrompt is off because SaveTemplateAs makes its own overwrite
                        // check, which also covers the config and component files.
                        SaveFileDialogRequestContext requestContext = new SaveFileDialogRequestContext(Properties.Resources.SaveTemplateAsDialogTitle)
                        {
                            FileName = Path.GetFileName(TemplateFilePath),
                            AddExtension = false,
                            CheckFileExists = false,
                            CheckPathExists  = true,
                            DereferenceLinks = true,
                            DefaultExt = Util.GetFileExt(FileType.MSWordTemplateX),
                            Filter = s_resourceAccessor.GetLocalizedString("WordDocument") + "|*" + Util.GetFileExt(FileType.MSWordDocumentX),
                            FilterIndex = 0,
                            ValidateNames = true,
                            OverwritePrompt = false,
                            InitialDirectory = Path.GetDirectoryName(TemplateFilePath),
                        };

                        // Raise runs the dialog before returning, so DialogResult and FileName are
                        // already filled in when they are read.
                        SaveTemplateDialogRequest.Raise(requestContext);
                        if (requestContext.DialogResult)
                        {
#pragma warning disable VSTHRD101 // Avoid unsupported async delegates
                            // InvokeAsync queues the Save As to run after Word's before-save call
                            // has returned. While it runs, the programmatic-save flag makes any
                            // save Word raises pass through BeforeSave untouched, and finally
                            // clears the flag and raises after-save.
                            s_uiDispatcher.InvokeAsync(async () =>
                                                       {
                                                           try
                                                           {
                                                               _inProgramaticSave = true;
                                                               await SaveTemplateAs(requestContext.FileName);
                                                           }
                                                           finally
                                                           {
                                                               _inProgramaticSave = false;
                                                               Model.RaiseAfterSave();
                                                           }
                                                       });
#pragma warning restore VSTHRD101 // Avoid unsupported async delegates
                        }
                        else
                        {
                            // The dialog was cancelled, so after-save is raised to match the
                            // before-save above.
                            Model.RaiseAfterSave();
                        }
                    }
                }
                else if (_inSynchronousSave)
                {
                    // BeforeClose has already raised before-save and set the flag, so the related
                    // files are saved here without queuing. Then after-save is raised and the flag
                    // cleared, even if saving throws.
                    try
                    {
                        SaveTemplateRelatedFiles();
                    }
                    finally
                    {
                        Model.RaiseAfterSave();
                        _inSynchronousSave = false;
                    }
                }
                else
                {
                    // An ordinary save: a cancel from a before-save listener cancels Word's save
                    // too.
                    IBeforeSaveEventArgs tmplBeforeSaveArgs = new BeforeSaveEventArgs(false);
                    Model.RaiseBeforeSave(tmplBeforeSaveArgs);

                    if (tmplBeforeSaveArgs.Cancel)
                    {
                        args.Cancel = true;
                    }
                    else
                    {
#pragma warning disable VSTHRD101 // Avoid unsupported async delegates
                        // Otherwise Word's save goes ahead. The related files are saved
                        // asynchronously once this call returns, and after-save follows in every
                        // case.
                        s_uiDispatcher.InvokeAsync(async () =>
                        {
                            try
                            {
                                await SaveTemplateRelatedFilesAsync();
                            }
                            finally
                            {
                                Model.RaiseAfterSave();
                            }
                        });
#pragma warning restore VSTHRD101 // Avoid unsupported async delegates
                    }
                }
            }
        }

        /// <summary>
        /// Saves component data to the cache. Called before the template or Word is closed.
        /// </summary>
        private void BeforeClose(WordBeforeCloseArgs args)
        {
            // Component data is requested first; then the model's before-close listeners can
            // cancel, and a cancel skips every save step.
            SendThrottledComponentDataRequestedEvent();
            Model.RaiseBeforeClose(args);

            if (!args.Cancel)
            {
                // A modified template file raises before-save now, and a cancel stops the close.
                // The flag then makes the save Word performs next run the synchronous path in
                // BeforeSave.
                if (Model.IsTemplateFileModified)
                {
                    IBeforeSaveEventArgs beforeSaveArgs = new BeforeSaveEventArgs(false);
                    Model.RaiseBeforeSave(beforeSaveArgs);

                    if (beforeSaveArgs.Cancel)
                    {
                        args.Cancel = true;
                        return;
                    }

                    _inSynchronousSave = true; // Force Word to do an actual save so that we will receive a pre-save event.
                }
                else if ((!Model.ComponentRepositoryContext.IsReadOnly && (Model.ComponentRepositoryContext.IsModified && ContentRepository.GetComponentRepositoryContextReferenceCount(Model.ComponentRepositoryContext) == 1))
                    || (!Model.TemplateRepositoryContext.TemplateProperties.IsReadOnly && Model.TemplateRepositoryContext.TemplateProperties.IsModified))
                {
                    // This branch is entered when the components alone (writable, modified, sole
                    // reference) or the template properties alone (writable, modified) need
                    // saving. The message names what was modified: both flags give the combined
                    // text, only the component flag gives the components text, and anything else
                    // gives the properties text.
                    bool componentModified = Model.ComponentRepositoryContext.IsModified;
                    bool templatePropertiesModified = Model.TemplateRepositoryContext.TemplateProperties.IsModified;
                    string message;

                    if (componentModified && templatePropertiesModified)
                    {
                        message = s_resourceAccessor.GetLocalizedString("SaveComponentsAndTemplatePropertiesMessage");
                    }
                    else if (componentModified)
                    {
                        message = s_resourceAccessor.GetLocalizedString("SaveComponentsMessage");
                    }
                    else
                    {
                        message = s_resourceAccessor.GetLocalizedString("SaveTemplatePropertiesMessage");
                    }

                    // Yes saves, No closes without saving, and Cancel sets args.Cancel so Word
                    // keeps the template open.
                    MessageBoxRequestContext messageBoxContext = new MessageBoxRequestContext(message)
                        { Button = MessageBoxButton.YesNoCancel, Image = MessageBoxImage.Question };
                    MessageBoxRequest.Raise(messageBoxContext);

                    if (messageBoxContext.Result == MessageBoxResult.Yes)
                    {
                        IBeforeSaveEventArgs tmplBeforeSaveArgs = new BeforeSaveEventArgs(false);
                        Model.RaiseBeforeSave(tmplBeforeSaveArgs);

                        // A before-save cancel here also cancels the close, and no after-save is
                        // raised.
                        if (tmplBeforeSaveArgs.Cancel)
                        {
                            args.Cancel = true;
                            return;
                        }

                        try
                        {
                            // The related files are saved without queuing, since the close
                            // continues right after this handler returns; after-save follows even
                            // if saving throws.
                            SaveTemplateRelatedFiles();
                        }
                        finally
                        {
                            Model.RaiseAfterSave();
                        }
                    }
                    else if (messageBoxContext.Result == MessageBoxResult.Cancel)
                    {
                        args.Cancel = true;
                    }
                }
            }
        }

        /// <summary>
        /// Save the template file under another name or location.
        /// </summary>
        /// <param name="saveAsFilePath">the save as file path</param>
        private async Task SaveTemplateAs(string saveAsFilePath)
        {
            try
            {
                bool okToContinue = true;

                // Saving to the current file path, compared ignoring case, skips all overwrite
                // checks.
                if (!saveAsFilePath.Equals(Model.TemplateRepositoryContext.FilePath, StringComparison.OrdinalIgnoreCase))
                {
                    // From the target folder, file name and current template properties, the
                    // helper works out the target template, config and component file names and
                    // whether each already exists.
                    TemplateCreationHelper helper = new TemplateCreationHelper(Path.GetDirectoryName(saveAsFilePath), Path.GetFileName(saveAsFilePath), Model.TemplateRepositoryContext.TemplateProperties);
                    // The component file counts only when the target folder differs from the
                    // current template's folder; saving into the same folder never lists it, even
                    // when the file exists.
                    bool promtop = !helper.WorkspaceFolderPath.Equals(Path.GetDirectoryName(Model.TemplateRepositoryContext.FilePath), StringComparison.OrdinalIgnoreCase) && helper.ComponentFileExists;

                    if (helper.TemplateFileExists || helper.ConfigFileExists || promtop)
                    {
                        // Each existing file goes on its own line, indented by five spaces, into
                        // the overwrite prompt.
                        StringBuilder fileList = new StringBuilder();

                        if (helper.TemplateFileExists)
                        {
                            fileList.AppendLine("     " + helper.TemplateFileName);
                        }

                        if (helper.ConfigFileExists)
                        {
                            fileList.AppendLine("     " + helper.ConfigFileName);
                        }

                        if (promtop)
                        {
                            fileList.AppendLine("     " + helper.ComponentFileName);
                        }

                        MessageBoxRequestContext messageBoxContext = new MessageBoxRequestContext(string.Format(EvmeDex.Platform.WordAddIn.Properties.Resources.SaveTemplateAsOverwritePromptMessage, fileList.ToString()), Properties.Resources.SaveTemplateAsDialogTitle)
                            { Button = MessageBoxButton.OKCancel, Image = MessageBoxImage.Warning };
                        MessageBoxRequest.Raise(messageBoxContext);
                        // Only OK continues; Cancel or closing the prompt leaves okToContinue
                        // false and nothing is saved.
                        okToContinue = (messageBoxContext.Result == MessageBoxResult.OK);

                        if (okToContinue)
                        {
                            // The same builder is reused to list files that exist but cannot be
                            // opened for writing; if any is found, an error is shown and the save
                            // is abandoned.
                            fileList.Clear();

                            if (helper.TemplateFileExists && !CanWriteFile(helper.TemplateFilePath))
                            {
                                fileList.AppendLine("     " + helper.TemplateFileName);
                            }

                            if (helper.ConfigFileExists && !CanWriteFile(helper.ConfigFilePath))
                            {
                                fileList.AppendLine("     " + helper.ConfigFileName);
                            }

                            if (promtop && !CanWriteFile(helper.ComponentFilePath))
                            {
                                fileList.AppendLine("     " + helper.ComponentFileName);
                            }

                            if (fileList.Length > 0)
                            {
                                messageBoxContext = new MessageBoxRequestContext(string.Format(EvmeDex.Platform.WordAddIn.Properties.Resources.SaveTemplateAsCannotWriteFileError, fileList.ToString()), Properties.Resources.SaveTemplateAsDialogTitle)
                                    { Button = MessageBoxButton.OK, Image = MessageBoxImage.Warning };
                                MessageBoxRequest.Raise(messageBoxContext);
                                okToContinue = false;
                            }
                        }
                    }
                }

                if (okToContinue)
                {
                    // The save goes through the create-template service with the current template
                    // repository context.
                    await CreateTemplateService.SaveTemplateAsAsync(saveAsFilePath, Model.TemplateRepositoryContext);
                }
            }
            catch (ComponentFileSaveException ex)
            {
                Logger.Log.Exception(ex);

                // A component save failure writes a recovery file and names it in the message; all
                // other failures are logged and shown. Nothing is rethrown to the queued caller.
                string templateOnlyFile = Model.WriteRecoveryComponentFile();

                MessageBoxRequest.Raise(new MessageBoxRequestContext(String.Format(WordAddIn.Properties.Resources.SaveTemplateAsErrorWithRecovery, ex.Message, templateOnlyFile))
                    { Button = MessageBoxButton.OK, Image = MessageBoxImage.Hand });
            }
            catch (Exception ex)
            {
                Logger.Log.Exception(ex);
                MessageBoxRequest.Raise(new MessageBoxRequestContext(String.Format(WordAddIn.Properties.Resources.SaveTemplateAsError, ex.Message))
                    { Button = MessageBoxButton.OK, Image = MessageBoxImage.Hand });
            }
        }

        private bool CanWriteFile(string filePath)
        {
            FileStream fs = null;

            try
            {
                // Probes by opening the existing file for writing without writing anything;
                // FileMode.Open does not create or truncate the file. A missing file, denied
                // access or a lock held by another process all end in the catch and return false.
                fs = File.Open(filePath, FileMode.Open, FileAccess.Write);
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                if (fs != null)
                {
                    // The probe stream is closed in every case, so the check does not itself keep
                    // the file locked.
                    fs.Close();
                }
            }
        }

        private void SaveTemplateRelatedFiles()
        {
            try
            {
                // Errors are reported here and not rethrown, so callers that raise after-save in a
                // finally block always reach it.
                Model.SaveTemplateRelatedFiles();
            }
            catch (ComponentFileSaveException ex)
            {
                Logger.Log.Exception(ex);

                // A component save failure writes a recovery file, and its path appears in the
                // message.
                string templateOnlyFile = Model.WriteRecoveryComponentFile();

                MessageBoxRequest.Raise(new MessageBoxRequestContext(String.Format(WordAddIn.Properties.Resources.SaveTemplateErrorWithRecovery, ex.Message, templateOnlyFile))
                    { Button = MessageBoxButton.OK, Image = MessageBoxImage.Hand });
            }
            catch (Exception ex)
            {
                Logger.Log.Exception(ex);
                MessageBoxRequest.Raise(new MessageBoxRequestContext(String.Format(WordAddIn.Properties.Resources.SaveTemplateError, ex.Message))
                    { Button = MessageBoxButton.OK, Image = MessageBoxImage.Hand });
            }
        }

        private async Task SaveTemplateRelatedFilesAsync()
        {
            try
            {
                // Same handling as the synchronous version, for the save BeforeSave queues on the
                // dispatcher.
                await Model.SaveTemplateRelatedFilesAsync();
            }
            catch (ComponentFileSaveException ex)
            {
                Logger.Log.Exception(ex);

                string templateOnlyFile = Model.WriteRecoveryComponentFile();

                MessageBoxRequest.Raise(new MessageBoxRequestContext(String.Format(WordAddIn.Properties.Resources.SaveTemplateErrorWithRecovery, ex.Message, templateOnlyFile))
                    { Button = MessageBoxButton.OK, Image = MessageBoxImage.Hand });
            }
            catch (Exception ex)
            {
                Logger.Log.Exception(ex);
                MessageBoxRequest.Raise(new MessageBoxRequestContext(String.Format(WordAddIn.Properties.Resources.SaveTemplateError, ex.Message))
                    { Button = MessageBoxButton.OK, Image = MessageBoxImage.Hand });
            }
        }

        private void Close()
        {
            // Word calls this after the template has closed, and it leads to Dispose.
            Dispose();
        }

        private bool CanOpenDirectFieldEditor()
        {
            // A selected field can always be edited directly.
            if (this.Model.SelectedField != null)
            {
                return true;
            }

            // With no selected field, the editor is offered only when the selection contains no
            // paragraph mark and no fields, such as an empty insertion point or text within one
            // paragraph; text spanning a "\r" disables it.
            return !this.Model.Selection.Text.Contains("\r") && this.Model.Selection.Fields.Count == 0;
        }

        private void ShowSizedDirectFieldEditor(DirectFieldEditorRequestContext ctx)
        {
            // The show event may carry no context, in which case nothing is shown.
            if (ctx == null)
            {
                return;
            }

            // The text is captured before the dialog opens, so the callback can tell whether an
            // existing field was edited at all.
            var oldText = this.Model.SelectedField != null ? this.Model.SelectedField.ToString() : this.Model.Selection.Text;
            _dialogService.ShowNotification("DirectFieldEditorView", ctx, r =>
            {
                if (ctx.Confirmed)
                {
                    // An existing field whose text is unchanged is left alone, keeping the
                    // document and its undo history unchanged.
                    if (this.Model.SelectedField != null && ctx.FieldText == oldText)
                    {
                        return;
                    }

                    // The reader parses against the components of the template's current component
                    // repository.
                    var reader = new FieldReader(new FieldComponentCollection(Model.ComponentRepositoryContext));

                    if (!string.IsNullOrWhiteSpace(ctx.FieldText))
                    {
                        // Text that does not parse as a field is kept, wrapped as an expression
                        // field whose statement is the raw text.
                        reader.TryParseField(ctx.FieldText, Model.NewFieldId(), out Field fld);

                        if (fld == null)
                        {
                            fld = new ExpressionField(Model.NewFieldId()) {Statement = ctx.FieldText};
                        }
                        
                        // A selected field is replaced in place. Otherwise the selection is
                        // replaced inside one undo group with programmatic selection changes
                        // marked, and both are ended in finally even if the insert fails.
                        if (this.Model.SelectedField != null)
                        {
                            this.Model.ReplaceField(this.Model.SelectedField, fld);
                        }
                        else
                        {
                            FieldEditorTemplateModel fieldModel = new FieldEditorTemplateModel(this.Model);

                            try
                            {
                                fieldModel.BeginUndoGroup("Insert EvmeDex field(s).");
                                fieldModel.BeginProgSelChange();
                                fieldModel.ReplaceSelectionWithField(fld);
                            }
                            finally
                            {
                                fieldModel.EndProgSelChange();
                                fieldModel.EndUndoGroup();
                            }
                        }

                        // Afterwards the selection is placed after the new field.
                        Model.MoveSelectionAfterField(fld);
                    }
                    else
                    {
                        // Empty or whitespace text deletes a selected field; with no selected
                        // field, it does nothing.
                        if (Model.SelectedField != null)
                        {
                            // we know there's not a text selection since the direct field editor is only available if
                            // there is only a selected field OR if there's an IP.
                            bool undoGroup = false;

                            try
                            {
                                Model.BeginUndoGroup("Delete field");
                                // The flag is set only after BeginUndoGroup returns, so
                                // EndUndoGroup runs only for a group that was actually opened.
                                undoGroup = true;
                                this.Model.DeleteField(this.Model.SelectedField);
                            }
                            catch
                            {
                                throw;
                            }
                            finally
                            {
                                if (undoGroup)
                                {
                                    Model.EndUndoGroup();
                                }
                            }
                        }
                    }
                }
            });
        }

        private void OpenDirectFieldEditor()
        {
            // The guard is checked again here as well as by the command, so a direct call does
            // nothing when the selection is not eligible.
            if (!CanOpenDirectFieldEditor())
            {
                return;
            }

            string fieldText;
            if (this.Model.SelectedField != null)
            {
                fieldText = this.Model.SelectedField.ToString();
            }
            else
            {
                fieldText = Model.Selection.Text;
            }

            // IsNewField is true when no field is selected; the text is then the selected plain
            // text, otherwise the field's text.
            var ctx = new DirectFieldEditorRequestContext("DirectFieldEditorRequest")
            {
                IsNewField = this.Model.SelectedField == null,
                FieldText = fieldText
            };

            // Publishing this does not open the dialog; ShowSizedDirectFieldEditor opens it when a
            // DirectFieldEditorShowEvent carrying a context comes back.
            base.EventAggregator.GetEvent<DirectFieldEditorSizeEvent>()
               .Publish(ctx);
        }

        protected override void Dispose(bool disposing)
        {
            // Repeated calls return at once once _disposed is set.
            if (_disposed) return;

            if (disposing)
            {
                //Record performance metrics
                Logger.Log.ClosingWordTemplate(this.Model.TemplateFilePath);

                // Dispose of view models that we created here.

                if (FieldsViewModel != null)
                {
                    // FieldsViewModel was created in this constructor, so it is disposed here
                    // before the base class cleans up.
                    FieldsViewModel.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        internal void NotifyFileStatusChanged()
        {
            // Forwards the notice of a file status change to the fields pane.
            FieldsViewModel.NotifyFileStatusChanged();
        }

        protected override void GoToTextTemplateErrorLocation(TextTemplateParserStackEntry parserStackEntry)
        {
            // Field numbers count from 1: with 10 fields, numbers 1 through 10 move the caret,
            // while 0 or 11 are ignored.
            if ((parserStackEntry.FieldNumber > 0) && (parserStackEntry.FieldNumber <= Model.GetFieldCount()))
            {
                Model.GoToFieldLocation(parserStackEntry.FieldNumber, parserStackEntry.FieldPosition);
            }
        }

        protected override void GoToFormTemplateErrorLocation(GraphicalTemplateParserStackEntry parserStackEntry)
        {
            // Throws for every form-template error location.
            throw new NotSupportedException();
        }

        protected override void OnInTestPreparationChanged()
        {
            base.OnInTestPreparationChanged();
            // The base handler runs first, then TestCommand is told to re-read CanTest, which
            // depends on InTestPreparation.
            TestCommand.RaiseCanExecuteChanged();
        }

        #endregion // Service calls
    }
}
