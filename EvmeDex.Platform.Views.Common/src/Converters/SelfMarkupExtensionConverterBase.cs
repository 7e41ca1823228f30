namespace EvmeDex.Platform.Views.Common.Converters {
	using System;
	using System.Globalization;
	using System.Windows.Data;
	using System.Windows.Markup;

	/// <summary>
	/// A value converter that is its own markup extension, so XAML can use it inline
	/// (<c>{conv:SomeConverter}</c>) without declaring it as a resource first.
	/// </summary>
	public abstract class SelfMarkupExtensionConverterBase : MarkupExtension, IValueConverter {
		public override object ProvideValue(IServiceProvider serviceProvider) {
			return this;
		}

		public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

		public abstract object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
	}

	/// <summary>
	/// A self markup extension converter that converts one way only: converting back is not supported.
	/// </summary>
	public abstract class OneWaySelfMarkupExtensionConverterBase : SelfMarkupExtensionConverterBase {
		public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			throw new NotSupportedException();
		}
	}
}
