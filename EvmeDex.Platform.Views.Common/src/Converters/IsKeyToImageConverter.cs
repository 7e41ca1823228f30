using System;
using System.Windows.Media.Imaging;

namespace EvmeDex.Platform.Views.Common.Converters {
	/// <summary>
	/// Converts bool is key value to image.
	/// </summary>
	public class IsKeyToImageConverter : OneWaySelfMarkupExtensionConverterBase {
		/// <summary>
		/// Converts a given value to the specified target type.
		/// </summary>
		/// <param name="value">If True selected key image; else, unselected key image.</param>
		/// <returns>Returns image.</returns>
		public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			// Unlike DlgItemKeyTypeToImageConverter, this has no image for a key that is
			// unavailable.
			if (!(value is bool))
				throw new ArgumentException("Invalid parameter.", "value");
			var isKey = (bool)value;
			var image = isKey ? "KeyVariableSelected.png" : "KeyVariableUnselected.png";
			var imagePath = new Uri("/EvmeDex.Platform.Views;component/Images/Components/" + image, UriKind.Relative);
			BitmapImage bitmap;
			// The cache is shared with the other key-image converters, so each image is decoded
			// only once.
			if (UriToImageConverter.bitmapImageCache.TryGetValue(imagePath.OriginalString, out bitmap))
				return bitmap;
			bitmap = new BitmapImage();
			bitmap.BeginInit();
			bitmap.UriSource = imagePath;
			bitmap.EndInit();
			UriToImageConverter.bitmapImageCache.Add(imagePath.OriginalString, bitmap);
			return bitmap;
		}
	}
}
