/*
 * View for the copy-template dialog; once loaded, it moves keyboard focus to the first focusable
 * control.
 */
using EvmeDex.Platform.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvmeDex.Platform.Views.Developer
{
	public partial class CopyTemplateView : UserControl
	{
		public CopyTemplateView()
		{
			InitializeComponent();
			Loaded += (o, e) =>
			{
				// Moves focus to the first focusable control
				MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
			};
		}
	}
}
