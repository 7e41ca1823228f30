namespace EvmeDex.Platform.Components
{
	/// <summary>
	/// This enumeration is used to represent all supported EvmeDex item types.
	/// </summary>
	public enum DialogItemType
	{
		/// <summary>
		/// Text variable type
		/// </summary>
		TextVariable = 0,
		/// <summary>
		/// Number variable type
		/// </summary>
		NumberVariable = 1,
		/// <summary>
		/// Date variable type
		/// </summary>
		DateVariable = 2,
		/// <summary>
		/// True/False variable type
		/// </summary>
		TrueFalseVariable = 3,
		/// <summary>
		/// Multiple Choice variable type
		/// </summary>
		MultipleChoiceVariable = 4,
		/// <summary>
		/// Single Select variable type
		/// </summary>
		SingleSelectVariable = 5,
		/// <summary>
		/// Multi Select variable type
		/// </summary>
		MultiSelectVariable = 6,
		/// <summary>
		/// Computed variable type
		/// </summary>
		ComputedVariable = 7,
		/// <summary>
		/// Record variable type
		/// </summary>
		RecordVariable = 8,
		/// <summary>
		/// Table variable type
		/// </summary>
		TableVariable = 9,
		/// <summary>
		/// Image variable type
		/// </summary>
		ImageVariable = 10,

		/// <summary>
		/// Dialog (question set) type
		/// </summary>
		Dialog = 11,
		/// <summary>
		/// Text dialog element type
		/// </summary>
		TextDialogElement = 12,
		/// <summary>
		/// Horizontal divider dialog element type
		/// </summary>
		HorizontalDividerDialogElement = 13,
		/// <summary>
		/// Vertical spacing dialog element type
		/// </summary>
		VerticalSpacingDialogElement = 14,
		/// <summary>
		/// Script link dialog element type
		/// </summary>
		ScriptLinkDialogElement = 15,
		/// <summary>
		/// Application link dialog element type
		/// </summary>
		ApplicationLinkDialogElement = 16,
		/// <summary>
		/// Web link dialog element type
		/// </summary>
		WebLinkDialogElement = 17,
		/// <summary>
		/// Image dialog element type
		/// </summary>
		ImageDialogElement = 18,
		/// <summary>
		/// Interview Event dialog element.
		/// </summary>
		InterviewEventDialogElement = 19
	}
}
