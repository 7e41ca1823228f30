using System;
using System.Windows.Input;

namespace EvmeDex.Platform.Views.Common {
	// A command declared in XAML (resources, key bindings) that hands its execution to the code-behind's Executed handler.
	public class ExecutedCommand : ICommand {
		public event EventHandler<object> Executed;

		public event EventHandler CanExecuteChanged {
			add { }
			remove { }
		}

		public bool CanExecute(object parameter) {
			return true;
		}

		public void Execute(object parameter) {
			Executed?.Invoke(this, parameter);
		}
	}
}
