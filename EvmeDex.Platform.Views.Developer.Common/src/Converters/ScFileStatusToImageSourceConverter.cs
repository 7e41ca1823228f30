/*
 * Converts a source-control file status, one way, into either an image or a short text label,
 * chosen by the binding's target type. An ImageSource target gets a BitmapImage loaded from the
 * Images folder of the EvmeDex.Platform.Views assembly. A string target gets the status's resource
 * text in parentheses, the same mapping ScFileStatusToStringConverter uses. SCFileStatus.None
 * produces no image (Binding.DoNothing) or an empty string, and any status outside the six listed
 * cases throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using EvmeDex.Platform.SourceControl;
using EvmeDex.Platform.SourceControl.Resources;
using EvmeDex.Platform.Views.Common.Converters;

namespace EvmeDex.Platform.Views.Developer.Common.Converters
{
	public class ScFileStatusToImageSourceConverter : OneWaySelfMarkupExtensionConverterBase
	{
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The exact-type test rejects a null value, or anything but a boxed SCFileStatus,
			// before the target type is looked at.
			if (value == null || value.GetType() != typeof(SCFileStatus))
				throw new ArgumentException("value", "Not type SCFileStatus");
			if (targetType == typeof(ImageSource))
			{
				SCFileStatus fileStatus = (SCFileStatus)value;
				string path;
				switch (fileStatus)
				{
					case SCFileStatus.None:
						path = string.Empty;
						break;
					case SCFileStatus.Modified:
						path = "FileModified.png";
						break;
					case SCFileStatus.CheckedOut:
						path = "FileCheckedOut.png";
						break;
					case SCFileStatus.Added:
						path = "FileAdded.png";
						break;
					case SCFileStatus.Normal:
						path = "FileNormal.png";
						break;
					case SCFileStatus.NotVersioned:
						path = "FileNotVersioned.png";
						break;
					default:
						// Statuses other than the six handled here raise an exception instead of
						// falling back to a blank image.
						throw new Exception(string.Format("No overlay image defined for a file status of '{0}'.", fileStatus));
				}
				// Binding.DoNothing tells WPF to leave the target property unchanged, so None
				// keeps whatever image was already shown.
				if (string.IsNullOrEmpty(path))
					return Binding.DoNothing;
				System.Windows.Media.Imaging.BitmapImage bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
				// UriSource is only honoured between BeginInit and EndInit, so this order must be
				// kept.
				bitmapImage.BeginInit();
				// The pack-relative URI resolves against the resources of the
				// EvmeDex.Platform.Views assembly, so the image files must be compiled into that
				// assembly under Images.
				bitmapImage.UriSource = new Uri("/EvmeDex.Platform.Views;component/Images/" + path, UriKind.Relative);
				bitmapImage.EndInit();
				return bitmapImage;
			}
			else
			{
				// Any target type other than ImageSource or string throws, so a binding to some
				// other property type fails at conversion.
				if (!(targetType == typeof(string)))
					throw new ArgumentException("targetType", "Not type ImageSource");
				SCFileStatus fileStatus = (SCFileStatus)value;
				string path = string.Empty;
				switch (fileStatus)
				{
					case SCFileStatus.None:
						break;
					case SCFileStatus.Modified:
						path = SourceControlResources.Modified;
						break;
					case SCFileStatus.CheckedOut:
						path = SourceControlResources.CheckedOut;
						break;
					case SCFileStatus.Added:
						path = SourceControlResources.PendingAdd;
						break;
					case SCFileStatus.Normal:
						path = SourceControlResources.Unmodified;
						break;
					case SCFileStatus.NotVersioned:
						path = SourceControlResources.NotAdded;
						break;
					default:
						throw new Exception(string.Format("No status description defined for a file status of '{0}'.", fileStatus));
				}
				// For example, Modified becomes "(" + SourceControlResources.Modified + ")", while
				// None keeps the empty path and returns an empty string.
				if (!string.IsNullOrEmpty(path))
					return "(" + path + ")";
				return string.Empty;
			}
		}
	}
}
