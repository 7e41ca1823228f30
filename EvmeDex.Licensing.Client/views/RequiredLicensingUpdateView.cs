using System.Windows;
using System.Windows.Controls;

namespace EvmeDex.Licensing.Client
{
	/// <summary>
	/// Tells the user that the licence must be updated before the program can go on; OK closes it.
	/// </summary>
	public class RequiredLicensingUpdateView : Window
	{
		public RequiredLicensingUpdateView()
		{
			Title = "EvmeDex Licensing";
			SizeToContent = SizeToContent.WidthAndHeight;
			ResizeMode = ResizeMode.NoResize;
			WindowStartupLocation = WindowStartupLocation.CenterOwner;
			Button ok = new Button { Content = "OK", IsDefault = true, Width = 80, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 12, 0, 0) };
			ok.Click += (s, e) => DialogResult = true;
			StackPanel panel = new StackPanel { Margin = new Thickness(16) };
			panel.Children.Add(new TextBlock { Text = "Your EvmeDex license must be updated before you can continue. Please restart EvmeDex to update your license.", TextWrapping = TextWrapping.Wrap, MaxWidth = 360 });
			panel.Children.Add(ok);
			Content = panel;
		}
	}
}
