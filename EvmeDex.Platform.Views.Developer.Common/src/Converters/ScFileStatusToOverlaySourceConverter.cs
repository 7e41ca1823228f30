/*
 * Converts a source-control file status into an overlay BitmapImage, loading an Overlay-suffixed
 * PNG from the Images folder of EvmeDex.Platform.Views. Only ImageSource targets are accepted.
 * None yields Binding.DoNothing, and unlisted statuses throw.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using EvmeDex.Platform.SourceControl;
using EvmeDex.Platform.Views.Common.Converters;

namespace EvmeDex.Platform.Views.Developer.Common.Converters
{
	public class ScFileStatusToOverlaySourceConverter : OneWaySelfMarkupExtensionConverterBase
	{
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The value is checked before the target type, so a wrong value reports the value
			// error even when the target is also wrong.
			if (value == null || value.GetType() != typeof(SCFileStatus))
				throw new ArgumentException("value", "Not type SCFileStatus");
			if (targetType != typeof(ImageSource))
				throw new ArgumentException("targetType", "Not type ImageSource");

			SCFileStatus fileStatus = (SCFileStatus)value;
			string path;
			switch (fileStatus)
			{
				case SCFileStatus.None:
					path = string.Empty;
					break;
				case SCFileStatus.Modified:
					path = "FileModifiedOverlay.png";
					break;
				case SCFileStatus.CheckedOut:
					path = "FileCheckedOutOverlay.png";
					break;
				case SCFileStatus.Added:
					path = "FileAddedOverlay.png";
					break;
				case SCFileStatus.Normal:
					path = "FileNormalOverlay.png";
					break;
				case SCFileStatus.NotVersioned:
					path = "FileNotVersionedOverlay.png";
					break;
				default:
					throw new Exception(string.Format("No overlay image defined for a file status of '{0}'.", fileStatus));
			}

			// None leaves the target unchanged here, while
			// ScFileStatusToOverlayVisibilityConverter collapses the overlay for the same status,
			// so binding both to one status hides any leftover image.
			if (string.IsNullOrEmpty(path))
				return Binding.DoNothing;

			System.Windows.Media.Imaging.BitmapImage bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
			// As in the other image converters, UriSource must be set between BeginInit and
			// EndInit.
			bitmapImage.BeginInit();
			// The overlay images must be compiled as resources of EvmeDex.Platform.Views under
			// Images.
			bitmapImage.UriSource = new Uri("/EvmeDex.Platform.Views;component/Images/" + path, UriKind.Relative);
			bitmapImage.EndInit();

			return bitmapImage;
		}
	}
}
