using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// The editor of a REPEAT field: the repeated dialog, the repeat kind and format, and Insert.
	/// </summary>
	public partial class RepeatFieldView : UserControl
	{
		public RepeatFieldView()
		{
			InitializeComponent();
		}
	}
}
