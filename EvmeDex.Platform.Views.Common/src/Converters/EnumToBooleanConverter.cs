namespace EvmeDex.Platform.Views.Common.Converters {
	using System;
	using System.Globalization;
	using System.Windows.Data;

	/// <summary>
	/// Converts an enum value to a Boolean value, for use with 
	/// RadioButtons.
	/// </summary>
	public class EnumToBooleanConverter : SelfMarkupExtensionConverterBase {
		/// <summary>
		/// Converts a given value to the specified target type.
		/// </summary>
		/// <param name="value">The value produced by the binding source.</param>
		/// <param name="targetType">The type of the binding target property.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns></returns>
		public override object Convert(object value, Type targetType,
								 object parameter, CultureInfo culture) {
			// Null check so controls can unset the value by passing
			// a null parameter to the converter
			return value != null && value.Equals(parameter);
		}

		/// <summary>
		/// Converts a given value back to data to be used as a new value for a bound property.
		/// </summary>
		/// <param name="value">The value that is produced by the target.</param>
		/// <param name="targetType">The type to convert back to.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns></returns>
		public override object ConvertBack(object value, Type targetType,
								 object parameter, CultureInfo culture) {
			// With no parameter the source is left unchanged, so the check does not fail on a
			// missing ConverterParameter.
			if (parameter == null) {
				return Binding.DoNothing;
			}

			// Only a checked button writes back. Unchecking does nothing, so the button that is
			// checked next sets the value.
			if (value == null || ((bool)value) == false)
				return Binding.DoNothing;
			else
				return Enum.Parse(targetType, parameter.ToString(), true);
		}
	}
}
