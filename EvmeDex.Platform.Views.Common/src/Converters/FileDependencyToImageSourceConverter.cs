/*
 * Picks an icon for a file dependency kind. The two assemble kinds share one picture and the two
 * insert kinds share another. Unlike the other image converters, it builds a new BitmapImage on
 * every call instead of using the shared cache.
 */
namespace EvmeDex.Platform.Views.Common.Converters {
	using System;
	using System.Globalization;
	using System.Windows.Media;
	using System.Windows.Media.Imaging;

	using EvmeDex.Platform.Parser;

	/// <summary>
	/// Converts a EvmeDex.Platform.Parser.FileDependencyType value to an image as an ImageSource.
	/// </summary>
	public class FileDependencyToImageSourceConverter : OneWaySelfMarkupExtensionConverterBase {
		/// <summary>
		/// Converts a given value to the specified target type.
		/// </summary>
		/// <returns>The image.</returns>
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			if (targetType != typeof(ImageSource))
				throw new ArgumentException("targetType", "Not type ImageSource");
			// The check compares the exact runtime type, so the value must be a boxed
			// FileDependencyType and not its underlying integer.
			if (value != null && value.GetType() != typeof(FileDependencyType))
				throw new ArgumentException("value", "Not type FileDependencyType");
			FileDependencyType dependencyType = (FileDependencyType)value;
			string imageName;
			switch (dependencyType) {
				case FileDependencyType.Assemble:
				case FileDependencyType.AssembleWithInterview:
					imageName = "aux_assemble.png";
					break;
				case FileDependencyType.AdditionalTemplate:
				case FileDependencyType.TemplateInsert:
					imageName = "aux_insert.png";
					break;
				default:
					// Any kind without a picture stops the conversion with an exception whose
					// message names that kind.
					throw new Exception(String.Format("No image defined for the file dependency type of '{0}'.", dependencyType));
			}
			var image = new BitmapImage();
			image.BeginInit();
			// The images live under the FieldEditor folder of a different assembly from the one
			// the other converters use.
			image.UriSource = new Uri("/EvmeDex.Platform.Views.Developer;component/FieldEditor/Images/" + imageName, UriKind.RelativeOrAbsolute);
			image.EndInit();
			return image;
		}
	}
}
