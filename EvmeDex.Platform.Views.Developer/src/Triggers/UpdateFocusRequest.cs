using System;

namespace EvmeDex.Platform.Views.Developer.Triggers
{
	/// <summary>
	///     Update the last active UI element
	/// </summary>
	public sealed class UpdateFocusRequest
	{
		public void Raise()
		{
			// Raising without subscribers is a silent no-op; the args carry no data.
			UpdateFocus?.Invoke(this, new EventArgs());
		}

		public event EventHandler<EventArgs> UpdateFocus;
	}
}
