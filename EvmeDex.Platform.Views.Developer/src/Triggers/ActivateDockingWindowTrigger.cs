/*
 * Runs its actions whenever the bound source raises an ActivateDockingWindow event.
 */
using Microsoft.Xaml.Behaviors;

namespace EvmeDex.Platform.Views.Developer.Triggers
{
	public class ActivateDockingWindowTrigger : EventTrigger
	{
		protected override string GetEventName()
		{
			return "ActivateDockingWindow";
		}
	}
}
