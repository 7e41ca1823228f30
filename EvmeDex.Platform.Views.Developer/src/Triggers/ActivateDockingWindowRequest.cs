/*
 * Raises an ActivateDockingWindow event carrying a set-focus flag, so a view trigger can react.
 */
using System;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;

namespace EvmeDex.Platform.Views.Developer.Triggers
{
	public class ActivateDockingWindowRequest
	{
		public void Raise(bool setFocus)
		{
			// With no subscribers, nothing happens.
			ActivateDockingWindow?.Invoke(this, new ActivateDockingWindowEventArgs(setFocus));
		}

		public event EventHandler<ActivateDockingWindowEventArgs> ActivateDockingWindow;
	}
}
