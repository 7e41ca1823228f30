/*
 * Builds a WPF user control whose content is loaded from its XAML markup.
 */
using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer
{
	public partial class InsertFieldView : UserControl
	{
		public InsertFieldView()
		{
			this.InitializeComponent();
		}
	}
}
