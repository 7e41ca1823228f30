/*
 * Behaviors event trigger that fires its actions on the SetFocusToOptionSource event.
 */
using Microsoft.Xaml.Behaviors;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	public class SetFocusToOptionSourceTrigger : EventTrigger
	{
		protected override string GetEventName() { return "SetFocusToOptionSource"; }
	}
}
