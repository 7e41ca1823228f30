/*
 * Code-behind for a user control whose construction only loads its XAML.
 */
using System.Windows.Controls;
using System.Windows;

namespace EvmeDex.Platform.Views.Developer
{
	public partial class PunctuationMarkerFieldView : UserControl
	{
		public PunctuationMarkerFieldView()
		{
			InitializeComponent();
		}
	}
}
