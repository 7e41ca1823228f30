/*
 * Dialog view model that exposes the request context's authorization and redirect addresses for
 * binding. When the control reports completion through AuthenticationCompletedCommand, it writes
 * the token and a confirmed flag into the context and asks the dialog to close.
 */
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Views;
using Prism.Commands;
using Prism.Services.Dialogs;
using System;

namespace EvmeDex.Platform.Author.Views.Authentication
{
    /// <summary>
    /// ViewModel for <see cref='HubAuthentication'/> window.
    /// </summary>
    public sealed class HubAuthenticationViewModel : DialogViewModelBase<HubAuthenticationRequestContext>
    {
        /// <summary>
        /// The dialog should be opened using <see cref="IDialogService"/> because the dialog service manages its lifetime.
        /// </summary>
        public HubAuthenticationViewModel()
        {
            // The command receives the event arguments raised by the control and forwards them to
            // OnAuthenticationCompleted.
            this.AuthenticationCompletedCommand = new DelegateCommand<AuthenticationCompletedEventArgs>(OnAuthenticationCompleted);
        }

        /// <summary>
        /// Both address properties pass through to Context: the getter returns null while no
        /// context is set, and the setter does nothing in that case.
        /// </summary>
        public Uri AuthorizationUri
        {
            get => this.Context?.AuthorizationUri;
            set
            {
                // A notification is raised only when the value actually changes under Uri
                // equality, which avoids redundant binding updates.
                if (this.Context != null && this.Context.AuthorizationUri != value)
                {
                    this.Context.AuthorizationUri = value;
                    RaisePropertyChanged();
                }
            }
        }

        public Uri RedirectUri
        {
            get => this.Context?.RedirectUri;
            set
            {
                if (this.Context != null && this.Context.RedirectUri != value)
                {
                    this.Context.RedirectUri = value;
                    RaisePropertyChanged();
                }
            }
        }

        #region Public commands

        /// <summary>
        /// Handler used when authentication with <see cref="HubAuthenticationControl"/> is completed.
        /// </summary>
        public DelegateCommand<AuthenticationCompletedEventArgs> AuthenticationCompletedCommand { get; }

        #endregion

        #region Public methods

        public override void OnDialogOpened(IDialogParameters parameters)
        {
            // The base call runs first, and the two notifications then make bindings re-read both
            // addresses from the context as it stands after that call.
            base.OnDialogOpened(parameters);

            // ensures properties are updated when the dialog is opened.
            RaisePropertyChanged(nameof(RedirectUri));
            RaisePropertyChanged(nameof(AuthorizationUri));
        }

        #endregion

        private void OnAuthenticationCompleted(AuthenticationCompletedEventArgs obj)
        {
            Logger.Log.Debug(SubSystem.AuthorProcess, "OnAuthenticationCompleted event has fired.");

            // Confirmed and the token are stored before the close request so that whoever reads
            // the context after closing sees both values.
            this.Context.Confirmed = true;
            this.Context.AuthorizationToken = obj.Token;
            this.Context.DataContext.RaiseRequestClose();
        }
    }
}
