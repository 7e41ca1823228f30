namespace EvmeDex.Platform.Components
{
	/// <summary>
	/// Specifies how multiple checkboxes that evaluate to the same variable are rendered in a dialog element.
	/// </summary>
	public enum TrueFalseGroupType
	{
		/// <summary>
		/// Default checkbox group behavior.
		/// </summary>
		None,
		/// <summary>
		/// Similar to radio button group behavior, except all checkboxes in the group will be shown.
		/// </summary>
		SingleSelect,
		/// <summary>
		/// Similar to checkbox group behavior. More than one checkbox may be selected at a time.
		/// </summary>
		MultipleSelect
	}
}
