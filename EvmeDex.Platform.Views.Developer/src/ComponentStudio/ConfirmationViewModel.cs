/*
 * Exposes the message of the confirmation request a dialog was opened with.
 */
using Prism.Services.Dialogs;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
    public class ConfirmationViewModel : DialogViewModelBase<ConfirmationInteractionRequest>
    {
        public string Message => Context?.Message;

        public override void OnDialogOpened(IDialogParameters parameters)
        {
            base.OnDialogOpened(parameters);
            // Message is read through Context and has no notification of its own, so it is raised
            // here after the base handling runs.
            RaisePropertyChanged(nameof(Message));
        }
    }
}
