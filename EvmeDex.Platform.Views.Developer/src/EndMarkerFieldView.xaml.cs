/*
 * User control code-behind whose constructor only loads its XAML layout.
 */
using System.Windows.Controls;
using System.Windows;

namespace EvmeDex.Platform.Views.Developer
{
	public partial class EndMarkerFieldView : UserControl
	{
		public EndMarkerFieldView()
		{
			InitializeComponent();
		}
	}
}
