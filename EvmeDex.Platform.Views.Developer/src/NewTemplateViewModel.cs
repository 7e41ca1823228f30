/*
 * Extends the new-template dialog with a workspace folder that is stored in the request context
 * and checked by an extra rule. The folder is chosen from a recent-workspace list read from the
 * options model, or picked with a folder browser, and it must be non-empty before proceeding. The
 * list is loaded on construction and can be reloaded by command, and opening the dialog selects
 * its first entry. Changing the folder revalidates the file name, whose full path is built from
 * it.
 */
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Triggers;
using MvvmValidation;
using Prism.Commands;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;

namespace EvmeDex.Platform.Views.Developer
{
    public class NewTemplateViewModel : NewTemplateBaseViewModel
    {
        /// <summary>
        /// True only while LoadRecentWorkspaceList rebuilds the list; any WorkspaceFolder
        /// assignment made during that time is ignored.
        /// </summary>
        private bool _ignoreReset;
        private IOptionsModel _optionsModel;
        private readonly ObservableCollection<string> _recentWorkspaces = new ObservableCollection<string>();
        private string _openWorkspaceInitialDirectory;

        /// <summary>
        /// Uses the shared static options instance.
        /// </summary>
        public NewTemplateViewModel(IDialogService dialogService)
            : this(OptionsModel.GetStaticInstance(), dialogService)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NewTemplateViewModel"/> class.
        /// </summary>
        /// <param name="optionsModel">The options model.</param>
        public NewTemplateViewModel(IOptionsModel optionsModel, IDialogService dialogService)
            : base(dialogService)
        {
            if (optionsModel == null)
            {
                throw new ArgumentNullException(nameof(optionsModel));
            }
            this._optionsModel = optionsModel;

            // Add validation rules
            this.Validator.AddRule(() => WorkspaceFolder, this.ValidateWorkspaceFolder);

            this.OpenWorkspaceCommand = new DelegateCommand(this.OpenWorkspace);
            this.ReloadWorkspaceListCommand = new DelegateCommand(this.LoadRecentWorkspaceList);

            // Prime the RecentWorkspaceList
            this.LoadRecentWorkspaceList();
        }

        #region Public Properties

        public override string WorkspaceFolder
        {
            get { return this.Context?.WorkspaceFolderPath ?? string.Empty; }
            set
            {
                // Case-insensitive, so a folder differing only in case is not treated as a change.
                if (this.Context != null && !string.Equals(value, this.Context.WorkspaceFolderPath, StringComparison.OrdinalIgnoreCase) && !_ignoreReset)
                {
                    this.Context.WorkspaceFolderPath = value;
                    this.Validator.Validate(() => WorkspaceFolder);
                    this.RaisePropertyChanged(nameof(WorkspaceFolder));

                    // Validate the selected TemplateFileName to get the new full path(when WorkspaceFolder is set by the user).
                    if (!string.IsNullOrEmpty(this.TemplateFilePath))
                    {
                        this.Validator.Validate(() => TemplateFilePath);
                    }
                }
            }
        }

        /// <summary>
        /// The workspace folder should be non-empty
        /// </summary>
        private RuleResult ValidateWorkspaceFolder()
        {
            // An empty folder gets the empty-workspace message; otherwise AuthorWorkspaceUtilities
            // decides validity and supplies the error text.
            RuleResult validationResult = new RuleResult();
            if (string.IsNullOrEmpty(this.WorkspaceFolder))
            {
                validationResult.AddError(EvmeDex.Platform.Views.Developer.LocalResources.NewTemplateViewResources.Validation_EmptyWorkspace);
            }
            else
            {
                string errorMessage;
                if (!AuthorWorkspaceUtilities.IsWorkspaceFolderPathValid(this.WorkspaceFolder, out errorMessage))
                {
                    validationResult.AddError(errorMessage);
                }
            }

            return validationResult;
        }

        public override bool ShowWorkspaceSelector
        {
            get { return true; }
        }

        private void OpenWorkspace()
        {
            OpenFileDialogRequestContext context = new OpenFileDialogRequestContext(EvmeDex.Platform.Views.Developer.LocalResources.NewTemplateViewResources.OpenWorkspace)
            {
                IsFolderSelect = true,
                InitialDirectory = this.OpenWorkspaceInitialDirectory,
                FolderValidator = (folderPath) =>
                {
                    string errorMessage;
                    if (AuthorWorkspaceUtilities.IsWorkspaceFolderPathValid(folderPath, out errorMessage))
                    {
                        return null;
                    }
                    else
                    {
                        return errorMessage;
                    }
                }
            };

            this.OpenFileDialogRequest.Raise(context);

            if (context.DialogResult)
            {
                this.WorkspaceFolder = context.FileName;
            }
        }

        private string OpenWorkspaceInitialDirectory
        {
            get
            {
                // Computed on first use and cached; a blank default is fetched again on the next
                // call.
                if (string.IsNullOrWhiteSpace(this._openWorkspaceInitialDirectory))
                {
                    this._openWorkspaceInitialDirectory = AuthorWorkspaceUtilities.GetDefaultWorkspaceFolder();
                }
                return this._openWorkspaceInitialDirectory;
            }
        }

        public override IEnumerable<string> RecentWorkspaces
        {
            get { return _recentWorkspaces; }
        }
        #endregion Public Properties

        protected override bool CanProceed()
        {
            // An empty folder blocks proceeding even before its rule has run.
            return !string.IsNullOrEmpty(this.WorkspaceFolder) && base.CanProceed();
        }

        protected override void RaisePropertyChangedEvents()
        {
            // Raised first, then every notice from the base class.
            this.RaisePropertyChanged(nameof(WorkspaceFolder));
            base.RaisePropertyChangedEvents();
        }

        private void LoadRecentWorkspaceList()
        {
            this._ignoreReset = true;
            // Asks the options model for recent entries under "Recent", passing a key name pattern
            // and a count of 10; blank paths are skipped below.
            var dataList = this._optionsModel.ReadMRUEntries(@"Recent", @"Workspace {0}", 10);

            _recentWorkspaces.Clear();
            foreach (var file in dataList.Where(rf => !string.IsNullOrWhiteSpace(rf.FilePath)))
            {
                this._recentWorkspaces.Add(file.FilePath);
            }

            // Keep MRU and reg key in Sync
            string lastOpened = this._optionsModel.GetRegString(@"Recent", @"Workspace", null);
            // The last-opened workspace is put first when it is missing from the list, so
            // OnDialogOpened selects it by default.
            if (!string.IsNullOrWhiteSpace(lastOpened) && !this._recentWorkspaces.Contains(lastOpened))
            {
                // path will get rejected if invalid permissions, etc...
                this._recentWorkspaces.Insert(0, lastOpened);
            }
            this._ignoreReset = false;
        }

        /// <summary>
        /// All dialog "Opened" is calling and open event is not. This just primes the right dialog setup.
        /// </summary>
        /// <param name="parameters">OptionsDialogOpenedParameters passed to the dialog when being opened.</param>
        public override void OnDialogOpened(IDialogParameters parameters)
        {
            base.OnDialogOpened(parameters);
            // With an empty list this assigns null, which the workspace rule reports as empty.
            this.WorkspaceFolder = this.RecentWorkspaces.FirstOrDefault();
        }
    }
}
