/*
 * User control code-behind; its constructor just loads the markup-defined layout.
 */
using System.Windows.Controls;
using System.Windows;

namespace EvmeDex.Platform.Views.Developer
{
	public partial class ListSeparatorMarkerFieldView : UserControl
	{
		public ListSeparatorMarkerFieldView()
		{
			InitializeComponent();
		}
	}
}
