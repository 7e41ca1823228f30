namespace EvmeDex.Platform.Views.Common.Converters
{
    using System;
    using System.Windows;

    /// <summary>
    /// Determines whether a control is visible.
    /// The value passed is the one that determines if the control is visible, so
    /// its opposite is controlling.
    /// </summary>
    public class IsNotEmptyToVisibilityConverter : OneWaySelfMarkupExtensionConverterBase
    {
        /// <summary>
        /// Visible when the text is null, empty or not a string, and collapsed when it has content.
        /// This suits empty-state hints.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var stringValue = value as string;
            return stringValue != null && stringValue != string.Empty ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
