using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// Interaction logic for MultipleChoiceOptionsView.xaml
	/// </summary>
	public partial class MultipleChoiceOptionsView : UserControl, ISetFocusable
	{
		public MultipleChoiceOptionsView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Moves the focus to the options grid, on the option row given by FieldNumber when there is one.
		/// </summary>
		public bool RequestSetFocus(RequestSetFocusArgs args)
		{
			if (args?.FocusProperty == null)
				return false;
			int row = args.FocusProperty.FieldNumber;
			if (row >= 0 && row < OptionsGrid.Items.Count)
				OptionsGrid.SelectedIndex = row;
			return OptionsGrid.Focus();
		}
	}
}
