/*
 * Sets the browser emulation key before building its XAML controls.
 */
using System.Windows.Controls;
using Microsoft.Web.WebView2.Wpf;

namespace EvmeDex.Platform.Views
{
	public partial class TutorialView : UserControl
	{
		public TutorialView()
		{
			BrowserControlHelper.SetWebBrowserEmulationKey();
			InitializeComponent();
		}
	}
}
