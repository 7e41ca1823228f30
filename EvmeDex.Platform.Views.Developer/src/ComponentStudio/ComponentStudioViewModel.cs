/*
 * Drives the main editing window for one component file. It connects repository change, undo/redo
 * and modified-state events from an IComponentRepositoryContext to WPF commands, docked tool panes
 * and a collection of open editor tabs. Selection changes in the main components list flow through
 * ComponentsViewModel_PropertyChanged into a single preview tab or a multi-selection tab.
 * Event-aggregator events open, activate, rename, convert, duplicate and test components, and jump
 * to error locations. Rename and multiple-choice conversion scan templates and the component file
 * read-only, then run an update pass and apply the renames inside one undo group, reporting to a
 * progress dialog. Closed releases the subscriptions and registrations made in the constructor, so
 * it must run when the window closes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using ActiproSoftware.Windows;
using ActiproSoftware.Windows.Controls;
using ActiproSoftware.Windows.Controls.Docking;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Ipc;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.Actions;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.LocalResources;
using EvmeDex.Platform.Views.Developer.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;
using EvmeDex.Platform.Views.Triggers;
using Component = EvmeDex.Platform.Components.Component;
using Dialog = EvmeDex.Platform.Components.Dialog;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
    public partial class ComponentStudioViewModel : ManagedEventsBaseViewModel
	{
		#region Private Fields

		/// <summary>
		/// The resource accessor.
		/// </summary>
		private static readonly ResourceAccessor sResourceAccessor = new ResourceAccessor("ComponentManagerViewResources");

		/// <summary>
		/// This field holds additional input variables that can be added to any component type.
		/// </summary>
		private static readonly List<DialogItemType> sNewVariableTypes;

		/// <summary>
		/// This field holds additional view only component types that can be added to a component file
		/// when the allowing them flag is set in the registry.
		/// </summary>
		private static readonly List<DialogItemType> sNewMiscComponentTypes;

		/// <summary>
		/// Translation errors shown in the Errors pane. It starts as an empty list, so HasErrors is
		/// false and the Errors getter does not return null before the first translation result is
		/// copied in.
		/// </summary>
		private ReadOnlyList<ErrorInfo> _errors = ReadOnlyList<ErrorInfo>.Empty;

        /// <summary>
        /// Text typed, or picked in the browse dialog, for the shared component file to add.
        /// AddSharedComponentFileCommand's CanExecute reads it, which is why the property setter
        /// re-raises that command's CanExecuteChanged on every change.
        /// </summary>
        private string _newSharedComponentFileName;

        /// <summary>
        /// Backing store for the document tabs. The property setter moves
        /// documentItems_CollectionChanged from the old collection to the new one, so removed
        /// windows are disposed and Close All is re-evaluated.
        /// </summary>
        private DeferrableObservableCollection<IComponentStudioDockingWindow> _openComponentEditorWindows;

        /// <summary>
        /// Docked tool panes in the order the constructor adds them: the components list at index
        /// 0, find results at 1 and errors at 2. CyclePanes depends on these positions, treating 0
        /// and 1 as the neighbours of the document area.
        /// </summary>
        private DeferrableObservableCollection<ToolItemViewModel> _toolWindows;

		/// <summary>
		/// A field representing the busy state.
		/// </summary>
		private bool _isBusy;

		/// <summary>
		/// A field representing the busy message.
		/// </summary>
		private string _busyMessage;

		/// <summary>
		/// A field representing the undo popup timer.
		/// </summary>
		private System.Windows.Threading.DispatcherTimer _undoPopupTimer;

		/// <summary>
		/// A field representing the redo popup timer.
		/// </summary>
		private System.Windows.Threading.DispatcherTimer _redoPopupTimer;

		/// <summary>
		/// A field representing the preview timer.
		/// </summary>
		private System.Windows.Threading.DispatcherTimer _previewTimer;

		/// <summary>
		/// A flag indicating if we used the undo popup.
		/// </summary>
		private bool _undoFlag;

		/// <summary>
		/// A flag indicating if we used the redo popup.
		/// </summary>
		private bool _redoFlag;

        /// <summary>
        /// True only while RenameComponents awaits the rename request. During that time
        /// ComponentCollectionChanged treats a Remove followed by an Add as one component being
        /// replaced, so its open editor is rebound to the new instance instead of being closed.
        /// </summary>
        private bool _inComponentRename;

		/// <summary>
		/// Last refresh failure message shown to the user. Refresh compares new failures against
		/// it, so repeated identical failures produce one message box. It is reset to null after a
		/// successful refresh or when the context is gone.
		/// </summary>
		private string _refreshError;

        /// <summary>
        /// Latest translation result copied from the ComponentTracker through the
        /// TranslatedComponents property, whose setter ignores null and the same instance.
        /// </summary>
        private TranslatedComponents _translatedComponents;

        /// <summary>
        /// Created once in the constructor and handed to the components list and to every editor
        /// built by BaseComponentViewModel.FactoryMethod, so all of them share one scheduler
        /// provider.
        /// </summary>
        private readonly ISchedulerProvider _schedulerProvider;

        /// <summary>
        /// Name of the editor last reported as the primary document. ActivatePrimaryDocument uses
        /// it to choose which tab to activate when pane cycling moves focus back into the
        /// documents. It is null when the primary window was not a component editor.
        /// </summary>
        private string _primaryDocumentName;

        /// <summary>
        /// Host window handle, rejected in the constructor when zero. It is passed through the
        /// rename pipeline, which brings this window back to the foreground after a rename or
        /// conversion finishes.
        /// </summary>
        private readonly IntPtr _windowHandle;

        /// <summary>
        /// Performs new-component creation, duplication, the find-replace passes and the final
        /// rename on behalf of this view model. The constructor does not null-check it.
        /// </summary>
        private readonly IComponentManagementService _componentManagementService;

        /// <summary>
        /// Shows the modal dialogs used here (find, rename, save prompt, file options) and the
        /// modeless rename progress view. The constructor throws ArgumentNullException when it is
        /// missing.
        /// </summary>
        private readonly IDialogService _dialogService;

        /// <summary>
        /// Passed unchanged to each editor view model and to new-component requests. It is not used
        /// directly in this class.
        /// </summary>
        private readonly IMergeTextService _mergeTextService;

        /// <summary>
        /// Passed unchanged to each editor view model and to new-component requests, alongside the
        /// merge text service.
        /// </summary>
        private readonly IAdvancedMergeFieldService _advancedMergeFieldService;

        /// <summary>
        /// Component removed during a rename. It is held between the Remove and the following Add
        /// notification, so editors still showing it can be switched to the added replacement. The
        /// Add branch resets it to null.
        /// </summary>
        private Component _lastRemovedItem;

        /// <summary>
        /// Static reference to the view model that most recently started ConvertComponent. The
        /// static ConvertMultipleChoice uses it to close and reopen the converted component's
        /// editor. When several studio windows exist, it refers only to the last one that started a
        /// conversion.
        /// </summary>
        private static ComponentStudioViewModel _currentVM;

        /// <summary>
        /// Holds the rename data of the last rename operation.
        /// </summary>
        public static List<RenameData> RenameDataList = new List<RenameData>();

        /// <summary>
        /// Find options remembered between Find In Components dialogs. Every Look In flag starts on
        /// and both match options start off. FindComponents overwrites them only when the user
        /// confirms. Because the field holds a struct, assignments to its members change this field
        /// in place.
        /// </summary>
        private FindInSavedValues _findInSavedValues = new FindInSavedValues
        {
            LookInName = true,
            LookInDisplayText = true,
            LookInMergeText = true,
            LookInResources = true,
            LookInScripts = true,
            LookInReferences = true,
            LookInNotes = true,
            MatchCase = false,
            WholeWords = false,
        };

		#endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Initializes static members of the <see cref="ComponentStudioViewModel" /> class.
        /// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("csharpsquid", "S1118:Utility classes should not have public constructors", Justification = "Bug in SonarQube")]
		static ComponentStudioViewModel()
        {
            // The order of this list is the order of the new-variable types. Registry flags can
            // add multiple choice and record types after Date and before Table and Computed.
            sNewVariableTypes = new List<DialogItemType>
            {
                DialogItemType.NumberVariable,
                DialogItemType.TrueFalseVariable,
                DialogItemType.TextVariable,
                DialogItemType.DateVariable,
            };
            // Registry flags in the Internal section, both defaulting to false, decide whether
            // multiple choice and record types are offered. With both set, the order is Number,
            // TrueFalse, Text, Date, MultipleChoice, Record, Table, Computed. With neither set, it
            // is Number, TrueFalse, Text, Date, Table, Computed.
            if (Util.GetHDRegBool("Internal", "Use MC variables", false))
            {
                sNewVariableTypes.Add(DialogItemType.MultipleChoiceVariable);
            }
            if (Util.GetHDRegBool("Internal", "Use record variables", false))
            {
                sNewVariableTypes.Add(DialogItemType.RecordVariable);
            }
            // Table and Computed are appended after any optional types, so they stay at the end of
            // the list whatever the flags are.
            sNewVariableTypes.Add(DialogItemType.TableVariable);
            sNewVariableTypes.Add(DialogItemType.ComputedVariable);
            
            // The misc list holds these two types. No registry flag is read while it is built.
            sNewMiscComponentTypes = new List<DialogItemType>
            {
                DialogItemType.TextDialogElement,
                DialogItemType.Dialog,
            };
        }

        #endregion Public Constructors

        #region Private Properties

        /// <summary>
        /// Main components list. Its selection changes drive previewing through
        /// ComponentsViewModel_PropertyChanged, and its SelectedItems feed the duplicate, delete
        /// and open-selected actions.
        /// </summary>
        public ComponentsViewModel ComponentsViewModel { get; }

        private FindResultsViewModel FindResultsViewModel { get; }

        /// <summary>
        /// Errors pane. It receives a fresh collection of error rows whenever the Errors property
        /// setter accepts a new list.
        /// </summary>
        private ComponentErrorsViewModel ErrorsViewModel { get; }

		/// <summary>
		/// Reporter handed to every rename progress dialog opened by this window. One instance is
		/// reused across renames and conversions, and each run begins with a report whose
		/// startNewRename is true.
		/// </summary>
		private RenameComponentsProgressReporter _renameComponentsProgressReporter { get; } = new RenameComponentsProgressReporter();

        /// <summary>
        /// May be null. In that case no ComponentTracker is created, translated errors never reach
        /// the Errors pane, RenameComponents and ConvertComponent do nothing, and TestComponent
        /// returns after its checks.
        /// </summary>
        private IComponentTranslationService ComponentTranslationService { get; }

		/// <summary>
		/// May be null. TestComponent then saves the related files but opens no test browser, and
		/// no file path is registered or removed.
		/// </summary>
		private ITestBrowserService TestBrowserService { get; }

        private IEditTemplateService EditTemplateService { get; }

        /// <summary>
        /// Tracks translation of this component file. Its PropertyChanged for TranslatedComponents
        /// feeds the Errors pane. It is null when there is no translation service, and Closed sets
        /// it to null.
        /// </summary>
        private ComponentTracker ComponentTracker { get; set; }
        #endregion Private Properties

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ComponentStudioViewModel" /> class.
        /// </summary>
        /// <param name="componentRepositoryContext">An <see cref="IComponentRepositoryContext" /> instance for the current set of components.</param>
        /// <param name="windowHandle">The handle of the hosting window.</param>
        public ComponentStudioViewModel(IComponentRepositoryContext componentRepositoryContext, IEditTemplateService editTemplateService, IDialogService dialogService, IMergeTextService mergeTextService, IAdvancedMergeFieldService advancedMergeFieldService, IEventAggregator eventAggregator, IntPtr windowHandle, IComponentTranslationService componentTranslationService, ITestBrowserService testBrowserService, IComponentManagementService componentManagementService)
            : base(eventAggregator)
        {
            // The context is required because all five handlers below subscribe to it. Closed
            // removes each of these subscriptions, so any handler added here needs a matching
            // removal there.
            this.ComponentRepositoryContext = componentRepositoryContext ?? throw new ArgumentNullException(nameof(componentRepositoryContext));
            this.ComponentRepositoryContext.Repository.CanUndoChanged += this.ComponentStudioViewModelBase_CanUndoChanged;
            this.ComponentRepositoryContext.Repository.CanRedoChanged += this.ComponentStudioViewModelBase_CanRedoChanged;
            this.ComponentRepositoryContext.ComponentCollectionChanged += this.ComponentStudioViewModelBase_ComponentCollectionChanged;
            this.ComponentRepositoryContext.ComponentsUndone += this._componentRepositoryContext_ComponentsUndone;
            this.ComponentRepositoryContext.Repository.IsModifiedChanged += this.Repository_IsModifiedChanged;
            // The read-only notice is queued on the dispatcher instead of shown inline.
            // MessageBoxRequest is only created further down this constructor, and the queued
            // action runs after construction has finished.
            if (this.ComponentRepositoryContext.IsReadOnly)
            {
                Dispatcher.CurrentDispatcher.InvokeAsync(new Action(() =>
                {
                    this.MessageBoxRequest.Raise(new MessageBoxRequestContext(string.Format(sResourceAccessor.GetLocalizedString("ComponentFileOpenedReadOnly"), Path.GetFileName(this.ComponentRepositoryContext.FilePath)), this.ApplicationName) { Button = MessageBoxButton.OK, Image = MessageBoxImage.Asterisk });
                }));
            }

            this.EditTemplateService = editTemplateService ?? throw new ArgumentNullException(nameof(editTemplateService));
            this._dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            this._mergeTextService = mergeTextService;
            this._advancedMergeFieldService = advancedMergeFieldService;
            this._componentManagementService = componentManagementService;
            // SubscribeToEvents is a sealed override, so this call from the constructor cannot
            // reach a further override in a derived class.
            this.SubscribeToEvents();
            this.ComponentTranslationService = componentTranslationService;
            // Registering the context with the translation service returns its tracker. With no
            // service, the tracker stays null and the block below is skipped.
            this.ComponentTracker = this.ComponentTranslationService?.Add(this.ComponentRepositoryContext);
            if (this.ComponentTracker != null)
            {
                this.ComponentTracker.PropertyChanged += this.ComponentTracker_PropertyChanged;

                //Call the TranslatedComponents property here to make sure it's initialized.
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    // Deferred to the dispatcher so the tracker's current result is copied after
                    // construction. The sender is not used by the handler. A null result is
                    // ignored by the TranslatedComponents setter, and later results arrive through
                    // the PropertyChanged subscription above.
                    this.ComponentTracker_PropertyChanged(null, new PropertyChangedEventArgs(nameof(this.TranslatedComponents)));
                }));
            }

			this.TestBrowserService = testBrowserService;
			// Registers this file path with the test browser service. Closed removes the same
			// path, and TestComponent adds it again before showing the browser.
			this.TestBrowserService?.Add(this.ComponentRepositoryContext.FilePath);

			// A zero handle is refused here as well as in RenameComponentsAsync, which brings this
			// window to the foreground by this handle when it finishes.
			if (windowHandle == IntPtr.Zero)
            {
                throw new ArgumentException(@"A window handle must be specified.", nameof(windowHandle));
            }

            this._windowHandle = windowHandle;

            // Each command gets its CanExecute predicate here. The predicates read repository and
            // selection state, so the repository handlers and the property setters raise
            // CanExecuteChanged to refresh them.
            this.CreateComponentCommand = new DelegateCommand<object>(this.CreateComponent, this.CanCreateComponent);
            this.WindowClosedCommand = new DelegateCommand<EventData>(this.WindowClosed);
            this.WindowActivatedCommand = new DelegateCommand<EventData>(this.ActivateWindow);
            this.CloseAllCommand = new DelegateCommand(this.CloseAll, this.CanCloseAll);
            this.DuplicateComponentsCommand = new DelegateCommand(this.DuplicateComponents, this.CanDuplicateComponents);
            this.ImportComponentCommand = new DelegateCommand(this.ImportComponent, this.CanImportComponent);
            this.ExportComponentCommand = new DelegateCommand(this.ExportComponent, this.CanExportComponent);
            this.UndoComponentCommand = new DelegateCommand(this.Undo, this.CanUndo);
            this.RedoComponentCommand = new DelegateCommand(this.Redo, this.CanRedo);
            this.AddSharedComponentFileCommand = new DelegateCommand(this.AddSharedComponentFile, this.CanAddSharedComponentFile);
            this.BrowseSharedComponentFilesCommand = new DelegateCommand(this.BrowseSharedComponentFiles);
            this.RemoveSharedComponentFileCommand = new DelegateCommand<string>(this.RemoveSharedComponentFile, this.CanRemoveSharedComponentFile);
            this.ClosingCommand = new DelegateCommand<CancelEventArgs>(this.Closing);
            this.ClosedCommand = new DelegateCommand(this.Closed);
            this.SaveComponentFileCommand = new DelegateCommand(this.SaveComponentFile, this.CanSaveComponentFile);
            this.ComponentFilePreferencesCommand = new DelegateCommand(this.EditPreferences);
            this.FindComponentsCommand = new DelegateCommand(this.FindComponents, this.CanFindComponents);
            this.ReplaceComponentsCommand = new DelegateCommand(this.ReplaceComponents, this.CanReplaceComponents);
            this.HelpCommand = new DelegateCommand(this.ShowHelp);
            // The dialog callback does nothing, so nothing in this class reacts to how the Options
            // dialog closes.
            this.OptionsCommand = new DelegateCommand(() => this._dialogService.ShowNotification("OptionsView", new EvmeDex.Platform.Views.Options.OptionsRequestContext(sResourceAccessor.GetLocalizedString("Options")), r => { }));
            this.PrimaryDocumentChangedCommand = new DelegateCommand<EventData>(this.PrimaryDocumentChanged);
            this.CyclePanesCommand = new DelegateCommand<bool?>(this.CyclePanes);
            this.CloseWindowRequest = new CloseWindowRequest();
            this.MessageBoxRequest = new MessageBoxRequest();
            this.OpenFileDialogRequest = new OpenFileDialogRequest();
            // Assigning through the property attaches documentItems_CollectionChanged. From here
            // on, every removed tab is disposed and Close All is re-evaluated on each change.
            this.OpenComponentEditorWindows = new DeferrableObservableCollection<IComponentStudioDockingWindow>();
            this.ToolWindows = new DeferrableObservableCollection<ToolItemViewModel>();

            this._schedulerProvider = new SchedulerProvider();

            // The main list is flagged as the main components list with drag and drop off, and
            // gets its own clipboard manager. The last constructor argument is passed as null.
            this.ComponentsViewModel = new ComponentsViewModel(this.ComponentRepositoryContext, ComponentTranslationService, componentManagementService, this.EventAggregator, this._schedulerProvider, new EvmeDex.Platform.Controls.ClipboardManager(), null)
                                           {
                                               IsMainComponentsList = true,
                                               IsDragDropEnabled = false,
                                           };

			this.ComponentsViewModel.PropertyChanged += this.ComponentsViewModel_PropertyChanged;
            // Create requests from the list go through AddComponent, the same path that
            // AddComponentEvent takes.
            this.ComponentsViewModel.CreateComponentHandler += this.ComponentsViewModel_CreateComponentHandler;
            // Added first, so the components list is tool pane 0, which CyclePanes treats as the
            // pane just before the documents.
            this.ToolWindows.Add(new ToolItemViewModel(Side.Left, DockingWindowState.Docked, this.ComponentsViewModel, ComponentManagerViewResources.Components));

			// Find results and errors panes start auto-hidden at the bottom, at tool pane indices
			// 1 and 2.
			this.FindResultsViewModel = new FindResultsViewModel(this.EventAggregator, Side.Bottom, DockingWindowState.AutoHide);
            this.ToolWindows.Add(this.FindResultsViewModel);

            this.ErrorsViewModel = new ComponentErrorsViewModel(this.ComponentRepositoryContext, this.EventAggregator, Side.Bottom, DockingWindowState.AutoHide);
			this.ToolWindows.Add(this.ErrorsViewModel);

			// The timers must exist before any selection change reaches
			// ComponentsViewModel_PropertyChanged, which starts or stops _previewTimer.
			this.InitTimers();

			this._renameComponentsProgressReporter = new RenameComponentsProgressReporter();
		}

        private void ComponentsViewModel_CreateComponentHandler(object sender, AddComponentEventArg e)
        {
            // Forwards the list's create request to the same handler used for AddComponentEvent,
            // so both paths create components identically.
            this.AddComponent(e);
        }

        #endregion Public Constructors

        #region Private Methods

        private void ComponentTracker_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the TranslatedComponents notification is acted on. Copying it through the
            // property setter also rebuilds the Errors pane.
            if (e.PropertyName == nameof(this.TranslatedComponents))
            {
                this.TranslatedComponents = this.ComponentTracker.TranslatedComponents;
            }
        }

        private void ComponentSelected(IComponentDescriptor descriptor)
        {
            // Chooses the multi-selection tab when the list allows multiple selection, even if
            // only one item is selected, or when more than one item is selected. Otherwise it
            // previews the given descriptor.
            if (this.ComponentsViewModel.AllowMultipleSelection || this.ComponentsViewModel.TotalSelectedCount > 1)
            {
                this.PreviewMultipleComponents();
            }
            else
            {
                this.PreviewComponent(descriptor);
            }
        }

        /// <summary>
        /// Keeps at most one preview tab. An editor already open for the same name, type and file
        /// is shown and the old preview is closed. Otherwise a new editor replaces the old preview
        /// and inherits its sidebar state. Being async void, failures inside the try are logged
        /// only.
        /// </summary>
        private async void PreviewComponent(IComponentDescriptor selectedItem)
        {
            // This check is outside the try, so a null descriptor is not logged like other
            // failures. The exception leaves this async void method unhandled.
            if (selectedItem == null)
            {
                throw new ArgumentNullException(nameof(selectedItem));
            }

            try
            {
                // Going back to a single selection closes the multi-selection tab first, so it and
                // a preview tab are not shown together.
                var selectedComponentsVm = this.OpenComponentEditorWindows.FirstOrDefault(cew => cew is SelectedComponentsVM);
                if (selectedComponentsVm != null)
                {
                    this.RemoveComponentEditorWindow(selectedComponentsVm);
                }

                // Matching uses name, type and file path, so a same-named component from another
                // file does not count as already open.
                var previouspreviewitem = this.OpenComponentEditorWindows.FirstOrDefault(cew => cew.TabKind == TabLayoutKind.AsPreviewTab);
                var existingvm = this.OpenComponentEditorWindows.Where(cew => cew is BaseComponentViewModel).Select(cew => cew as BaseComponentViewModel).FirstOrDefault(cew => cew.Component.Name == selectedItem.Name && cew.Component.CompType == selectedItem.Type && cew.Context.FilePath == selectedItem.FilePath);

                if (existingvm != null)
                {
                    // If the match is itself the preview tab, nothing changes. Otherwise the match
                    // is shown and selected, and the preview tab is closed.
                    // RemoveComponentEditorWindow ignores null when there is no preview.
                    if (previouspreviewitem != existingvm)
                    {
                        existingvm.IsOpen = true;
                        existingvm.IsSelected = true;
                        this.RemoveComponentEditorWindow(previouspreviewitem);
                    }
                }
                else
                {
                    // Loads the full component and builds the type-specific editor through the
                    // factory. While this await is pending, another selection change can run this
                    // method again.
                    var vm = await BaseComponentViewModel.FactoryMethod(selectedItem.GetComponent(true), this._dialogService, this._mergeTextService, this._advancedMergeFieldService, this._componentManagementService, this.EventAggregator, this.ComponentRepositoryContext, this.ComponentTranslationService, this.TestBrowserService, _schedulerProvider);
                    if (previouspreviewitem != null)
                    {
                        if (previouspreviewitem is BaseComponentViewModel)
                        {
                            // Sidebar state moves from the old preview editor to the new one
                            // before the old one is removed, because removal disposes it.
                            BaseComponentViewModel.CopySidebarProperties(previouspreviewitem as BaseComponentViewModel, vm);
                        }

                        this.RemoveComponentEditorWindow(previouspreviewitem);
                    }
                    // Marks the new editor as the preview tab, so the next single selection or the
                    // empty-selection timer can replace it.
                    vm.TabKind = TabLayoutKind.AsPreviewTab;
                    this.OpenComponentEditorWindows.Add(vm);
                    vm.IsOpen = true;
                    vm.IsSelected = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Exception(ex);
            }
        }

        private void PreviewMultipleComponents()
        {
            try
            {
                // Reuses an open SelectedComponentsVM tab. The first time, it replaces the current
                // preview tab with a new SelectedComponentsVM bound to the list's item list and
                // the repository.
                var selectedComponentsVm = this.OpenComponentEditorWindows.Where(doc => doc is SelectedComponentsVM).Select(doc => doc as SelectedComponentsVM).FirstOrDefault();
                if (selectedComponentsVm == null)
                {
                    var existingDoc = this.OpenComponentEditorWindows.FirstOrDefault(doc => doc.TabKind == TabLayoutKind.AsPreviewTab);
                    if (existingDoc != null)
                    {
                        this.RemoveComponentEditorWindow(existingDoc);
                    }

                    selectedComponentsVm = new SelectedComponentsVM(this.ComponentsViewModel.ItemList, this.EventAggregator, this.ComponentRepositoryContext.Repository);
                    this.OpenComponentEditorWindows.Add(selectedComponentsVm);
                }

				selectedComponentsVm.IsOpen = true;
				// Read-only state is copied on every call, not only at creation, so the tab
				// follows the current state of the context.
				selectedComponentsVm.IsReadOnly = this.IsReadOnly;
                selectedComponentsVm.IsSelected = true;

            }
            catch (Exception ex)
            {
                Logger.Log.Exception(ex);
            }
        }

        private void ComponentsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only TotalSelectedCount changes are handled: zero starts the delayed close of the
            // preview, one previews that item, and more than one shows the multi-selection tab.
            if (e.PropertyName == nameof(ComponentsViewModel.TotalSelectedCount))
            {
                // Clearing the selection does not close the preview at once. _previewTimer waits
                // 200 ms and closes the preview tab only if the count is still zero then. A
                // selection that passes through zero on its way to a new item therefore keeps the
                // tab briefly.
                if (this.ComponentsViewModel.TotalSelectedCount == 0)
                {
					if (this._previewTimer.IsEnabled)
					{
						//Stop the timer before restarting it to ensure that we give the 3rd-party browser control 
						//in VariableTextEditor a chance to complete its initialization which can be deferred if
						//it's restarted while the browser control is disposed and reinitialized.
						this._previewTimer.Stop();
					}
					this._previewTimer.Start();
                }
                else if (this.ComponentsViewModel.TotalSelectedCount == 1)
                {
                    this.PreviewComponent(this.ComponentsViewModel.SelectedItems.First());
				}
				else if (this.ComponentsViewModel.TotalSelectedCount > 1)
                {
                    this.PreviewMultipleComponents();
                }
            }
		}

		/// <summary>
		/// After a reset, each open editor is matched to the reloaded component by name. A match of
		/// the same type is rebound in place, a type change is closed and reopened, and a missing
		/// name is closed.
		/// </summary>
		private async void ComponentRepositoryContext_ComponentsReset(EventArgs e)
		{
			List<BaseComponentViewModel> componentsToRemove = new List<BaseComponentViewModel>();
			List<Component> componentsToOpen = new List<Component>();

			// Removals and reopens are collected during this loop and applied after it, because
			// the loop enumerates OpenComponentEditorWindows directly.
			foreach (var componentedit in this.OpenComponentEditorWindows.Where(doc => doc is BaseComponentViewModel).Select(doc => doc as BaseComponentViewModel))
			{
				var newComp = ComponentRepositoryContext.FindComponent(componentedit.Component.Name);
				if (newComp != null)
				{
					if (componentedit.Component.CompType == newComp.CompType)
					{
						await componentedit.SetComponent(newComp);
					}
					else
					{
						componentsToRemove.Add(componentedit);
						componentsToOpen.Add(newComp);
					}
				}
				else
					componentsToRemove.Add(componentedit);
			}

			for (int i = 0; i < componentsToRemove.Count; i++)
			{
				this.RemoveComponentEditorWindow(componentsToRemove[i]);
			}

			for (int i = 0; i < componentsToOpen.Count; i++)
			{
				// Reopened editors are started without awaiting, so the notifications below can
				// run before these tabs appear.
				this.CreateComponentViewModel(componentsToOpen[i], false);
			}

			// Reloading can change read-only state, so the title and the create and duplicate
			// commands are re-evaluated.
			RaisePropertyChanged("IsReadOnly");
			RaisePropertyChanged("WindowTitle");
			CreateComponentCommand.RaiseCanExecuteChanged();
			DuplicateComponentsCommand.RaiseCanExecuteChanged();
		}

        private void ComponentStudioViewModelBase_ComponentCollectionChanged(object sender, ComponentCollectionChangedEventArgs e)
        {
            // Repository changes are republished on the aggregator, so this view model's own
            // ComponentCollectionChanged subscription and script validation receive them. Only a
            // reset also re-evaluates Save.
            this.EventAggregator.PublishEvent<ComponentCollectionChangedEvent, ComponentCollectionChangedEventArgs>(e);
            this.EventAggregator.PublishEvent<InvokeScriptValidation, ComponentCollectionChangedEventArgs>(e);
            if (e.Action == ComponentCollectionChangedAction.Reset)
            {
                this.SaveComponentFileCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Keeps open tabs in step with repository changes received through the aggregator. During
        /// a rename, a Remove is remembered instead of closing the editor, and the following Add
        /// rebinds the editors that still show the removed component.
        /// </summary>
        private async void ComponentCollectionChanged(ComponentCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case ComponentCollectionChangedAction.Reset:
                    this.ComponentRepositoryContext_ComponentsReset(e);
                    break;

                case ComponentCollectionChangedAction.Remove:
                    // Outside a rename, removing a component closes the first open editor with
                    // that name.
                    if (!this._inComponentRename)
                    {
                        var existingvm = this.GetComponentViewModel(e.Item.Name);
                        if (existingvm != null)
                        {
                            this.RemoveComponentEditorWindow(existingvm);
                        }
                    }
                    else
                    {
                        this._lastRemovedItem = e.Item;
                    }
                    break;

                case ComponentCollectionChangedAction.Add:
                    if (this._inComponentRename)
                    {
                        // Compared by reference with the removed instance, so only editors of that
                        // exact component object are rebound to the added one.
                        foreach (var window in this.OpenComponentEditorWindows.Where(vm => vm is BaseComponentViewModel && ((BaseComponentViewModel)vm).Component == this._lastRemovedItem))
                        {
                            await ((BaseComponentViewModel)window).SetComponent(e.Item);
                        }
                        this._lastRemovedItem = null;
                    }
                    break;
            }
        }

        /// <summary>
        /// After an undo or redo, hides both popups, then shows the message carried by the event or
        /// opens the affected editor focused on the changed property. File-level settings go
        /// through EditPreference, which may show the popup again. The undo and redo flags are
        /// cleared last, so only notifications raised by this window's Undo or Redo can show a
        /// popup.
        /// </summary>
        private void _componentRepositoryContext_ComponentsUndone(object sender, ComponentUndoneEventArgs e)
        {
            this.UndoPopupVisible = false;
            this.RedoPopupVisible = false;
            if (!string.IsNullOrEmpty(e.Message))
            {
                this.MessageBoxRequest.Raise(new MessageBoxRequestContext(e.Message, this.ApplicationName) { Button = MessageBoxButton.OK, Image = MessageBoxImage.Asterisk });
            }
            else if (e.Component != null)
            {
                // Preference components are routed by name to a property refresh instead of being
                // opened in an editor.
                if (e.Component is Preference)
                {
                    this.EditPreference(e.CompName);
                }
                else if (e.Target is Option)
                {
                    // A change inside an Option focuses the Options property of the outermost
                    // component in the location path. A Name change focuses the Name field, and
                    // any other property is focused by its own name.
                    this.EditComponent(e.ComponentLocation, "Options", e);
                }
                else if (e.Kind == ComponentUndoneKind.Property && e.PropName == nameof(Component.Name))
                {
                    this.EditComponent(e.ComponentLocation, "Name", e);
                }
                else
                {
                    this.EditComponent(e.ComponentLocation, e.PropName, e);
                }
            }
            else if (e.Kind == ComponentUndoneKind.Property)
            {
                // With no component, a property change is a file-level setting named by its
                // property, such as SaveAsVersion.
                this.EditPreference(e.PropName);
            }
            else if ((e.Kind == ComponentUndoneKind.AddComponent || e.Kind == ComponentUndoneKind.RemoveComponent) && e.CompName == "(SHARED CMP)")
            {
                // Adding or removing a shared component file entry comes through as the pseudo
                // component (SHARED CMP), which UpdateProperty maps to SharedComponentFiles.
                this.EditPreference(e.CompName);
            }

            this._undoFlag = false;
            this._redoFlag = false;
        }

        private void Repository_IsModifiedChanged(object sender, EventArgs e)
        {
            // The repository's modified flag changed, so the title is recomputed to add or drop
            // the asterisk.
            this.RaisePropertyChanged(nameof(this.WindowTitle));
        }

        private void ComponentStudioViewModelBase_CanRedoChanged(object sender, EventArgs e)
        {
            // Keeps the Redo command's enabled state in step with the repository's redo stack.
            this.RedoComponentCommand.RaiseCanExecuteChanged();
        }

        private void ComponentStudioViewModelBase_CanUndoChanged(object sender, EventArgs e)
        {
            // Keeps the Undo command's enabled state in step with the repository's undo stack.
            this.UndoComponentCommand.RaiseCanExecuteChanged();
        }
        #endregion Private Methods

        #region Public Properties

        /// <summary>
        /// Gets the translated components that are the result of the last Save operation.
        /// </summary>
        public TranslatedComponents TranslatedComponents
        {
            get => this._translatedComponents;
            set
            {
                // Null and the same instance are ignored, so the errors from the last translation
                // stay listed until a different result arrives.
                if (_translatedComponents != value && value != null)
                {
                    _translatedComponents = value;

                    //Display errors in the Errors docking window, including errors where the component is not directly tied to a line number.
                    this.Errors = _translatedComponents.Errors;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether or not this instance has errors after a Save operation.
        /// </summary>
        public bool HasErrors => this._errors.Count > 0;

        /// <summary>
        /// Gets a sequence of component translation errors.
        /// </summary>
        /// <value>The errors.</value>
        public IEnumerable<ErrorInfo> Errors
        {
            get => this._errors;

            private set
            {
                // A new ReadOnlyList is built on every set and compared with the current one. When
                // they differ, the Errors pane gets a new collection with one
                // ComponentErrorViewModel per error.
                var newErrors = new ReadOnlyList<ErrorInfo>(value);
                if (_errors != newErrors)
                {
                    this._errors = newErrors;
                    this.ErrorsViewModel.Errors = new ObservableCollection<ComponentErrorViewModel>(this._errors.Select(e => new ComponentErrorViewModel(e)));
                }
            }
        }

		public IEventAggregator EventAggregator => this._eventAggregator;

        /// <summary>
        /// Gets the component study command to create a component.
        /// </summary>
        public DelegateCommand<object> CreateComponentCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the component study command to saves all opened components.
        /// </summary>
        public DelegateCommand SaveAllComponentsCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the component study command to closes all opened components.
        /// </summary>
        public DelegateCommand CloseAllCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the component study command to duplicate components.
        /// </summary>
        public DelegateCommand DuplicateComponentsCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the component study command to import components from another file.
        /// </summary>
        public DelegateCommand ImportComponentCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the component study command to export components to another file.
        /// </summary>
        public DelegateCommand ExportComponentCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the component study command to undo an action in the component file.
        /// </summary>
        public DelegateCommand UndoComponentCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the component study command to redo an action in the component file.
        /// </summary>
        public DelegateCommand RedoComponentCommand
        {
            get;
            private set;
        }

        /// <summary>Gets the Add Shared Component File command.</summary>
        public DelegateCommand AddSharedComponentFileCommand
        {
            get;
            private set;
        }

        /// <summary>Gets the Browse Shared Component Files command.</summary>
        public DelegateCommand BrowseSharedComponentFilesCommand
        {
            get;
            private set;
        }

        /// <summary>Gets the Remove Shared Component File command.</summary>
        public DelegateCommand<string> RemoveSharedComponentFileCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the component study command to handle when a component window is closed.
        /// </summary>
        public DelegateCommand<EventData> WindowClosedCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the command to Activate (brings to font) the closed window.
        /// </summary>
        public DelegateCommand<EventData> WindowActivatedCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the component study command to handle when the hosting view is closing.
        /// </summary>
        public DelegateCommand<CancelEventArgs> ClosingCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the component study command to handle when the hosting view is closed.
        /// </summary>
        public DelegateCommand ClosedCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the component study command for component file specific preferences.
        /// </summary>
        public DelegateCommand ComponentFilePreferencesCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the component study command to save component file to disk.
        /// </summary>
        public DelegateCommand SaveComponentFileCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the component study command to find references across the entire component file.
        /// </summary>
        public DelegateCommand FindComponentsCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the component study command to replace the first occurrence of the serached for text across the entire component file.
        /// </summary>
        public DelegateCommand ReplaceComponentsCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the component study command to present dialog with defaults settings (not the options menu).
        /// </summary>
        public DelegateCommand OptionsCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the component study command to display help.
        /// </summary>
        public DelegateCommand HelpCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the command to track primary document changes.
        /// </summary>
        public DelegateCommand<EventData> PrimaryDocumentChangedCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets command to cycle through the panes.
        /// </summary>
        public DelegateCommand<bool?> CyclePanesCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the close window request.
        /// </summary>
        public CloseWindowRequest CloseWindowRequest
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the message window request.
        /// </summary>
        public MessageBoxRequest MessageBoxRequest
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the open file dialog request.
        /// </summary>
        public OpenFileDialogRequest OpenFileDialogRequest
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the application name.
        /// </summary>
        public string ApplicationName => sResourceAccessor.GetLocalizedString("ApplicationName");

        /// <summary>
        /// Gets the window title.
        /// </summary>
        public string WindowTitle
        {
            get
            {
                // Built from the pointed-to file path. For example, Main.cmp that is read-only and
                // modified gives "Main.cmp [Read-Only]* - " followed by the application name. With
                // no path, only the application name is shown.
                var filePath = this.ComponentRepositoryContext?.PointedToFilePath;
                if (!string.IsNullOrEmpty(filePath))
                {
                    var readOnly = this.ComponentRepositoryContext.IsReadOnly ? " [Read-Only]" : string.Empty;
                    var modified = this.ComponentRepositoryContext.Repository.IsModified ? "*" : string.Empty;
                    return $"{Path.GetFileName(filePath)}{readOnly}{modified} - {this.ApplicationName}";
                }

                return this.ApplicationName;
            }
        }

        /// <summary>
        /// Gets the file version of the component file.
        /// </summary>
        public SaveAsVersion SaveAsVersion
        {
            // Falls back to the enum's default when there is no context. Setting it without a
            // context does nothing.
            get => this.ComponentRepositoryContext?.Repository.SaveAsVersion ?? default(SaveAsVersion);
            set
            {
                if (this.ComponentRepositoryContext != null)
                {
                    this.ComponentRepositoryContext.Repository.SaveAsVersion = value;
                }
            }
        }

        /// <summary>
        /// Gets the file properties of the open component file.
        /// </summary>
        public Preferences Preferences => this.ComponentRepositoryContext?.Preferences;

        /// <summary>Gets the file path of the component file.</summary>
        /// <value>The component file path.</value>
        public string ComponentFilePath => this.ComponentRepositoryContext.PointedToFilePath;

        /// <summary>Gets or sets the list of shared component files.</summary>
        /// <value>The shared component files.</value>
        public List<string> SharedComponentFiles
        {
            // Returns a new list copied from the preferences array each time. Changes to the
            // returned list take effect only when the list is assigned back, as
            // AddSharedComponentFile and RemoveSharedComponentFile do.
            get => this.ComponentRepositoryContext?.Preferences.SharedCmp.ToList() ?? new List<string>();
            set
            {
                if (this.ComponentRepositoryContext != null)
                {
                    // Stores the list back as an array on the preferences, then notifies bindings.
                    // Without a context, the assignment and the notification are both skipped.
                    this.ComponentRepositoryContext.Preferences.SharedCmp = value.ToArray();
                    this.RaisePropertyChanged(nameof(this.SharedComponentFiles));
                }
            }
        }

        /// <summary>
        /// Gets a sequence of types that can be added as a component to a component file.
        /// </summary>
        public List<DialogItemType> NewVariableTypes => sNewVariableTypes;

		/// <summary>
		/// Gets a sequence of types that can be added as a component to a component file
		/// (when the internal flag "Edit misc component types" is set).
		/// </summary>
		public List<DialogItemType> NewMiscComponentTypes => sNewMiscComponentTypes;

		public DeferrableObservableCollection<ToolItemViewModel> ToolWindows
		{
			get => this._toolWindows;

			private set
			{
				// Private setter with no change notification. The constructor assigns the
				// collection once, before the view binds to it.
				if (this._toolWindows != value)
				{
					this._toolWindows = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the open component editor windows.
		/// </summary>
		/// <value>The open component editor windows.</value>
		public DeferrableObservableCollection<IComponentStudioDockingWindow> OpenComponentEditorWindows
        {
            get => this._openComponentEditorWindows;

            private set
            {
                // Detaches the handler from the old collection before attaching it to the new one,
                // so each collection carries at most one handler from this instance.
                if (this._openComponentEditorWindows != value)
                {
                    if (this._openComponentEditorWindows != null)
                    {
                        this._openComponentEditorWindows.CollectionChanged -= this.documentItems_CollectionChanged;
                    }
                    this._openComponentEditorWindows = value;
                    if (this._openComponentEditorWindows != null)
                    {
                        this._openComponentEditorWindows.CollectionChanged += this.documentItems_CollectionChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of the new shared rule file being added.
        /// </summary>
        /// <value>The name of the new shared rule file file.</value>
        public string NewSharedComponentFileName
        {
            get => this._newSharedComponentFileName;

            set
            {
                this._newSharedComponentFileName = value;
                this.RaisePropertyChanged(nameof(this.NewSharedComponentFileName));
                this.AddSharedComponentFileCommand.RaiseCanExecuteChanged();
            }
        }

		/// <summary>
		/// Gets the current component. This is not a particularly good design. Child views
		/// sometimes need to know which component is the current component. Doing so here seems
		/// the wrong way to go.
		/// </summary>
		/// <value>The current component.</value>
		private BaseComponentViewModel _currentComponent;

		public BaseComponentViewModel CurrentComponent
        {
            get
            {
                // Lazily falls back to the first active editor tab when nothing has been set. The
                // result is cached until ActivateWindow sets another editor or
                // documentItems_CollectionChanged clears it on removal.
                if (this._currentComponent == null)
                {
                    var activeWindows = this.OpenComponentEditorWindows.Where(x => x.IsActive && x is BaseComponentViewModel);
                    if (activeWindows.Any())
                    {
                        this._currentComponent = activeWindows.First() as BaseComponentViewModel;
                    }
                }

                return this._currentComponent;
            }

            set
            {
                this._currentComponent = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the application is busy working on something.
        /// </summary>
        public bool IsBusy
        {
            get => this._isBusy;
            set
            {
                // Notifies only on a real change, so repeated SetIsBusy calls do not re-raise
                // IsBusy.
                if (value != this._isBusy)
                {
                    this._isBusy = value;
                    this.RaisePropertyChanged(nameof(this.IsBusy));
                }
            }
        }

        /// <summary>
        /// Gets or sets the message displayed to the user while the application is busy.
        /// </summary>
        public string BusyMessage
        {
            get => this._busyMessage;
            set
            {
                // Ordinal comparison, so the same message set again raises no notification.
                if (!string.Equals(value, this._busyMessage, StringComparison.Ordinal))
                {
                    this._busyMessage = value;
                    this.RaisePropertyChanged(nameof(this.BusyMessage));
                }
            }
        }

        private bool _undoPopupVisible;
        /// <summary>
        /// Flag to the simple edit control to show the undo popup
        /// </summary>
        public bool UndoPopupVisible
        {
            get => this._undoPopupVisible;
            set 
            {
                // Notifies even when the value is unchanged, so the bound popup is told again each
                // time it is requested or hidden.
                this._undoPopupVisible = value;
                this.RaisePropertyChanged(nameof(this.UndoPopupVisible));
            }
        }

        private bool _redoPopupVisible;
        /// <summary>
        /// Flag to the simple edit control to show the redo popup
        /// </summary>
        public bool RedoPopupVisible
        {
            get => this._redoPopupVisible;
            set
            {
                // Like the undo flag, notifies on every assignment, so the redo popup control is
                // updated each time.
                this._redoPopupVisible = value;
                this.RaisePropertyChanged(nameof(this.RedoPopupVisible));
            }
        }

        /// <summary>
        /// Gets the text to display for undo popup
        /// </summary>
        public string UndoPopupText { get; set; }

        /// <summary>
        /// Gets the text to display for redo popup
        /// </summary>
        public string RedoPopupText { get; set; }

        #endregion Public Properties

        #region Protected Properties

        /// <summary>
        /// Gets the component repository context.
        /// </summary>
        protected IComponentRepositoryContext ComponentRepositoryContext { get; }

        #endregion Protected Properties

        #region Protected Methods
        /// <summary>
        /// Subscribes to events.
        /// </summary>
        public sealed override void SubscribeToEvents()
        {
            // EditComponents and RenameComponents are overloaded. The payload type given in each
            // subscription picks which overload is bound. Each call passes _refCount by reference
            // to the aggregator helper.
            this.EventAggregator.SubscribeToEvent<OpenComponentsEvent, IEnumerable<IComponentDescriptor>>(this.EditComponents, ref this._refCount);
            this.EventAggregator.SubscribeToEvent<OpenComponentsWithTaskEvent, OpenComponentsWithTaskEventArgs>(this.EditComponents, ref this._refCount);
            // Preview requests from other views use the same single-preview logic as selection in
            // the main list.
            this.EventAggregator.SubscribeToEvent<PreviewComponentEvent, IComponentDescriptor>(this.PreviewComponent, ref this._refCount);
            this.EventAggregator.SubscribeToEvent<ComponentSelectedEvent, IComponentDescriptor>(this.ComponentSelected, ref this._refCount);
            this.EventAggregator.SubscribeToEvent<RenameComponentsEvent, RenameComponentsEventParam>(this.RenameComponents, ref this._refCount);
            this.EventAggregator.SubscribeToEvent<ConvertComponentEvent, RenameComponentsEventParam>(this.ConvertComponent, ref this._refCount);
            this.EventAggregator.SubscribeToEvent<DuplicateComponentsEvent, IEnumerable<IComponentDescriptor>>(this.DuplicateComponents, ref this._refCount);
            this.EventAggregator.SubscribeToEvent<DeleteComponentsEvent, IEnumerable<IComponentDescriptor>>(this.DeleteComponents, ref this._refCount);
            this.EventAggregator.SubscribeToEvent<AddComponentEvent, AddComponentEventArg>(this.AddComponent, ref this._refCount);
            this.EventAggregator.SubscribeToEvent<ComponentCreatedEvent, ComponentCreatedEventArg>(this.ComponentCreated, ref this._refCount);
			this.EventAggregator.SubscribeToEvent<ActivateComponentEditorEvent, Component>(this.ActivateComponent, ref this._refCount);
			this.EventAggregator.SubscribeToEvent<GoToComponentScriptErrorLocation, ComponentScriptParserStackEntry>(this.GoToComponentScriptLocation, ref this._refCount);
			this.EventAggregator.SubscribeToEvent<GoToComponentTextErrorLocation, ComponentTextParserStackEntry>(this.GoToComponentTextLocation, ref this._refCount);
			this.EventAggregator.SubscribeToEvent<GoToVariableListErrorLocation, VariableListParserStackEntry>(this.GoToVariableListLocation, ref this._refCount);
			this.EventAggregator.SubscribeToEvent<GoToErrorLocationEvent, ParserStackEntry>(this.GoToErrorLocation, ref this._refCount);
			this.EventAggregator.SubscribeToEvent<EditTemplateEvent, string>(this.EditTemplate, ref this._refCount);
			this.EventAggregator.SubscribeToEvent<TestComponentEvent, Component>(this.TestComponent, ref this._refCount);
            this.EventAggregator.SubscribeToEvent<EditComponentModallyEvent, Component>(this.EditComponentModally, ref this._refCount);
            this.EventAggregator.SubscribeToEvent<EditComponentInBackgroundEvent, Component>(this.EditComponentInBackground, ref this._refCount);
            this.EventAggregator.SubscribeToEvent<ActivateComponentStudioEvent, string>(this.ActivateComponentStudio, ref this._refCount);
            // This view model listens for the ComponentCollectionChangedEvent that it republishes
            // from the repository, so tab updates run through the aggregator.
            this.EventAggregator.SubscribeToEvent<ComponentCollectionChangedEvent, ComponentCollectionChangedEventArgs>(this.ComponentCollectionChanged, ref this._refCount);
        }

        /// <summary>
        /// Unsubscribes from events.
        /// </summary>
        public override void UnSubscribeFromEvents()
        {
            // Mirrors SubscribeToEvents pair for pair, with the same payload types, so the same
            // overloads are matched when unsubscribing.
            this.EventAggregator.UnSubscribeFromEvent<OpenComponentsEvent, IEnumerable<IComponentDescriptor>>(this.EditComponents, ref this._refCount);
            this.EventAggregator.UnSubscribeFromEvent<OpenComponentsWithTaskEvent, OpenComponentsWithTaskEventArgs>(this.EditComponents, ref this._refCount);
            this.EventAggregator.UnSubscribeFromEvent<PreviewComponentEvent, IComponentDescriptor>(this.PreviewComponent, ref this._refCount);
            this.EventAggregator.UnSubscribeFromEvent<ComponentSelectedEvent, IComponentDescriptor>(this.ComponentSelected, ref this._refCount);
            this.EventAggregator.UnSubscribeFromEvent<RenameComponentsEvent, RenameComponentsEventParam>(this.RenameComponents, ref this._refCount);
            this.EventAggregator.UnSubscribeFromEvent<ConvertComponentEvent, RenameComponentsEventParam>(this.ConvertComponent, ref this._refCount);
            this.EventAggregator.UnSubscribeFromEvent<DuplicateComponentsEvent, IEnumerable<IComponentDescriptor>>(this.DuplicateComponents, ref this._refCount);
            this.EventAggregator.UnSubscribeFromEvent<DeleteComponentsEvent, IEnumerable<IComponentDescriptor>>(this.DeleteComponents, ref this._refCount);
            this.EventAggregator.UnSubscribeFromEvent<AddComponentEvent, AddComponentEventArg>(this.AddComponent, ref this._refCount);
            this.EventAggregator.UnSubscribeFromEvent<ComponentCreatedEvent, ComponentCreatedEventArg>(this.ComponentCreated, ref this._refCount);
			this.EventAggregator.UnSubscribeFromEvent<ActivateComponentEditorEvent, Component>(this.ActivateComponent, ref this._refCount);
			this.EventAggregator.UnSubscribeFromEvent<GoToComponentScriptErrorLocation, ComponentScriptParserStackEntry>(this.GoToComponentScriptLocation, ref this._refCount);
			this.EventAggregator.UnSubscribeFromEvent<GoToComponentTextErrorLocation, ComponentTextParserStackEntry>(this.GoToComponentTextLocation, ref this._refCount);
			this.EventAggregator.UnSubscribeFromEvent<GoToVariableListErrorLocation, VariableListParserStackEntry>(this.GoToVariableListLocation, ref this._refCount);
			this.EventAggregator.UnSubscribeFromEvent<GoToErrorLocationEvent, ParserStackEntry>(this.GoToErrorLocation, ref this._refCount);
			this.EventAggregator.UnSubscribeFromEvent<EditTemplateEvent, string>(this.EditTemplate, ref this._refCount);
			this.EventAggregator.UnSubscribeFromEvent<TestComponentEvent, Component>(this.TestComponent, ref this._refCount);
            this.EventAggregator.UnSubscribeFromEvent<EditComponentModallyEvent, Component>(this.EditComponentModally, ref this._refCount);
            this.EventAggregator.UnSubscribeFromEvent<EditComponentInBackgroundEvent, Component>(this.EditComponentInBackground, ref this._refCount);
            this.EventAggregator.UnSubscribeFromEvent<ActivateComponentStudioEvent, string>(this.ActivateComponentStudio, ref this._refCount);
            this.EventAggregator.UnSubscribeFromEvent<ComponentCollectionChangedEvent, ComponentCollectionChangedEventArgs>(this.ComponentCollectionChanged, ref this._refCount);
        }

        /// <summary>
        /// Sets the busy state with a message.
        /// </summary>
        /// <param name="message">The message.</param>
        protected void SetIsBusy(string message)
        {
            if (message == null)
            {
                // Null is rejected. ClearIsBusy resets the message to an empty string, not null.
                throw new ArgumentNullException(nameof(message));
            }

            // The message is set before IsBusy, so a busy indicator bound to both already has its
            // text when it appears.
            this.BusyMessage = message;
            this.IsBusy = true;
        }

        /// <summary>
        /// Clear the busy state.
        /// </summary>
        protected void ClearIsBusy()
        {
            this.BusyMessage = string.Empty;
            this.IsBusy = false;
        }

        /// <summary>
        /// Event handler for when the hosting view is closing.
        /// </summary>
        /// <param name="e">The <see cref="CancelEventArgs" /> instance containing the event data.</param>
        protected virtual void Closing(CancelEventArgs e)
        {
        }

        /// <summary>
        /// Event handler for when the hosting view is closed.
        /// </summary>
        protected virtual void Closed()
        {
            // Closing every tab first lets the collection handler dispose each editor. Then the
            // subscriptions made in the constructor are removed and the file is unregistered from
            // the translation and test services.
            this.CloseAll();

            this.ComponentRepositoryContext.Repository.CanUndoChanged -= this.ComponentStudioViewModelBase_CanUndoChanged;
            this.ComponentRepositoryContext.Repository.CanRedoChanged -= this.ComponentStudioViewModelBase_CanRedoChanged;
            this.ComponentRepositoryContext.ComponentCollectionChanged -= this.ComponentStudioViewModelBase_ComponentCollectionChanged;
            this.ComponentRepositoryContext.ComponentsUndone -= this._componentRepositoryContext_ComponentsUndone;
            this.ComponentRepositoryContext.Repository.IsModifiedChanged -= this.Repository_IsModifiedChanged;

            // The collection-changed subscription is also removed directly on the event object, in
            // addition to UnSubscribeFromEvents.
            this.EventAggregator.GetEvent<ComponentCollectionChangedEvent>().Unsubscribe(this.ComponentCollectionChanged);
            if (this.ComponentsViewModel != null)
            {
                this.ComponentsViewModel.PropertyChanged -= this.ComponentsViewModel_PropertyChanged;
            }

            if (this.ComponentTracker != null)
            {
                this.ComponentTracker = null;
            }
            // Removal is keyed by the same context object passed to Add in the constructor.
            this.ComponentTranslationService?.Remove(this.ComponentRepositoryContext);

            this.TestBrowserService?.Remove(this.ComponentRepositoryContext.FilePath);
        }

        /// <summary>
        /// Ask the user if they want to save the changes in the given component file.
        /// </summary>
        /// <returns>A value indicating whether the user wants to save, discard or cancel.</returns>
        protected SaveComponentsResult PromptToSaveComponents()
        {
            SaveComponentsInteractionRequest context;
            var result = SaveComponentsResult.Save;
            // If there is no context or nothing is modified, the result is Save with no prompt. A
            // failed save returns DontSave (closing goes on) and reports the recovery file written
            // by WriteRecoveryComponentFile.
            if (this.ComponentRepositoryContext != null && (this.ComponentRepositoryContext.IsModified))
            {
                context = new SaveComponentsInteractionRequest(this.ComponentRepositoryContext.FilePath, sResourceAccessor.GetLocalizedString("ApplicationName"));
                // The dialog callback copies the user's choice into result, and the code right
                // after this call reads it. The choice must therefore be made before
                // ShowNotification returns.
                this._dialogService.ShowNotification("SaveComponentsView", context, r =>
                {
                    result = context.SaveComponentsResult;
                });

                // Saving is attempted only when the dialog was confirmed with Save chosen. Any
                // other choice is returned unchanged.
                if (context.Confirmed && result == SaveComponentsResult.Save)
                {
                    try
                    {
                        this.ComponentRepositoryContext.SaveChanges();
                    }
                    catch (Exception ex)
                    {
                        Logger.Log.Exception(ex);
                        // WriteRecoveryComponentFile runs while the message arguments are
                        // evaluated, so the recovery file is written before the error box appears.
                        // Its return value fills the third placeholder, after the file path and
                        // the error text.
                        this.MessageBoxRequest.Raise(new MessageBoxRequestContext(string.Format(sResourceAccessor.GetLocalizedString("SaveComponentsErrorWithRecovery"), this.ComponentRepositoryContext.FilePath, ex.Message, this.ComponentRepositoryContext.WriteRecoveryComponentFile()), this.ApplicationName) { Button = MessageBoxButton.OK, Image = MessageBoxImage.Hand });
                        result = SaveComponentsResult.DontSave;
                    }
                }
            }

            return result;
        }

		#endregion Protected Methods

		#region Private Methods

		private void documentItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only Remove notifications dispose windows. A removed CurrentComponent is cleared
            // first, so the lazy getter picks another active tab next time.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                foreach (IComponentStudioDockingWindow item in e.OldItems)
                {
                    if (item == this.CurrentComponent)
                    {
                        this.CurrentComponent = null;
                    }

                    if (item is IDisposable disposable)
                    {
                        disposable.Dispose();
                    }
                }
            }
            // Runs for every change, including adds, so Close All becomes enabled when the first
            // tab opens and disabled after the last one closes.
            this.CloseAllCommand.RaiseCanExecuteChanged();
        }

        private void WindowClosed(EventData component)
        {
            // Only editor tabs are closed from the window's close event. Other docking windows,
            // such as the multi-selection tab, are not removed here.
            var baseComponent = component.DataContext as BaseComponentViewModel;
            if (baseComponent != null)
            {
                this.RemoveComponentEditorWindow(baseComponent);
            }
        }

        private void ActivateWindow(EventData o)
        {
            // Records the activated editor as current. Activating any other kind of window leaves
            // CurrentComponent unchanged.
            if (o.DataContext is BaseComponentViewModel)
            {
                this.CurrentComponent = (BaseComponentViewModel) o.DataContext;
            }
        }

        private bool CanCreateComponent(object compType)
        {
            // The requested type does not matter: creation is allowed whenever the file is
            // writable.
            return !this.IsReadOnly;
        }

        /// <summary>Determines whether this Component File View Model is read-only.</summary>
        /// <returns><c>true</c> if this File is read only; otherwise, <c>false</c>.</returns>
        public bool IsReadOnly => this.ComponentRepositoryContext == null || (!this.ComponentRepositoryContext.IsDisposed && this.ComponentRepositoryContext.IsReadOnly);

        /// <summary>
        /// Creates the specified component type.
        /// </summary>
        /// <param name="compType">Type of the component.</param>
        private void CreateComponent(object compType)
        {
            // Nothing is created here. The request goes out on the aggregator to AddComponent, and
            // AutoOpen true travels with it so an editor can be opened for the new component.
            this.EventAggregator.PublishEvent<AddComponentEvent, AddComponentEventArg>(new AddComponentEventArg { Type = compType, AutoOpen = true });
        }

        /// <summary>
        /// Handles the ComponentsViewModel.ComponentCreated.
        /// </summary>
        private async void ComponentCreated(ComponentCreatedEventArg eventArg)
        {
            try
            {
                // Components created with AutoOpen false are added without opening a tab.
                if (eventArg.AutoOpen)
                {
                    await CreateComponentViewModel(eventArg.Component);
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Exception(ex);
            }
        }

        /// <summary>
        /// Builds the type-specific editor through the factory and adds it to the tabs. isActive
        /// false leaves it as a background tab, as EditComponentInBackground uses.
        /// </summary>
        private async Task<BaseComponentViewModel> CreateComponentViewModel(Component cmp, bool addToCollection = true, bool isActive = true)
        {
            var vm = await BaseComponentViewModel.FactoryMethod(cmp, this._dialogService, this._mergeTextService, this._advancedMergeFieldService, this._componentManagementService, this.EventAggregator, this.ComponentRepositoryContext, this.ComponentTranslationService, this.TestBrowserService, _schedulerProvider);
            this.OpenComponentEditorWindows.Add(vm);
            vm.IsActive = isActive;
            return vm;
        }

        private BaseComponentViewModel GetComponentViewModel(string componentName)
        {
			// Matches by name only, and the first open editor wins. Non-editor windows are
			// skipped.
			return this.OpenComponentEditorWindows.Where(vm => vm is BaseComponentViewModel).Select(vm => vm as BaseComponentViewModel).FirstOrDefault(vm => vm.Component.Name == componentName);
        }

		/// <summary>
		/// Handles the component studio event aggregator event.
		/// </summary>
		/// <param name="componentDescriptors">The component meta data.</param>
		private async void EditComponents(IEnumerable<IComponentDescriptor> componentDescriptors)
        {
            // A null sequence does nothing. Otherwise the descriptors are opened one after
            // another, each awaited, so the first failure is logged and the rest are not opened.
            if (componentDescriptors == null)
            {
                return;
            }

            try
            {
                foreach (var descriptor in componentDescriptors)
                {
                    await this.EditComponent(descriptor);
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Exception(ex);
            }
        }

        private void EditComponents(OpenComponentsWithTaskEventArgs args)
        {
            // For callers that need to wait: the work is handed back through args.CompletionTask
            // instead of a return value. A null args, a null list or an empty list leave
            // CompletionTask unset.
            if (args == null || args.ComponentDescriptors == null || args.ComponentDescriptors.Count() == 0)
            {
                return;
            }

            try
            {
                // A single descriptor yields that editor's task directly. Several are started
                // together and combined with Task.WhenAll.
                if (args.ComponentDescriptors.Count() == 1)
                {
                    args.CompletionTask = this.EditComponent(args.ComponentDescriptors.First());
                }
                else
                {
                    args.CompletionTask = Task.WhenAll(args.ComponentDescriptors.Select((descriptor) => EditComponent(descriptor)));
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Exception(ex);
            }
        }

        /// <summary>
        /// Handles a package component event.
        /// </summary>
        /// <param name="descriptor">The component meta data.</param>
        public async Task<BaseComponentViewModel> EditComponent(IComponentDescriptor descriptor)
        {
            // Returns null for a null descriptor. Otherwise it returns the editor that was
            // promoted or created.
            if (descriptor == null)
            {
                return null;
            }

            // An open editor is promoted: it is announced on ActivateComponentEditorEvent and
            // activated, and a preview tab becomes a normal tab so the next selection does not
            // replace it.
            var existingvm = GetComponentViewModel(descriptor.Name);
            if (existingvm != null)
            {
				this.EventAggregator.PublishEvent<ActivateComponentEditorEvent, Component>(existingvm.Component);
                existingvm.IsActive = true;
                if(existingvm.TabKind == TabLayoutKind.AsPreviewTab)
                {
                    existingvm.TabKind = TabLayoutKind.AsTab;
                }
            }
            else
            {
                // Otherwise a new, active editor is created from the full component.
                existingvm = await this.CreateComponentViewModel(descriptor.GetComponent(true), false);
            }

            return existingvm;
        }

        /// <summary>
        /// Activates the component eidtor tab for the specified component by its component name.
        /// </summary>
        /// <param name="componentName">Name of the component.</param>
        public void EditComponent(string componentName)
        {
			// Opens or activates the editor without focusing any particular property.
			this.EditComponent(componentName, null, null);
        }

		/// <summary>
		/// Activates the component eidtor tab for the specified component by its component name.
		/// </summary>
		/// <param name="componentName">Name of the component.</param>
		/// <param name="propertyName">Name of the property where focus should be given after editor is shown.</param>
		public async void EditComponent(string componentName, string propertyName, ComponentUndoneEventArgs undoneArgs = null)
		{
			try
			{
				// Looks the component up by name. An unknown name does nothing, and failures are
				// logged.
				var component = this.ComponentRepositoryContext.FindComponent(componentName);
				if (component != null)
				{
					var descriptor = this.ComponentRepositoryContext.GetDescriptor(component);
					var editor = await this.EditComponent(descriptor);
                    // Focus is applied after the editor is open or activated. The undo arguments
                    // are passed along so the editor can point at the undone change.
                    editor.SetFocusedProperty(propertyName, undoneArgs, ExpanderTag.None);
				}
			}
			catch (Exception ex)
			{
				Logger.Log.Exception(ex);
			}
		}

        /// <summary>
        /// Activates the component eidtor tab for the specified component by its component's location.
        /// </summary>
        public void EditComponent(Component[] componentLocation, string propertyName, ComponentUndoneEventArgs undoneArgs = null)
        {
            // Only the first element of the location path, the outermost component, is opened. The
            // property name carries the detail inside it.
            this.EditComponent(componentLocation[0].Name, propertyName, undoneArgs);
        }

        /// <summary>
        /// Shows the undo or redo popup for three seconds when the change came from this window's
        /// Undo or Redo, then raises the bound property that represents the changed setting.
        /// </summary>
        private void EditPreference(string componentName)
        {
            if (this._undoFlag)
            {
                this.UndoPopupVisible = true;
                this._undoPopupTimer.Start();
            }
            else if(this._redoFlag)
            {
                this.RedoPopupVisible = true;
                this._redoPopupTimer.Start();
            }
            this.UpdateProperty(componentName);
        }

        private void UpdateProperty(string componentName)
        {
            // Maps pseudo component names to the bound property to refresh. Both limit names
            // refresh Preferences, and any unlisted name raises nothing.
            switch (componentName)
            {
                case "(MAX_REPEAT_COUNT)":
                case "(MAX_STACK_DEPTH)":
                    this.RaisePropertyChanged(nameof(this.Preferences));
                    break;

                case "(SHARED CMP)":
                    this.RaisePropertyChanged(nameof(this.SharedComponentFiles));
                    break;

                case "SaveAsVersion":
                    this.RaisePropertyChanged(nameof(this.SaveAsVersion));
                    break;
            }
        }
        
        private void EditComponents()
        {
            // Opens an editor for every item currently selected in the main list.
            this.EditComponents(this.ComponentsViewModel.SelectedItems);
        }

        private bool CanReplaceComponents()
        {
            return false;
        }

        private void ReplaceComponents()
        {
        }

        private bool CanFindComponents()
        {
            // Find needs only an open context. It stays available for read-only files because
            // searching changes nothing.
            return this.ComponentRepositoryContext != null && !this.ComponentRepositoryContext.IsDisposed;
        }

        private void FindComponents()
        {
            // Pre-fills the dialog from the saved options with an empty search text. On confirm,
            // it searches every component and fills the Find Results pane; an empty search text
            // clears the results instead.
            var context = new FindInComponentsInteractionRequest(sResourceAccessor.GetLocalizedString("FindInComponentsWindowTitle"))
                              {
                                  LookInName = this._findInSavedValues.LookInName,
                                  LookInDisplayText = this._findInSavedValues.LookInDisplayText,
                                  LookInMergeText = this._findInSavedValues.LookInMergeText,
                                  LookInResources = this._findInSavedValues.LookInResources,
                                  LookInScripts = this._findInSavedValues.LookInScripts,
                                  LookInReferences = this._findInSavedValues.LookInReferences,
                                  LookInNotes = this._findInSavedValues.LookInNotes,
                                  SearchText = string.Empty,
                                  MatchCase = this._findInSavedValues.MatchCase,
                                  WholeWords = this._findInSavedValues.WholeWords,
                              };

            this._dialogService.ShowNotification("FindInComponentsView", context, r =>
            {
                if (context.Confirmed)
                {
                    try
                    {
                        this.SetIsBusy(sResourceAccessor.GetLocalizedString("FindInBusyText"));

                        if (!string.IsNullOrEmpty(context.SearchText))
                        {
                            this.FindResultsViewModel.SearchCriteria = context;
                            // The all-components mask supplies every item, and the matches are
                            // copied into a list, so the pane holds a fixed snapshot of this
                            // search.
                            this.FindResultsViewModel.FindResults = this.ComponentRepositoryContext.QueryComponents(CompMask.M_ALL_COMPONENTS).Items.FindInMatchingComponents(context).ToList();
                        }
                        else
                        {
                            this.FindResultsViewModel.FindResults = null;
                        }

                        this.RaisePropertyChanged(nameof(this.FindResultsViewModel.FindResults));
                    }
                    catch (Exception ex)
                    {
                        Logger.Log.Exception(ex);
                    }
                    finally
                    {
                        this.ClearIsBusy();
                    }

                    // The pane is activated after the busy state is cleared, even when the search
                    // failed and was only logged.
                    this.FindResultsViewModel.Activate();
                }
            });

			// The saved options are updated after the dialog returns and only on confirm, so
			// cancelling keeps the previous choices for next time.
			if (context.Confirmed)
			{
				this._findInSavedValues.LookInName = context.LookInName;
				this._findInSavedValues.LookInDisplayText = context.LookInDisplayText;
				this._findInSavedValues.LookInMergeText = context.LookInMergeText;
				this._findInSavedValues.LookInResources = context.LookInResources;
				this._findInSavedValues.LookInScripts = context.LookInScripts;
				this._findInSavedValues.LookInReferences = context.LookInReferences;
				this._findInSavedValues.LookInNotes = context.LookInNotes;
				this._findInSavedValues.MatchCase = context.MatchCase;
				this._findInSavedValues.WholeWords = context.WholeWords;
			}
		}

		private bool CanCloseAll()
        {
            return (this.OpenComponentEditorWindows.Count() > 0);
        }

        /// <summary>
        /// Closes all.
        /// </summary>
        protected void CloseAll()
        {
            // Removes from the front one at a time. Each removal raises a Remove notification,
            // which the collection handler turns into a disposal; that handler acts on no other
            // action.
            while (this.OpenComponentEditorWindows.Count > 0)
            {
                this.OpenComponentEditorWindows.RemoveAt(0);
            }
        }

        private void EditPreferences()
        {
            // Opens the file options dialog with the current limits. It is disabled for read-only
            // files, and changes apply only on confirm while the file is still writable.
            var context = new ComponentFilePropertiesInteractionRequest(sResourceAccessor.GetLocalizedString("ComponentFileOptions"))
                              {
                                  MaximumRepeatCount = this.Preferences.MaximumRepeatCount,
                                  MaximumStackDepth = this.Preferences.MaximumStackDepth,
                                  IsEnabled = !this.IsReadOnly,
                              };

            this._dialogService.ShowNotification("ComponentFilePropertiesView", context, r =>
            {
                if (context.Confirmed && !this.IsReadOnly)
                {
                    // Both limits change inside one undo group, so a single Undo restores them
                    // together.
                    using (this.Preferences.UndoGroup())
                    {
                        this.Preferences.MaximumRepeatCount = context.MaximumRepeatCount;
                        this.Preferences.MaximumStackDepth = context.MaximumStackDepth;
                    }
                }
            });
        }

        private bool CanSaveComponentFile()
        {
            // Saving requires an open, writable context.
            return this.ComponentRepositoryContext != null && !this.ComponentRepositoryContext.IsDisposed && !this.ComponentRepositoryContext.IsReadOnly;
        }

        private async void SaveComponentFile()
        {
            try
            {
				// Published before saving, as it is before Undo and Redo, so that listeners can
				// act before the repository is read or changed.
				this.EventAggregator.PublishEvent<ThrottledComponentDataRequestedEvent>();
				// Failures of the asynchronous save are caught below and shown with the file path.
				await this.ComponentRepositoryContext.SaveChangesAsync(default);
            }
            catch (Exception ex)
            {
                this.DisplaySessionErrorMessage(sResourceAccessor.GetLocalizedString("SaveComponentsError"), ex);
            }
        }

        /// <summary>
        /// For a WCF fault that carries ExceptionDetail, the message shows the remote exception
        /// type and message and logs its stack trace. Any other exception shows its own message.
        /// The format string gets the file path as {0} and this text as {1}.
        /// </summary>
        private void DisplaySessionErrorMessage(string errorMessageFormat, Exception ex)
        {
            string errorMsg;

            if (ex is FaultException<ExceptionDetail> fe)
            {
                Logger.Log.FaultException(fe.Detail.Type, fe.Detail.Message, fe.Detail.StackTrace);
                errorMsg = $"Exception type: {fe.Detail.Type}" + "\n" + "Error message: " + fe.Detail.Message;
            }
            else
            {
                Logger.Log.Exception(ex);
                errorMsg = ex.Message;
            }

            this.MessageBoxRequest.Raise(new MessageBoxRequestContext(string.Format(errorMessageFormat, this.ComponentRepositoryContext.FilePath, errorMsg), this.ApplicationName) { Button = MessageBoxButton.OK, Image = MessageBoxImage.Hand });
        }

        /// <summary>
        /// Same as DisplaySessionErrorMessage, except the format string has one placeholder, {0},
        /// for the error text and no file path.
        /// </summary>
        private void DisplayOperationErrorMessage(string errorMessageFormat, Exception ex)
        {
            string errorMsg;

            if (ex is FaultException<ExceptionDetail> fe)
            {
                Logger.Log.FaultException(fe.Detail.Type, fe.Detail.Message, fe.Detail.StackTrace);
                errorMsg = $"Exception type: {fe.Detail.Type}" + "\n" + "Error message: " + fe.Detail.Message;
            }
            else
            {
                Logger.Log.Exception(ex);
                errorMsg = ex.Message;
            }

            this.MessageBoxRequest.Raise(new MessageBoxRequestContext(string.Format(errorMessageFormat, errorMsg), this.ApplicationName) { Button = MessageBoxButton.OK, Image = MessageBoxImage.Hand });
        }

        private void ShowHelp()
        {
            HelpFileHelper.ShowHelp(HDHelp.ComponentStudio_Main);
        }

		private void PrimaryDocumentChanged(EventData o)
		{
			// Remembers the name of the editor behind the new primary document window. Any other
			// window type sets the name to null.
			var window = o.Window as FrameworkElement;
			var componentVm = window?.DataContext as BaseComponentViewModel;
			this._primaryDocumentName = componentVm?.Name;
		}

		/// <summary>
		/// Activates the remembered editor, or the first editor when no name is remembered. If the
		/// remembered editor has since closed, nothing is activated.
		/// </summary>
		private void ActivatePrimaryDocument()
		{
			IComponentStudioDockingWindow componentVm;
			if (!string.IsNullOrEmpty(this._primaryDocumentName))
			{
				componentVm = this.OpenComponentEditorWindows.Where(vm => vm is BaseComponentViewModel).Select(vm => vm as BaseComponentViewModel).FirstOrDefault(w => w.Name == this._primaryDocumentName);
			}
			else
			{
				componentVm = this.OpenComponentEditorWindows.FirstOrDefault(vm => vm is BaseComponentViewModel);
			}

			if (componentVm != null)
			{
				componentVm.IsActive = true;
			}
		}

		private void ActivateToolWindow(int index)
		{
			// Out-of-range indices are ignored, so cycling with fewer panes than expected does
			// nothing.
			if (0 <= index && index < this.ToolWindows.Count)
			{
				this.ToolWindows[index].IsActive = true;
			}
		}

		/// <summary>
		/// Moves focus through the tool panes with the documents placed between pane 0 and pane 1.
		/// Forward from 0 and backward from 1 go to the documents when any are open. From a
		/// document, forward lands on pane 1 and backward on pane 0. With three panes, forward from
		/// 2 wraps to 0 and backward from 0 wraps to 2.
		/// </summary>
		private void CyclePanes(bool? forward)
		{
			// A null direction does nothing.
			if (forward == null)
			{
				return;
			}

			var toolWindow = this.ToolWindows.FirstOrDefault(window => window.IsActive);
			if (toolWindow != null)
			{
				var index = this.ToolWindows.IndexOf(toolWindow);

				if (forward == true)
				{
					if (index == 0 && this.OpenComponentEditorWindows.Any())
					{
						this.ActivatePrimaryDocument();
					}
					else
					{
						++index;
						if (index >= this.ToolWindows.Count)
						{
							index = 0;
						}

						this.ActivateToolWindow(index);
					}
				}
				else
				{
					if (index == 1 && this.OpenComponentEditorWindows.Any())
					{
						this.ActivatePrimaryDocument();
					}
					else
					{
						--index;
						if (index < 0)
						{
							index = this.ToolWindows.Count - 1;
						}

						this.ActivateToolWindow(index);
					}
				}
			}
			else
			{
				// When no tool pane is active, focus moves only if a document is active. Otherwise
				// it stays where it is.
				var currentDocument = this.OpenComponentEditorWindows.Any(window => window.IsActive);
				if (currentDocument)
				{
					this.ActivateToolWindow(forward == true ? 1 : 0);
				}
			}
		}

		private void ActivateComponent(Component component)
		{
			// Finds the editor by reference equality with the given component object.
			BaseComponentViewModel componentVm = this.OpenComponentEditorWindows.Where(vm => vm is BaseComponentViewModel).Select(vm => vm as BaseComponentViewModel).FirstOrDefault(window => window.Component == component);
			componentVm.IsActive = true;
		}

		private async void AddComponent(AddComponentEventArg eventArg)
        {
            try
            {
                // Creation, including any new-component dialog, is handed to the management
                // service. Failures are logged only.
                await _componentManagementService.RaiseCreateNewComponentRequest(eventArg, this.ComponentRepositoryContext, this.ComponentTranslationService, this.TestBrowserService, this._dialogService, this._mergeTextService, this._advancedMergeFieldService, this.EventAggregator);
            }
            catch (Exception ex)
            {
                Logger.Log.Exception(ex);
            }
        }

        /// <summary>
        /// Confirms the operation, keeps only the multiple choice variables among the descriptors,
        /// and asks about the Other text variable using the first of them. That answer is applied
        /// to every variable in the batch.
        /// </summary>
        private async void ConvertComponent(RenameComponentsEventParam eventParam)
        {
            if (MessageBox.Show(ComponentManagerViewResources.ConvertExplain, ComponentManagerViewResources.ConvertTitle, MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
            {
                return;
            }
            // Recorded before any await, so the static conversion code can reach this window's
            // editors.
            _currentVM = this;

            List<IComponentDescriptor> mcComponentDescriptors = eventParam.ComponentDescriptors.Where(d => d.GetComponent(true) is MultipleChoiceVariable).ToList();

            if (mcComponentDescriptors.Count > 0)
            {
                bool bCreateTextVar = false;

                // Get conversion details
                Component comp = mcComponentDescriptors[0].GetComponent(true);
                MultipleChoiceVariable mc = comp as MultipleChoiceVariable;
                // The Other question is asked only for a single-select variable that allows Other.
                // Cancel stops the conversion, and Yes requests a text variable.
                if (!mc.MultipleSelect && mc.OtherAllowed)
                {
                    MessageBoxResult result = MessageBox.Show(ComponentManagerViewResources.ConvertExplainOther, ComponentManagerViewResources.ConvertTitle, MessageBoxButton.YesNoCancel);
                    {
                        if (result == MessageBoxResult.Cancel)
                        {
                            return;
                        }
                        bCreateTextVar = (result == MessageBoxResult.Yes ? true : false);
                    }
                }

                await RenameComponents(mcComponentDescriptors, eventParam.OnCompCreatedCallback, convertMultipleChoice: true, createTextVar: bCreateTextVar);
            }
        }

        /// <summary>
        /// Converts each item whose component is a multiple choice variable and skips the rest.
        /// Each conversion is started without being awaited.
        /// </summary>
        public static void ConvertComponents(IComponentRepository componentRepository, IEnumerable<RenameData> renameData, IEnumerable<string> mcFormats, bool createTextVar)
        {
            foreach (var item in renameData)
            {
                if (item.Component.GetComponent(true) is MultipleChoiceVariable mc)
                {
                    ConvertMultipleChoice(componentRepository, mc, mcFormats, createTextVar);
                }
            }
        }

        /// <summary>
        /// Converts inside the variable's own undo group, then closes any open editor for the
        /// resulting component and reopens it in the window held in _currentVM. Being async void,
        /// callers cannot wait for the reopen, and exceptions are logged.
        /// </summary>
        private static async void ConvertMultipleChoice(IComponentRepository componentRepository, MultipleChoiceVariable mcVar, IEnumerable<string> mcFormats, bool createTextVar)
        {
            try
            {
                using (mcVar.UndoGroup())
                {
                    // The createTextVar choice applies only to single-select variables that allow
                    // Other; every other variable gets false.
                    Component comp = new Import.MultChoiceConverter().Convert(mcVar, componentRepository.ComponentCollection, mcFormats, !mcVar.MultipleSelect && mcVar.OtherAllowed ? createTextVar : false);
                    if (comp != null)
                    {
                        IComponentDescriptor descriptor = componentRepository.GetDescriptor(comp);
                        if (descriptor != null && _currentVM != null)
                        {
                            BaseComponentViewModel currentVm = _currentVM.GetComponentViewModel(descriptor.Name);

                            if (currentVm != null)
                            {
                                _currentVM.RemoveComponentEditorWindow(currentVm);
                            }

                            await _currentVM.EditComponent(descriptor);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Exception(ex);
            }
        }

        private async void RenameComponents(RenameComponentsEventParam eventParam)
        {
            // Aggregator entry point. It runs a plain rename with the event's descriptors and
            // callback.
            await this.RenameComponents(eventParam.ComponentDescriptors, eventParam.OnCompCreatedCallback);
        }

        /// <summary>
        /// Does nothing without a translation service, because the reference lookup needs it.
        /// _inComponentRename is set around the whole request, so the collection's Remove and Add
        /// notifications are treated as a rename.
        /// </summary>
        private async Task RenameComponents(IEnumerable<IComponentDescriptor> componentDescriptors, Action<Component> onCompCreatedCallback = null, bool convertMultipleChoice = false, bool createTextVar = false)
        {
            if (this.ComponentTranslationService != null)
            {
                this._inComponentRename = true;
                try
                {
                    await RaiseRenameComponentsRequestAsync(this._renameComponentsProgressReporter, this._dialogService, this._componentManagementService, this.EventAggregator, componentDescriptors, this.ComponentRepositoryContext, this.EditTemplateService, this.ComponentTranslationService, this._windowHandle, this.MessageBoxRequest, onCompCreatedCallback, convertMultipleChoice, createTextVar);
                }
                catch (Exception ex)
                {
                    Logger.Log.Exception(ex);
                    // The resource key depends on the operation, so the message says rename or
                    // convert.
                    string operationName = convertMultipleChoice ? "ConvertComponentsError" : "RenameComponentsError";
                    this.DisplayOperationErrorMessage(sResourceAccessor.GetLocalizedString(operationName), ex);
                }
                // Reset after the catch, so the flag is cleared whether the request succeeded,
                // threw or was cancelled in the dialog.
                _inComponentRename = false;
            }
        }

        /// <summary>Asks for the new names and the references to update, then renames the components with
        /// progress shown. A conversion keeps the names, so it skips the rename dialog and updates every
        /// reference that the rename dialog would check by default.</summary>
        private static async Task RaiseRenameComponentsRequestAsync(RenameComponentsProgressReporter renameComponentsProgressReporter, IDialogService dialogService, IComponentManagementService componentManagementService, IEventAggregator eventAggregator, IEnumerable<IComponentDescriptor> components, IComponentRepositoryContext componentContext, IEditTemplateService editTemplateService, IComponentTranslationService componentTranslationService, IntPtr windowHandle, MessageBoxRequest messageBoxRequest, Action<Component> onCompCreatedCallback, bool convertMultipleChoice, bool createTextVar)
        {
            // Copied once, so the same descriptors feed both the reference lookups and the request
            // context.
            var componentList = components.ToList();
            var references = new List<ComponentReference>();
            foreach (var component in componentList)
            {
                // References are gathered one component at a time, each lookup awaited, from the
                // translation service's up-to-date data.
                references.AddRange(await componentTranslationService.GetUpToDateComponentReferencesAsync(componentContext.FilePath, component.Name));
            }

            // Built in both modes because its RenameDataList feeds the rename step even when the
            // dialog is skipped.
            var requestContext = new RenameComponentsRequestContext(componentList, componentContext.Repository, references, editTemplateService.InProcessEditableTemplateTypes);
            IEnumerable<string> templateFiles;
            IEnumerable<string> cmpFiles;
            if (convertMultipleChoice)
            {
                // For a conversion, template references whose type can be edited in process are
                // selected by file path, and component file references by file name. Both lists
                // are de-duplicated.
                templateFiles = references.Where(r => r.ComponentReferenceType == ComponentReferenceType.Template && editTemplateService.InProcessEditableTemplateTypes.Contains(Util.GetFileType(r.FileName))).Select(r => r.FilePath).Distinct().ToList();
                cmpFiles = references.Where(r => r.ComponentReferenceType == ComponentReferenceType.Component).Select(r => r.FileName).Distinct().ToList();
            }
            else
            {
                // The rename dialog is modal, so its result is known when ShowNotification returns.
                dialogService.ShowNotification("RenameComponentsView", requestContext, r => { });
                // Cancelling the dialog returns before any progress is shown or any file is
                // touched.
                if (!requestContext.Confirmed)
                {
                    return;
                }

                templateFiles = requestContext.TmplFilesNeedingRefsUpdated;
                cmpFiles = requestContext.CmpFilesNeedingRefsUpdated;
            }

            // Two passes over the templates and the component file, plus the final report.
            var progressContext = new RenameComponentsProgressRequestContext(renameComponentsProgressReporter, convertMultipleChoice ? ComponentManagerViewResources.ConvertTitle : ComponentManagerViewResources.RenameComponents)
            {
                TotalCount = 2 * templateFiles.Count() + (cmpFiles.Any() ? 2 : 0) + 1
            };
            // Shown with Show rather than ShowNotification, so the work below runs while the
            // progress view is visible. Example: three templates plus a component file give
            // TotalCount 2 × 3 + 2 + 1 = 9.
            dialogService.Show("RenameComponentsProgressView", progressContext, r => { });

            await RenameComponentsAsync(requestContext.RenameDataList, convertMultipleChoice, createTextVar, editTemplateService, templateFiles, cmpFiles, componentContext, windowHandle, componentManagementService, progressContext, onCompCreatedCallback);
        }

        /// <summary>Renames the components asynchronous.</summary>
        /// <param name="renameDetails">The rename details.</param>
        /// <param name="convertMultipleChoice">If set to <c>true</c>, convert multiple choice.</param>
        /// <param name="createTextVar">If set to <c>true</c>, create text variable.</param>
        /// <param name="editTemplateService">The edit template service.</param>
        /// <param name="templateFilesNeedingRefsUpdated">The template files needing references to Components updated.</param>
        /// <param name="cmpFilesNeedingRefsUpdated">The component files (.cmp) needing references to Components updated.</param>
        /// <param name="componentContext">The component context.</param>
        /// <param name="windowHandle">The window handle.</param>
        /// <param name="componentManagementService">The component management service.</param>
        /// <param name="renameComponentsProgressRequestContext">The rename components progress request context.</param>
        /// <param name="onCompCreatedCallback">Callback invoked when a new component is created (may be null).</param>
        /// <returns>A <see cref="Task" /> representing the asynchronous operation.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// renameDetails
        /// or
        /// editTemplateService
        /// or
        /// templateFilesNeedingRefsUpdated
        /// or
        /// componentContext
        /// or
        /// renameComponentsProgressRequestContext
        /// </exception>
        /// <exception cref="System.ArgumentException">A window handle must be specified. - windowHandle</exception>
        public static async Task RenameComponentsAsync(IEnumerable<RenameData> renameDetails, bool convertMultipleChoice, bool createTextVar, IEditTemplateService editTemplateService, IEnumerable<string> templateFilesNeedingRefsUpdated, IEnumerable<string> cmpFilesNeedingRefsUpdated, IComponentRepositoryContext componentContext, IntPtr windowHandle, IComponentManagementService componentManagementService, RenameComponentsProgressRequestContext renameComponentsProgressRequestContext, Action<Component> onCompCreatedCallback = null)
        {
            // Every required argument is checked before anything is reported or saved.
            if (renameDetails == null)
            {
                throw new ArgumentNullException(nameof(renameDetails));
            }

            if (editTemplateService == null)
            {
                throw new ArgumentNullException(nameof(editTemplateService));
            }

            if (templateFilesNeedingRefsUpdated == null)
            {
                throw new ArgumentNullException(nameof(templateFilesNeedingRefsUpdated));
            }

            if (componentContext == null)
            {
                throw new ArgumentNullException(nameof(componentContext));
            }

            if (renameComponentsProgressRequestContext == null)
            {
                throw new ArgumentNullException(nameof(renameComponentsProgressRequestContext));
            }

            if (windowHandle == IntPtr.Zero)
            {
                throw new ArgumentException(@"A window handle must be specified.", nameof(windowHandle));
            }

            // Copied once, so the name pairs, the undo group count and the rename step all see the
            // same items.
            List<RenameData> details = renameDetails.ToList();
            IProgress<RenameComponentsProgressReport> renameComponentsProgressReporter = renameComponentsProgressRequestContext.Reporter;
            // Pairs of old name and trimmed new name drive every find-replace pass. For example, a
            // new name typed as " Total " becomes "Total".
            var findReplaceNameList = new FindReplaceNameList(details.Select(rd => (rd.Component.Name, rd.NewName.Trim())));
            List<string> templateFilesNeedingRefsUpdatedList = templateFilesNeedingRefsUpdated.ToList();

            try
            {
                // Util.GetTemplateType maps each path to its type. If any type cannot be edited in
                // process, pending component changes are saved to disk before the scan begins.
                if (templateFilesNeedingRefsUpdatedList.Select(Util.GetTemplateType).Any(t => !editTemplateService.InProcessEditableTemplateTypes.Contains(t)))
                {
                    await componentContext.SaveChangesAsync(default);
                }

                // The first scan just needs to look for references to what we're renaming, or if we're converting a
                // multiple choice, references to "Other" text vars related to a dialog that uses one of those multiple
                // choices. We're just scanning for references here, so skip all actions.
                bool readOnly = true;
                // No formats are collected during the read-only scan. The update pass starts a
                // fresh list, which later feeds ConvertComponents.
                List<string> mcFormats = null;

                string progressStatus = ComponentManagerViewResources.RenameComponentsStartScanning;

                // startNewRename true starts a new run on the shared reporter.
                renameComponentsProgressReporter.Report(new RenameComponentsProgressReport(progressStatus, string.Empty, 0,
                    hasError: false, completed: false, startNewRename: true, total: 0));

                // A failed template scan reports the final error and returns before anything has
                // been modified.
                if (!await componentManagementService.FindReplaceRefsInTemplates(editTemplateService, templateFilesNeedingRefsUpdatedList, findReplaceNameList, convertMultipleChoice, createTextVar, readOnly, mcFormats, windowHandle, renameComponentsProgressReporter))
                {
                    componentManagementService.ReportRenameFinalError(renameComponentsProgressReporter, convertMultipleChoice);
                    return;
                }

                string firstCmpFilePath = cmpFilesNeedingRefsUpdated.FirstOrDefault();
                // The component file is scanned only when there is at least one name pair and at
                // least one component file to update; only the first entry's presence is tested.
                if (findReplaceNameList.Any() && firstCmpFilePath != null && !componentManagementService.FindReplaceRefsInComponents(componentContext, findReplaceNameList, convertMultipleChoice, createTextVar, readOnly, mcFormats, renameComponentsProgressReporter))
                {
                    // If there was an error renaming references in a component file, report that an error occurred and we're done trying.
                    componentManagementService.ReportRenameFinalError(renameComponentsProgressReporter, convertMultipleChoice);
                    return;
                }

                // The second scan makes the updates to the templates.
                readOnly = false;
                mcFormats = new List<string>();
                progressStatus = ComponentManagerViewResources.RenameComponentsStartUpdating;

                renameComponentsProgressReporter.Report(new RenameComponentsProgressReport(progressStatus, string.Empty, 0,
                    hasError: false, completed: false, startNewRename: false, total: 0));

                // The update pass rewrites the templates. This happens before the component file's
                // undo group opens below.
                if (!await componentManagementService.FindReplaceRefsInTemplates(editTemplateService, templateFilesNeedingRefsUpdatedList, findReplaceNameList, convertMultipleChoice, createTextVar, readOnly, mcFormats, windowHandle, renameComponentsProgressReporter))
                {
                    componentManagementService.ReportRenameFinalError(renameComponentsProgressReporter, convertMultipleChoice);
                    return;
                }

                // One undo group covers the reference updates and the renames, so a single Undo
                // reverses them. With more than one item, the group gets the
                // MultipleComponentsRenamed text formatted with the count, for example 3; a single
                // rename passes null.
                using (componentContext.Repository.UndoGroup(details.Count > 1 ? string.Format(sResourceAccessor.GetLocalizedString("MultipleComponentsRenamed"), details.Count) : null))
                {
                    // The static list is replaced with this run's details on every rename and is
                    // shared by all instances.
                    RenameDataList.Clear();
                    RenameDataList.AddRange(details);

                    firstCmpFilePath = cmpFilesNeedingRefsUpdated.FirstOrDefault();
                    if (findReplaceNameList.Any() && firstCmpFilePath != null)
                    {
                        // A nested group with an empty message wraps the reference updates inside
                        // the component file within the outer group.
                        using (componentContext.Repository.UndoGroup(""))
                        {
                            if (!componentManagementService.FindReplaceRefsInComponents(componentContext, findReplaceNameList, convertMultipleChoice, createTextVar, readOnly, mcFormats, renameComponentsProgressReporter))
                            {
                                componentManagementService.ReportRenameFinalError(renameComponentsProgressReporter, convertMultipleChoice);
                                return;
                            }
                        }
                    }

                    // A conversion keeps the names and rewrites each multiple choice variable
                    // using the formats gathered in the update pass. A rename replaces each
                    // component with a copy under its new name.
                    if (convertMultipleChoice)
                    {
                        ConvertComponents(componentContext.Repository, details, mcFormats, createTextVar);
                    }
                    else
                    {
                        componentManagementService.RenameComponents(componentContext.Repository, details, onCompCreatedCallback);
                    }

                    string resourceString = convertMultipleChoice ? ComponentManagerViewResources.ConvertInComponentFileComplete : ComponentManagerViewResources.RenameInComponentFileComplete;
                    RenameComponentsProgressReport componentFileScanCompletedArgs = new RenameComponentsProgressReport(resourceString, string.Empty, 0,
                    hasError: false, completed: true, startNewRename: false, total: 0);
                    renameComponentsProgressReporter.Report(componentFileScanCompletedArgs);
                }

                // Saved again after the renames when any template is edited out of process,
                // matching the save before the scan.
                if (templateFilesNeedingRefsUpdatedList.Select(Util.GetTemplateType).Any(t => !editTemplateService.InProcessEditableTemplateTypes.Contains(t)))
                {
                    await componentContext.SaveChangesAsync(default);
                }

                progressStatus = convertMultipleChoice ? ComponentManagerViewResources.ConvertComponentComplete : ComponentManagerViewResources.RenameComponentsComplete;
                // The value 1 advances the progress by one step, the final report counted in
                // TotalCount.
                var renameCompleteArgs = new RenameComponentsProgressReport(progressStatus, string.Empty, 1, hasError: false, completed: true, startNewRename: false, total: 0);
                renameComponentsProgressReporter.Report(renameCompleteArgs);
            }
            catch (Exception)
            {
                // Any exception ends with the general final error report. The exception itself is
                // not logged here.
                componentManagementService.ReportRenameFinalError(renameComponentsProgressReporter, convertMultipleChoice);
            }

            // In case the alert window is hidden, use BeginInvoke to ensure it's in the foreground when we're done.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Render, (Action)(() =>
            {
                // Reached after success or a caught exception, but not after the early returns
                // above. The action is queued at render priority.
                WindowManager.BringWindowToForeGround(windowHandle);
            }));
        }

        /// <summary>
        /// Reports a completed run that ended with an error, using the localized header and message
        /// looked up by resource name.
        /// </summary>
        private static void ReportRenameFinalError(IProgress<RenameComponentsProgressReport> renameComponentsProgressReporter)
        {
            string header = sResourceAccessor.GetLocalizedString(nameof(ComponentManagerViewResources.RenameComponentsGeneralExecptionHeader));
            string message = sResourceAccessor.GetLocalizedString(nameof(ComponentManagerViewResources.RenameComponentsGeneralExecptionMessage));
            renameComponentsProgressReporter.Report(new RenameComponentsProgressReport(header, message, 0, hasError: true, completed: true, startNewRename: false, total: 0));
        }

        /// <summary>
        /// Reports a start message, then for each template awaits the service's find-replace,
        /// collects any multiple choice formats and reports success or the parser errors. A
        /// template with errors sets the result to false, but the loop continues. An exception ends
        /// the loop with a completed error report.
        /// </summary>
        private static async Task<bool> FindReplaceRefsInTemplates(IEditTemplateService editTemplateService, IEnumerable<string> tmplFilesNeedingRefsUpdated, FindReplaceNameList findReplaceNameList, string parentComponentName, bool convertMultipleChoice, bool createTextVar, bool readOnly, List<string> mcFormats, IntPtr windowHandle, IProgress<RenameComponentsProgressReport> renameComponentsProgressReporter)
        {
            string initialMessage = convertMultipleChoice ? ComponentManagerViewResources.ConvertComponentInitialMessage : ComponentManagerViewResources.RenameComponentsInitialMessage;
            renameComponentsProgressReporter.Report(new RenameComponentsProgressReport(initialMessage, string.Empty, 0,
                hasError: false, completed: false, startNewRename: true, total: 0));

            bool result = true;

            // Without templates or name pairs there is nothing to do, and the result stays true.
            if (tmplFilesNeedingRefsUpdated.Any() && findReplaceNameList.Any())
            {
                try
                {
                    foreach (string filePath in tmplFilesNeedingRefsUpdated)
                    {
                        string simpleFileName = Path.GetFileName(filePath);
                        var progressMessage = string.Format(ComponentManagerViewResources.RenameComponentsStartedTemplate, simpleFileName);
                        renameComponentsProgressReporter.Report(new RenameComponentsProgressReport(progressMessage, string.Empty, 0,
                            hasError: false, completed: false, startNewRename: false, total: 0));

                        FindReplaceRefsResult renamesResult = await editTemplateService.FindReplaceRefsAsync(filePath, findReplaceNameList, new FindReplaceTmplList(), parentComponentName, convertMultipleChoice, createTextVar, readOnly, windowHandle);

                        // Formats from every template accumulate in the caller's list across the
                        // loop.
                        mcFormats.AddRange(renamesResult.MCFormats);

                        // The file name shown comes from the path returned by the service rather
                        // than from the input path.
                        simpleFileName = Path.GetFileName(renamesResult.TemplateFilePath);
                        string subMessageText = string.Empty;
                        bool criticalError = false;

                        if (renamesResult.HasError)
                        {
                            criticalError = true;
                            StringBuilder sb = new StringBuilder();
                            foreach (ParserErrorInfo err in renamesResult.ParserErrors)
                            {
                                // Each parser error becomes its own tab-indented line in the
                                // sub-message.
                                sb.Append($"{Environment.NewLine}\t{err.Message}");
                            }

                            string statusMessage = string.Format(ComponentManagerViewResources.RenameComponentsTemplateError, simpleFileName);
                            // The value 1 advances the progress by one template even when that
                            // template failed.
                            var reporterArgs = new RenameComponentsProgressReport(statusMessage, sb.ToString(), 1,
                                hasError: criticalError,
                                completed: false, startNewRename: false, total: 0);
                            renameComponentsProgressReporter.Report(reporterArgs);

                            result = false;
                        }
                        else
                        {
                            string statusMessage = string.Format(ComponentManagerViewResources.RenameComponentsSuccssfullyProcessedTemplate, simpleFileName);
                            var reporterArgs = new RenameComponentsProgressReport(statusMessage, subMessageText, 1,
                                hasError: criticalError,
                                completed: false, startNewRename: false, total: 0);
                            renameComponentsProgressReporter.Report(reporterArgs);
                        }
                    }
                }
                catch (Exception ex)
                {
                    renameComponentsProgressReporter.Report(new RenameComponentsProgressReport(ComponentManagerViewResources.RenameComponentsGenericExceptionInTemplates, ex.Message, 0, hasError: true,
                        completed: true, startNewRename: false, total: 0));
                    result = false;

                    Logger.Log.Exception(ex);
                }
            }

            return result;
        }

        /// <summary>
        /// Parses this component file as a CompLibParseItem and runs the find-replace scanner over
        /// it. A failed Initialize or a failed scan returns false. Formats are added only on
        /// success and only when a list was given.
        /// </summary>
        private static bool FindReplaceRefsInComponents(IComponentRepositoryContext componentContext, FindReplaceNameList findReplaceNameList, string parentComponentName, bool convertMultipleChoice, bool createTextVar, bool readOnly, List<string> mcFormats, IProgress<RenameComponentsProgressReport> renameComponentsProgressReporter)
        {
            bool result = true;

            if (findReplaceNameList.Any())
            {
                var compFileParseItem = new CompLibParseItem(componentContext.FilePath, componentContext, 0);
                if (!compFileParseItem.Initialize())
                {
                    result = false;
                }
                else
                {
                    var findRepScan = new FindReplaceScanParser(false);

                    if (findRepScan.FindReplaceNames(compFileParseItem, findReplaceNameList, parentCompName: parentComponentName, convertMultipleChoice: convertMultipleChoice, createTextVar: createTextVar, readOnly: readOnly))
                    {
                        mcFormats?.AddRange(findRepScan.MCFormats);
                    }
                    else
                    {
                        result = false;
                    }
                }
            }

            return result;
        }

		/// <summary>
		/// Renames by replacement. A deep copy gets the trimmed new name, and the callback sees the
		/// copy before it is added. The original is then removed and the copy added, which is the
		/// Remove-then-Add pair that ComponentCollectionChanged's rename branch pairs up.
		/// </summary>
		public static void RenameComponents(IComponentRepository componentRepository, IEnumerable<RenameData> renameData, Action<Component> onCompCreatedCallback)
		{
            foreach (var item in renameData)
            {
                var original = item.Component.GetComponent(true);
                var copy = original.DeepCopy(false);
                copy.Name = item.NewName.Trim();

                // If there's a created callback, call it with the component that will be added to the repository.
                if (onCompCreatedCallback != null)
                {
                    onCompCreatedCallback.Invoke(copy);
                }

                componentRepository.Remove(original);
                componentRepository.Add(copy);
            }
        }

        /// <summary>Raise a <see cref="DuplicateComponentsRequest"/> interaction request.</summary>
        /// <param name="dialogService">The dialog service.</param>
        /// <param name="components">The components.</param>
        /// <param name="context">The context.</param>
        /// <param name="onCreateCallback">The on create callback.</param>
        /// <exception cref="ArgumentNullException">dialogService</exception>
        public static void RaiseDuplicateComponentsRequest(IDialogService dialogService, IEnumerable<IComponentDescriptor> components, IComponentRepositoryContext context, Action<Component> onCreateCallback = null)
        {
            // Reuses the rename dialog in duplicate mode with no references or template types, so
            // only new names are asked for. Duplication runs from the callback when the user
            // confirms.
            if (dialogService == null)
            {
                throw new ArgumentNullException(nameof(dialogService));
            }

            var repository = context.Repository;
            RenameComponentsRequestContext requestContext = new RenameComponentsRequestContext(components, repository, Enumerable.Empty<ComponentReference>(), Enumerable.Empty<FileType>(), isDuplicate: true);

            dialogService.ShowNotification("RenameComponentsView", requestContext, r =>
            {
                if (requestContext.Confirmed)
                {
                    DuplicateComponent(requestContext.RenameDataList, context, onCreateCallback);
                }
            });
        }

        /// <summary>Duplicates the components.</summary>
        /// <param name="duplicateDetails">The duplicate details.</param>
        /// <param name="context">The context.</param>
        /// <param name="onCreateCallback">The callback invoked when a component is created (may be null).</param>
        /// <exception cref="ArgumentNullException">
        /// duplicateDetails
        /// or
        /// context
        /// </exception>
        public static void DuplicateComponent(IEnumerable<RenameData> duplicateDetails, IComponentRepositoryContext context, Action<Component> onCreateCallback = null)
        {
			if (duplicateDetails == null)
			{
				throw new ArgumentNullException(nameof(duplicateDetails));
			}

            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            var repository = context.Repository;
            // Counted first to choose the undo group message. More than one item uses the
            // MultipleComponentsModified text with the count, and a single item passes null.
            int count = duplicateDetails.Count();
            using (repository.UndoGroup(count > 1 ? string.Format(sResourceAccessor.GetLocalizedString("MultipleComponentsModified"), count) : null))
            {
                // Unlike a rename, the original stays in the repository and only the renamed copy
                // is added.
                foreach (var item in duplicateDetails)
                {
                    var original = item.Component.GetComponent(true);

                    var copy = original.DeepCopy(false);
                    copy.Name = item.NewName.Trim();
                    
                    // When duplicating a dialog component, make sure LinkVariables property is set to false
                    if (original.CompType == CompType.variableListType)
                    {
                        ((Dialog)copy).LinkVariables = false;
                    }
                    
                    // The callback runs before Add, so it sees the copy before the repository
                    // holds it.
                    if (onCreateCallback != null)
                    {
                        onCreateCallback.Invoke(copy);
                    }

                    repository.Add(copy);
                }
            }
        }

        private bool CanDuplicateComponents()
        {
            // Allowed only when the file is writable, at least one item is selected and every
            // selected item is ReadWrite.
            if (!this.IsReadOnly && this.ComponentsViewModel.SelectedItems != null && this.ComponentsViewModel.SelectedItems.Count() > 0)
            {
                return this.ComponentsViewModel.SelectedItems.All(cd => cd.AccessMode == AccessMode.ReadWrite);
            }
            return false;
        }

        /// <summary>
        /// Duplicates the selected components.
        /// </summary>
        private void DuplicateComponents()
        {
            try
            {
                this.DuplicateComponents(this.ComponentsViewModel.SelectedItems);
            }
            catch (Exception ex)
            {
                Logger.Log.Exception(ex);
                this.DisplayOperationErrorMessage(sResourceAccessor.GetLocalizedString("DuplicateComponentsError"), ex);
            }
        }

        private void DuplicateComponents(IEnumerable<IComponentDescriptor> components)
        {
            // Passes a callback that clears the main list's selection.
            this._componentManagementService.RaiseDuplicateComponentsRequest(this._dialogService, components, this.ComponentRepositoryContext, (newComponent) => { this.ComponentsViewModel.SelectedItem = null; });
        }

        private void DeleteComponents(IEnumerable<IComponentDescriptor> components)
        {
            // The passed descriptors are not used. The list's delete command acts on its own
            // current selection.
            this.ComponentsViewModel.DeleteComponentsCommand.Execute();
        }

        private bool CanImportComponent()
        {           
            return false;
        }

        private void ImportComponent()
        {
        }

        private bool CanExportComponent()
        {            
            return false;
        }

        private void ExportComponent()
        {
        }

        private bool CanUndo()
        {
            // Requires an open context whose repository reports something to undo.
            return this.ComponentRepositoryContext != null && !this.ComponentRepositoryContext.IsDisposed && this.ComponentRepositoryContext.Repository.CanUndo;
        }

        private void Undo()
        {
			this.EventAggregator.PublishEvent<ThrottledComponentDataRequestedEvent>();
			// The flag is set before Undo, so the undone notification raised during Undo can show
			// the popup. The undone handler clears the flag.
			this._undoFlag = true;
            this.ComponentRepositoryContext.Repository.Undo();
            this.ComponentsViewModel.SelectedItem = null;
            // Redo becomes possible once something has been undone, so its command is re-evaluated
            // here as well as by the repository event.
            this.RedoComponentCommand.RaiseCanExecuteChanged();
        }

        private bool CanRedo()
        {
            return this.ComponentRepositoryContext != null && !this.ComponentRepositoryContext.IsDisposed && this.ComponentRepositoryContext.Repository.CanRedo;
        }

        private void Redo()
        {
			this.EventAggregator.PublishEvent<ThrottledComponentDataRequestedEvent>();
			// Mirrors Undo: the flag lets the undone notification show the redo popup.
			this._redoFlag = true;
            this.ComponentRepositoryContext.Repository.Redo();
            this.ComponentsViewModel.SelectedItem = null;
            // Undo becomes possible again after a redo.
            this.UndoComponentCommand.RaiseCanExecuteChanged();
        }

        private bool CanAddSharedComponentFile()
        {
            // Resolves the entered name against the component file's folder. It is allowed only if
            // that file exists, the path has no semicolon and it is not this component file,
            // compared ignoring case. Example: Shared.cmp next to Main.cmp is accepted if it
            // exists, while Main.cmp is refused.
            if (this.ComponentRepositoryContext != null && !this.ComponentRepositoryContext.IsDisposed && !string.IsNullOrEmpty(this.NewSharedComponentFileName))
            {
                string newPath = Util.MakeFullPath(this.NewSharedComponentFileName, Path.GetDirectoryName(this.ComponentRepositoryContext.FilePath));
                return System.IO.File.Exists(newPath) && !newPath.Contains(";") && string.Compare(newPath, this.ComponentRepositoryContext.FilePath, true) != 0;
            }
            
            return false;
        }

        private void AddSharedComponentFile()
        {
            var path = Path.GetDirectoryName(this.ComponentRepositoryContext.FilePath);
            // Only the file name is stored, not the folder. CanAddSharedComponentFile resolves it
            // through Util.MakeFullPath in the component file's folder, where the loaders read it.
            var localName = Path.GetFileName(this.NewSharedComponentFileName);

            var allSharedComponentFiles = this.SharedComponentFiles;
            // Names already in the list are skipped, ignoring case. The entry box is cleared
            // either way.
            if (!allSharedComponentFiles.Contains(localName, StringComparer.OrdinalIgnoreCase))
            {
                allSharedComponentFiles.Add(localName);
                this.SharedComponentFiles = allSharedComponentFiles;
            }

            this.NewSharedComponentFileName = string.Empty;
        }

        private void BrowseSharedComponentFiles()
        {
            // Opens the picker in the component file's folder. On OK only the file name is kept
            // and added at once if CanAddSharedComponentFile accepts it, so a file picked from
            // another folder is checked against the component file's folder.
            var dlgfilter = sResourceAccessor.GetLocalizedString("SharedComponentFilesFilter");
            var initialDir = Path.GetDirectoryName(this.ComponentRepositoryContext.FilePath);
            var context = new OpenFileDialogRequestContext(sResourceAccessor.GetLocalizedString("OpenSharedComponentFile"))
            {
                AddExtension = true,
                CheckFileExists = true,
                CheckPathExists = true,
                DefaultExt = Util.GetFileExt(FileType.ComponentFile),
                DereferenceLinks = true,
                Filter = dlgfilter,
                FilterIndex = 0,
                FileName = this.NewSharedComponentFileName,
                InitialDirectory = initialDir,
                ValidateNames = true,
                Multiselect = false,
                ShowReadOnly = true
            };

            OpenFileDialogRequest.Raise(context);
            if (context.DialogResult)
            {
                this.NewSharedComponentFileName = Path.GetFileName(context.FileName);

                if (this.AddSharedComponentFileCommand.CanExecute())
                {
                    this.AddSharedComponentFileCommand.Execute();
                }
            }
        }

        private bool CanRemoveSharedComponentFile(string fileToRemove)
        {
            return this.ComponentRepositoryContext != null && !this.ComponentRepositoryContext.IsDisposed;
        }

        private void RemoveSharedComponentFile(string fileToRemove)
        {
            // Works on a copy, removes the first exact match and writes the list back. A name not
            // in the list leaves the contents unchanged, but the list is still written back and
            // notified.
            var allSharedComponentFiles = this.SharedComponentFiles;
            allSharedComponentFiles.Remove(fileToRemove);
            this.SharedComponentFiles = allSharedComponentFiles;
        }

        /// <summary>
        /// Routes a script error to the matching panel of the current editor: fixed tables focus
        /// Cells, single and multi select variables focus DisplayColumn, and other script
        /// components switch to the Script panel. Nothing happens when no editor is current.
        /// </summary>
        private void GoToComponentScriptLocation(ComponentScriptParserStackEntry parserStackEntry)
        {
            if (parserStackEntry == null)
            {
                throw new ArgumentNullException(nameof(parserStackEntry));
            }

            if (this.CurrentComponent != null)
            {
                // Fixed tables focus Cells, and single and multi select variables focus
                // DisplayColumn. Other script components switch to the Script panel first.
                if (parserStackEntry.ComponentType == CompType.fixedTableType)
                {
                    this.CurrentComponent.SetFocusedProperty("Cells", parserStackEntry, ExpanderTag.FixedTableValuesTab);
                }
                else if (parserStackEntry.ComponentType == CompType.singleSelectVarType || parserStackEntry.ComponentType == CompType.multiSelectVarType)
                {
                    this.CurrentComponent.SetFocusedProperty("DisplayColumn", parserStackEntry, ExpanderTag.DisplayTab);
                }
                else if (this.CurrentComponent is ScriptComponentViewModel currentComponent)
                {
                    currentComponent.ActivePanel = DialogContentView.Script;
                    // Focus is deferred to render priority, so the Script panel is shown before
                    // its expression text is focused.
                    Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Render, (Action)(() =>
                    {
                        this.CurrentComponent.SetFocusedProperty("ExpressionText", parserStackEntry, ExpanderTag.None);
                    }));
                }
            }
        }

        private void GoToComponentTextLocation(ComponentTextParserStackEntry parserStackEntry)
        {
            if (parserStackEntry == null)
            {
                throw new ArgumentNullException(nameof(parserStackEntry));
            }

            // The error's property id picks which field of the current editor receives focus.
            this.CurrentComponent.SetFocusedProperty(parserStackEntry.ComponentPropertyId, parserStackEntry, ExpanderTag.None);
        }

        private void GoToVariableListLocation(VariableListParserStackEntry parserStackEntry)
        {
            if (parserStackEntry == null)
            {
                throw new ArgumentNullException(nameof(parserStackEntry));
            }

            // Treats the current editor as a dialog editor and selects the item at the error's
            // list index. It focuses the layout tab when the Layout panel is active, otherwise the
            // contents tab.
            var currentComponent = (DialogEditorViewModel)this.CurrentComponent;
            var expanderTag = ExpanderTag.ContentsTab;
            if (currentComponent.ActivePanel == DialogContentView.Layout)
            {
                expanderTag = ExpanderTag.LayoutTab;
            }

            currentComponent.SelectedValue = currentComponent.DialogItems[parserStackEntry.ListIndex];
            currentComponent.SetFocusedProperty(nameof(DialogEditorViewModel.DialogItems), parserStackEntry, expanderTag);
        }

        private void GoToErrorLocation(ParserStackEntry parserStackEntry)
        {
            // Template parse errors are handed to the template editing service to locate.
            this.EditTemplateService.GotoParseLocation(parserStackEntry);
        }

        /// <summary>
        /// Opens a template through the service. A terminated template process is swallowed, and
        /// other errors are logged and shown with the template path.
        /// </summary>
        private async void EditTemplate(string templateFilePath)
        {
			try
			{
				await this.EditTemplateService.EditTemplateAsync(templateFilePath);
			}
			catch (IpcProcessTerminatedException)
			{
				//The template server crashed. Return asap so the Component Studio can display its message in EditTemplateAsync
			}
			catch (Exception ex)
			{
				Logger.Log.Exception(ex);

				var mboxContext = new MessageBoxRequestContext(string.Format(sResourceAccessor.GetLocalizedString("EditTemplateError"), templateFilePath, ex.Message), this.ApplicationName) { Button = MessageBoxButton.OK, Image = MessageBoxImage.Hand };
				this.MessageBoxRequest.Raise(mboxContext);
			}
        }

        /// <summary>
        /// Tests a variable or dialog: saves its related files through the translation service,
        /// then shows the test browser with the returned metadata. Read-only files are logged and
        /// skipped. Translation errors show a generic message, and a save failure writes a recovery
        /// file.
        /// </summary>
        private async void TestComponent(Component component)
        {
            if (component == null)
            {
                throw new ArgumentNullException(nameof(component));
            }

            if (!Component.Match(component, CompMask.M_ALL_VARIABLES | CompMask.M_VARIABLE_LIST))
            {
                new ArgumentOutOfRangeException(nameof(component), $"A component of type '{component.CompType}' cannot be tested.");
            }

            // Testing saves files, so a read-only context is refused with only a log entry and no
            // message to the user.
            if (this.ComponentRepositoryContext.IsReadOnly)
            {
                Logger.Log.Exception(new InvalidOperationException("A read-only component cannot be tested."));
                return;
            }

            if (this.ComponentTranslationService != null)
            {
                //Save the related files to HDDL and appropriate template files. 
				try
				{
					// A null result from the save does nothing further.
					var testMetadata = await this.ComponentTranslationService.SaveComponentRelatedFilesAsync(this.ComponentRepositoryContext.FilePath, component.Name);
					if (testMetadata != null)
					{
						if (testMetadata.HasErrors)
						{
							var mboxContext = new MessageBoxRequestContext(sResourceAccessor.GetLocalizedString("ComponentErrors"), this.ApplicationName) { Button = MessageBoxButton.OK, Image = MessageBoxImage.Hand };
							this.MessageBoxRequest.Raise(mboxContext);
						}
						else
						{
                            if (this.TestBrowserService != null)
                            {
								//Make sure the TestBrowserService is watching the right file.
								this.TestBrowserService?.Add(this.ComponentRepositoryContext.FilePath);
                                await this.TestBrowserService.ShowTestBrowserAsync(this.ComponentRepositoryContext.FilePath, testMetadata.Title, new[] { testMetadata });
                            }
						}
					}
				}
				catch (IpcProcessTerminatedException)
				{
					//The translation service crashed. Return asap.
				}
				catch (ComponentFileSaveException ex)
				{
					Logger.Log.Exception(ex);
					this.MessageBoxRequest.Raise(new MessageBoxRequestContext(string.Format(sResourceAccessor.GetLocalizedString("SaveComponentsErrorWithRecovery"), this.ComponentRepositoryContext.FilePath, ex.Message, this.ComponentRepositoryContext.WriteRecoveryComponentFile()), this.ApplicationName) { Button = MessageBoxButton.OK, Image = MessageBoxImage.Hand });
				}
                catch (Exception ex)
                {
                    Logger.Log.Exception(ex);
                    this.MessageBoxRequest.Raise(new MessageBoxRequestContext(string.Format(sResourceAccessor.GetLocalizedString("TestInterviewError"), ex.Message), this.ApplicationName) { Button = MessageBoxButton.OK, Image = MessageBoxImage.Hand });
                }
            }
        }

        private void EditComponentModally(Component component)
        {
            // Acts only on components held by this context, and opens them the same way a
            // selection in the list is opened.
            if (this.ComponentRepositoryContext.Contains(component))
            {
                var descriptor = this.ComponentRepositoryContext.GetDescriptor(component);
                var descriptors = Enumerable.Repeat(descriptor, 1);
                this.EditComponents(descriptors);
            }
        }

        /// <summary>
        /// Opens or promotes the editor without activating it. An open preview becomes a normal
        /// tab, and a new editor is created inactive.
        /// </summary>
        private async void EditComponentInBackground(Component component)
        {
            try
            {
                if (this.ComponentRepositoryContext.Contains(component))
                {
                    var descriptor = this.ComponentRepositoryContext.GetDescriptor(component);
                    var existingvm = GetComponentViewModel(descriptor.Name);

                    if (existingvm != null)
                    {
                        this.EventAggregator.PublishEvent<ActivateComponentEditorEvent, Component>(existingvm.Component);
                        existingvm.IsActive = false;

                        if (existingvm.TabKind == TabLayoutKind.AsPreviewTab)
                        {
                            existingvm.TabKind = TabLayoutKind.AsTab;
                        }
                    }
                    else
                    {
                        existingvm = await this.CreateComponentViewModel(descriptor.GetComponent(true), false, false);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Exception(ex);
            }
        }

        private void ActivateComponentStudio(string componentName)
        {
            // Opens the named component's editor. An empty or unknown name does nothing.
            if (!string.IsNullOrEmpty(componentName))
            {
                var component = this.ComponentRepositoryContext.FindComponent(componentName);
                if (component != null)
                {
                    var descriptor = this.ComponentRepositoryContext.GetDescriptor(component);
                    this.EditComponents(Enumerable.Repeat(descriptor, 1));
                }
            }
        }

        /// <summary>
        /// The undo and redo popups each hide after 3 seconds, and the preview timer waits 200 ms
        /// after the selection empties. They are DispatcherTimers, so their ticks run on this
        /// thread's dispatcher.
        /// </summary>
        private void InitTimers()
        {
            this._undoPopupTimer = new System.Windows.Threading.DispatcherTimer();
            this._undoPopupTimer.Interval = new TimeSpan(0, 0, 3);
            this._undoPopupTimer.Tick += this._undoPopupTimer_Elapsed;

            this._redoPopupTimer = new System.Windows.Threading.DispatcherTimer();
            this._redoPopupTimer.Interval = new TimeSpan(0, 0, 3);
            this._redoPopupTimer.Tick += this._redoPopupTimer_Elapsed;

            this._previewTimer = new System.Windows.Threading.DispatcherTimer();
            this._previewTimer.Interval = TimeSpan.FromMilliseconds(200);
            this._previewTimer.Tick += this._previewTimer_Elapsed;
        }

        private void _undoPopupTimer_Elapsed(object sender, EventArgs e)
        {
            // Acts once: the timer stops itself before hiding the popup.
            this._undoPopupTimer.Stop();
            this.UndoPopupVisible = false;
        }

        private void _redoPopupTimer_Elapsed(object sender, EventArgs e)
        {
            this._redoPopupTimer.Stop();
            this.RedoPopupVisible = false;
        }

        private void _previewTimer_Elapsed(object sender, EventArgs e)
        {
            // Closes the preview only if the selection is still empty when the timer fires. A
            // selection made within the 200 ms has already replaced or kept the tab.
            this._previewTimer.Stop();

            if (this.ComponentsViewModel.TotalSelectedCount == 0)
            {
                var previouspreviewitem = this.OpenComponentEditorWindows.FirstOrDefault(cew => cew.TabKind == TabLayoutKind.AsPreviewTab);
                if (previouspreviewitem != null)
                {
                    this.RemoveComponentEditorWindow(previouspreviewitem);
                }
            }
        }

        /// <summary>
        /// Shows an error in the window title/mbox
        /// </summary>
        protected virtual void ShowError(string errMsg)
        {
            // Shows the text as a warning box with OK only.
            this.MessageBoxRequest.Raise(new MessageBoxRequestContext(errMsg, this.ApplicationName) { Button = MessageBoxButton.OK, Image = MessageBoxImage.Exclamation });
        }

        /// <summary>
        /// Refreshes all components including the translated components if the component translation service is enabled.
        /// </summary>
        public void Refresh()
        {
            //If the repository is disposed, bail immediately.
            if (this.ComponentRepositoryContext == null || this.ComponentRepositoryContext.IsDisposed)
            {
				// A missing or disposed context clears the remembered error, so a later failure is
				// shown again.
				this._refreshError = null;
                return;
            }

            string errMsg;

            try
            {
                // The context refresh must succeed before the tracker is refreshed. A failure in
                // either returns without refreshing editors.
                this.ComponentRepositoryContext.Refresh();
            }
            catch (Exception ex)
            {
                errMsg = $"Failed to update '{this.ComponentRepositoryContext.FilePath}': {ex.Message}";
                // Text identical to the previous failure is not shown again. For example, two
                // refreshes failing with the same message show one box, and a different message
                // shows a second.
                if (errMsg != this._refreshError)
                {
                    this._refreshError = errMsg;
                    this.ShowError(errMsg);
                }
                return;
            }

            if (this.ComponentTracker != null)
            {
                try
                {
                    this.ComponentTracker.Refresh();
                }
                catch (Exception ex)
                {
                    errMsg = $"Failed to update '{this.ComponentTracker.FilePath}': {ex.Message}";
                    if (errMsg != this._refreshError)
                    {
                        this._refreshError = errMsg;
                        this.ShowError(errMsg);
                    }
                    return;
                }
            }

            //Reset _refreshError so an error we see in the future will be displayed no matter what.
            this._refreshError = null;

            // Runs only after both refreshes succeed: open editors refresh, then the field and
            // script editors are told to refresh.
            foreach (BaseComponentViewModel vm in this.OpenComponentEditorWindows.Where(vm => vm is BaseComponentViewModel).Cast<BaseComponentViewModel>())
            {
                vm.Refresh();
            }
            this.EventAggregator.PublishEvent<FieldEditorRefreshEvent>();
            this.EventAggregator.PublishEvent<ScriptEditorRefreshEvent>();
        }

        /// <summary>Removes the component editor window.</summary>
        /// <param name="wnd">The window.</param>
        private void RemoveComponentEditorWindow(IComponentStudioDockingWindow wnd)
        {
            // Ignores null, removes the window from the tabs and disposes it.
            if (wnd == null)
            {
                return;
            }
            this.OpenComponentEditorWindows.Remove(wnd);
            if (wnd is IDisposable disposable)
            {
                disposable.Dispose();
            }
        }
        #endregion

        /// <summary>A nested struct containing the saved Look In values from the Find In Components window.</summary>
        private struct FindInSavedValues
        {
            /// <summary>
            /// Fields mirror the Look In options of the Find In Components dialog, one flag per
            /// searched area.
            /// </summary>
            public bool LookInName;
            public bool LookInDisplayText;
            public bool LookInMergeText;
            public bool LookInResources;
            public bool LookInScripts;
            public bool LookInReferences;
            public bool LookInNotes;
            /// <summary>
            /// Match options, both false in the initial value of _findInSavedValues.
            /// </summary>
            public bool MatchCase;
            public bool WholeWords;
        }
    }
}
