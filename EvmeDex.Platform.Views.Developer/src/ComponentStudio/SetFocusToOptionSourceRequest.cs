/*
 * Lets a view model ask its view to move focus to the option source field; raising with no
 * subscribers does nothing.
 */
using System;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	public class SetFocusToOptionSourceRequest
	{
		public void Raise()
		{
			SetFocusToOptionSource?.Invoke(this, new SetFocusToOptionSourceEventArgs());
		}
		public event EventHandler<SetFocusToOptionSourceEventArgs> SetFocusToOptionSource;
	}
}
