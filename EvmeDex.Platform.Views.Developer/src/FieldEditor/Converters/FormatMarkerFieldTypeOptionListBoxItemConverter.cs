/*
 * Converts a FormatMarkerFieldType to the item in
 * FormatMarkerFieldVM.AllFormatMarkerFieldTypeOptions whose Option equals it, and converts an item
 * back to its Option. The returned item is the stored instance, not a copy built per call.
 */
using EvmeDex.Platform.Views.Common.Converters;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using System;
using System.Linq;

namespace EvmeDex.Platform.Views.Developer.FieldEditor.Converters
{
  public class FormatMarkerFieldTypeOptionListBoxItemConverter : SelfMarkupExtensionConverterBase
  {
    const string InvalidTypeToMessage = "Invalid type to convert to.";
    const string InvalidTypeFromMessage = "Invalid type to convert from.";

    public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value == null)
      {
        // Null throws in both directions. Convert names the parameter, and ConvertBack does not.
        throw new ArgumentNullException("value");
      }

      FormatMarkerFieldType markerFieldType;
      if (value is FormatMarkerFieldType type)
        markerFieldType = type;
      else
      {
        throw new ArgumentException(InvalidTypeFromMessage, nameof(value));
      }

      if (targetType != typeof(FormatMarkerFieldTypeOptionListBoxItem) && targetType != typeof(OptionsItem) && targetType != typeof(IOptionsItem))
      {
        throw new ArgumentException(InvalidTypeToMessage, nameof(targetType));
      }

      // Single requires exactly one matching item. A value with no item, or with more than one,
      // throws InvalidOperationException instead of returning null. None skips the search and
      // yields null.
      return markerFieldType != FormatMarkerFieldType.None ? FormatMarkerFieldVM.AllFormatMarkerFieldTypeOptions.Single(o => o.Option == markerFieldType) : null;
    }

    public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value == null)
      {
        throw new ArgumentNullException();
      }

      FormatMarkerFieldTypeOptionListBoxItem markerFieldType;
      if (value is FormatMarkerFieldTypeOptionListBoxItem lb)
        markerFieldType = lb;
      else
      {
        throw new ArgumentException(InvalidTypeFromMessage, nameof(value));
      }

      // Only FormatMarkerFieldType is accepted as the target on the way back.
      if (targetType != typeof(FormatMarkerFieldType))
      {
        throw new ArgumentException(InvalidTypeToMessage, nameof(targetType));
      }

      return markerFieldType.Option;
    }
  }
}
