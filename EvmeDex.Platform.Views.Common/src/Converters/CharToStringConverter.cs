namespace EvmeDex.Platform.Views.Common.Converters {
	using System;
	using System.Globalization;

	/// <summary>
	/// Converts char values to String, and vice versa.
	/// </summary>
	public class CharToStringConverter : SelfMarkupExtensionConverterBase {
		/// <summary>
		/// Converts the specified value to the specified string.
		/// </summary>
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			// A non-char value is rejected, but a null value is allowed through and shown as
			// empty.
			if (value != null && !(value is char))
				throw new ArgumentException("value");

			// The null character is shown as an empty string rather than as an invisible control
			// character.
			if (value == null || ((char)value) == (char)0)
				return String.Empty;

			// The char itself is returned, and binding turns it into text for the target.
			return value;
		}

		/// <summary>
		/// Converts the specified value to type char.
		/// </summary>
		public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			// The text is passed back unchanged, and binding must coerce it to char when the
			// source is updated.
			return value;
		}
	}
}
