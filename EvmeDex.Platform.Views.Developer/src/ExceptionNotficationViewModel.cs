/*
 * Dialog view model that shows an exception notification's content and details as text. Both fall
 * back to empty strings while no notification is held. Notification accepts only an
 * ExceptionNotification and throws for any other request context type.
 */
using EvmeDex.Platform.Views.Common.Interfaces;
using Prism.Services.Dialogs;

namespace EvmeDex.Platform.Views.Developer
{

	public class ExceptionNotficationViewModel : DialogViewModelBase<ExceptionNotification>
	{
		ExceptionNotification _notification {get;set;}

		public Views.Common.Interfaces.IRequestContext Notification
        {
			get
			{
				return _notification;
			}
			set
			{
				if(value is ExceptionNotification)
                {
					_notification = (ExceptionNotification)value;
					RaisePropertyChanged(nameof(Notification));
				}
                else
                {
					throw new System.Exception(string.Format("Attempt to create an InteractionRequestViewModel for an interaction request type of '{0}' when expecting a type of '{1}'.", value.GetType().AssemblyQualifiedName, typeof(ExceptionNotification).AssemblyQualifiedName));
				}
			}
		}

		public string Details => _notification == null ? string.Empty : _notification.Details;

		public string Content => _notification == null ? string.Empty : _notification.Content;

        /// <summary>
        /// Content and Details are computed from the held notification rather than stored, so both
        /// are re-announced once the dialog opens to make the view read whatever notification is
        /// current.
        /// </summary>
        public override void OnDialogOpened(IDialogParameters parameters)
        {
            base.OnDialogOpened(parameters);
			RaisePropertyChanged(nameof(Content));
			RaisePropertyChanged(nameof(Details));
        }
    }
}
