/*
 * Shows an error window with a message and root cause, titled from a resource key built from
 * title.
 */
using System.Windows;
using EvmeDex.Platform.SubversionPlugin.Controls.Resources;

namespace EvmeDex.Platform.SubversionPlugin.Controls {
	/// <summary>
	/// Interaction logic for SvnExceptionDialog.xaml
	/// </summary>
	public partial class SvnExceptionDialog : Window {
		public SvnExceptionDialog(string title, string errorMessage, string rootCauseMessage) {
			InitializeComponent();
			try {
				// A missing "<title>_Title" resource or a failing lookup falls back to the default
				// title.
				Title = SubversionPluginControlsResources.ResourceManager.GetString($"{title}_Title") ?? SubversionPluginControlsResources.SvnExceptionDialogWindow_Title;
			} catch {
				Title = SubversionPluginControlsResources.SvnExceptionDialogWindow_Title;
			}
			ErrorMessage.Text = errorMessage;
			RootCauseMessage.Text = rootCauseMessage;
		}
	}
}
