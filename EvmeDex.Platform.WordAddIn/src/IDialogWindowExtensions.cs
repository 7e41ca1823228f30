/*
 * Casts a dialog window's DataContext to IDialogAware; any other non-null type throws
 * InvalidCastException.
 */
using Prism.Services.Dialogs;

namespace EvmeDex.Platform.WordAddIn
{
	static class IDialogWindowExtensions
	{
		internal static IDialogAware GetDialogViewModel(this IDialogWindow dialogWindow) => (IDialogAware)dialogWindow.DataContext;
	}
}
