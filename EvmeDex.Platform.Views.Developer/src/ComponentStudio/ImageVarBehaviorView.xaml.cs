using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	/// <summary>
	/// The Behavior tab of an image variable.
	/// </summary>
	public partial class ImageVarBehaviorView : UserControl
	{
		public ImageVarBehaviorView()
		{
			InitializeComponent();
		}
	}
}
