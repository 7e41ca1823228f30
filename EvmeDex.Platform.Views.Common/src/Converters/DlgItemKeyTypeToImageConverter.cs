/*
 * Turns a DlgItemKeyType into one of three key-state icons. It shares UriToImageConverter's bitmap
 * cache with the other image converters, so each icon path is loaded once and then reused.
 */
using System;
using System.Windows.Media.Imaging;
using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Views.Common.Converters {
	public class DlgItemKeyTypeToImageConverter : OneWaySelfMarkupExtensionConverterBase {
		public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			if (!(value is DlgItemKeyType))
				throw new ArgumentException("Invalid parameter.", "value");
			var dlgItemKeyType = (DlgItemKeyType)value;
			// Only the three named states have icons. Any other numeric value cast to the enum
			// throws ArgumentOutOfRangeException.
			var imageName = dlgItemKeyType switch {
				DlgItemKeyType.IsNotKey => "KeyVariableUnselected.png",
				DlgItemKeyType.IsKey => "KeyVariableSelected.png",
				DlgItemKeyType.NotAvailable => "KeyVariableUnavailable.png",
				_ => throw new ArgumentOutOfRangeException(nameof(value))
			};
			var imagePath = new Uri("/EvmeDex.Platform.Views;component/Images/Components/" + imageName, UriKind.Relative);
			BitmapImage image;
			// The lookup uses the same original-string key form as the other image converters,
			// which lets identical paths share one entry.
			if (UriToImageConverter.bitmapImageCache.TryGetValue(imagePath.OriginalString, out image))
				return image;
			image = new BitmapImage();
			image.BeginInit();
			image.UriSource = imagePath;
			image.EndInit();
			UriToImageConverter.bitmapImageCache.Add(imagePath.OriginalString, image);
			return image;
		}
	}
}
