/*
 * Two one-way WPF converters turn a count into Visibility: one shows its element only when the
 * count is zero, the other only when it is exactly one.
 */
using System;
using System.Globalization;
using System.Windows;
using EvmeDex.Platform.Views.Common.Converters;

namespace EvmeDex.Platform.Author.Converters
{
    public class CountNoneToVisibilityConverter : OneWaySelfMarkupExtensionConverterBase
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only Visibility targets are supported, so a binding to any other property type
            // throws.
            if (targetType != typeof(Visibility))
            {
                throw new ArgumentException(nameof(targetType));
            }

            // Convert.ToInt32 accepts any convertible value, and a null value becomes 0, so a null
            // count shows this element.
            return System.Convert.ToInt32(value) == 0 ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    public class CountOneToVisibilityConverter : OneWaySelfMarkupExtensionConverterBase
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType != typeof(Visibility))
            {
                throw new ArgumentException(nameof(targetType));
            }

            return System.Convert.ToInt32(value) == 1 ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
