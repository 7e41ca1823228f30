namespace EvmeDex.Platform.Views.Common.Converters
{
    using System;
    using System.Windows;

    /// <summary>
    /// Determines whether a control is visible.
    /// The control is visible when the value equals the integer
    /// given as the parameter.
    /// </summary>
    public class IntToVisibilityConverter : OneWaySelfMarkupExtensionConverterBase
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null throws rather than collapsing, so the bound source must always be set.
            if (value == null)
            {
                throw new ArgumentNullException();
            }
            else if ((value is int) && (parameter is string))
            {
                int i = (int)value;
                // The parameter must be an integer written as text, as it is in markup. Text that
                // does not parse throws a FormatException.
                int j = Int32.Parse((string)parameter);

                return (i == j) ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                // A boxed type other than int, such as long, or a non-string parameter also
                // throws.
                throw new ArgumentException("Invalid type to convert from.", "value");
            }
        }
    }
}
