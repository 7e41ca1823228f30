/*
 * Dialog view model for a MessageBoxInteractionRequest, exposing the context's message, image,
 * confirm-button text and "don't warn again" flag, with fallbacks while no context is set. After
 * the base OnDialogOpened assigns the context, it raises change notifications so the bindings read
 * the new values. Each button writes a MessageBoxResult into the context before closing: confirm
 * gives Yes or OK and saves the flag, Cancel gives Cancel and No gives No. The No and Cancel
 * buttons both close the dialog with a Cancel dialog result and Confirmed set to false.
 */
using EvmeDex.Platform.Views.Common.Interfaces;
using EvmeDex.Platform.Views.Common.LocalResources;
using Prism.Commands;
using System.Windows;

namespace EvmeDex.Platform.Views
{
    public class MessageBoxViewModel : DialogViewModelBase<MessageBoxInteractionRequest>
    {
        public MessageBoxViewModel()
        {
                NoCommand = new DelegateCommand(No, CanNo);
        }

        public DelegateCommand NoCommand { get; private set; }

        public string MessageText
        {
            get
            {
                if (Context != null)
                {
                    return Context.MessageText;
                }
                return string.Empty;
            }
        }

        public bool DontWarnAgain
        {
            get
            {
                return (Context != null && Context.DontWarnAgain);
            }
            set
            {
                // Without a context the assignment is ignored and no notification is raised.
                if ((Context != null) && value != Context.DontWarnAgain)
                {
                    Context.DontWarnAgain = value;
                    RaisePropertyChanged("DontWarnAgain");
                }
            }
        }

        public MessageBoxImage MessageBoxImage
        {
            get
            {
                if (Context != null)
                {
                    return Context.ImageType;
                }
                else
                {
                    return MessageBoxImage.None;
                }
            }
        }

        /// <summary>
        /// Recomputed on every read; for example, OKCancel shows the OK text and YesNo shows the
        /// Yes text.
        /// </summary>
        public string ConfirmButtonText { get { return ButtonText(); } }

        /// <summary>
        /// With a null Context both comparisons are false, so the No button stays hidden.
        /// </summary>
        public bool NoButtonVisible { get { return (Context?.ButtonType == MessageBoxButton.YesNo || Context?.ButtonType == MessageBoxButton.YesNoCancel); } }

        private string ButtonText()
        {
            if (Context != null)
            {
                switch (Context.ButtonType)
                {
                    case MessageBoxButton.OK:
                    case MessageBoxButton.OKCancel:
                        {
                            return ViewsResources.MessageBoxOk;
                        }

                    case MessageBoxButton.YesNo:
                    case MessageBoxButton.YesNoCancel:
                        {
                            return ViewsResources.MessageBoxYes;
                        }
                }
            }
            // Reached when there is no context, or for any ButtonType outside the four handled
            // cases.
            return ViewsResources.MessageBoxOk;
        }

        public override void OnDialogOpened(Prism.Services.Dialogs.IDialogParameters parameters)
        {
            base.OnDialogOpened(parameters);
            // force the binding update
            RaisePropertyChanged("DontWarnAgain");
            RaisePropertyChanged("MessageText");
            RaisePropertyChanged("ConfirmButtonText");
            RaisePropertyChanged("NoButtonVisible");
            RaisePropertyChanged("MessageBoxImage");
        }

        protected override void Proceed()
        {
            // The result follows the buttons on screen: YesNo and YesNoCancel give Yes, while OK
            // and OKCancel give OK.
            Context.Result = (NoButtonVisible ? MessageBoxResult.Yes : MessageBoxResult.OK);
            // The flag is saved only on confirm; Cancel and No leave the stored value unchanged.
            Context.WriteToReg();
            base.Proceed();
        }

        protected override void Cancel()
        {
            Context.Result = MessageBoxResult.Cancel;
            base.Cancel();
        }

        protected bool CanNo() => true;
        protected void No()
        {
            Context.Result = MessageBoxResult.No;
            // Calls base.Cancel directly, bypassing this class's Cancel override, so Result stays
            // No instead of being overwritten with Cancel.
            base.Cancel();
        }
    }
}
