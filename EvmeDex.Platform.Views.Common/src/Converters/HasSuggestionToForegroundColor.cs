namespace EvmeDex.Platform.Views.Common.Converters {
	using System;
	using System.Globalization;

	using MSWindows = System.Windows;
	using MSMedia = System.Windows.Media;

	/// <summary>
	/// Converts HasSuggestion value to a foreground MSMedia.Brush.
	/// </summary>
	public class HasSuggestionToForegroundColor : OneWaySelfMarkupExtensionConverterBase {
		/// <summary>
		/// Converts a given value to the specified target type.
		/// </summary>
		/// <param name="value">The value contains bool value representing if given component has suggestion in edit window.</param>
		/// <param name="targetType">Must be System.Windows.Media.Brush</param>
		/// <param name="parameter">Parameter of converter, not used at the moment.</param>
		/// <param name="culture">Culture of converter.</param>
		/// <returns></returns>
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			// Only a Brush target is accepted. A more derived type such as SolidColorBrush is
			// rejected.
			if (targetType != typeof(MSMedia.Brush))
				throw new ArgumentException("targetType");

			// A null value is allowed and is shown in blue.
			if (value != null && value.GetType() != typeof(bool))
				throw new ArgumentException("value");

			// True gives black and false or null gives blue, so the colours are the reverse of
			// what the name suggests.
			return (value != null && ((bool)value)) ? MSMedia.Brushes.Black : MSMedia.Brushes.Blue;
		}
	}
}
