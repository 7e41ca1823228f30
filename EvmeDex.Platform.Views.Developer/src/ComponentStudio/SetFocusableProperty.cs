/*
 * String constants naming properties; most are literals, while those built with nameof follow the
 * named component member.
 */
using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	/// <summary>
	/// Names of the properties that focus requests (RequestSetFocusArgs.FocusProperty.PropertyName)
	/// carry to the property panes of Component Studio.
	/// </summary>
	public static class SetFocusableProperty
	{
		public const string PropertyName_Text = "Text";
		public const string PropertyName_ResourceText = "ResourceText";
		public const string PropertyName_MCOptionPromptText = "MCOptionPromptText";
		/// <summary>
		/// Because of nameof, renaming Options on MultipleChoiceVariable also changes this string's
		/// value, unlike the literal constants above.
		/// </summary>
		public const string PropertyName_Options = nameof(MultipleChoiceVariable.Options);
		public const string PropertyName_DefaultMergeListName = "DefaultMergeListName";
		/// <summary>
		/// These three share that rule: each value is the name of a TextVariable member.
		/// </summary>
		public const string PropertyName_AnswerSuggestionSourceName = nameof(TextVariable.AnswerSuggestionSourceName);
		public const string PropertyName_AnswerSuggestionSourceColumn = nameof(TextVariable.AnswerSuggestionSourceColumn);
		public const string PropertyName_AnswerSuggestionStyle = nameof(TextVariable.AnswerSuggestionStyle);
	}
}
