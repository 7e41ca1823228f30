using Microsoft.Xaml.Behaviors;
using System;
using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer.Actions
{
	/// <summary>
	/// Action used to restore focus to a UI element. Usually used when the Window Activated event is fired.
	/// </summary>
	public sealed class UpdateFocusAction : TriggerAction<UserControl>
	{
		/// <summary>
		/// Hands the associated user control to FocusUtilities so keyboard focus returns to it.
		/// </summary>
		protected override void Invoke(object parameter)
		{
			var UIElement = AssociatedObject;
			if (UIElement != null)
			{
				FocusUtilities.SetKeyboardFocus(UIElement);
			}
		}
	}
}
