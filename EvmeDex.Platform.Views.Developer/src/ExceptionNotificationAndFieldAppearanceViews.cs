/*
 * Defines two WPF user controls with no logic of their own; each constructor only loads its
 * XAML-defined content through InitializeComponent.
 */
namespace EvmeDex.Platform.Views.Developer
{
	using System.Windows.Controls;


	public partial class ExceptionNotificationView : UserControl
	{
		public ExceptionNotificationView()
		{
			InitializeComponent();
		}
	}



	public partial class FieldAppearanceView : UserControl
	{
		public FieldAppearanceView()
		{
			InitializeComponent();
		}
	}
}
