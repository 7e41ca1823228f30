/*
 * Exposes a wait dialog's message from its request context and refreshes it when the context's
 * Message property changes.
 */
using EvmeDex.Platform.Views.Triggers;

namespace EvmeDex.Platform.Views
{
	public class WaitDialogViewModel : DialogViewModelBase<WaitRequestContext>
    {
        public string Message => Context?.Message;

		public override void OnDialogOpened(Prism.Services.Dialogs.IDialogParameters parameters)
		{
            base.OnDialogOpened(parameters);
            Context.PropertyChanged += Context_PropertyChanged;
			// Raised once on open so the view shows the initial message.
			RaisePropertyChanged(nameof(Message));
		}
		
		private void Context_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if(e.PropertyName == "Message")
			{
				RaisePropertyChanged(nameof(Message));
			}
		}
	}
}
