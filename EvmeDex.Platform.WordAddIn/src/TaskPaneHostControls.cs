using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace EvmeDex.Platform.WordAddIn
{
	/// <summary>
	/// A task pane's WinForms control (what Word's custom task panes hold) showing one WPF view, which fills it.
	/// </summary>
	public class TaskPaneHostControl : UserControl
	{
		readonly ElementHost _host = new ElementHost { Dock = DockStyle.Fill };

		public TaskPaneHostControl()
		{
			Controls.Add(_host);
		}

		protected UIElement Hosted
		{
			get => _host.Child;
			set => _host.Child = value;
		}
	}

	/// <summary>The Field Editor pane: the splash view while the template loads, then the fields view.</summary>
	public class FieldsHostControl : TaskPaneHostControl
	{
		public UIElement View
		{
			get => Hosted;
			set => Hosted = value;
		}

		public UIElement FieldsView => Hosted;
	}

	/// <summary>The Outliner pane.</summary>
	public class OutlineHostControl : TaskPaneHostControl
	{
		public UIElement OutlineView
		{
			get => Hosted;
			set => Hosted = value;
		}
	}

	/// <summary>The Tutorials pane (its view is set through OutlineView, as the template view does).</summary>
	public class TutorialsHostControl : TaskPaneHostControl
	{
		public UIElement OutlineView
		{
			get => Hosted;
			set => Hosted = value;
		}
	}
}
