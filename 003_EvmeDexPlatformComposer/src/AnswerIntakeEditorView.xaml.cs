using System.Windows.Controls;

namespace EvmeDex.Platform.Composer
{
	/// <summary>
	/// The editor area of an answer-intake template window: its interview computation and component
	/// file (DataContext: the window's AnswerIntakeViewModel).
	/// </summary>
	public partial class AnswerIntakeEditorView : UserControl
	{
		public AnswerIntakeEditorView()
		{
			InitializeComponent();
		}
	}
}
