/*
 * Holds the state for a first checkout into a fixed local path. On construction it asks the model
 * whether LocalPath already belongs to a repository. If it does, the URI is filled in from it and
 * marked not mutable; otherwise the user may enter one. CanCheckout is computed on each read
 * rather than stored, so RepositoryURI's setter announces it explicitly.
 */
using EvmeDex.Platform.SubversionPlugin.Controls.Resources;
using Prism.Commands;
using Prism.Mvvm;
using System;

namespace EvmeDex.Platform.SourceControl.SubversionPlugin
{
    public class InitialCheckoutViewModel : BindableBase
    {
        private ICheckoutModel _model;
        private string _repositoryUri;
        private bool _isRepositoryMutable;
        private string _localPath;
        private string _revision;

        public InitialCheckoutViewModel(ICheckoutModel model, string localPath)
        {
            _model = model;
            _localPath = localPath;
            CheckForExistingRepository();
        }

        public string RepositoryURI
        {
            get => _repositoryUri;
            set
            {
                if (_repositoryUri != value)
                {
                    _repositoryUri = value;
                    RaisePropertyChanged(nameof(RepositoryURI));
                    // CanCheckout depends on RepositoryURI, and nothing else raises its
                    // notification.
                    RaisePropertyChanged(nameof(CanCheckout));
                }
            }
        }

        public bool IsRepositoryMutable
        {
            get => _isRepositoryMutable;
            set
            {
                if (_isRepositoryMutable != value)
                {
                    _isRepositoryMutable = value;
                    RaisePropertyChanged(nameof(IsRepositoryMutable));
                }
            }
        }

        /// <summary>
        /// Set only in the constructor, so CanCheckout never needs re-announcing on its account.
        /// </summary>
        public string LocalPath => _localPath;

        public string Revision
        {
            get => _revision;
            set
            {
                if (_revision != value)
                {
                    _revision = value;
                    RaisePropertyChanged(nameof(Revision));
                }
            }
        }

        public bool CanCheckout
        {
            get
            {
                bool valid = false;
                if (!string.IsNullOrWhiteSpace(RepositoryURI))
                {
                    valid = Uri.TryCreate(RepositoryURI, UriKind.Absolute, out Uri uri);
                }

                return valid && !string.IsNullOrWhiteSpace(LocalPath);
            }
        }

        private void CheckForExistingRepository()
        {
            Uri existingURI = _model.CheckForExistingRepository(LocalPath);
            if (existingURI != null)
            {
                // Going through the setter also raises CanCheckout for the found URI.
                RepositoryURI = existingURI.AbsoluteUri;
                IsRepositoryMutable = false;
            }
            else
            {
                IsRepositoryMutable = true;
            }
        }
    }
}
