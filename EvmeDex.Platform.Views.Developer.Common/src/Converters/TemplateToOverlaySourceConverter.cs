/*
 * Turns a TemplateStatus into an overlay BitmapImage from the Images folder of
 * EvmeDex.Platform.Views. Error gets the error overlay, DependencyError gets the warning overlay,
 * and OK gets no image.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using EvmeDex.Platform.Views.Common.Converters;

namespace EvmeDex.Platform.Views.Developer.Common.Converters
{
	public class TemplateToOverlaySourceConverter : OneWaySelfMarkupExtensionConverterBase
	{
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (targetType != typeof(ImageSource))
				throw new ArgumentException("targetType", "Not type ImageSource");
			if (value == null || value.GetType() != typeof(TemplateStatus))
				throw new ArgumentException("value", "Not type TemplateStatus");

			TemplateStatus templateStatus = (TemplateStatus)value;
			string path;
			switch (templateStatus)
			{
				// OK maps to an empty path, so the check after the switch returns
				// Binding.DoNothing and leaves the target's image as it was.
				case TemplateStatus.OK:
					path = string.Empty;
					break;
				case TemplateStatus.Error:
					path = "error overlay.png";
					break;
				case TemplateStatus.DependencyError:
					path = "warning overlay.png";
					break;
				// The checkout statuses, Available and Missing land here and throw, so a binding
				// that can carry them fails at conversion.
				default:
					throw new Exception(string.Format("No overlay image defined for a template status of '{0}'.", templateStatus));
			}
			if (string.IsNullOrEmpty(path))
				return Binding.DoNothing;
			System.Windows.Media.Imaging.BitmapImage bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
			bitmapImage.BeginInit();
			// The file names contain spaces, and the images must be compiled into
			// EvmeDex.Platform.Views under Images.
			bitmapImage.UriSource = new Uri("/EvmeDex.Platform.Views;component/Images/" + path, UriKind.Relative);
			bitmapImage.EndInit();
			return bitmapImage;
		}
	}
}
