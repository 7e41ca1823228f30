using System.Windows;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Controls
{
	/// <summary>
	/// The form viewer's application callbacks, with what the program's windows need of the application.
	/// </summary>
	public interface IHotFormsAppExt : IHotFormsApp
	{
		IHotFormsWindow CurrentWindow { get; set; }

		bool InModalDialog { get; }

		void CondDisableNewWindow(Window window);
	}
}
