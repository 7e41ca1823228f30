/*
 * Code-behind that answers focus requests for three answer-suggestion properties by focusing the
 * source selector, the display column or the style control; any other property name returns false.
 */
namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	using System.Windows.Controls;
	using Common;
	using Common.EventArgs;
	public partial class TextVariableDisplayPropertiesView : UserControl, ISetFocusable
	{
		public TextVariableDisplayPropertiesView()
		{
			this.InitializeComponent();
		}

		public bool RequestSetFocus(RequestSetFocusArgs args)
		{
			if (args.FocusProperty.PropertyName == SetFocusableProperty.PropertyName_AnswerSuggestionSourceName)
			{
				// The selector is focused through its own SetFocus method rather than through
				// FocusUtilities.
				this.OptionSourceSelector.SetFocus();
				return true;
			}
			else if (args.FocusProperty.PropertyName == SetFocusableProperty.PropertyName_AnswerSuggestionSourceColumn)
			{
				FocusUtilities.SetKeyboardFocus(this.TextVariableDisplayColumn);
				return true;
			}
			else if (args.FocusProperty.PropertyName == SetFocusableProperty.PropertyName_AnswerSuggestionStyle)
			{
				FocusUtilities.SetKeyboardFocus(this.TextVariableStyle);
				return true;
			}

			return false;
		}
	}
}
