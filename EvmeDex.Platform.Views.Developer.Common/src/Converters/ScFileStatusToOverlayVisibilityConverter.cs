/*
 * Maps a source-control file status to overlay visibility: Collapsed for None, Visible for every
 * other status.
 */
using System;
using System.Globalization;
using System.Windows;
using EvmeDex.Platform.SourceControl;
using EvmeDex.Platform.Views.Common.Converters;

namespace EvmeDex.Platform.Views.Developer.Common.Converters
{
	public class ScFileStatusToOverlayVisibilityConverter : OneWaySelfMarkupExtensionConverterBase
	{
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Unlike the image converters, this one checks the target type first, and it throws
			// for no SCFileStatus value, so statuses the image converters reject still come out
			// Visible.
			if (targetType != typeof(Visibility))
				throw new ArgumentException("targetType", "Not type Visibility");
			if (value == null || value.GetType() != typeof(SCFileStatus))
				throw new ArgumentException("value", "Not type SCFileStatus");

			bool isNotSignificant = (SCFileStatus)value == SCFileStatus.None;
			return isNotSignificant ? Visibility.Collapsed : Visibility.Visible;
		}
	}
}
