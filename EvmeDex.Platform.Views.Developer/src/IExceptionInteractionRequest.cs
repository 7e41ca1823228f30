namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// Custom Prism interaction request to delegate Raising an ExceptionNotification to the execution layer. See IExceptionNotificationService
    /// </summary>
	public interface IExceptionInteractionRequest
	{
		/// <summary>
		/// Passes the notification on so the execution layer can show it.
		/// </summary>
		void Raise(ExceptionNotification request);
	}
}
