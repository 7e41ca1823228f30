namespace EvmeDex.Platform.Components
{
	/// <summary>
	/// MultipleChoiceStyle values are used to configure how a multiple choice variable can be displayed.
	/// </summary>
	public enum MultipleChoiceStyle
	{
		/// <summary>
		/// Radio buttons.  Always applies to both I1 and I2.
		/// </summary>
		RadioButtons = 0,
		/// <summary>
		/// Radio button grid.  Always applies to both I1 and I2.
		/// </summary>
		RadioButtonGrid,
		/// <summary>
		/// Single-selection list box.  If this is set, only the RadioButtons etc.
		/// values are allowed for I2, so this should be considered an I1-only setting.
		/// </summary>
		SingleSelList,
		/// <summary>
		/// Combobox.  If this is set, only the RadioButtons etc.
		/// values are allowed for I1, so this should be considered an I2-only setting.
		/// </summary>
		Combobox,
		/// <summary>
		/// Checkboxes.  Always applies to both I1 and I2.
		/// </summary>
		Checkboxes,
		/// <summary>
		/// Checkbox grid.  Always applies to both I1 and I2.
		/// </summary>
		CheckboxGrid,
		/// <summary>
		/// Multiple-selection list box.  If this is set, only the RadioButtons etc.
		/// values will be allowed for I2, so this should be considered a I1-only setting.
		/// </summary>
		MultipleSelList
	}
}
