/*
 * Raises a SetComponentPropertyFocus event carrying the FocusedProperty, so a matching trigger in
 * the view can react.
 */
using System;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;

namespace EvmeDex.Platform.Views.Developer.Triggers
{
	public class SetComponentPropertyFocusRequest
	{
		public void Raise(FocusedProperty focusedProperty)
		{
			// Throws on null before any handler runs.
			if (focusedProperty == null) throw new ArgumentNullException(nameof(focusedProperty));
			SetComponentPropertyFocus?.Invoke(this, new SetComponentPropertyFocusEventArgs(focusedProperty));
		}

		public event EventHandler<SetComponentPropertyFocusEventArgs> SetComponentPropertyFocus;
	}
}
