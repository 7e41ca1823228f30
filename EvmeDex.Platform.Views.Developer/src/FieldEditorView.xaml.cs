using System.Windows;
using System.Windows.Input;
using EvmeDex.Platform.Views.Developer.Common;

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// Closes the generic branch view over the top field type so XAML can use it as a root element.
	/// </summary>
	public abstract class FieldEditorUserControl : FieldEditorBranchView<TopFieldType>
	{
	}

	/// <summary>
	/// Interaction logic for FieldEditorView.xaml: the field editor pane (field type, the field's
	/// properties and the update/delete actions).
	/// </summary>
	public partial class FieldEditorView : FieldEditorUserControl
	{
		public FieldEditorView()
		{
			InitializeComponent();
			// Must follow InitializeComponent, because FieldContent is only created by it.
			Initialize(FieldContent);
		}

		/// <summary>
		/// The editor of each field type FieldEditorViewModel.Create registers a child for; a type
		/// with no view here shows no editor.
		/// </summary>
		protected override FrameworkElement CreateViewFromOptionType(TopFieldType option)
		{
			switch (option)
			{
				case TopFieldType.Merge: return new MergeFieldView();
				case TopFieldType.ConditionalRegion: return new IfFieldView();
				case TopFieldType.ModifyConditionalRegion: return new ConditionalRegionSplitterView();
				case TopFieldType.Repeat: return new RepeatFieldView();
				case TopFieldType.Assemble: return new AssembleFieldView();
				case TopFieldType.EndRepeat: return new EndRepeatFieldView();
				case TopFieldType.OtherInstruction: return new InstructionFieldView();
				case TopFieldType.Ask: return new AskFieldView();
				case TopFieldType.Language: return new LanguageFieldView();
				case TopFieldType.FormattingMarker: return new FormatMarkerFieldView();
				case TopFieldType.BeginListMarker: return new BeginListMarkerFieldView();
				case TopFieldType.ListSeparatorMarker: return new ListSeparatorMarkerFieldView();
				case TopFieldType.EndMarker: return new EndMarkerFieldView();
				case TopFieldType.Punctuation: return new PunctuationMarkerFieldView();
				default: return null;
			}
		}

		/// <summary>
		/// Gives the keyboard focus back to the editor, on its field type chooser.
		/// </summary>
		public void ResetFocus()
		{
			TopFieldTypeComboBox.Focus();
			Keyboard.Focus(TopFieldTypeComboBox);
		}
	}
}
