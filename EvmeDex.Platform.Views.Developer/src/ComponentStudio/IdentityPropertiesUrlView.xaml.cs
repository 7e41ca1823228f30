/*
 * Code-behind that loads its XAML content and answers focus requests for the LinkTarget property
 * by focusing the URL entry box.
 */
namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	using System.Windows.Controls;

	using EvmeDex.Platform.Views.Developer.Common;
	using EvmeDex.Platform.Views.Developer.Common.EventArgs;

	public partial class IdentityPropertiesUrlView : UserControl, ISetFocusable
	{
		public IdentityPropertiesUrlView()
		{
			InitializeComponent();
		}

		public bool RequestSetFocus(RequestSetFocusArgs args)
		{
			if (args.FocusProperty.PropertyName == "LinkTarget")
			{
				if (!this.UrlEntry.Focusable)
				{
					this.UrlEntry.Focusable = true;
				}

				// Returns true only when focus actually moved; any other property name, or an
				// entry that already has focus, gives false.
				if (!this.UrlEntry.IsFocused)
				{
					FocusUtilities.SetKeyboardFocus(this.UrlEntry);
					return true;
				}
			}

			return false;
		}
	}
}
