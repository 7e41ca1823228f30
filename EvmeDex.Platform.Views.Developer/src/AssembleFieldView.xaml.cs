using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// The editor of an ASSEMBLE field: the template to assemble, its options, and Insert.
	/// </summary>
	public partial class AssembleFieldView : UserControl
	{
		public AssembleFieldView()
		{
			InitializeComponent();
		}
	}
}
