/*
 * WPF user control code-behind whose constructor just builds its XAML-defined visual tree.
 */
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer
{
	public partial class AskFieldView : UserControl
	{
		public AskFieldView()
		{
			InitializeComponent();
		}
	}
}
