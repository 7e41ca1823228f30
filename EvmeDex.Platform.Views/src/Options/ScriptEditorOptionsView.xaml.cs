/*
 * Fills the font combo box with the fonts FontListHelper returns for the top-level window, sorted,
 * after one empty entry.
 */
using EvmeDex.Platform.Views.Common;
using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Options
{
	/// <summary>
	/// Interaction logic for ScriptEditorOptionsView.xaml
	/// </summary>
	public partial class ScriptEditorOptionsView : UserControl
	{
		public ScriptEditorOptionsView()
		{
			InitializeComponent();
			var fonts = FontListHelper.GetAllFonts(VisualTreeUtil.GetTopLevelWindowHandle(this));
			fonts.Sort();
			fonts.Insert(0, string.Empty);
			FontComboBox.ItemsSource = fonts;
		}
	}
}
