/*
 * Code-behind for an options tab that sends focus requests to its child controls and refreshes a
 * copy command's enabled state when the chosen variable changes. Only requests tagged for the
 * options tab and made while the DataContext is a multiple-choice view model are handled; all
 * others return false.
 */
namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	using System.Windows.Controls;
	using Common;
	using Common.EventArgs;

	public partial class OptionsTabView : UserControl, ISetFocusable
	{
		public OptionsTabView()
		{
			InitializeComponent();
		}

		private void CopyOptionsBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// A button does not ask its command again when its CommandParameter (the variable chosen) changes.
			(MergeTextView.DataContext as IMultipleChoiceOptionsVM)?.CopyOptionsCommand.RaiseCanExecuteChanged();
		}

		public bool RequestSetFocus(RequestSetFocusArgs args)
		{
			if (args.FocusProperty.ContainerTag == ExpanderTag.OptionsTab)
			{
				if (!(this.DataContext is MultipleChoiceComponentViewModel mcVM))
				{
					return false;
				}

				switch (args.FocusProperty.PropertyName)
				{
					case SetFocusableProperty.PropertyName_Text: // fall thru
					case SetFocusableProperty.PropertyName_ResourceText:
						// Selecting the option first makes OptionsResource be focused for that
						// option. An index that is negative or past the end falls through and
						// returns false.
						if (args.FocusProperty.PropertyIndex >= 0 && mcVM.OptionsVM.Options.Count > args.FocusProperty.PropertyIndex)
						{
							mcVM.OptionsVM.SelectedIndex = args.FocusProperty.PropertyIndex;
							FocusUtilities.SetFocusFromBinding(this.OptionsResource, args.FocusProperty);
							return true;
						}
						break;
					case SetFocusableProperty.PropertyName_MCOptionPromptText: // fall thru
					case SetFocusableProperty.PropertyName_Options:
						// Option prompt and option list requests go to the MCOptions control, and
						// its answer is returned.
						return this.MCOptions.RequestSetFocus(args);
					case SetFocusableProperty.PropertyName_DefaultMergeListName:
						FocusUtilities.SetFocusFromBinding(this.MergeTextView, args.FocusProperty);
						return true;
				}
			}

			return false;
		}
	}
}
