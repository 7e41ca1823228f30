/*
 * Code-behind for a WPF user control; the constructor loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer
{
	public partial class BeginListMarkerFieldView : UserControl
	{
		public BeginListMarkerFieldView()
		{
			// Loads the markup, so named elements exist only after this call.
			this.InitializeComponent();
		}
	}
}
