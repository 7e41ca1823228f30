using ActiproSoftware.Windows.Controls.SyntaxEditor;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;
using EvmeDex.Platform.Views.Developer.FieldEditor;
using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// Interaction logic for InlineScriptEditor.xaml
	/// </summary>
	public partial class InlineScriptEditor : UserControl
	{
		/// <summary>
		/// The XAML declares no content, so InitializeComponent only loads an empty control.
		/// </summary>
		public InlineScriptEditor()
		{
			InitializeComponent();
		}
	}
}
