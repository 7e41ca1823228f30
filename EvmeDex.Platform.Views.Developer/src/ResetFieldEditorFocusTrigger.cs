/*
 * An EventTrigger that fires when its source object raises ResetFieldEditorFocusEvent.
 */
using System.Windows;
using Microsoft.Xaml.Behaviors;

namespace EvmeDex.Platform.Views.Developer
{
	public class ResetFieldEditorFocusTrigger : Microsoft.Xaml.Behaviors.EventTrigger
	{
		protected override string GetEventName()
		{
			return nameof(IResetFieldEditorFocusRequest.ResetFieldEditorFocusEvent);
		}
	}
}
