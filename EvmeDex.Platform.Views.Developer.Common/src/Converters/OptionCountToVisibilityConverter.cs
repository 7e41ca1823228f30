/*
 * One-way converter that shows an element only when its option count is above one.
 */
using System;
using System.Windows;

using EvmeDex.Platform.Views.Common.Converters;

namespace EvmeDex.Platform.Views.Developer.Common.Converters
{
    public class OptionCountToVisibilityConverter : OneWaySelfMarkupExtensionConverterBase
    {
        public override object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            if (targetType != typeof(Visibility))
            {
                throw new ArgumentException(nameof(targetType));
            }

            // 0 or 1 collapses and 2 or more is visible. A null value converts to 0, so it also
            // collapses.
            return System.Convert.ToInt32(value) > 1 ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
