/*
 * Backs a dialog for managing a workspace's list of upload destinations: adding, importing,
 * editing, deleting and reordering them. Each change works directly on the collection taken from
 * the dialog context, marks the dialog dirty, and refreshes the command states that depend on the
 * selection or position. Editing and confirmation run through child dialogs whose callbacks apply
 * the result only when confirmed. The import folder is remembered in a static field, so every
 * instance in the process shares it. OK is enabled only while there are unsaved changes, and
 * Cancel asks before discarding them.
 */
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using EvmeDex.Platform.Author.LocalResources;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Triggers;
using Prism.Commands;


namespace EvmeDex.Platform.Author.Views.Upload {
    public class UploadDestinationsViewModel : DialogViewModelBase<ManageUploadDestinationsRequestContext> {

        private UploadDestination _selectedUploadSite;
        /// <summary>
        /// Starts as an empty collection so bindings and command predicates have a list to work
        /// with before OnDialogOpened supplies the real one.
        /// </summary>
        private ObservableCollection<UploadDestination> _uploadSites = new ObservableCollection<UploadDestination>();
        private bool _hasUnsavedChanges;
        /// <summary>
        /// Static, so the last import folder carries over to later dialogs; the lock object below
        /// guards reads and writes from any thread.
        /// </summary>
        private static string s_importInitialDirectory;
        private static object s_importInitialDirectoryLock = new object();
        private readonly IDialogService _dialogService;

        /// <summary>
        /// Each command is paired with a CanExecute predicate, and the setters below raise
        /// CanExecuteChanged whenever the state a predicate reads changes.
        /// </summary>
        public UploadDestinationsViewModel(IDialogService dialogService) {
            OpenFileDialogRequest = new OpenFileDialogRequest();
            MessageBoxRequest = new MessageBoxRequest();
            AddUploadSiteCommand = new DelegateCommand(AddUploadSite, CanAddUploadSite);
            ImportUploadSiteCommand = new DelegateCommand(ImportUploadSite, CanImportUploadSite);
            EditUploadSiteCommand = new DelegateCommand(EditUploadSite, CanEditUploadSite);
            DeleteUploadSiteCommand = new DelegateCommand(DeleteUploadSite, CanDeleteUploadSite);
            MoveUpCommand = new DelegateCommand(MoveSiteUp, CanMoveSiteUp);
            MoveDownCommand = new DelegateCommand(MoveSiteDown, CanMoveSiteDown);

            _dialogService = dialogService;
        }

        #region Public Interface
        public ObservableCollection<UploadDestination> UploadSites {
            get => _uploadSites;
            // Assigning a new collection resets the dialog state: the first site becomes selected
            // and the dirty flag is cleared, because the new list counts as the saved state.
            set {
                if (!ReferenceEquals(_uploadSites, value)) {
                    _uploadSites = value;

                    RaisePropertyChanged(nameof(UploadSites));

                    SelectedUploadSite = UploadSites.FirstOrDefault();
                    HasUnsavedChanges = false;
                }
            }
        }

        public UploadDestination SelectedUploadSite {
            get => _selectedUploadSite;
            // Edit, delete and both move commands depend on the selection, so their enabled states
            // are refreshed whenever it changes.
            set {
                if (!ReferenceEquals(_selectedUploadSite, value)) {
                    _selectedUploadSite = value;

                    RaisePropertyChanged(nameof(SelectedUploadSite));
                    EditUploadSiteCommand.RaiseCanExecuteChanged();
                    DeleteUploadSiteCommand.RaiseCanExecuteChanged();
                    MoveDownCommand.RaiseCanExecuteChanged();
                    MoveUpCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public MessageBoxRequest MessageBoxRequest { get; private set; }
        #endregion

        #region Add Site Command
        public DelegateCommand AddUploadSiteCommand { get; }

        private bool CanAddUploadSite() {
            return IsEditable;
        }

        private void AddUploadSite() {
            // The names of all current sites are passed to the editor context along with the title
            // for a new destination.
            var context = new EditUploadDestinationRequestContext(UploadDestinationsViewResources.NewUploadDestination, UploadSites.Select(s => s.Name));
            _dialogService.ShowNotification(nameof(UploadDestinationEditorView), context, r => {
                // The site is created and added only after the editor confirms; cancelling leaves
                // the list and the dirty flag untouched.
                if (context.Confirmed) {
                    var site = new UploadDestination();
                    CopyDestinationDetailsFromContext(site, context);
                    UploadSites.Add(site);
                    SelectedUploadSite = site;
                    HasUnsavedChanges = true;
                }
            });
        }
        #endregion

        #region Import Site Command

        public OpenFileDialogRequest OpenFileDialogRequest { get; }

        private string ImportInitialDirectory {
            // A null, empty or whitespace value falls back to the template files directory, and
            // that value is then stored for later calls.
            get {
                lock (s_importInitialDirectoryLock) {
                    if (string.IsNullOrWhiteSpace(s_importInitialDirectory)) {
                        s_importInitialDirectory = HdDir.GetDirectory(EvmeDexDirectories.TemplateFiles);
                    }
                    return s_importInitialDirectory;
                }
            }
            set {
                lock (s_importInitialDirectoryLock) {
                    if (s_importInitialDirectory != value) {
                        s_importInitialDirectory = value;
                    }
                }
            }
        }

        public DelegateCommand ImportUploadSiteCommand { get; }

        private bool CanImportUploadSite() {
            return IsEditable;
        }

        private void ImportUploadSite() {
            var context = new OpenFileDialogRequestContext(UploadDestinationsViewResources.SelectConfigurationFileTitle) {
                AddExtension = false,
                CheckFileExists = true,
                CheckPathExists = true,
                DereferenceLinks = true,
                DefaultExt = ".hdrepoconfig",
                Filter = $"{UploadDestinationsViewResources.ConfigurationFile}|*.hdrepoconfig|{WorkspaceViewResources.AllFiles}|*.*",
                FilterIndex = 0,
                ValidateNames = true,
                Multiselect = false,
                ShowReadOnly = true,
                InitialDirectory = ImportInitialDirectory
            };

            // Raising the request lets the view show the file dialog, and the context carries the
            // chosen file back in DialogResult and FileName.
            OpenFileDialogRequest.Raise(context);
            if (context.DialogResult) {
                // The folder is remembered before the file is read, so a later import starts there
                // even if this one fails.
                ImportInitialDirectory = Path.GetDirectoryName(context.FileName);

                UploadDestination uploadSite = null;
                if (File.Exists(context.FileName)) {
                    try {
                        // A read failure, or the null-argument exception from the overload below,
                        // is logged and shown to the user as an error message instead of leaving
                        // the dialog.
                        uploadSite = HdRepoConfigReader.Read(context.FileName);
                        ImportUploadSite(uploadSite);
                    } catch (Exception e) {
                        Logger.Log.Exception(e);
                        MessageBoxRequest.Raise(new MessageBoxRequestContext(e.Message) { Image = MessageBoxImage.Error });
                    }
                }
            }
        }

        private void ImportUploadSite(UploadDestination newUploadSite) {
            if (newUploadSite == null) {
                throw new ArgumentNullException();
            }

            // Upload sites are identified by the name of the upload destination, so
            // we use a StringComparer that ignores case.
            UploadDestination existingSite = UploadSites.FirstOrDefault(fg => string.Equals(fg.Name, newUploadSite.Name, StringComparison.OrdinalIgnoreCase));
            
            // A destination whose hub type is the default value is confirmed through a dialog that
            // also sets its Secret, starting from the matching site's secret or an empty string;
            // other types are added without prompting.
            if (newUploadSite.HubProductType == default(TemplateHubType)) {
                bool isUpdatingExisting = existingSite != null;
                string secretToUse = existingSite?.Secret ?? string.Empty;
                var uploadConfirmation = new UploadDestinationConfirmationRequestContext(WorkspaceViewResources.ApplicationName, newUploadSite.Name, secretToUse, isUpdatingExisting);
                _dialogService.ShowNotification(nameof(UploadDestinationConfirmationView), uploadConfirmation, r => {
                    if (uploadConfirmation.Confirmed) {
                        newUploadSite.Secret = uploadConfirmation.ApplicationSecret;

                        if (existingSite != null) {
                            // Inserting before removing keeps the replaced site's position: an
                            // existing site at index 2 is pushed to 3 by the insert, the remove
                            // then drops it, and the new site stays at index 2.
                            UploadSites.Insert(UploadSites.IndexOf(existingSite), newUploadSite);
                            UploadSites.Remove(existingSite);
                        } else {
                            UploadSites.Add(newUploadSite);
                        }

                        SelectedUploadSite = newUploadSite;
                        HasUnsavedChanges = true;
                    }
                });
            } else {
                if (existingSite != null) {
                    UploadSites.Insert(UploadSites.IndexOf(existingSite), newUploadSite);
                    UploadSites.Remove(existingSite);
                } else {
                    UploadSites.Add(newUploadSite);
                }

                SelectedUploadSite = newUploadSite;
                HasUnsavedChanges = true;
            }
        }

        #endregion

        #region Common Add/Edit Functionality

        /// <summary>
        /// Returns whether any of the assignments raised PropertyChanged, using a local handler
        /// that is attached only while the properties are copied. Removing it afterwards keeps
        /// later edits to the site from setting the flag.
        /// </summary>
        private bool CopyDestinationDetailsFromContext(UploadDestination site, EditUploadDestinationRequestContext context) {
            bool changed = false;

            void OnSitePropertyChanged(object s, PropertyChangedEventArgs e) {
                changed = true;
            }

            site.PropertyChanged += OnSitePropertyChanged;
            site.Name = context.DestinationName;
            site.HubProductType = context.TemplateHubType;
            site.Secret = context.ApplicationSecret;
            site.ClientId = context.ClientID;
            site.IdentityServer = context.IdentityServerUrl;
            site.RedirectUrl = context.RedirectUrl;
            site.SessionUrl = context.SessionUrl;
            site.UploadUrl = context.UploadUrl;
            site.AuthorizationUrl = context.AuthorizationUrl;
            site.ReturnUrl = context.ReturnUrl;
            site.PropertyChanged -= OnSitePropertyChanged;
            return changed;
        }

        public bool HasUnsavedChanges {
            get => _hasUnsavedChanges;
            set {
                if (_hasUnsavedChanges != value) {
                    _hasUnsavedChanges = value;
                    RaisePropertyChanged(nameof(HasUnsavedChanges));
                    // OK's enabled state follows this flag through CanProceed, so it is refreshed
                    // on each change.
                    OkCommand.RaiseCanExecuteChanged();
                }
            }
        }
        #endregion

        #region Edit Site Command
        public DelegateCommand EditUploadSiteCommand { get; }

        private bool CanEditUploadSite() {
            return CanModifyUploadSite();
        }

        void EditUploadSite() {
            // The edited site's own name is left out of the list given to the editor.
            var otherNames = from s in UploadSites where s != SelectedUploadSite select s.Name;
            var context = new EditUploadDestinationRequestContext(UploadDestinationsViewResources.EditUploadDestination, SelectedUploadSite, otherNames);
            _dialogService.ShowNotification(nameof(UploadDestinationEditorView), context, r => {
                if (context.Confirmed) {
                    // The dirty flag is set only if copying changed a property, so confirming
                    // without edits leaves the dialog clean.
                    if (CopyDestinationDetailsFromContext(SelectedUploadSite, context)) {
                        HasUnsavedChanges = true;
                    }
                }
            });
        }
        #endregion

        #region Delete Site Command
        public DelegateCommand DeleteUploadSiteCommand { get; }
        private bool CanDeleteUploadSite() {
            return CanModifyUploadSite();
        }

        private void DeleteUploadSite() {
            // The index is captured before removal so the site that moves into the same slot can
            // be selected. With three sites, deleting index 1 selects the former index 2; deleting
            // index 2 finds 2 not below the new count of 2 and selects the first. Deleting the
            // only site selects null, which disables edit, delete and both moves.
            var siteIndex = UploadSites.IndexOf(SelectedUploadSite);
            UploadSites.Remove(SelectedUploadSite);

            RaisePropertyChanged(nameof(UploadSites));

            if (siteIndex < UploadSites.Count()) {
                SelectedUploadSite = UploadSites.ElementAt(siteIndex);
            } else {
                SelectedUploadSite = UploadSites.FirstOrDefault();
            }

            HasUnsavedChanges = true;
        }
        #endregion

        #region Move Site Up Command

        public DelegateCommand MoveUpCommand { get; }
        private bool CanMoveSiteUp() {
            // With no selection IndexOf returns -1, so the check fails and the command stays
            // disabled.
            return IsEditable && UploadSites.IndexOf(SelectedUploadSite) > 0;
        }

        private void MoveSiteUp() {
            MoveSite(true);
        }
        #endregion

        #region Move Site Down Command
        public DelegateCommand MoveDownCommand { get; }
        private bool CanMoveSiteDown() {
            // Moving down needs a selected destination that is not the last.
            return CanModifyUploadSite() && (UploadSites.IndexOf(SelectedUploadSite) < UploadSites.Count() - 1);
        }

        private void MoveSiteDown() {
            MoveSite(false);
        }

        #endregion
        #region Common Command Functionality
        /// <summary>
        /// A missing context counts as editable; only an explicit IsReadOnly of true blocks
        /// changes.
        /// </summary>
        private bool IsEditable => Context?.IsReadOnly != true;
        private bool CanModifyUploadSite() {
            return IsEditable && SelectedUploadSite != null;
        }

        private void MoveSite(bool up) {
            // The move relies on the CanExecute checks to keep newIndex inside the list; for
            // example, moving down from index 1 in a list of three moves the site to index 2.
            int index = UploadSites.IndexOf(SelectedUploadSite);
            int newIndex = index + (up ? -1 : 1);
            UploadSites.Move(index, newIndex);

            // The selected object is unchanged, so the SelectedUploadSite setter does not refresh
            // these commands and they are refreshed here after the position changes.
            MoveDownCommand.RaiseCanExecuteChanged();
            MoveUpCommand.RaiseCanExecuteChanged();
            HasUnsavedChanges = true;
        }

        #endregion

        #region Base Overrides

        public override void OnDialogOpened(IDialogParameters parameters) {
            base.OnDialogOpened(parameters);

            // The context's collection itself becomes the working list, so every add, remove and
            // move below acts on that instance.
            UploadSites = Context.WorkspaceProperties.UploadDestinations;
            // Selecting again covers a context list that is already the current collection, in
            // which case the setter skips its reset.
            SelectedUploadSite = UploadSites.FirstOrDefault();

            AddUploadSiteCommand.RaiseCanExecuteChanged();
            ImportUploadSiteCommand.RaiseCanExecuteChanged();
            DeleteUploadSiteCommand.RaiseCanExecuteChanged();
            MoveDownCommand.RaiseCanExecuteChanged();
            MoveUpCommand.RaiseCanExecuteChanged();

            if (Context.UploadDestination != null) {
                // A destination passed in with the context is processed through a queued
                // dispatcher call, so it runs after OnDialogOpened returns and not during it.
                System.Windows.Threading.Dispatcher.CurrentDispatcher.InvokeAsync(() => {
                    if (IsEditable) {
                        ImportUploadSite(Context.UploadDestination);
                    } else {
                        MessageBoxRequest.Raise(new MessageBoxRequestContext(UploadDestinationsViewResources.Workspace_Read_Only) { Image = MessageBoxImage.Error });
                    }
                });
            }
        }

        protected override bool CanProceed() {
            // OK is enabled only after a change has been made.
            return HasUnsavedChanges;
        }

        protected override void Cancel() {
            // With nothing to lose the dialog closes at once; otherwise it stays open unless the
            // discard prompt is confirmed.
            if (HasUnsavedChanges == false) {
                base.Cancel();
                return;
            }

            var context = new ConfirmDiscardChangesRequestContext(UploadDestinationsViewResources.ConfirmDiscard_Title);
            _dialogService.ShowNotification(nameof(ConfirmDiscardChangesView), context, r => {
                if (context.Confirmed) {
                    base.Cancel();
                }
            });
        }

        #endregion
    }
}
