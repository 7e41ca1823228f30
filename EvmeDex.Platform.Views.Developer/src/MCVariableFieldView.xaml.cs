/*
 * WPF user control whose layout is declared in its XAML markup.
 */
using System.Windows.Controls;
using EvmeDex.Platform.FormProc;

namespace EvmeDex.Platform.Views.Developer
{
	public partial class MCVariableFieldView : UserControl
	{
		public MCVariableFieldView()
		{
			// Loads the markup-declared child elements into this control.
			InitializeComponent();
		}
	}
}
