namespace EvmeDex.Platform.Views.Common.Converters
{
    using System;

    /// <summary>
    /// The resource key is the enum type name, an underscore and the member name, for example
    /// "FieldWidth_Exact".
    /// </summary>
    public class EnumToStringConverterBase : OneWaySelfMarkupExtensionConverterBase
    {
        private readonly ResourceAccessor _resourceAccessor;

        public EnumToStringConverterBase(string resource)
        {
            // Blank or whitespace names are rejected with ArgumentNullException, even when the
            // name is not null.
            if (String.IsNullOrWhiteSpace(resource))
                throw new ArgumentNullException("resource");

            _resourceAccessor = new ResourceAccessor(resource);
        }

        /// <remarks>We want to allow anyone who overrides this to be able to just pass in
        /// the resource accessor itself since they don't always have the resource names
        /// in the project names.
        /// </remarks>
        protected EnumToStringConverterBase(ResourceAccessor resource)
        {
            if (resource == null)
                throw new ArgumentNullException("resource");

            _resourceAccessor = resource;
        }

        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is string && string.IsNullOrEmpty(value as string))
                return string.Empty;

            // Null maps to the "MultiplePropertyValues" key, which is used when selected items
            // disagree.
            string resourceKey = value == null ? "MultiplePropertyValues" : value.GetType().Name + "_" + value.ToString();

            try
            {
                return _resourceAccessor.GetLocalizedString(resourceKey);
            }
            catch
            {
                // Any lookup failure shows the key itself, so a missing translation appears as
                // visible text instead of an exception.
                return resourceKey;
            }
        }
    }
}
