/*
 * Converts a SupportedLanguageInfo to the text in its _name field for string targets, throwing for
 * any other value or target type.
 */
using System;
using EvmeDex.Platform.Views.Common.Converters;
using System.Globalization;

namespace EvmeDex.Platform.Views.Developer.Common.Converters
{
	public class SupportedLanguageInfoConverter : OneWaySelfMarkupExtensionConverterBase
	{
		private const string SourceType = "SupportedLanguageInfo";
		private const string TargetType = "String";

		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			SupportedLanguageInfo sourceObject = value as SupportedLanguageInfo;

			// A null value fails this is-test too, so sourceObject is non-null by the time _name
			// is read.
			if (!(value is SupportedLanguageInfo))
			{
				throw new ArgumentException(String.Format("The argument must be of type {0}", SourceType), "value");
			}

			if (targetType != typeof(String))
			{
				throw new ArgumentException(String.Format("The argument must be of type {0}", TargetType), "targetType");
			}

			return sourceObject._name;
		}
	}
}
