/*
 * Builds a display label for an interview locale from three bound values in a fixed order. The
 * order is the locale code, the template language list, and the prefix used for partial languages.
 * The label is empty when the locale is not among the template languages or when no culture exists
 * for the code.
 */
namespace EvmeDex.Platform.Views.Common.Converters {
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using System.Windows.Data;
	using LocalResources = Platform.Views.Common.LocalResources;
	using LocalLib = Platform.Views.Common;

	public sealed class InterviewLocaleToNameConverter : IMultiValueConverter {
		#region IMultiValueConverter Members

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) {
			string displayLanguage;
			IEnumerable<TemplateLanguageWrapper> templateLanguages;
			string partialName;

			// The three values are read by position, so the binding must supply at least three of
			// them in this order.
			object value = values[0];
			string locale = value as string;
			if (locale == null) throw new ArgumentException(string.Format("The argument must be of type {0}", typeof(string).Name), nameof(values));

			templateLanguages = values[1] as IEnumerable<TemplateLanguageWrapper>;
			if (templateLanguages == null) throw new ArgumentException(string.Format("The argument must be of type {0}", typeof(TemplateLanguageWrapper).Name), nameof(values));

			partialName = values[2] as string;
			if (partialName == null) throw new ArgumentException(string.Format("The argument must be of type {0}", typeof(TemplateLanguageWrapper).Name), nameof(values));

			if (targetType != typeof(string)) throw new ArgumentException(string.Format("The argument must be of type {0}", typeof(String).Name), nameof(targetType));
			// The match requires exact string equality between LanguageCode and the locale, so
			// codes that differ only in case do not match.
			TemplateLanguageWrapper templateLanguage = templateLanguages?.FirstOrDefault(l => l.LanguageCode == locale);
			if (templateLanguage == null || string.IsNullOrWhiteSpace(locale))
				return string.Empty;
			// For example, with locale "fr-FR", Partial set to true and prefix "Partial" on an
			// English UI, the label is "Partial French (France)".
			try {
				displayLanguage = CultureInfo.GetCultureInfo(locale).DisplayName;
				value = templateLanguage.Partial ? partialName + " " + displayLanguage : displayLanguage;
			} catch {
				value = string.Empty;
			}

			return value;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) {
			throw new NotImplementedException();
		}

		#endregion
	}
}
