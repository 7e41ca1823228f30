/*
 * Backs a view for choosing an existing workspace folder, either from a recent list or by
 * browsing. Setting SelectedWorkspace validates the path through the workspace utility and updates
 * ValidationError. IsSelectedFolderValid combines the error with whether anything is selected. The
 * browse command opens a folder dialog that applies the same validation, and a confirmed pick
 * replaces the selection.
 */
using EvmeDex.Platform.Author.LocalResources;
using EvmeDex.Platform.Views.Triggers;
using Prism.Commands;
using Prism.Mvvm;
using System.Collections.Generic;
using System.Linq;

namespace EvmeDex.Platform.Author.Views.Workspace
{
    public class SelectWorkspaceFolderViewModel : BindableBase
    {
        private IEnumerable<string> _recentWorkspaces = null;
        private string _selectedWorkspace = null;
        private string _prompt = null;
        private string _openWorkspaceInitialDirectory = null;
        private string _validationError = null;

        public SelectWorkspaceFolderViewModel()
        {
            OpenWorkspaceCommand = new DelegateCommand(OpenWorkspace);
            OpenFileDialogRequest = new OpenFileDialogRequest();
        }

        public DelegateCommand OpenWorkspaceCommand { get; }

        public OpenFileDialogRequest OpenFileDialogRequest { get; }

        private string OpenWorkspaceInitialDirectory
        {
            get
            {
                // The default folder is looked up on first use and cached; a blank result is
                // looked up again on the next read.
                if (string.IsNullOrWhiteSpace(_openWorkspaceInitialDirectory))
                {
                    _openWorkspaceInitialDirectory = AuthorWorkspaceUtilities.GetDefaultWorkspaceFolder();
                }
                return _openWorkspaceInitialDirectory;
            }
        }

        public string SelectedWorkspace
        {
            get
            {
                return _selectedWorkspace;
            }
            set
            {
                if (_selectedWorkspace != value)
                {
                    _selectedWorkspace = value;
                    // Validation runs before the change notifications, so anything reacting to
                    // SelectedWorkspace sees the matching error.
                    ValidationError = GetValidationError(value);
                    RaisePropertyChanged(nameof(SelectedWorkspace));
                    RaisePropertyChanged(nameof(IsSelectedFolderValid));
                }
            }
        }

        public IEnumerable<string> RecentWorkspaces
        {
            get
            {
                return _recentWorkspaces;
            }
            set
            {
                if (_recentWorkspaces != value)
                {
                    _recentWorkspaces = value;
                    RaisePropertyChanged(nameof(RecentWorkspaces));

                    // A new recent list preselects its first entry only when nothing is selected
                    // yet; an empty list leaves the selection null.
                    if (string.IsNullOrWhiteSpace(SelectedWorkspace))
                    {
                        SelectedWorkspace = _recentWorkspaces.FirstOrDefault();
                    }
                }
            }
        }

        public string Prompt
        {
            get
            {
                return _prompt;
            }
            set
            {
                if (_prompt != value)
                {
                    _prompt = value;
                    RaisePropertyChanged(nameof(Prompt));
                }
            }
        }

        public string ValidationError
        {
            get
            {
                return _validationError;
            }
            // The error is only ever set from SelectedWorkspace, so it always describes the
            // current selection.
            private set
            {
                if (_validationError != value)
                {
                    _validationError = value;
                    RaisePropertyChanged(nameof(ValidationError));
                    RaisePropertyChanged(nameof(IsSelectedFolderValid));
                }
            }
        }

        public bool IsSelectedFolderValid
        {
            get
            {
                // A blank selection gets no error from GetValidationError but still counts as
                // invalid here, so both conditions are needed.
                return string.IsNullOrWhiteSpace(ValidationError) && !string.IsNullOrWhiteSpace(SelectedWorkspace);
            }
        }
        private static string GetValidationError(string workspaceFolderPath)
        {
            // A blank path yields no error message, leaving the empty case to
            // IsSelectedFolderValid.
            if (string.IsNullOrWhiteSpace(workspaceFolderPath))
            {
                return null;
            }

            string errorMessage;
            if (AuthorWorkspaceUtilities.IsWorkspaceFolderPathValid(workspaceFolderPath, out errorMessage))
            {
                return null;
            }

            return errorMessage;
        }

        private void OpenWorkspace()
        {
            // GetValidationError is passed as FolderValidator, so the dialog applies the same
            // check the view model uses when the selection changes.
            var request = new OpenFileDialogRequestContext(NewWorkspaceViewResources.BrowseWorkspaceFolder)
            {
                IsFolderSelect = true,
                InitialDirectory = OpenWorkspaceInitialDirectory,
                FolderValidator = GetValidationError
            };

            OpenFileDialogRequest.Raise(request);
            if (request.DialogResult)
            {
                SelectedWorkspace = request.FileName;
            }
        }
    }
}
