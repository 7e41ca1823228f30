namespace EvmeDex.Platform.Views.Common.Converters {
	using System;
	using System.Globalization;

	/// <summary>
	/// Converts a boolean value to 1 when true; 0 when false.
	/// </summary>
	public class BooleanToIndexConverter : SelfMarkupExtensionConverterBase {
		/// <summary>
		/// Converts a given value to the specified target type.
		/// </summary>
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			// A null value maps to 0, so an unset source selects the first index, and a non-bool
			// value throws on the cast.
			return (value != null && (bool)value) ? 1 : 0;
		}

		/// <summary>
		/// Converts a given value back to data to be used as a new value for a bound property.
		/// </summary>
		public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			// Only exactly 1 maps back to true. 0, any other index and null all give false, and a
			// non-int value throws on the cast.
			return (((value != null) && ((int)value == 1)) ? true : false);
		}
	}
}
