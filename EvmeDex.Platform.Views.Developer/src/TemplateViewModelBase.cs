using EvmeDex.Platform.Content;
using EvmeDex.Platform.Ipc;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.ComponentStudio;
using EvmeDex.Platform.Views.Developer.LocalResources;
using EvmeDex.Platform.Views.Developer.Services;
using EvmeDex.Platform.Views.Triggers;

using Prism.Services.Dialogs;
using Prism.Events;

using Component = EvmeDex.Platform.Components.Component;

namespace EvmeDex.Platform.Views.Developer
{
    public abstract class TemplateViewModelBase<TModel> : ManagedEventsBaseViewModel, IDisposable where TModel : class, ITemplateModel
    {
        protected bool _disposed;
        private bool _inTestPreparation;
        private string _refreshError;
        /// <summary>
        /// Keyed by component file path, ignoring case, and static, so every template editor in the
        /// process shares one Component Studio window per component file.
        /// </summary>
        private static Dictionary<string, ComponentStudioView> s_componentStudios = new Dictionary<string, ComponentStudioView>(StringComparer.OrdinalIgnoreCase);
        private ModalComponentEditorRequestContext _modalContext;

        protected readonly IDialogService _dialogService;
        private readonly IMergeTextService _mergeTextService;
        private readonly IAdvancedMergeFieldService _advancedMergeFieldService;
        private readonly IComponentManagementService _componentManagementService;

        /// <summary>
        /// The full path to the nominal template file, for display purposes only.
        /// </summary>
        public string TemplateFilePath => Model.TemplateFilePath;

        /// <summary>
        /// The full path to the component file, for display purposes only.
        /// </summary>
        public string ComponentFilePath => Model.ComponentRepositoryContext.FilePath;

        /// <summary>
        /// A trigger object to be raised with a <see cref="MessageBoxRequestContext"/> to display a Message Box to the user
        /// </summary>
        /// <remarks>
        /// This is really a request mechanism.  Instead of calling MessageBox.Show() from the ViewModel where it's hard to test,
        /// we raise this trigger and have the UI handle the resulting response.
        /// </remarks>
        public MessageBoxRequest MessageBoxRequest
        {
            get; private set;
        }

        /// <summary>
        /// Displays the Component Studio window.  If the string parameter is non-null and non - empty, the window will be focused on the given component.
        /// </summary>
        /// <param name="componentName"></param>
        public void ShowComponentStudio(string componentName = null)
        {
            ShowComponentStudioWindow(componentName);
        }

        /// <summary>
        /// Takes an opaque <see cref="ParserStackEntry"/> object and performs whatever action is appropriate to set the cursor at the specified location.
        /// </summary>
        /// <remarks>
        /// In practice, this is only expected to be used for starting from a parser stack entry and trying to either a) display the Template Properties dialog, or
        /// b) a Component Studio is open, or c) a component is used by the template & the current template properties result in savechangess to the component then prompt
        /// to display the Component Studio.
        /// </remarks>
        /// <param name="parserStackEntry"></param>
        public IntPtr GoToErrorLocation(ParserStackEntry parserStackEntry)
        {
            if (parserStackEntry == null)
            {
                throw new ArgumentNullException("parserStackEntry");
            }

            // Dispatch appropriately based on type (hugely hacky for now)
            //
            IntPtr hWnd = IntPtr.Zero;
            if (parserStackEntry is GraphicalTemplateParserStackEntry graphicalTemplateStackEntry)
            {
                GoToFormTemplateErrorLocation(graphicalTemplateStackEntry);
            }
            else if (parserStackEntry is TextTemplateParserStackEntry textStackEntry)
            {
                GoToTextTemplateErrorLocation(textStackEntry);
            }
            else if (parserStackEntry is ClauseParserStackEntry)
            {
            }
            else if (parserStackEntry is ComponentScriptParserStackEntry)
            {
                var scriptStackEntry = (ComponentScriptParserStackEntry)parserStackEntry;
                hWnd = GoToComponentScriptErrorLocation(scriptStackEntry);
            }
            else if (parserStackEntry is ComponentTextParserStackEntry)
            {
                var textTemplateStackEntry = (ComponentTextParserStackEntry)parserStackEntry;
                // Hack: We can represent a template variable (and template property) with a ComponentTextParserStackEntry
                if (textTemplateStackEntry.ComponentPropertyId == CompPropID.PRTmplProp)
                {
                    // This code is in a component The item is in the Template Properties.
                    //
                    hWnd = GoToTemplatePropertiesErrorLocation(textTemplateStackEntry);
                }
                else
                {
                    hWnd = GoToComponentTextErrorLocation(textTemplateStackEntry);
                }
            }
            else if (parserStackEntry is VariableListParserStackEntry)
            {
                // The item is actually in a Variable in a Variable List
                hWnd = GoToVariableListErrorLocation((VariableListParserStackEntry)parserStackEntry);
            }
            return hWnd;
        }

        /// <summary>
        /// This method edits a component, opening the Component Studio window, and/or focusing it on the specified component.
        /// </summary>
        /// <param name="componentName">The name of the component undergoing edit.</param>
        public IntPtr EditComponent(string componentName)
        {
            if (componentName == null)
            {
                throw new ArgumentNullException("componentName");
            }
            var window = ShowComponentStudioWindow(componentName);

            if (window == null)
            {
                return IntPtr.Zero;
            }
            else
            {
                var interop = new WindowInteropHelper(window);
                // EnsureHandle creates the native handle if the window has not yet been shown, so
                // callers always get a usable handle.
                return interop.EnsureHandle();
            }
        }

        /// <summary>
        /// Re-reads the template settings from disk. If the linked component file has changed, it
        /// swaps the component context, component tracker and Component Studio window. It then
        /// refreshes the component and the tracker and tells the editors to reload. Every failure
        /// path ends with ShowStatus and leaves the old component in place.
        /// </summary>
        public virtual void Refresh()
        {
            IContentRepository contentRepository = ContentRepository;
            ITemplateRepositoryContext templateRepositoryContext = Model.TemplateRepositoryContext;
            IComponentRepositoryContext oldComponentRepositoryContext = null, newComponentRepositoryContext = null;
            // Remember what components we are syncing with

            if (templateRepositoryContext == null || templateRepositoryContext.TemplateProperties == null || templateRepositoryContext.ComponentRepositoryContext == null)
            {
                _refreshError = null;
                return;
            }
            else
            {
                oldComponentRepositoryContext = templateRepositoryContext.ComponentRepositoryContext;
            }

            // Captured before RefreshProperties, which replaces the properties with what is on
            // disk. This value is the baseline for detecting a change and for rolling back.
            string oldPointedToCmp = templateRepositoryContext.TemplateProperties.PointedToCmp;

            // Our in-memory component context doesn't match what is specified by the config file, so
            // we need to update it with whats in the file

            // Remember the complete path of the component we used last
            string oldComponentPath = oldComponentRepositoryContext.FilePath;

            try
            {
                templateRepositoryContext.RefreshProperties();
            }
            catch (Exception ex)
            {
                string errMsg = "Failed to read '" + templateRepositoryContext.ConfigFilePath + "': " + ex.Message;
                // Each failure text is shown only when it differs from the last one, so repeated
                // refreshes against the same bad file do not keep showing the same dialog.
                // _refreshError is cleared on success and before a save prompt.
                if (errMsg != _refreshError)
                {
                    _refreshError = errMsg;
                    ShowError(errMsg);
                }

                contentRepository.ShowStatus();
                return;
            }

            string newPointedToCmp = templateRepositoryContext.TemplateProperties.PointedToCmp;

            TemplateProperties properties = templateRepositoryContext.TemplateProperties;

            // The component is reloaded only when the pointed-to value changes, compared ignoring
            // case, and only when the resolved path differs from the current component path.
            if (!String.Equals(oldPointedToCmp, newPointedToCmp, StringComparison.OrdinalIgnoreCase))
            {
                string cmpFileName, errMsg;
                if (!Util.IsValidPointedToCmp(newPointedToCmp, out cmpFileName, out errMsg))
                {
                    // We have an invalid pointedtocmp in the config file.
                    errMsg = String.Format(TemplateViewModelBaseResources.CONFIG_INVALID_POINTED_TO_CMP,
                        Path.GetFileName(templateRepositoryContext.ConfigFilePath), newPointedToCmp, errMsg);

                    if (errMsg != _refreshError)
                    {
                        _refreshError = errMsg;
                        ShowError(errMsg);
                    }

                    // An invalid PointedToCmp is reverted in memory, and the refresh then
                    // continues with the current component.
                    properties.PointedToCmp = oldPointedToCmp;
                }
                else
                {
                    // It's a valid pointedToCmp
                    string newComponentFileName = Path.Combine(Path.GetDirectoryName(templateRepositoryContext.FilePath), cmpFileName);
                    if (!String.Equals(oldComponentPath, newComponentFileName, StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            newComponentRepositoryContext = contentRepository.GetComponentRepositoryContext(newComponentFileName, AccessMode.ReadWrite);
                        }
                        catch (Exception ex)
                        {
                            errMsg = "Failed to read '" + newComponentFileName + "': " + ex.Message;
                            if (errMsg != _refreshError)
                            {
                                _refreshError = errMsg;
                                ShowError(errMsg);
                            }
                            newComponentRepositoryContext = null;

                            properties.PointedToCmp = oldPointedToCmp;
                            contentRepository.ShowStatus();
                            return;
                        }
                    }
                }
            }

            if (newComponentRepositoryContext != null)
            {
                // The ComponentContext is changing, to take care of the situation in which a Component Studio window is open for the old ComponentRepositoryContext
                bool closeComponentStudio = false;
                // If this is the last reference, we close the old ComponentStudio (same as we would if the user closed it, duh)
                if (contentRepository.GetComponentRepositoryContextReferenceCount(oldComponentRepositoryContext) == 1)
                {
                    if (oldComponentRepositoryContext.IsModified)
                    {
                        _refreshError = null;
                        MessageBoxResult result = AskYesNoCancel("Do you want to save changes to " + oldComponentPath + "?");

                        if (result == MessageBoxResult.Yes)
                        {
                            try
                            {
                                oldComponentRepositoryContext.SaveChanges();
                            }
                            catch (Exception ex)
                            {
                                ShowError("Failed to save '" + oldComponentPath + "': " + ex.Message);
                                // On a failed save or Cancel the new context is released and
                                // PointedToCmp is restored, so the template keeps the old
                                // component and no new reference is left behind.
                                contentRepository.ReleaseComponentRepositoryContext(newComponentRepositoryContext);
                                newComponentRepositoryContext = null;
                                templateRepositoryContext.TemplateProperties.PointedToCmp = oldPointedToCmp;
                                contentRepository.ShowStatus();
                                return;
                            }
                        }
                        else if (result == MessageBoxResult.Cancel)
                        {
                            contentRepository.ReleaseComponentRepositoryContext(newComponentRepositoryContext);
                            newComponentRepositoryContext = null;
                            templateRepositoryContext.TemplateProperties.PointedToCmp = oldPointedToCmp;
                            contentRepository.ShowStatus();
                            return;
                        }
                    }

                    // In preparation for releasing the context, let's track the fact that we'll
                    // want to close the ComponentStudio window
                    closeComponentStudio = true;
                }

                // Since we might need to replace the component tracker with a
                // new component tracker, let's let the TTS figure out what's
                // right (this will close the current component tracker if needed)
                if (TemplateTranslationService != null)
                {
                    if (Model.TemplateTracker != null)
                    {
                        Model.TemplateTracker.ComponentTracker = TemplateTranslationService.GetComponentTracker(newComponentRepositoryContext);
                    }
                }

                // Assigned before the old context is released, so the template never holds a
                // context whose reference has already been released.
                templateRepositoryContext.ComponentRepositoryContext = newComponentRepositoryContext;

                // Close the ComponentStudio if nobody else is using the context
                if (closeComponentStudio)
                {
                    CloseComponentStudioWindow(oldComponentRepositoryContext);
                    TemplateTranslationService?.ReleaseComponentTracker(oldComponentRepositoryContext);
                }
                // This runs even when other editors still use the old context, because it drops
                // only this editor's own reference.
                contentRepository.ReleaseComponentRepositoryContext(oldComponentRepositoryContext);
            }

            try
            {
                // Runs for both the old context and a newly swapped-in one, so the component
                // always matches the disk after a refresh.
                templateRepositoryContext.ComponentRepositoryContext.Refresh();
            }
            catch (Exception ex)
            {
                string errMsg = "Failed to update '" + templateRepositoryContext.ComponentRepositoryContext.FilePath + "': " + ex.Message;
                if (errMsg != _refreshError)
                {
                    _refreshError = errMsg;
                    ShowError(errMsg);
                }

                contentRepository.ShowStatus();
                return;
            }

            if (Model.TemplateTracker != null)
            {
                try
                {
                    Model.TemplateTracker.Refresh();
                }
                catch (Exception ex)
                {
                    string errMsg = "Failed to update '" + Model.TemplateTracker.FilePath + "': " + ex.Message;
                    if (errMsg != _refreshError)
                    {
                        _refreshError = errMsg;
                        ShowError(errMsg);
                    }

                    contentRepository.ShowStatus();
                    return;
                }
            }

            _refreshError = null;
            contentRepository.ShowStatus();

            // The editors are notified only after every refresh step has succeeded; each failure
            // path returns before this point.
            EventAggregator?.GetEvent<FieldEditorRefreshEvent>()?.Publish();
            EventAggregator?.GetEvent<ScriptEditorRefreshEvent>()?.Publish();
            EventAggregator?.GetEvent<UpdateTemplatesListEvent>()?.Publish(true);
        }

        protected TemplateViewModelBase(IDialogService dialogService, 
            IMergeTextService mergeTextService, 
            IAdvancedMergeFieldService advancedMergeFieldService, 
            IComponentManagementService componentManagementService, 
            IContentRepository contentRepository, 
            TModel model,
            IEventAggregator eventAggregator,
            IEditTemplateService editTemplateService,
            ITemplateTranslationService templateTranslationService,
            ITestBrowserService testBrowserService)
            : base(eventAggregator)
        {
            _dialogService = dialogService;
            _mergeTextService = mergeTextService;
            _advancedMergeFieldService = advancedMergeFieldService;
            _componentManagementService = componentManagementService;
            ContentRepository = contentRepository ?? throw new ArgumentNullException("contentRepository");
            Model = model ?? throw new ArgumentNullException("model");
            EventAggregator = eventAggregator ?? throw new ArgumentNullException("eventAggregator");
            EditTemplateService = editTemplateService ?? throw new ArgumentNullException("editTemplateService");
            TemplateTranslationService = templateTranslationService;
            TestBrowserService = testBrowserService;
            // Registered with the test browser for the lifetime of this view model; Dispose
            // removes it.
            TestBrowserService?.Add(Model.TemplateFilePath);

            MessageBoxRequest = new MessageBoxRequest();
            // The lock file lives next to the template, named "<template path>.lock". Dispose
            // deletes it.
            ContentRepository.CreateLockFile(TemplateLockFilePath);
        }

        protected ITemplateTranslationService TemplateTranslationService { get; }

        protected ITestBrowserService TestBrowserService { get; }

        protected IEditTemplateService EditTemplateService { get; }

        protected IEventAggregator EventAggregator { get; }

        protected TModel Model { get; }

        protected IContentRepository ContentRepository { get; }

        protected string TemplateLockFilePath
        {
            get { return Model.TemplateFilePath + ".lock"; }
        }

        /// <summary>
        /// Overriden in inherited classes, so that errors have the right name
        /// </summary>
        protected virtual string ApplicationName
        {
            get { return "EvmeDex"; }
        }

        protected virtual void ShowError(string errMsg)
        {
            MessageBoxRequest.Raise(new MessageBoxRequestContext(errMsg, ApplicationName)
            {
                Button = MessageBoxButton.OK,
                Image = MessageBoxImage.Exclamation
            });
        }

        protected virtual MessageBoxResult AskYesNoCancel(string msg)
        {
            var messageBoxRequestContext = new MessageBoxRequestContext(msg, ApplicationName)
            {
                Button = MessageBoxButton.YesNoCancel,
                Image = MessageBoxImage.Exclamation
            };
            MessageBoxRequest.Raise(messageBoxRequestContext);
            // Raise is expected to fill Result synchronously from the UI handler before it
            // returns.
            return messageBoxRequestContext.Result;
        }

        protected async Task OpenWorkspaceAsync()
        {
            string workspaceFolderPath = Path.GetDirectoryName(TemplateFilePath);
            var commandSwitchParser = new CommandSwitchParser(CommandSwitchParserType.AuthorSwitchParser);
            commandSwitchParser.Switches.SetStringValue(AuthorSwitchEnum.Workspace, workspaceFolderPath);
            IpcProcess ipcProcess = await IpcProcess.FindOrStartAsync<AuthorProcess>(commandSwitchParser.ToString());
            IpcMessage response = await ipcProcess.PostAndGetResponseAsync(IpcMessageType.OpenWorkspace, new string[] { workspaceFolderPath }, IpcMessageType.OpenWorkspaceSuccess);

            // A string payload signals an error, and an empty or null string counts as success.
            // Any other payload means success. An IntPtr payload overrides the process main-window
            // handle as the window to bring forward.
            if (response.Payload is string error)
            {
                if (!String.IsNullOrEmpty(error)) // just in case the payload is a null string
                {
                    throw new Exception(error);
                }
            }
            else
            {
                IntPtr windowHandle = ipcProcess.MainWindowHandle;
                if (response.Payload is IntPtr)
                {
                    // Did not want to change the overloads so tested/released versions of Author would not be impacted. 
                    windowHandle = (IntPtr)response.Payload;
                }
                if (!WindowManager.BringWindowToForeGround(windowHandle))
                {
                    Logger.Log.Warning(SubSystem.TemplateEditing, $"Unable to bring window {{Handle}} to the foreground for message '{{MessageType}}' to process '{{IpcProcess:l}}'.", windowHandle, IpcMessageType.OpenWorkspace, ipcProcess.Type);
                }
            }
        }

        /// <summary>
        /// This method creates the window and gets it running, but doesn't focus it on anything.  Use EditComponent() to do that.
        /// </summary>
        protected ComponentStudioView ShowComponentStudioWindow(string componentName = null)
        {
            IComponentRepositoryContext ccontext = Model.ComponentRepositoryContext;
            string cmpFilePath = ccontext?.FilePath;

            // If we don't have a component to show,
            // there's nothing to do.
            if (ccontext == null || String.IsNullOrEmpty(cmpFilePath))
            {
                return null;
            }

            ComponentStudioView window = RestoreComponentEditorWindow(ccontext);

            // If no component name was specified, just editing the template, so
            // don't display component editor
            if (!String.IsNullOrEmpty(componentName))
            {
                var component = ccontext.FindComponent(componentName);

                if (component != null)
                {
                    var descriptor = ccontext.GetDescriptor(component);

                    var eventAggregator = GetComponentStudioWindowEventAggregator(ccontext);
                    eventAggregator.GetEvent<OpenComponentsEvent>().Publish(new List<IComponentDescriptor> { descriptor });

                    return window;
                }
                ShowError(String.Format(TemplateViewModelBaseResources.NotAComponentName, componentName));
            }
            return window;
        }

        protected void CloseComponentStudioWindow(IComponentRepositoryContext componentContext)
        {
            IContentRepository contentRepository = ContentRepository;
            string cmpFilePath = componentContext?.FilePath;
            var window = GetComponentStudioWindow(componentContext);

            // A window is only closed when this is the last reference to the context, so a window
            // still used by another template editor survives.
            if (window != null && contentRepository.GetComponentRepositoryContextReferenceCount(componentContext) <= 1)
            {
                // The Closing handler is detached first, because while it is attached Close()
                // would only hide the window and the window would never close.
                window.Closing -= ComponentEditorWindow_Closing;
                window.Close();
                // Removing the entry means the next request for this component file builds a new
                // window and view model.
                s_componentStudios.Remove(cmpFilePath);
            }
        }

        /// <summary>
        /// Closes the current ComponentStudio window.
        /// </summary>
        protected void CloseComponentStudioWindow()
        {
            CloseComponentStudioWindow(Model.ComponentRepositoryContext);
        }

        protected void EditTemplatePropertiesForPath(string templateFilePath)
        {
            if (Util.EqualFilePath(Model.TemplateRepositoryContext.FilePath, templateFilePath))
            {
                // Dispatch to existing method
                EditTemplateProperties();
                return;
            }

            // If Template Studio has the template open, operate on the context Template Studio is using.
            ITemplateRepositoryContext templateContext = TemplateTranslationService?.FindTemplateRepositoryContext(templateFilePath);
            if (templateContext != null)
            {
                // Dispatch to overload
                EditTemplateProperties(templateContext);
            }
            else
            {
                // Open the template on demand
                using (templateContext = ContentRepository.GetTemplateRepositoryContext(templateFilePath, AccessMode.ReadWrite))
                {
                    // Dispatch to overload
                    EditTemplateProperties(templateContext);
                }
            }
        }

        protected void EditTemplateProperties(string propertyToFocus = null)
        {
            EditTemplateProperties(propertyToFocus, -1);
        }

        /// <summary>
        /// BeforeSave can cancel the edit. AfterSave is raised in a finally block, so every
        /// BeforeSave that is not cancelled is paired with an AfterSave, even if the dialog throws.
        /// </summary>
        protected void EditTemplateProperties(string propertyToFocus, int indexToFocus)
        {
            var args = new BeforeSaveEventArgs(false);
            Model.RaiseBeforeSave(args);

            if (args.Cancel)
            {
                return;
            }

            try
            {
                EditTemplateProperties(Model.TemplateRepositoryContext, propertyToFocus, indexToFocus);
            }
            finally
            {
                Model.RaiseAfterSave();
            }
        }

        /// <summary>
        /// Allows editing any template's properties, not just the primary one.
        /// </summary>
        /// <param name="templateContext">The template context for a template other than the active one being edited</param>
        protected void EditTemplateProperties(ITemplateRepositoryContext templateContext, string propertyToFocus = null, int indexToFocus = -1)
        {
            // Read-only settings are snapshotted rather than deep-copied, and the dialog is told
            // it is read-only, so nothing can be written back.
            bool readOnly = templateContext.TemplateProperties.IsReadOnly || Util.IsFileReadOnly(templateContext.ConfigFilePath);
            var context = new EditTemplatePropertiesRequestContext(
                templateContext.FilePath,
                readOnly ? templateContext.TemplateProperties.Snapshot() : templateContext.TemplateProperties.DeepCopy(false),
                readOnly,
                ContentRepository,
                true,
                propertyToFocus,
                indexToFocus);

            _dialogService.ShowNotification("TemplatePropertiesView", context, r =>
            {
                // Properties are applied only when the dialog was confirmed, neither the source
                // nor the copy is read-only, and something actually changed.
                if (context.Confirmed && !templateContext.TemplateProperties.IsReadOnly && !context.TemplateProperties.IsReadOnly && context.TemplateProperties.IsModified)
                {
                    ApplyTemplateProperties(context.TemplateProperties, templateContext);
                    // A template other than the primary one may share or change components, so
                    // this editor is refreshed to pick up the result.
                    if (!Util.EqualFilePath(templateContext.FilePath, Model.TemplateRepositoryContext.FilePath))
                        Refresh();
                }
            });
        }

        protected void InProcessGoToErrorLocation(ParserStackEntry parserStackEntry)
        {
            GoToErrorLocation(parserStackEntry);
        }

        protected void DisplayTranslationError(string errorText)
        {
            ShowError(String.Format(TemplateViewModelBaseResources.TranslationError, errorText));
        }

        protected bool InTestPreparation
        {
            get
            {
                return _inTestPreparation;
            }

            private set
            {
                if (value != _inTestPreparation)
                {
                    _inTestPreparation = value;
                    OnInTestPreparationChanged();
                }
            }
        }

        protected virtual void OnInTestPreparationChanged()
        {
            // derived classes override to e.g. update anything that should be disabled while in test preparation
        }

        protected virtual async Task TestAsync()
        {
            try
            {
                // The flag is cleared in finally, so the UI is re-enabled even when preparation
                // throws.
                InTestPreparation = true;
                if (await Model.PrepareTestFilesAsync())
                {
                    if (Model.TranslationMetadata.Any(tm => tm.HasErrors))
                    {
                        EventAggregator.GetEvent<ExpandErrorListEvent>().Publish();
                        var messageBoxRequestContext = new MessageBoxRequestContext(
                            Model.TranslationMetadata.First().HasErrors ? TemplateViewModelBaseResources.TemplateErrors : TemplateViewModelBaseResources.TemplateDependencyErrors,
                            ApplicationName)
                        {
                            Button = MessageBoxButton.OK,
                            Image = MessageBoxImage.Hand
                        };

                        MessageBoxRequest.Raise(messageBoxRequestContext);
                    }
                    else
                    {
                        if (TestBrowserService != null)
                        {
                            await TestBrowserService.ShowTestBrowserAsync(
                            Model.TemplateFilePath,
                                Model.TemplateRepositoryContext.TemplateProperties.TemplateTitle,
                                Model.TranslationMetadata
                            );
                        }
                    }
                }
            }
            finally
            {
                InTestPreparation = false;
            }
        }

        protected virtual IntPtr GoToComponentScriptErrorLocation(ComponentScriptParserStackEntry parserStackEntry)
        {
            // Only the top-level component name is used to open the window. The full entry is then
            // published to the window's own aggregator so it can navigate to the exact spot.
            var window = ShowComponentStudioWindow(Component.GetTopLevelName(parserStackEntry.ComponentName));

            if (window == null)
            {
                return IntPtr.Zero;
            }

            GetComponentStudioWindowEventAggregator(Model.ComponentRepositoryContext).GetEvent<GoToComponentScriptErrorLocation>().Publish(parserStackEntry);

            var interop = new WindowInteropHelper(window);
            return interop.EnsureHandle();
        }

        protected virtual IntPtr GoToComponentTextErrorLocation(ComponentTextParserStackEntry parserStackEntry)
        {
            var window = ShowComponentStudioWindow(Component.GetTopLevelName(parserStackEntry.ComponentName));

            if (window == null)
            {
                return IntPtr.Zero;
            }

            GetComponentStudioWindowEventAggregator(Model.ComponentRepositoryContext).GetEvent<GoToComponentTextErrorLocation>().Publish(parserStackEntry);

            var interop = new WindowInteropHelper(window);
            return interop.EnsureHandle();
        }

        protected virtual IntPtr GoToTemplatePropertiesErrorLocation(ComponentTextParserStackEntry parserStackEntry)
        {
            // Since the parser stack entry mighten have the wrong index, the template properties editor will
            // go directly to property (e.g. TemplateVars)
            Dispatcher.CurrentDispatcher.InvokeAsync(() =>
            {
                string propertyName = parserStackEntry.ComponentName;
                int index = parserStackEntry.PropertyIndex;
                EditTemplateProperties(propertyName, index);
            });

            return IntPtr.Zero;
        }

        protected virtual IntPtr GoToVariableListErrorLocation(VariableListParserStackEntry parserStackEntry)
        {
            var window = ShowComponentStudioWindow(Component.GetTopLevelName(parserStackEntry.ComponentName));

            if (window == null)
            {
                return IntPtr.Zero;
            }

            GetComponentStudioWindowEventAggregator(Model.ComponentRepositoryContext).GetEvent<GoToVariableListErrorLocation>().Publish(parserStackEntry);

            var interop = new WindowInteropHelper(window);
            return interop.EnsureHandle();
        }

        protected abstract void GoToTextTemplateErrorLocation(TextTemplateParserStackEntry parserStackEntry);

        protected abstract void GoToFormTemplateErrorLocation(GraphicalTemplateParserStackEntry parserStackEntry);

        public override void SubscribeToEvents()
        {
            _eventAggregator.SubscribeToEvent<EditComponentModallyEvent, Component>(EditComponentModally, ref _refCount);
        }

        public override void UnSubscribeFromEvents()
        {
            _eventAggregator.UnSubscribeFromEvent<EditComponentModallyEvent, Component>(EditComponentModally, ref _refCount);
        }

        protected override void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            // The lock file created in the constructor is deleted here, along with the test
            // browser registration.
            if (disposing)
            {
                _modalContext?.RaiseCloseEvent();

                ContentRepository.DeleteLockFile(TemplateLockFilePath);
                TestBrowserService?.Remove(Model.TemplateFilePath);

                // When disposing the TemplateViewService, we assume the user is done editing the template and its related artifacts
                CloseComponentStudioWindow();
            }

            base.Dispose(disposing);

            // The model is disposed after base.Dispose, so the base cleanup still sees a live
            // model.
            if (disposing)
            {
                Model.Dispose();
            }

            _disposed = true;
        }

        #region Component Studio window management --- From ConfigureCoreViewsTask.cs

        private ComponentStudioView RestoreComponentEditorWindow(IComponentRepositoryContext componentContext)
        {
            // given that this can be slow, it's a good candidate for being an asynchronous call that we can show with a "spinner"

            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(() => Mouse.OverrideCursor = Cursors.Wait);
            }

            string cmpFilePath = componentContext?.FilePath;

            ComponentStudioView window = GetComponentStudioWindow(componentContext);

            // This check comes after GetComponentStudioWindow, which accepts null. Because the
            // method throws, the wait cursor set above stays in place.
            if (componentContext == null)
            {
                throw new ArgumentNullException("componentContext");
            }

            if (window == null)
            {
                window = new ComponentStudioView();
                // Each Component Studio gets its own EventAggregator, which is reached later
                // through the window's DataContext.
                var vm = new ComponentStudioViewModel(componentContext, 
                    EditTemplateService, 
                    _dialogService, 
                    _mergeTextService,
                    _advancedMergeFieldService,
                    new EventAggregator(),
                    new WindowInteropHelper(window).EnsureHandle(),
                    TemplateTranslationService,
                    TestBrowserService,
                    _componentManagementService);
                window.DataContext = vm;
                window.Closing += ComponentEditorWindow_Closing;
                s_componentStudios[cmpFilePath] = window;
            }

            window.Show();
            // Show() does not restore a minimized window, so the state is reset explicitly before
            // Activate.
            if (window.WindowState == WindowState.Minimized)
            {
                window.WindowState = WindowState.Normal;
            }

            if (!window.Activate())
            {
                EvmeDex.Platform.Logging.Logger.Log.Error(EvmeDex.Platform.Logging.SubSystem.TemplateEditing, "Unable to activate the Component Studio window");
            }

            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(() => Mouse.OverrideCursor = null);
            }
            return window;
        }

        /// <summary>
        /// User initiated closes would occur, not by using Hide(), but by using the "Close" command.  Programmatically, whether or not you call Close() or Hide(), all you're really doing
        /// is triggering this event.  By just hiding the window, we can close the TemplateView (meaning the user has no way to close the window without closing the TemplateView - fine by me)
        /// without actually closing down the Component Studio.
        /// </summary>
        private static void ComponentEditorWindow_Closing(object sender, CancelEventArgs e)
        {
            var window = sender as Window;
            if (window != null)
            {
                window.Hide();
            }
            e.Cancel = true;
        }

        /// <summary>
        /// Returns a ComponentEditorWindow that was previously displayed but may be hidden to the user, or null if the window was never displayed.
        /// Component Studio windows are tracked based on the path to the component being edited.
        /// </summary>
        /// <param name="cmpFilePath"></param>
        /// <returns></returns>
        private ComponentStudioView GetComponentStudioWindow(string cmpFilePath)
        {
            // A null or empty path never matches an entry, so a context without a file path always
            // yields null here.
            if (String.IsNullOrEmpty(cmpFilePath) || !s_componentStudios.TryGetValue(cmpFilePath, out var cmpWindow))
            {
                return null;
            }
            return cmpWindow;
        }

        /// <summary>
        /// Returns a ComponentStudioWindow that was previously displayed but may be hidden to the  user, or null if the window was never displayed.
        /// Component Studio windows are tracked based on the path to the component being edited.
        /// </summary>
        /// <returns>The <seealso cref="ComponentStudioView"/> that corresponds to the component context, or null if none exists.</returns>
        private ComponentStudioView GetComponentStudioWindow(IComponentRepositoryContext componentContext)
        {
            return GetComponentStudioWindow(componentContext?.FilePath);
        }

        /// <summary>
        /// Returns the ComponentStudioWindow Event Aggregator associated with the ComponentStudioWindow editing the supplied ComponentRepositoryContext, or null
        /// if no such ComponentStudioWindow can be found.
        /// </summary>
        private IEventAggregator GetComponentStudioWindowEventAggregator(IComponentRepositoryContext componentContext)
        {
            var window = GetComponentStudioWindow(componentContext);
            return (window?.DataContext as ComponentStudioViewModel)?.EventAggregator;
        }
        #endregion
        
        /// <summary>
        /// Apply the updated template properties to the correct repository context
        /// </summary>
        /// <param name="properties">The new template properties to apply</param>
        /// <param name="templateContext">The ITemplateRepositoryContext where the properties should apply</param>
        private void ApplyTemplateProperties(TemplateProperties properties, ITemplateRepositoryContext templateContext)
        {
            IContentRepository contentRepository = ContentRepository;
            IComponentRepositoryContext oldComponentRepositoryContext = templateContext?.ComponentRepositoryContext, newComponentRepositoryContext = null;

            // Remember the complete path of the component we started with
            string oldPointedToCmp = templateContext.TemplateProperties.PointedToCmp;
            string newPointedToCmp = properties.PointedToCmp;

            string oldComponentFileName = oldComponentRepositoryContext?.FilePath, newComponentFileName = null;

            bool closeComponentStudio = false;

            // Our in-memory component context doesn't match what is specified by the config file, so
            // we need to update it with what's in the file
            if (!String.Equals(oldPointedToCmp, newPointedToCmp, StringComparison.OrdinalIgnoreCase))
            {
                string cmpFileName;
                string errorMsg;

                if (!Util.IsValidPointedToCmp(newPointedToCmp, out cmpFileName, out errorMsg))
                {
                    // We have an invalid PointedToCmp in the config file.
                    ShowError(String.Format(TemplateViewModelBaseResources.CONFIG_INVALID_POINTED_TO_CMP, Path.GetFileName(templateContext.ConfigFilePath), newPointedToCmp, errorMsg));

                    properties.PointedToCmp = oldPointedToCmp;
                }
                else
                {
                    // It's a valid PointedToCmp
                    newComponentFileName = Path.Combine(Path.GetDirectoryName(templateContext.FilePath), cmpFileName);

                    if (!String.Equals(oldComponentFileName, newComponentFileName, StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            newComponentRepositoryContext = contentRepository.GetComponentRepositoryContext(newComponentFileName, AccessMode.ReadWrite);

                            // Runs only after the new context has been obtained, so derived
                            // classes are told about a change only when one can actually happen.
                            OnComponentFileChanging();
                        }
                        catch (Exception ex)
                        {
                            ShowError(String.Format(TemplateViewModelBaseResources.FailedToRead, newComponentFileName, ex.Message));
                            newComponentRepositoryContext = null;
                            properties.PointedToCmp = oldPointedToCmp;
                        }
                    }
                }
            }

            // Now that we're finally ready to make the change to the properties, do it!
            templateContext.TemplateProperties.Assign(properties);

            // Save updated template properties to config file on disk
            try
            {
                templateContext.SavePropertyChanges();
            }
            catch (Exception ex)
            {
                ShowError(String.Format(TemplateViewModelBaseResources.FailedToSave, templateContext.ConfigFilePath, ex.Message));
                // If saving the config fails, a pending component switch is abandoned and the old
                // PointedToCmp is restored, so the in-memory settings do not point at a component
                // that was never saved to disk.
                if (newComponentRepositoryContext != null)
                {
                    contentRepository.ReleaseComponentRepositoryContext(newComponentRepositoryContext);
                    newComponentRepositoryContext = null;
                    templateContext.TemplateProperties.PointedToCmp = oldPointedToCmp;
                }
            }

            // assert: target cmp file has been calculated and is available and in memory -- or there is no change between the two, and we don't care about it
            // The ComponentContext is changing, to take care of the situation in which a Component Studio window is open for the old ComponentRepositoryContext

            if (newComponentRepositoryContext != null)
            {
                // Release the old context.  If this is the last external reference, prompt to save unsaved changes and close the old ComponentStudio
                if (oldComponentRepositoryContext != null && contentRepository.GetComponentRepositoryContextReferenceCount(oldComponentRepositoryContext) == 1)
                {
                    if (oldComponentRepositoryContext.IsModified)
                    {
                        MessageBoxResult result = AskYesNoCancel(string.Format(TemplateViewModelBaseResources.AskToSave, oldComponentFileName));

                        if (result == MessageBoxResult.Yes)
                        {
                            try
                            {
                                oldComponentRepositoryContext.SaveChanges();
                            }
                            catch (Exception ex)
                            {
                                ShowError(String.Format(TemplateViewModelBaseResources.FailedToSave, oldComponentFileName, ex.Message));
                                contentRepository.ReleaseComponentRepositoryContext(newComponentRepositoryContext);
                                newComponentRepositoryContext = null;
                                templateContext.TemplateProperties.PointedToCmp = oldPointedToCmp;
                                return;
                            }
                        }
                        else if (result == MessageBoxResult.Cancel)
                        {
                            contentRepository.ReleaseComponentRepositoryContext(newComponentRepositoryContext);
                            newComponentRepositoryContext = null;
                            templateContext.TemplateProperties.PointedToCmp = oldPointedToCmp;
                            return;
                        }
                    }

                    // In preparation for releasing the context, let's track the fact that we'll want to close the ComponentStudio window
                    closeComponentStudio = true;
                }

                if (TemplateTranslationService != null)
                {
                    // The tracker of this editor's own model is updated only when the edited
                    // template is this one. Otherwise the tracker of whichever open template
                    // matches that path is updated, if there is one.
                    if (Model.TemplateTracker != null && Util.EqualFilePath(Model.TemplateFilePath, templateContext.FilePath))
                    {
                        Model.TemplateTracker.ComponentTracker = TemplateTranslationService.GetComponentTracker(newComponentRepositoryContext);
                    }
                    else
                    {
                        var tracker = TemplateTranslationService.FindTemplateTracker(templateContext.FilePath);
                        if (tracker != null)
                        {
                            tracker.ComponentTracker = TemplateTranslationService.GetComponentTracker(newComponentRepositoryContext);
                        }
                    }
                }

                templateContext.ComponentRepositoryContext = newComponentRepositoryContext;

                // Close the ComponentStudio if nobody else is using the context
                if (closeComponentStudio)
                {
                    CloseComponentStudioWindow(oldComponentRepositoryContext);
                    TemplateTranslationService?.ReleaseComponentTracker(oldComponentRepositoryContext);
                }

                if (oldComponentRepositoryContext != null)
                    contentRepository.ReleaseComponentRepositoryContext(oldComponentRepositoryContext);

                // Only raised after a completed switch. Every cancelled or failed path returns or
                // skips before this point.
                OnComponentFileChanged();
            }
        }

        private void EditComponentModally(Component component)
        {
            ModalComponentEditorRequestContext context = new ModalComponentEditorRequestContext(
                "ModalComponentEditorView",
                component,
                Model.ComponentRepositoryContext,
                EventAggregator,
                TemplateTranslationService,
                TestBrowserService);

            // Stored so Dispose can close the editor. This only works because ShowNotification
            // blocks while the dialog is modal, and the field is cleared as soon as it returns.
            _modalContext = context; // will only work when using a modal dialog.
            _dialogService.ShowNotification("ModalComponentEditorView", context, r =>
            {
            });
            _modalContext = null;
        }

        protected virtual void OnComponentFileChanging()
        {
            // nothing, derived classes override to modify any behaviors that are dependent on the component file.
        }

        protected virtual void OnComponentFileChanged()
        {
            // nothing. derived classes override to update their data models after changing the component context.
        }

        protected void SendThrottledComponentDataRequestedEvent()
        {
            var ea = GetComponentStudioWindowEventAggregator(Model.ComponentRepositoryContext);
            ea?.GetEvent<ThrottledComponentDataRequestedEvent>().Publish();
        }
    }
}
