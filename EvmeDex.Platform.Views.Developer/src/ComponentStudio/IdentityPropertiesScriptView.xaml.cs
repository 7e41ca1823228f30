/*
 * Code-behind that loads its XAML content and answers focus requests for the LinkTarget property
 * by making the LinkTarget element focusable and giving it keyboard focus.
 */
namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	using System.Windows.Controls;

	using EvmeDex.Platform.Views.Developer.Common;
	using EvmeDex.Platform.Views.Developer.Common.EventArgs;

	public partial class IdentityPropertiesScriptView : UserControl, ISetFocusable
	{
		public IdentityPropertiesScriptView()
		{
			this.InitializeComponent();
		}

		public bool RequestSetFocus(RequestSetFocusArgs args)
		{
			if (args.FocusProperty.PropertyName == "LinkTarget")
			{
				if (!this.LinkTarget.Focusable)
				{
					this.LinkTarget.Focusable = true;
				}

				// If LinkTarget already has focus, nothing is done and the method returns false.
				if (!this.LinkTarget.IsFocused)
				{
					FocusUtilities.SetKeyboardFocus(this.LinkTarget);
					return true;
				}
			}

			return false;
		}
	}
}
