/*
 * Validates a checkout target as the user edits it and exposes the result as CanCheckout and
 * ErrorMessage for binding. Each change to RepositoryURI or LocalPath reruns Validate. Validate
 * checks that the URI is absolute, that the local folder exists, and that no folder named after
 * the URI's last segment is already inside it, and then asks the injected callback. Browsing
 * raises OpenFolderDialogRequest, whose view-side handler shows the dialog synchronously and
 * writes the chosen folder into the shared context, from where it is copied into LocalPath and
 * revalidated.
 */
using EvmeDex.Platform.SubversionPlugin.Controls.Resources;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.IO;

namespace EvmeDex.Platform.SourceControl.SubversionPlugin
{
    public class CheckoutExistingViewModel : BindableBase
    {
        /// <summary>
        /// Supplied by the creator and asked only after the built-in checks pass; its answer
        /// decides the final validity of the path.
        /// </summary>
        private ValidateLocalPathCallback _validationCallback;
        private string _repositoryUri;
        private string _localPath;
        private string _errorMessage;
        private bool _canCheckout;

        public CheckoutExistingViewModel(ValidateLocalPathCallback validationCallback, string localPath)
        {
            _validationCallback = validationCallback;
            // Assigned to the field, not the property, so no notification is raised before
            // Validate runs below.
            _localPath = localPath;
            BrowseWorkspaceFolderLocationCommand = new DelegateCommand(BrowseWorkspaceLocation);
            OpenFolderDialogRequest = new OpenFolderDialogRequest();

            // No URI is set yet, so this leaves CanCheckout false with an empty ErrorMessage.
            Validate();
        }

        public DelegateCommand BrowseWorkspaceFolderLocationCommand { get; }

        public OpenFolderDialogRequest OpenFolderDialogRequest { get; }

        public string RepositoryURI
        {
            get => _repositoryUri;
            set
            {
                if (_repositoryUri != value)
                {
                    _repositoryUri = value;
                    RaisePropertyChanged(nameof(RepositoryURI));
                    Validate();
                }
            }
        }

        public string LocalPath
        {
            get => _localPath;
            set
            {
                if (_localPath != value)
                {
                    _localPath = value;
                    RaisePropertyChanged(nameof(LocalPath));
                    Validate();
                }
            }
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                if (_errorMessage != value)
                {
                    _errorMessage = value;
                    RaisePropertyChanged(nameof(ErrorMessage));
                    // HasErrorMessage is derived from ErrorMessage, so bound views must be told it
                    // changed too.
                    RaisePropertyChanged(nameof(HasErrorMessage));
                }
            }
        }

        public bool HasErrorMessage => !string.IsNullOrEmpty(ErrorMessage);

        public bool CanCheckout
        {
            get => _canCheckout;
            set
            {
                if (_canCheckout != value)
                {
                    _canCheckout = value;
                    RaisePropertyChanged(nameof(CanCheckout));
                }
            }
        }

        private void Validate()
        {
            bool validURI = false;
            bool validPath = false;

            // Cleared first so a message from an earlier run never outlives its cause; a blank URI
            // or path leaves it empty while CanCheckout stays false.
            ErrorMessage = string.Empty;
            if (!string.IsNullOrWhiteSpace(RepositoryURI))
            {
                validURI = Uri.TryCreate(RepositoryURI, UriKind.Absolute, out Uri uri);
                if (validURI)
                {
                    if (!string.IsNullOrWhiteSpace(LocalPath))
                    {
                        if (Directory.Exists(LocalPath))
                        {
                            string subDirName = Path.GetFileName(Uri.UnescapeDataString(uri.AbsolutePath).TrimEnd('/'));
                            if (Directory.Exists(Path.Combine(LocalPath, subDirName)))
                            {
                                ErrorMessage = string.Format("{0} already exists at {1}.", subDirName, LocalPath);
                            }
                            else
                            {
                                // Reached only when the folder exists and holds no entry of that
                                // name; a rejection supplies its own message.
                                ILocalPathValidation pathValidation = _validationCallback(LocalPath);
                                if (pathValidation.IsLocalPathValid)
                                {
                                    validPath = true;
                                }
                                else
                                {
                                    ErrorMessage = pathValidation.ValidationErrorMessage;
                                }
                            }
                        }
                        else
                        {
                            ErrorMessage = string.Format("The path {0} does not exist.", LocalPath);
                        }
                    }
                }
            }

            // CanCheckout requires valid URI
            // Checkout is not possible if there are conflicting entries at the localPath
            CanCheckout = validURI && validPath;
        }

        private void BrowseWorkspaceLocation()
        {
            OpenFolderDialogRequestContext context =
                new OpenFolderDialogRequestContext(SubversionPluginControlsResources.BrowseWorkspaceFolder)
                {
                    InitialDirectory = LocalPath.Trim() // pre-populate with current LocalPath for affordance
                };

            // Raise runs the attached handler synchronously, so DialogResult and FolderName are
            // filled in when it returns; with no handler attached DialogResult stays false.
            OpenFolderDialogRequest.Raise(context);
            // Only an OK result replaces LocalPath, and assigning through the setter revalidates
            // the new folder.
            if (context.DialogResult)
            {
                // User clicked OK to pick a new path
                LocalPath = context.FolderName;
            }
        }
    }
}
