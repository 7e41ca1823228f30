namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// The interaction request created by the <see cref="ModalVariableEditorService"/>
	/// to raise when requesting a component editor be presented modally.
	/// </summary>
	public interface IModalComponentEditorInteractionRequest
	{
		#region Methods
		/// <summary>
		/// Overriden version of Raise which requires an <see cref="IModalComponentEditorRequestContext"/>.
		/// </summary>
		/// <param name="context"><see cref="IModalComponentEditorRequestContext"/></param>
		void Raise(IModalComponentEditorRequestContext context);
		#endregion
	}
}
