/*
 * Raise notifies ResetFieldEditorFocusEvent subscribers synchronously; with none it does nothing.
 */
using System;
namespace EvmeDex.Platform.Views.Developer
{
	public class ResetFieldEditorFocusRequest : IResetFieldEditorFocusRequest
	{
		public event EventHandler ResetFieldEditorFocusEvent;

		public void Raise()
		{
			ResetFieldEditorFocusEvent?.Invoke(this, EventArgs.Empty);
		}
	}
}
