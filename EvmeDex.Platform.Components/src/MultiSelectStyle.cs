namespace EvmeDex.Platform.Components
{
	/// <summary>
	/// MultiSelectStyle values are used to configure how a multi-select variable can be displayed.
	/// </summary>
	public enum MultiSelectStyle
	{
		/// <summary>
		/// Checkboxes. Always applies to both I1 and I2.
		/// </summary>
		Checkboxes = 0,
		/// <summary>
		/// Checkbox grid. Always applies to both I1 and I2.
		/// </summary>
		CheckboxGrid,
		/// <summary>
		/// Multiple-selection list box. If this is set, only the <see cref="Checkboxes"/> etc.
		/// values will be allowed for I2, so this should be considered a I1-only setting.
		/// </summary>
		MultipleSelList
	}
}
