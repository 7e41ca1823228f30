using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio {
	/// <summary>
	/// View for editing Text dialog elements
	/// </summary>
	public partial class DialogElementTextView : ISetFocusable {
		/// <summary>
		/// Constructor
		/// </summary>
		public DialogElementTextView() {
			this.InitializeComponent();
		}

		/// <summary>Request that a TextEditView set the focus to a specific property.</summary>
		/// <param name="args">Request arguments</param>
		public bool RequestSetFocus(RequestSetFocusArgs args) {
			// Only the "Prompt" property is handled; any other property name returns false, so the
			// caller can offer the request elsewhere.
			if (args.FocusProperty.PropertyName == "Prompt") {
				// The editor may start out not focusable, so it is made focusable before focus is
				// moved to it.
				if (!TextEntry.Focusable) {
					TextEntry.Focusable = true;
				}

				TextEntry.SetFocus(args.FocusProperty);
				return true;
			}
			return false;
		}
	}
}
