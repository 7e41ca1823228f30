/*
 * Runs its actions whenever the bound source raises a SetComponentPropertyFocus event.
 */
using Microsoft.Xaml.Behaviors;

namespace EvmeDex.Platform.Views.Developer.Triggers
{
	public class SetComponentPropertyFocusTrigger : EventTrigger
	{
		protected override string GetEventName()
		{
			return "SetComponentPropertyFocus";
		}
	}
}
