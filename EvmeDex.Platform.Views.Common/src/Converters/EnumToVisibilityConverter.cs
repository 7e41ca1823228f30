namespace EvmeDex.Platform.Views.Common.Converters
{
    using System;
    using System.Windows;

    using EvmeDex.Platform.Components.DialogElements;

    /// <summary>
    /// Visible when the value equals the parameter. A LinkDisplayStyle parameter is instead tested
    /// as a flag contained in the value.
    /// </summary>
    public class EnumToVisibilityConverter : OneWaySelfMarkupExtensionConverterBase
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // This allows us to use the EnumToVisibilityConverter to correct compare and show/hide hyperlinks
            // using the bitwise compare for the LinkDisplayStyle parameter
            if (parameter != null && parameter.GetType() == typeof(LinkDisplayStyle) && value != null)
            {
                // Get the available styles of this link
                LinkDisplayStyle inputDisplayStyle = (LinkDisplayStyle)value;
                // Get the style we compare if ours is in the available styles of the link
                LinkDisplayStyle comparedStyle = (LinkDisplayStyle)parameter;

                // If the bitwise compare of the availiable styles of our link and the inputted style are the same we show the link
                return (inputDisplayStyle & comparedStyle) == comparedStyle ? Visibility.Visible : Visibility.Collapsed;
            }

            // The parameter must be the enum value itself and not its name as text, or Equals is
            // never true.
            return value != null && value.Equals(parameter) ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
