/*
 * Code-behind for a WPF user control whose constructor only loads the layout declared in its XAML.
 */
using System.Windows.Controls;
using EvmeDex.Platform.Views.Common;

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// Interaction logic for NewTemplateView.xaml
	/// </summary>
	public partial class NewTemplateView : UserControl
	{
		#region Construction

		public NewTemplateView()
		{
			// Builds the control's elements from the XAML; named elements stay null until this
			// call runs.
			this.InitializeComponent();
		}
		#endregion
	}
}
