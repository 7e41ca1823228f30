/*
 * Code-behind for a display-properties control whose constructor only loads its XAML-defined
 * content.
 */
namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	using System.Windows.Controls;

	using EvmeDex.Platform.Views.Developer.Common;

	public partial class MultipleChoiceVariableDisplayPropertiesView : UserControl
	{
		public MultipleChoiceVariableDisplayPropertiesView()
		{
			this.InitializeComponent();
		}
	}
}
