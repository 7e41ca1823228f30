using Microsoft.Xaml.Behaviors;

namespace EvmeDex.Platform.Views.Developer.Triggers
{
	/// <summary>
	///     Update the last active UI element
	/// </summary>
	public sealed class UpdateFocusTrigger : EventTrigger
	{
		protected override string GetEventName()
		{
			// Must match the UpdateFocus event name on UpdateFocusRequest, since EventTrigger
			// subscribes by name.
			return "UpdateFocus";
		}
	}
}
