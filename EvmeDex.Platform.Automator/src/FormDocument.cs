/*
 * Bridges one open host document to its template configuration, its component (CMP) repository
 * context, and the Component Studio windows used to edit components. The static Notify methods
 * keep a table of one FormDocument per host document: opening a template loads its repository
 * context and model, window activation re-reads the configuration, and closing disposes
 * everything. The host calls back through the IEditDoc members to save the template, set interview
 * options, or open dialogs. Changing the component file the template points to, whether from the
 * properties dialog or from an on-disk refresh, follows one pattern. It opens the new context,
 * saves the properties, asks about unsaved edits to the old context, and only then swaps the
 * contexts and releases the old one.
 */
using EvmeDex.Platform.Automator.Properties;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views;
using EvmeDex.Platform.Views.Developer;
using EvmeDex.Platform.Views.Developer.ComponentStudio;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Services;
using Prism.Events;
using Prism.Ioc;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Interop;

namespace EvmeDex.Platform.Automator
{
    /// <summary>
    /// Owns the template and component contexts for one host document and registers itself as that
    /// document's edit callback target until it is disposed.
    /// </summary>
    public class FormDocument : IEditDoc, IDisposable
    {
        private bool _disposed = false;
        /// <summary>
        /// Maps each host document seen by NotifyDocOpened to its wrapper, so later notifications
        /// for the same document reach the same instance; entries are removed only by
        /// NotifyDocClosed.
        /// </summary>
        private static Dictionary<IHotFormsDocument, FormDocument> s_documents = new Dictionary<IHotFormsDocument, FormDocument>();
        /// <summary>
        /// One studio window per component file path, shared by every FormDocument whose template
        /// points to that file; the case-insensitive comparer lets paths differing only in letter
        /// case find the same window.
        /// </summary>
        private static Dictionary<string, ComponentStudioView> s_componentStudios = new Dictionary<string, ComponentStudioView>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Cached result of ExtractTranslationFields; null means not fetched yet or invalidated by
        /// InvalidateIntvw.
        /// </summary>
        private string _fieldSnapshot;
        /// <summary>
        /// Last error text shown by Refresh, kept so the same failure is not shown again on every
        /// window activation; it is reset to null when a refresh completes cleanly or there is no
        /// template.
        /// </summary>
        private string _refreshError;
        private FormTemplateModel _model;

        /// <summary>
        /// Process-wide services shared by all instances, assigned within this assembly; the
        /// members that use them do not check for null, so they must be set before documents are
        /// opened.
        /// </summary>
        public static IContentRepository ContentRepository { get; internal set; }
        public static ITemplateTranslationService TemplateTranslationService { get; internal set; }
        public static ITestBrowserService TestBrowserService { get; internal set; }
        public static IEditTemplateService EditTemplateService { get; internal set; }

        /// <summary>
        /// The wrapped host document; never null, because the constructor rejects null.
        /// </summary>
        public IHotFormsDocument Document { get; private set; }
        public bool IsTemplate
        {
            get
            {
                ThrowIfDisposed();
                return Document.IsTemplate();
            }
        }
        /// <summary>
        /// Returns the host's file name for the document, or an empty string when the host reports
        /// that it has none, for example an unsaved document.
        /// </summary>
        public string FilePath
        {
            get
            {
                ThrowIfDisposed();
                if (!this.Document.GetFileName(out string szPath))
                    return string.Empty;
                else
                    return szPath;
            }
        }
        /// <summary>
        /// Derived on each read from the current template context, so it becomes null as soon as
        /// TemplateContext is cleared.
        /// </summary>
        public IComponentRepositoryContext ComponentContext { get { return TemplateContext?.ComponentRepositoryContext; } }
        public ITemplateRepositoryContext TemplateContext { get; private set; }
        public string ComponentFilePath { get { return ComponentContext?.FilePath; } }
        /// <summary>
        /// Window used as the owner of message boxes; NotifyDocOpened sets it first, and
        /// NotifyDocWinActivated updates it to the most recently activated window.
        /// </summary>
        public IFormWindow CurrentWin { get; set; }

        public FormDocument(IHotFormsDocument document)
        {
            Document = document ?? throw new ArgumentNullException("document");
            // Registers this object for the host's edit callbacks; Dispose unregisters it by
            // passing null.
            Document.SetEvmeDexEditCallbacks(this);
        }

        /// <summary>
        /// Gets the complete snapshot of the template's interview fields from an FMP.
        /// </summary>
        public string GetFieldSnapshot()
        {
            ThrowIfDisposed();
            // Fetch and cache the field snapshot.
            if (_fieldSnapshot == null)
            {
                // Fetched at most once between invalidations, so repeated calls do not re-extract
                // fields from the host document.
                _fieldSnapshot = Document.ExtractTranslationFields();
            }

            return _fieldSnapshot;
        }

        /// <summary>
        /// Opens the template's repository context read-only and builds the model that performs the
        /// first interview update; each failure is reported with a message box instead of being
        /// thrown.
        /// </summary>
        private void LoadComponents()
        {
            var contentRepository = ContentRepository;
            var templatePath = FilePath;
            ThrowIfDisposed();

            ITemplateRepositoryContext templateContext;
            bool success;
            string errMsg = string.Empty;
            try
            {
                // A failure here leaves TemplateContext unchanged and stops before any model is
                // built.
                templateContext = contentRepository.GetTemplateRepositoryContext(templatePath, AccessMode.ReadOnly);
                TemplateContext = templateContext;
                success = true;
            }
            catch (Exception ex)
            {
                errMsg = string.Format(Resources.ReadingCmpFailed, ex.Message);
                success = false;
            }

            if (!success)
            {
                ShowError(errMsg);
                return;
            }

            try
            {
                // A failure while building or updating the model leaves TemplateContext set but
                // _model null, so CloseComponents will still dispose the context.
                _model = new FormTemplateModel(Document, TemplateContext, TemplateTranslationService, new Views.Developer.Common.SchedulerProvider()) { };
                _model.DoInitialInterviewUpdate();
            }
            catch (Exception ex)
            {
                ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Releases the model and the template context; in both branches TemplateContext ends up
        /// null.
        /// </summary>
        private void CloseComponents()
        {
            ThrowIfDisposed();
            // When a model exists, disposing it and clearing TemplateContext here means the next
            // block does not run; that block disposes the context only when no model was built.
            if (_model != null)
            {
                _model.Dispose();
                _model = null;
                TemplateContext = null;
            }
            if (TemplateContext != null)
            {
                TemplateContext.Dispose();
                TemplateContext = null;
            }
        }
        /// <summary>
        /// Creates and registers a wrapper only the first time a document is seen, and loads
        /// components only for templates; repeated notifications for a known document do nothing.
        /// </summary>
        internal static void NotifyDocOpened(IHotFormsDocument pdoc, IFormWindow formWin)
        {
            if (pdoc != null)
            {
                if (!s_documents.ContainsKey(pdoc))
                {
                    // This is likely the first time we have seen this document.
                    var fdoc = new FormDocument(pdoc) { CurrentWin = formWin };
                    s_documents[pdoc] = fdoc;

                    if (pdoc.IsTemplate())
                    {
                        fdoc.LoadComponents();
                    }
                }
            }
        }

        internal static void NotifyDocClosed(IHotFormsDocument pdoc)
        {
            if (pdoc != null)
            {
                if (s_documents.TryGetValue(pdoc, out FormDocument fdoc))
                {
                    fdoc.Dispose();
                    // Disposed before removal, so the studio window and contexts are closed while
                    // the wrapper can still reach them.
                    s_documents.Remove(pdoc);
                }
            }
        }

        /// <summary>
        /// Activation makes the new window the owner for later message boxes and re-reads the
        /// template's configuration, which picks up changes made on disk while the document was
        /// inactive.
        /// </summary>
        internal static void NotifyDocWinActivated(IHotFormsDocument pdoc, IFormWindow formWin)
        {
            if (pdoc != null)
            {
                if (s_documents.TryGetValue(pdoc, out FormDocument fdoc))
                {
                    fdoc.CurrentWin = formWin;
                    fdoc.Refresh();
                }
            }
        }

        /// <summary>
        /// Returns null both for a null document and for one never registered through
        /// NotifyDocOpened.
        /// </summary>
        internal static FormDocument GetFormDocument(IHotFormsDocument pdoc)
        {
            if (pdoc != null && s_documents.TryGetValue(pdoc, out FormDocument fdoc))
                return fdoc;
            return null;
        }

        /// <summary>
        /// Caption used by every message box in this class; derived classes may override it.
        /// </summary>
        protected virtual string ApplicationName
        {
            get
            {
                return "EvmeDex Automator";
            }
        }

        /// <summary>
        /// Tries to use the IFormWindow to get the correct parent for the MessageBox.
        /// </summary>
        protected virtual void ShowError(string errMsg)
        {
            if (CurrentWin != null)
            {
                // disable all parent windows
                using (CurrentWin.ModalDialog())
                {
                    var result = MessageBox.Show(CurrentWin.Window, errMsg, ApplicationName, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else
            {
                var result = MessageBox.Show(errMsg, ApplicationName, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Returns the user's choice; the result starts as Cancel, and the message box call always
        /// replaces it.
        /// </summary>
        protected virtual MessageBoxResult AskYesNoCancel(string msg)
        {
            var result = MessageBoxResult.Cancel;
            if (CurrentWin != null)
            {
                // disable all parent windows
                using (CurrentWin.ModalDialog())
                {
                    result = MessageBox.Show(CurrentWin.Window, msg, ApplicationName, MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);
                }
            }
            else
            {
                result = MessageBox.Show(msg, ApplicationName, MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);
            }
            return result;
        }

        /// <summary>
        /// Displays the component studio dialog
        /// </summary>
        public ComponentStudioView OpenComponentStudioWindow(string componentName = null)
        {
            ComponentStudioView componentStudioView = null;
            var componentContext = ComponentContext;
            string cmpFilePath = componentContext?.FilePath;
            if (componentContext == null || string.IsNullOrEmpty(cmpFilePath))
                return null;

            if (!string.IsNullOrEmpty(componentName))
            {
                // SingleOrDefault returns null when nothing matches and throws if more than one
                // descriptor has exactly this name.
                var componentDesc = componentContext.QueryComponents(componentName).Items.SingleOrDefault(comp => comp.Name == componentName);
                if (componentDesc != null)
                {
                    // The window is restored first so that it exists and the event aggregator
                    // lookup below finds its view model.
                    componentStudioView = RestoreComponentEditorWindow(componentContext);
                    // The component is opened through the studio's own event aggregator, so only
                    // the window for this component file receives the request.
                    GetComponentStudioWindowEventAggregator(componentContext).GetEvent<OpenComponentsEvent>().Publish(new List<IComponentDescriptor>() { componentDesc });
                }
                else
                {
                    ShowError(string.Format(Resources.ComponentNotFound, componentName));
                }
            }
            else if (componentName == null)
            {
                componentStudioView = RestoreComponentEditorWindow(componentContext);
            }
            else
            {
                ShowError(Resources.NoComponent);
            }

            return componentStudioView;
        }

        /// <summary>
        /// Closes the component studio dialog for the current component context.
        /// </summary>
        protected void CloseComponentStudioWindow(IComponentRepositoryContext componentContext)
        {
            var contentRepository = ContentRepository;
            string cmpFilePath = componentContext?.FilePath;
            var componentStudioWindow = GetComponentStudioWindow(componentContext);
            if (componentStudioWindow != null && contentRepository.GetComponentRepositoryContextReferenceCount(componentContext) <= 1)
            {
                // The handler that hides instead of closing is detached first; otherwise Close
                // would be cancelled and the window only hidden.
                componentStudioWindow.Closing -= ComponentEditorWindow_Closing;
                componentStudioWindow.Close();
                s_componentStudios.Remove(cmpFilePath);
            }
        }

        protected void CloseComponentWindow()
        {
            CloseComponentStudioWindow(ComponentContext);
        }

        /// <summary>
        /// Applies edited properties and, when the pointed-to component file changes, swaps the
        /// component context. The steps run in this order: validate and open the new context,
        /// assign and save the properties, then handle the old context. Each failure restores
        /// PointedToCmp to the old value and releases the new context, so the template keeps using
        /// its old component file.
        /// </summary>
        protected void ApplyTemplateProperties(TemplateProperties properties)
        {
            var contentRepository = ContentRepository;
            var templateContext = TemplateContext;
            var oldComponentContext = templateContext?.ComponentRepositoryContext;

            IComponentRepositoryContext newComponentContext = null;
            string oldCmp = templateContext.TemplateProperties.PointedToCmp;
            string newCmp = properties.PointedToCmp;
            string oldFilePath = oldComponentContext.FilePath;
            // Only a change in the file name, ignoring case, triggers opening another component
            // context; otherwise the properties are saved with the existing context.
            if (!string.Equals(oldCmp, newCmp, StringComparison.OrdinalIgnoreCase))
            {
                // Calculate the full path to the new CMP file.
                // To make sure that the derived path doesn't escape the bounds of the source folder, we must verify
                // that the filename is a valid CMP reference.
                if (!Util.IsValidPointedToCmp(newCmp, out string newCmpFilename, out string newCmpError))
                {
                    ShowError($@"The config file specifies a component file '{newCmp}' which is invalid: {newCmpError}");
                    properties.PointedToCmp = oldCmp;
                }
                else
                {
                    // A new context is opened only when the resolved path differs from the current
                    // one, so two spellings that resolve to the same file keep the existing
                    // context.
                    string newFilePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(templateContext.FilePath), newCmpFilename);

                    if (!string.Equals(oldFilePath, newFilePath, StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            // Open a new component context
                            newComponentContext = contentRepository.GetComponentRepositoryContext(newFilePath, AccessMode.ReadOnly);
                        }
                        catch (Exception ex)
                        {
                            ShowError($@"Failed to read '{newFilePath}': {ex.Message}");
                            newComponentContext = null;
                            properties.PointedToCmp = oldCmp;
                        }
                    }
                }
            }

            // Use the new properties
            templateContext.TemplateProperties.Assign(properties);

            try
            {
                // Save the property changes
                templateContext.SavePropertyChanges();
            }
            catch (Exception ex)
            {
                ShowError($@"Failed to save '{templateContext.ConfigFilePath}': {ex.Message}");
                if (newComponentContext != null)
                {
                    // The new context is released only after a failed save; the rollback then
                    // leaves the old context in place.
                    contentRepository.ReleaseComponentRepositoryContext(newComponentContext);
                    newComponentContext = null;
                    templateContext.TemplateProperties.PointedToCmp = oldCmp;
                }
            }

            if (newComponentContext != null)
            {
                // A reference count of one means no other template shares the old context, so its
                // unsaved changes and its studio window belong to this template alone.
                if (contentRepository.GetComponentRepositoryContextReferenceCount(oldComponentContext) == 1)
                {
                    if (oldComponentContext.IsModified)
                    {
                        var result = AskYesNoCancel($@"Do you want to save changes to {oldFilePath}?");
                        // Yes saves the old file before switching, and No discards the old file's
                        // unsaved changes; Cancel abandons the switch but keeps the property
                        // changes already saved, apart from PointedToCmp.
                        if (result == MessageBoxResult.Yes)
                        {
                            try
                            {
                                oldComponentContext.SaveChanges();
                            }
                            catch (Exception ex)
                            {
                                ShowError($@"Failed to save '{oldFilePath}': {ex.Message}");
                                contentRepository.ReleaseComponentRepositoryContext(newComponentContext);
                                newComponentContext = null;
                                templateContext.TemplateProperties.PointedToCmp = oldCmp;
                                return;
                            }
                        }
                        else if (result == MessageBoxResult.Cancel)
                        {
                            contentRepository.ReleaseComponentRepositoryContext(newComponentContext);
                            templateContext.TemplateProperties.PointedToCmp = oldCmp;
                            return;
                        }
                    }
                    CloseComponentStudioWindow(oldComponentContext);
                }

                // Release our hold on the old context
                templateContext.ComponentRepositoryContext = newComponentContext;
                contentRepository.ReleaseComponentRepositoryContext(oldComponentContext);
            }
        }
        /// <summary>
        /// Same sequence as ApplyTemplateProperties, using the asynchronous repository and save
        /// calls with a default (never-cancelled) token. The new path is built from the pointed-to
        /// name without its extension plus ".cmp", with no validity check, and names are compared
        /// case-sensitively. Being async void, its exceptions cannot be awaited by the caller.
        /// </summary>
        protected async void ApplyTemplatePropertiesAsync(TemplateProperties properties)
        {
            var contentRepository = ContentRepository;
            var templateContext = TemplateContext;
            var oldComponentContext = templateContext?.ComponentRepositoryContext;

            IComponentRepositoryContext newComponentContext = null;
            string oldCmp = templateContext.TemplateProperties.PointedToCmp;
            string newCmp = properties.PointedToCmp;
            string oldFilePath = oldComponentContext.FilePath;
            CancellationToken cancellationToken = default(CancellationToken);

            if (oldCmp != newCmp)
            {
                // For example, a template in folder F pointing to "Clauses.xml" resolves to
                // F\Clauses.cmp.
                string newFilePath = Path.Combine(Path.GetDirectoryName(templateContext.FilePath), Path.GetFileNameWithoutExtension(newCmp) + ".cmp");
                if (!string.Equals(oldFilePath, newFilePath, StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        // Open a new component context
                        newComponentContext = await contentRepository.GetComponentRepositoryContextAsync(newFilePath, AccessMode.ReadOnly);
                    }
                    catch (Exception ex)
                    {
                        ShowError($@"Failed to read '{newFilePath}': {ex.Message}");
                        newComponentContext = null;
                        properties.PointedToCmp = oldCmp;
                    }
                }
            }

            // Use the new properties
            templateContext.TemplateProperties.Assign(properties);

            try
            {
                // Save the property changes
                await templateContext.SavePropertyChangesAsync(cancellationToken);
            }
            catch (Exception ex)
            {
                ShowError($@"Failed to save '{templateContext.ConfigFilePath}': {ex.Message}");
                if (newComponentContext != null)
                {
                    contentRepository.ReleaseComponentRepositoryContext(newComponentContext);
                    newComponentContext = null;
                    templateContext.TemplateProperties.PointedToCmp = oldCmp;
                }
            }

            if (newComponentContext != null)
            {
                if (contentRepository.GetComponentRepositoryContextReferenceCount(oldComponentContext) == 1)
                {
                    if (oldComponentContext.IsModified)
                    {
                        var result = AskYesNoCancel($@"Do you want to save changes to {oldFilePath}?");
                        if (result == MessageBoxResult.Yes)
                        {
                            try
                            {
                                await oldComponentContext.SaveChangesAsync(cancellationToken);
                            }
                            catch (Exception ex)
                            {
                                ShowError($@"Failed to save '{oldFilePath}': {ex.Message}");
                                contentRepository.ReleaseComponentRepositoryContext(newComponentContext);
                                newComponentContext = null;
                                templateContext.TemplateProperties.PointedToCmp = oldCmp;
                                return;
                            }
                        }
                        else if (result == MessageBoxResult.Cancel)
                        {
                            contentRepository.ReleaseComponentRepositoryContext(newComponentContext);
                            templateContext.TemplateProperties.PointedToCmp = oldCmp;
                            return;
                        }
                    }
                    CloseComponentStudioWindow(oldComponentContext);
                }

                // Release our hold on the old context
                templateContext.ComponentRepositoryContext = newComponentContext;
                contentRepository.ReleaseComponentRepositoryContext(oldComponentContext);
            }
        }

        /// <summary>
        /// Shows the properties dialog on a copy of the template's properties and applies the
        /// result only when the dialog succeeds, neither copy is read-only, and something changed.
        /// Returns quietly for documents that are not templates or that have no template or
        /// component context.
        /// </summary>
        public virtual void ShowTemplateProperties(string propertyToFocus = null)
        {
            var templateContext = TemplateContext;
            var componentContext = templateContext?.ComponentRepositoryContext;
            if (templateContext == null || componentContext == null)
            {
                return;
            }
            if (!IsTemplate)
            {
                return;
            }

            string templatePath = templateContext.FilePath;
            string fileName = Path.GetFileName(templatePath);
            string folder = Path.GetDirectoryName(templatePath);
            FileType type = Util.GetTemplateType(templatePath);
            string configFilePath = templateContext.ConfigFilePath;
            TemplateProperties origProperties = templateContext.TemplateProperties;
            // Properties are treated as read-only when they are marked so or when the config file
            // on disk is read-only.
            bool isReadOnly = origProperties.IsReadOnly || Util.IsFileReadOnly(configFilePath);
            // Read-only properties get a snapshot and editable ones a deep copy, so the dialog
            // never edits the live properties before ApplyTemplateProperties assigns them.
            TemplateProperties properties = isReadOnly ? origProperties.Snapshot() : origProperties.DeepCopy(false);

            // Passing "INTERVIEW" as propertyToFocus asks the dialog to start on the interview
            // settings; any other value, including null, passes false.
            bool showDialog = TemplatePropertiesView.ShowModalDialog(fileName, folder, properties, type, propertyToFocus == "INTERVIEW", componentContext, ContentRepository);
            if (!showDialog || (properties.IsReadOnly) || origProperties.IsReadOnly)
            {
                // Not a success, or the properties have become readonly.
                return;
            }

            // Ensure that we are using valid template properties.
            if (string.IsNullOrEmpty(properties.TemplateTitle))
            {
                // An empty title is replaced by the template's file name without its extension;
                // for example, "Lease.docx" becomes "Lease".
                properties.TemplateTitle = Path.GetFileNameWithoutExtension(templatePath);
            }

            if (properties.IsModified)
            {
                ApplyTemplateProperties(properties);
            }
        }

        /// <summary>
        /// Re-reads the template's configuration and, when PointedToCmp has changed on disk,
        /// switches to the new component context, then refreshes whichever component context is
        /// current. Errors are shown once per distinct message by comparing them with
        /// _refreshError, and the repository status is updated on every exit after the early
        /// no-template return.
        /// </summary>
        public void Refresh()
        {
            var contentRepository = ContentRepository;
            var templateContext = TemplateContext;

            IComponentRepositoryContext newComponentContext = null;
            IComponentRepositoryContext oldComponentContext = null;
            TemplateProperties properties;
            string oldCmp = null;
            string newCmp = null;
            string oldFilePath = null;
            string newFilePath = null;
            if (templateContext == null ||
                (templateContext.TemplateProperties == null) ||
                (templateContext.ComponentRepositoryContext == null) ||
                !IsTemplate)
            {
                // There is no content template for this document.
                _refreshError = null;
                return;
            }

            // The old name, context and path are captured before RefreshProperties, because after
            // it the properties hold the values read from disk.
            oldCmp = templateContext.TemplateProperties.PointedToCmp;
            oldComponentContext = templateContext.ComponentRepositoryContext;
            oldFilePath = oldComponentContext.FilePath;
            try
            {
                templateContext.RefreshProperties();
            }
            catch (Exception ex)
            {
                // A failed read keeps the previous properties and component context; the error is
                // shown only if it differs from the last one shown.
                string newRefreshError = $@"Failed to read '{templateContext.ConfigFilePath}': {ex.Message}";
                if (newRefreshError != _refreshError)
                {
                    _refreshError = newRefreshError;
                    ShowError(newRefreshError);
                }
                contentRepository.ShowStatus();
                return;
            }

            newCmp = templateContext.TemplateProperties.PointedToCmp;
            properties = templateContext.TemplateProperties;
            // Names are compared case-sensitively here, so a change of letter case alone still
            // builds a new path; the path comparison below then keeps the existing context when
            // both resolve to the same file.
            if (oldCmp != newCmp)
            {
                // Calculate the full path to the new CMP file.
                newFilePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(templateContext.FilePath), System.IO.Path.GetFileNameWithoutExtension(newCmp) + ".cmp");

                if (!string.Equals(oldFilePath, newFilePath, StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        // Open a new component context
                        newComponentContext = contentRepository.GetComponentRepositoryContext(newFilePath, AccessMode.ReadOnly);
                    }
                    catch (Exception ex)
                    {
                        string newRefreshError = $@"Failed to read '{newFilePath}': {ex.Message}";
                        if (newRefreshError != _refreshError)
                        {
                            _refreshError = newRefreshError;
                            ShowError(newRefreshError);
                        }
                        newComponentContext = null;
                        // The in-memory PointedToCmp is set back to the old name so that it
                        // matches the component context still in use.
                        properties.PointedToCmp = oldCmp;
                        contentRepository.ShowStatus();
                        return;
                    }
                }
            }

            if (newComponentContext != null)
            {
                if (contentRepository.GetComponentRepositoryContextReferenceCount(oldComponentContext) == 1)
                {
                    if (oldComponentContext.IsModified)
                    {
                        // Cleared so that a later failure with the same text as an earlier one is
                        // shown again after this prompt.
                        _refreshError = null;
                        var result = AskYesNoCancel($@"Do you want to save changes to {oldFilePath}?");
                        if (result == MessageBoxResult.Yes)
                        {
                            try
                            {
                                oldComponentContext.SaveChanges();
                            }
                            catch (Exception ex)
                            {
                                ShowError($@"Failed to save '{oldFilePath}': {ex.Message}");
                                contentRepository.ReleaseComponentRepositoryContext(newComponentContext);
                                newComponentContext = null;
                                templateContext.TemplateProperties.PointedToCmp = oldCmp;
                                contentRepository.ShowStatus();
                                return;
                            }
                        }
                        else if (result == MessageBoxResult.Cancel)
                        {
                            contentRepository.ReleaseComponentRepositoryContext(newComponentContext);
                            newComponentContext = null;
                            templateContext.TemplateProperties.PointedToCmp = oldCmp;
                            contentRepository.ShowStatus();
                            return;
                        }
                    }
                    // Only the last holder of the old context closes its studio window; shared
                    // windows stay open for the other templates.
                    CloseComponentStudioWindow(oldComponentContext);
                }

                // Release our hold on the old context and use the new one
                templateContext.ComponentRepositoryContext = newComponentContext;
                contentRepository.ReleaseComponentRepositoryContext(oldComponentContext);
            }

            try
            {
                // Runs whether or not the context was switched, so edits made on disk to the
                // current component file are picked up as well.
                templateContext.ComponentRepositoryContext.Refresh();
                _refreshError = null;
            }
            catch (Exception ex)
            {
                string newRefreshError = $@"Failed to update '{templateContext.ComponentRepositoryContext.FilePath}': {ex.Message}";
                if (newRefreshError != _refreshError)
                {
                    _refreshError = newRefreshError;
                    ShowError(newRefreshError);
                }
            }

            contentRepository.ShowStatus();
        }

        /// <summary>
        /// Returns the studio window for the context's component file, creating and registering it
        /// on first use, then makes it visible, un-minimizes it and activates it. Throws for a null
        /// context, after a lookup that returns null in that case.
        /// </summary>
        private ComponentStudioView RestoreComponentEditorWindow(IComponentRepositoryContext componentContext)
        {
            string cmpFilePath = componentContext?.FilePath;
            var componentStudioWindow = GetComponentStudioWindow(componentContext);
            if (componentContext == null)
                throw new ArgumentNullException("componentContext");

            if (componentStudioWindow == null)
            {
                componentStudioWindow = new ComponentStudioView();
                // Each new window gets its own EventAggregator, which
                // GetComponentStudioWindowEventAggregator later reads from the view model to reach
                // only this window.
                var viewModel = new ComponentStudioViewModel(
                    componentContext,
                    EditTemplateService,
                    ContainerLocator.Current.Resolve<IDialogService>(),
                    ContainerLocator.Current.Resolve<IMergeTextService>(),
                    ContainerLocator.Current.Resolve<IAdvancedMergeFieldService>(),
                    new EventAggregator(),
                    new WindowInteropHelper(componentStudioWindow).EnsureHandle(),
                    TemplateTranslationService,
                    TestBrowserService,
                    ContainerLocator.Current.Resolve<IComponentManagementService>());
                componentStudioWindow.DataContext = viewModel;
                // Closing by the user is intercepted so the window and its view model are kept for
                // reuse.
                componentStudioWindow.Closing += ComponentEditorWindow_Closing;
                // Registered under the component file path, so any template pointing to the same
                // file reuses this window.
                s_componentStudios[cmpFilePath] = componentStudioWindow;
            }
            componentStudioWindow.Show();
            if (componentStudioWindow.WindowState == WindowState.Minimized)
            {
                componentStudioWindow.WindowState = WindowState.Normal;
            }
            if (!componentStudioWindow.IsActive)
            {
                componentStudioWindow.Activate();
            }

            return componentStudioWindow;
        }

        /// <summary>
        /// Hides the window and cancels the close, so a user close leaves the studio cached in
        /// s_componentStudios; only CloseComponentStudioWindow, which detaches this handler first,
        /// really closes it.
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
        /// Returns null for a null or empty path, or when no studio is registered for that path.
        /// </summary>
        private ComponentStudioView GetComponentStudioWindow(string cmpFilePath)
        {
            if (string.IsNullOrEmpty(cmpFilePath) || !s_componentStudios.TryGetValue(cmpFilePath, out ComponentStudioView componentStudioWindow))
                return null;

            return componentStudioWindow;
        }
        private ComponentStudioView GetComponentStudioWindow(IComponentRepositoryContext componentContext)
        {
            return GetComponentStudioWindow(componentContext?.FilePath);
        }
        /// <summary>
        /// Returns null when no studio window exists for the context, or when its DataContext is
        /// not a ComponentStudioViewModel.
        /// </summary>
        private IEventAggregator GetComponentStudioWindowEventAggregator(IComponentRepositoryContext componentContext)
        {
            var window = GetComponentStudioWindow(componentContext);
            if (window == null)
                return null;

            return (window.DataContext as ComponentStudioViewModel)?.EventAggregator;
        }

        #region IEditDoc methods

        /// <summary>
        /// Returns TRUE if TemplateProperties were changed
        /// </summary>
        public bool IsTemplateModified()
        {
            ThrowIfDisposed();
            return TemplateContext != null && TemplateContext.IsModified;
        }

        /// <summary>
        /// Returns 1 after saving the template context and 0 otherwise; when there is no template
        /// context it returns 0 without showing any message.
        /// </summary>
        public int SaveTemplate()
        {
            bool bReturn = false;
            string szError = String.Empty;
            ThrowIfDisposed();

            if (TemplateContext != null)
            {
                try
                {
                    TemplateContext.SaveChanges();
                    bReturn = true;
                }
                catch (Exception Ex)
                {
                    szError = string.Format(Resources.WritingCmpFailed, Ex.Message);
                    bReturn = false;
                }

                if (!bReturn)
                {
                    ShowError(szError);
                }
            }

            if (!bReturn)
                return 0;

            return 1;
        }

        /// <summary>
        /// The studio window is closed before CloseComponents, because ComponentContext derives
        /// from TemplateContext, which CloseComponents clears.
        /// </summary>
        public int CloseTemplate()
        {
            CloseComponentWindow();
            CloseComponents();
            return 1;
        }

        /// <summary>
        /// Discards any loaded contexts and reloads them from FilePath, so the template's current
        /// path on the host is used; the filename argument is not read.
        /// </summary>
        public int CreateTemplate(String filename)
        {
            CloseComponents();
            LoadComponents();
            return 1;
        }

        /// <summary>
        /// Returns 1 when the setting was stored on the template properties, or 0 when there is no
        /// template context; a null name is stored as an empty string.
        /// </summary>
        public int SetIntvwName(String szIntvw)
        {
            bool bReturn = false;
            ThrowIfDisposed();

            if (TemplateContext != null)
            {
                TemplateContext.TemplateProperties.CustomInterview = szIntvw ?? String.Empty;
                bReturn = true;
            }

            if (!bReturn)
                return 0;

            return 1;
        }

        /// <summary>
        /// Returns 1 when the flag was stored, or 0 when there is no template context.
        /// </summary>
        public int SetDfltIntvw(bool b)
        {
            bool bReturn = false;
            ThrowIfDisposed();

            if (TemplateContext != null)
            {
                TemplateContext.TemplateProperties.GenerateDefaultInterview = b;
                bReturn = true;
            }

            if (!bReturn)
                return 0;

            return 1;
        }

        /// <summary>
        /// Gives an empty string when there is no template context.
        /// </summary>
        public void GetIntvwName(out String szIntvw)
        {
            ThrowIfDisposed();
            szIntvw = TemplateContext != null ? TemplateContext.TemplateProperties.CustomInterview : String.Empty;
        }

        public bool GetDfltIntvw()
        {
            ThrowIfDisposed();
            return TemplateContext != null ? TemplateContext.TemplateProperties.GenerateDefaultInterview : false;
        }

        public bool IsHD2005OrEarlierFormat()
        {
            ThrowIfDisposed();
            return false;
        }

        /// <summary>
        /// Has no disposed check, so the host may invalidate after disposal without an exception;
        /// the model's own cache is cleared too, so both are rebuilt on next use.
        /// </summary>
        public void InvalidateIntvw()
        {
            // Clear the cached field snapshot so that it will be refetched when needed.
            _fieldSnapshot = null;
            _model?.InvalidateFieldSnapshot();
        }

        /// <summary>
        /// Like the other dialog requests below that only check for disposal, this one performs no
        /// action and returns 0.
        /// </summary>
        public int DisplayVariableDlg(String selectedText)
        {
            ThrowIfDisposed();
            return 0;
        }

        public int DisplayAskDlg()
        {
            ThrowIfDisposed();
            return 0;
        }

        public int DisplayRepeatDlg()
        {
            ThrowIfDisposed();
            return 0;
        }

        public int DisplayIfDlg(String fieldText)
        {
            ThrowIfDisposed();
            return 0;
        }

        public int DisplayInsertDlg()
        {
            ThrowIfDisposed();
            return 0;
        }

        public int DisplayFieldDlg(String fieldText)
        {
            ThrowIfDisposed();
            return 0;
        }

        public int DisplayWizardDlg(String fieldText)
        {
            ThrowIfDisposed();
            return 0;
        }

        public int DisplayCustomInterviewDlg(string fieldText)
        {
            ThrowIfDisposed();
            return 0;
        }

        /// <summary>
        /// Opens or restores the studio without selecting any component, because the name argument
        /// is null.
        /// </summary>
        public int DisplayComponentStudioDlg()
        {
            ThrowIfDisposed();
            OpenComponentStudioWindow();
            return 0;
        }

        public int DisplayTemplatePropertiesDlg()
        {
            ThrowIfDisposed();
            ShowTemplateProperties();
            return 0;
        }

        /// <summary>
        /// Opens the component studio and displays the named component.
        /// </summary>
        public int DisplayEditComponentDlg(String selectedText)
        {
            ThrowIfDisposed();
            OpenComponentStudioWindow(selectedText);
            return 0;
        }

        #endregion //IEditDoc methods

        #region IDisposable methods

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs its cleanup only once; further calls do nothing. With disposing set, it closes the
        /// studio window if this is its last holder, then the contexts, then unregisters the edit
        /// callbacks.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // dispose managed state (managed objects).
                    CloseComponentWindow();
                    CloseComponents();
                    Document.SetEvmeDexEditCallbacks(null);
                }

                // Set after cleanup so ThrowIfDisposed does not fire inside CloseComponents during
                // disposal.
                _disposed = true;
            }
        }

        #endregion

        /// <summary>
        /// Guards public and IEditDoc members so calls after Dispose fail with
        /// ObjectDisposedException instead of using released contexts.
        /// </summary>
        private void ThrowIfDisposed()
        {
            if (_disposed)
                throw new ObjectDisposedException(String.Format("Attempt to use a Disposed() '{0}'.", GetType().FullName));
        }
    }
}
