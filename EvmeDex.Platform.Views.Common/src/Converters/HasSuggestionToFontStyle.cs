namespace EvmeDex.Platform.Views.Common.Converters {
	using System;
	using System.Globalization;

	using MSWindows = System.Windows;
	using MSMedia = System.Windows.Media;

	/// <summary>
	/// Converts HasSuggestion value to a MSWindows.FontStyle.
	/// </summary>
	public class HasSuggestionToFontStyle : OneWaySelfMarkupExtensionConverterBase {
		/// <summary>
		/// Converts a given value to the specified target type.
		/// </summary>
		/// <param name="value">The value contains bool value representing if given component has suggestion in edit window.</param>
		/// <param name="targetType">Must be System.Windows.FontStyle</param>
		/// <param name="parameter">Parameter of converter, not used at the moment.</param>
		/// <param name="culture">Culture of converter.</param>
		/// <returns></returns>
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			// Only a FontStyle target is accepted.
			if (targetType != typeof(MSWindows.FontStyle))
				throw new ArgumentException("targetType");

			// A null value is allowed and is shown in the normal style.
			if (value != null && value.GetType() != typeof(bool))
				throw new ArgumentException("value");

			// Italic marks a component that has a suggestion. Null and false both give the normal
			// style.
			return (value != null && ((bool)value)) ? MSWindows.FontStyles.Italic : MSWindows.FontStyles.Normal;
		}
	}
}
