using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using System.Windows;
using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	public partial class IdentityPropertiesNameView : UserControl, ISetFocusable
	{
		public IdentityPropertiesNameView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Assigns keyboard focus to some element in the view based on the incoming RequestSetFocusArgs
		/// </summary>
		/// <param name="args">Specifies the element to set focus to and whether to select the text if applicable.</param>
		/// <returns>True if the specified element was focused, otherwise false.</returns>
		public bool RequestSetFocus(RequestSetFocusArgs args)
		{
			// Only set focus if it's the Name property being requested.
			if (args?.FocusProperty?.PropertyName == "Name")
			{
				// ComponentName is an AutoSelectTextBox, so giving it keyboard focus also brings
				// its text into the auto-select behaviour of that control.
				FocusUtilities.SetKeyboardFocus(ComponentName);
				return true;
			}
			// A false result tells the caller this view did not take focus, including when args or
			// its FocusProperty is null.
			return false;
		}
	}
}
