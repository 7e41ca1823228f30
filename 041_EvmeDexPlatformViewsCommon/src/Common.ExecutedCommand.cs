using System;
using System.Windows.Input;

namespace EvmeDex.Platform.Views.Common
{
	/// <summary>
	/// A command declared in XAML whose execution is handled in the view's code-behind
	/// (&lt;common:ExecutedCommand x:Key="..." Executed="Handler" /&gt;): Executed gets the command and
	/// its parameter. It can always execute.
	/// </summary>
	public class ExecutedCommand : ICommand
	{
		public event EventHandler<object> Executed;

		public event EventHandler CanExecuteChanged
		{
			add { }
			remove { }
		}

		public bool CanExecute(object parameter) => true;

		public void Execute(object parameter) => Executed?.Invoke(this, parameter);
	}
}
