/*
 * Supplies a confirmation dialog for saving an upload destination. The request context holds the
 * name, the secret and whether the save is an update. The view model exposes these values and
 * builds its message from one of two resource format strings. On opening, it refreshes the OK
 * command and every bound property so that the view reflects the supplied context.
 */
using EvmeDex.Platform.Author.LocalResources;
using EvmeDex.Platform.Views;
using EvmeDex.Platform.Views.Common;
using Prism.Services.Dialogs;

namespace EvmeDex.Platform.Author.Views.Upload
{
    public class UploadDestinationConfirmationRequestContext : RequestContextBase
    {
        /// <summary>
        /// Leaves IsUpdate false, so this context yields the create message, and ApplicationSecret
        /// keeps its empty default.
        /// </summary>
        public UploadDestinationConfirmationRequestContext(string title, string destinationName)
        {
            Title = title;
            DestinationName = destinationName;
        }

        public UploadDestinationConfirmationRequestContext(string title, string destinationName, string applicationSecret, bool isUpdate)
        {
            Title = title;
            DestinationName = destinationName;
            IsUpdate = isUpdate;
            ApplicationSecret = applicationSecret;
        }

        public override string Title { get; }

        public string DestinationName { get; set; }

        public bool IsUpdate { get; set; }

        public string ApplicationSecret { get; set; } = string.Empty;
    }

    public class UploadDestinationConfirmationViewModel : DialogViewModelBase<
        UploadDestinationConfirmationRequestContext>
    {
        public string DestinationName => Context?.DestinationName;

        public string ApplicationSecret
        {
            // Returns null while no context is set. The setter writes through to the context and
            // raises a change only when the value differs.
            get => Context?.ApplicationSecret;
            set
            {
                if (Context.ApplicationSecret != value)
                {
                    Context.ApplicationSecret = value;
                    RaisePropertyChanged(nameof(ApplicationSecret));
                }
            }
        }

        public string ConfirmationMessage
        {
            get
            {
                // A missing context counts as not an update, so the create message is used. The
                // name slot then gets null, which string.Format renders as empty.
                if (Context?.IsUpdate ?? false)
                {
                    return
                        string.Format(
                            UploadDestinationsViewResources.Upload_Confirm_Update_Message,
                            Context?.DestinationName);
                }

                return
                    string.Format(
                        UploadDestinationsViewResources.Upload_Confirm_Create_Message,
                        Context?.DestinationName);
            }
        }

        public override void OnDialogOpened(IDialogParameters parameters)
        {
            base.OnDialogOpened(parameters);
            // Re-queries whether OK can run once the base class has handled the parameters.
            OkCommand.RaiseCanExecuteChanged();
            // A null property name tells bindings that every property may have changed, including
            // the computed message.
            RaisePropertyChanged(null);
        }
    }
}
