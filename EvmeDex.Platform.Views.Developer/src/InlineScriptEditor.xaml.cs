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
		/// The XAML holds the expression text box, bound to the composite expression editor's Expression.
		/// </summary>
		public InlineScriptEditor()
		{
			InitializeComponent();
		}
	}
}
