namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// An interaction request used to communicate to the field editor under special circumstances to
	/// reset the focus by selecting the first combo box item in the combo box control.
	/// </summary>
	public interface IResetFieldEditorFocusRequest
	{
		#region Methods

		/// <summary>
		/// Raise the reset field editor focus request interaction request.
		/// </summary>
		void Raise( );

		event System.EventHandler ResetFieldEditorFocusEvent;

		#endregion
	}
}
