using System.Windows.Controls;

namespace EvmeDex.Platform.Composer
{
	/// <summary>
	/// The content of an answer intake template window: its interview component, which opens in
	/// the component studio, its component file and the template information.
	/// </summary>
	public partial class AnswerIntakeEditorView : UserControl, IFocusable
	{
		public AnswerIntakeEditorView()
		{
			InitializeComponent();
		}

		public void SetFocus()
		{
			InterviewComponentButton.Focus();
		}
	}
}
