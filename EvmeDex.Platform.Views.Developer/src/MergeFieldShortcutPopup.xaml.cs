/*
 * A field editor popup that, when the base class asks it to set focus, hands keyboard focus to its
 * FastFieldView.
 */
using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// Interaction logic for MergeFieldShortcutPopup.xaml
	/// </summary>
	public partial class MergeFieldShortcutPopup : FieldEditorPopup
	{
		public MergeFieldShortcutPopup()
		{
			InitializeComponent();
		}

		protected override void SetFocusOnView()
		{
			FastFieldView.SetFocus();
		}
	}
}
