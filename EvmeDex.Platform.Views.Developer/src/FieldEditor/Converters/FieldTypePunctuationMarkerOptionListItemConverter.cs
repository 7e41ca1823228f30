/*
 * Converts a FieldType to the matching shared item in
 * PunctuationMarkerFieldVM.AllPunctuationMarkerFieldTypeOptions, and converts an item back to its
 * FieldType Option. Convert returns the stored instance and does not build a new one, so the
 * result is the same object the view model holds for that type.
 */
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Common.Converters;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using System;

namespace EvmeDex.Platform.Views.Developer.FieldEditor.Converters
{
  public class FieldTypePunctuationMarkerOptionListItemConverter : SelfMarkupExtensionConverterBase
  {
    const string InvalidTypeToMessage = "Invalid type to convert to.";
    const string InvalidTypeFromMessage = "Invalid type to convert from.";

    public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value == null)
      {
        throw new ArgumentNullException();
      }

      FieldType optionType;
      if (value is FieldType type)
        optionType = type;
      else
      {
        throw new ArgumentException(InvalidTypeFromMessage, nameof(value));
      }

      if (targetType != typeof(PunctuationMarkerFieldTypeOptionListBoxItem) && targetType != typeof(OptionsItem) && targetType != typeof(IOptionsItem))
      {
        throw new ArgumentException(InvalidTypeToMessage, nameof(targetType));
      }
      // None is filtered out before the lookup and gives null, the same result as a type with no
      // entry.
      if (optionType == FieldType.None)
      {
        return null;
      }
      // A FieldType without a punctuation-marker entry gives null instead of throwing.
      if (!PunctuationMarkerFieldVM.AllPunctuationMarkerFieldTypeOptions.TryGetValue(optionType, out PunctuationMarkerFieldTypeOptionListBoxItem item))
      {
        return null;
      }
      return item;
    }

    public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value == null)
      {
        throw new ArgumentNullException();
      }

      PunctuationMarkerFieldTypeOptionListBoxItem optionListBoxItem;
      if (value is PunctuationMarkerFieldTypeOptionListBoxItem lb)
        optionListBoxItem = lb;
      else
      {
        throw new ArgumentException(InvalidTypeFromMessage, nameof(value));
      }

      // Only FieldType is accepted as the target on the way back.
      if (targetType != typeof(FieldType))
      {
        throw new ArgumentException(InvalidTypeToMessage, nameof(targetType));
      }


      return optionListBoxItem.Option;
    }
  }
}
