using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	/// <summary>
	/// The files that refer to the component (the Info tab).
	/// </summary>
	public partial class ReferencedByView : UserControl
	{
		public ReferencedByView()
		{
			InitializeComponent();
		}
	}
}
