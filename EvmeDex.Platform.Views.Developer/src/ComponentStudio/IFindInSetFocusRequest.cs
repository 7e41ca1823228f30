namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	/// <summary>
	/// Interface which signals that the view should set focus to the selections text box and perform any additional actions
	/// provided by the found view implementation.
	/// </summary>
	internal interface IFindInSetFocusRequest
	{
		#region methods
		/// <summary>
		/// Raise the set focus to selections text box interaction request.
		/// </summary>
		void Raise();
		#endregion methods
	}
}
