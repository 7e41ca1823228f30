/*
 * Turns a source-control file status into its resource text wrapped in parentheses for a string
 * target, with an empty string for None; other target types and unlisted statuses throw.
 */
using System;
using System.Globalization;
using EvmeDex.Platform.SourceControl;
using EvmeDex.Platform.SourceControl.Resources;
using EvmeDex.Platform.Views.Common.Converters;

namespace EvmeDex.Platform.Views.Developer.Common.Converters
{
	public class ScFileStatusToStringConverter : OneWaySelfMarkupExtensionConverterBase
	{
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null || value.GetType() != typeof(SCFileStatus))
				throw new ArgumentException("value", "Not type SCFileStatus");
			if (targetType != typeof(string))
				throw new ArgumentException("targetType", "Not type ImageSource");

			SCFileStatus fileStatus = (SCFileStatus)value;
			// Starting empty lets the None case simply break and reach the empty result.
			string status = string.Empty;
			switch (fileStatus)
			{
				case SCFileStatus.None:
					break;
				case SCFileStatus.Modified:
					status = SourceControlResources.Modified;
					break;
				case SCFileStatus.CheckedOut:
					status = SourceControlResources.CheckedOut;
					break;
				case SCFileStatus.Added:
					status = SourceControlResources.PendingAdd;
					break;
				case SCFileStatus.Normal:
					status = SourceControlResources.Unmodified;
					break;
				case SCFileStatus.NotVersioned:
					status = SourceControlResources.NotAdded;
					break;
				default:
					throw new Exception(string.Format("No status description defined for a file status of '{0}'.", fileStatus));
			}
			// Example: Added reads SourceControlResources.PendingAdd and returns "(" + that text +
			// ")"; a resource that is itself empty also returns an empty string.
			if (!string.IsNullOrEmpty(status))
				return "(" + status + ")";

			return string.Empty;
		}
	}
}
