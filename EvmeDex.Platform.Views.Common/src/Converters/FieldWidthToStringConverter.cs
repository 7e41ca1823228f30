namespace EvmeDex.Platform.Views.Common.Converters
{
    using System;
    using LocalResources = Platform.Views.Common.LocalResources;
    using HC = Platform.Components;

    /// <summary>
    /// Converts FieldWidth values to Strings, and vice versa.
    /// </summary>
    public class FieldWidthToStringConverter : SelfMarkupExtensionConverterBase
    {
        /// <summary>
        /// Converts the specified value to the specified target type.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // An empty string counts as no value, so the target shows nothing instead of throwing.
            if (value == null || (value as String) == String.Empty)
                return null;
            else if (!(value is HC.FieldWidth))
                throw new ArgumentException("The value parameter must be of type FieldWidth.");

            // Full is shown with the FieldWidth_Full label, and ConvertBack maps that
            // label back to Full.
            switch ((HC.FieldWidth)value)
            {
                case HC.FieldWidth.Default:
                    return LocalResources.ViewsResources.FieldWidth_Default;
                case HC.FieldWidth.Calculated:
                    return LocalResources.ViewsResources.FieldWidth_Calculated;
                case HC.FieldWidth.Full:
                    return LocalResources.ViewsResources.FieldWidth_Full;
                case HC.FieldWidth.Exact:
                    return LocalResources.ViewsResources.FieldWidth_Exact;
                default:
                    // A FieldWidth member outside these four throws, so a new member needs a label
                    // added here.
                    throw new ArgumentException("The value parameter must be of type String.");
            }
        }

        /// <summary>
        /// Converts the specified value to the specified target type.
        /// </summary>
        public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // ConvertBack must match the same four labels as Convert. An unmatched or non-string
            // value throws.
            string s = (string)value;

            if (s == LocalResources.ViewsResources.FieldWidth_Default)
                return HC.FieldWidth.Default;
            else if (s == LocalResources.ViewsResources.FieldWidth_Calculated)
                return HC.FieldWidth.Calculated;
            else if (s == LocalResources.ViewsResources.FieldWidth_Full)
                return HC.FieldWidth.Full;
            else if (s == LocalResources.ViewsResources.FieldWidth_Exact)
                return HC.FieldWidth.Exact;

            // Text that matches none of the four labels throws rather than returning a default.
            throw new ArgumentException("The value parameter must be of type String.");
        }
    }
}
