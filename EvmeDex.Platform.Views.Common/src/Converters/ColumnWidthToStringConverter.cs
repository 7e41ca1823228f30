namespace EvmeDex.Platform.Views.Common.Converters {
	using System;
	using System.Globalization;

	using LocalResources = EvmeDex.Platform.Views.Common.LocalResources;
	using HC = EvmeDex.Platform.Components;

	/// <summary>
	/// Converts ColumnWidth values to Strings, and vice versa.
	/// </summary>
	public class ColumnWidthToStringConverter : SelfMarkupExtensionConverterBase {
		/// <summary>
		/// Converts the specified value to the specified target type.
		/// </summary>
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			// An empty string counts as no value, so the target shows nothing instead of throwing.
			if (value == null || (value as String) == String.Empty)
				return null;
			if (!(value is HC.ColumnWidth))
				throw new ArgumentException("The value parameter must be of type ColumnWidth.");

			// Only Calculated and AtLeast have labels, and any other ColumnWidth member throws.
			switch ((HC.ColumnWidth)value) {
				case HC.ColumnWidth.Calculated:
					return LocalResources.ViewsResources.ColumnWidth_Calculated;
				case HC.ColumnWidth.AtLeast:
					return LocalResources.ViewsResources.ColumnWidth_AtLeast;
				default:
					throw new ArgumentException("The value parameter must be of type String.");
			}
		}

		/// <summary>
		/// Converts the specified value to the specified target type.
		/// </summary>
		public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			// Any value that is not a string throws on the cast.
			string s = (string)value;

			// Matching uses the localized label, so the result depends on the current resource
			// culture and must stay in step with Convert.
			if (s == LocalResources.ViewsResources.ColumnWidth_Calculated)
				return HC.ColumnWidth.Calculated;
			else if (s == LocalResources.ViewsResources.ColumnWidth_AtLeast)
				return HC.ColumnWidth.AtLeast;

			// Text that matches neither label throws rather than returning a default.
			throw new ArgumentException("The value parameter must be of type String.");
		}
	}
}
