/*
 * Shows an element only when a bound count is greater than one.
 */
namespace EvmeDex.Platform.Views.Common.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;

    public class CountManyToVisibilityConverter : OneWaySelfMarkupExtensionConverterBase
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType != typeof(Visibility))
                throw new ArgumentException("targetType");

            // For example, a count of 1 gives Collapsed and a count of 2 gives Visible. A null
            // value converts to 0, so it also collapses.
            return System.Convert.ToInt32(value) > 1 ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
