/*
 * Shows the template overlay for Error and DependencyError and collapses it for OK, the same
 * statuses for which TemplateToOverlaySourceConverter gives an image or none.
 */
using System;
using System.Globalization;
using System.Windows;
using EvmeDex.Platform.Views.Common.Converters;

namespace EvmeDex.Platform.Views.Developer.Common.Converters
{
	public class TemplateToOverlayVisibilityConverter : OneWaySelfMarkupExtensionConverterBase
	{
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (targetType != typeof(Visibility))
				throw new ArgumentException("targetType", "Not type Visibility");
			if (value == null || value.GetType() != typeof(TemplateStatus))
				throw new ArgumentException("value", "Not type TemplateStatus");

			switch ((TemplateStatus)value)
			{
				case TemplateStatus.OK:
					return Visibility.Collapsed;
				case TemplateStatus.Error:
				case TemplateStatus.DependencyError:
					return Visibility.Visible;
				// CheckedOutToMe, CheckedOutToOther, Available and Missing reach this case and
				// throw, just as in the image converter.
				default:
					throw new Exception(string.Format("No overlay image defined for a template status of '{0}'.", value));
			}
		}
	}
}
