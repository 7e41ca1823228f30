/*
 * Converts a TopFieldType to a new FieldTypeOptionListBoxItem filled from
 * FieldEditorViewModel.FieldTypeDataMap, and an item back to its TopFieldType Option. Null throws
 * in both directions, and TopFieldType.None converts to no item.
 */
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Common.Converters;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using System;

namespace EvmeDex.Platform.Views.Developer.FieldEditor.Converters
{
  public class FieldTypeOptionListBoxItemConverter : SelfMarkupExtensionConverterBase
  {
    const string InvalidTypeToMsg = "Invalid type to convert to.";
    const string InvalidTypeFromMsg = "Invalid type to convert from.";

    public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value == null)
      {
        throw new ArgumentNullException();
      }

      if (value is TopFieldType)
      {
        TopFieldType optionType = (TopFieldType)value;

        // The target type is checked only after the source is known to be a TopFieldType, so a
        // wrong source reports the source error first.
        if (targetType != typeof(FieldTypeOptionListBoxItem) && targetType != typeof(OptionsItem) && targetType != typeof(IOptionsItem))
        {
          throw new ArgumentException(InvalidTypeToMsg, nameof(targetType));
        }

        if (optionType == TopFieldType.None)
        {
          return null;
        }

        // Every TopFieldType other than None that reaches this lookup needs an entry in the map.
        // The item takes its name, image and alternate name from that entry.
        OptionData data = FieldEditorViewModel.FieldTypeDataMap[optionType];
        return new FieldTypeOptionListBoxItem(optionType, false)
        {
          ItemName = data.ItemName,
          ImagePath = data.ImagePath,
          ItemAltName = data.ItemAltName
        };
      }
      else
      {
        throw new ArgumentException(InvalidTypeFromMsg, nameof(value));
      }
    }

    public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value == null)
      {
        throw new ArgumentNullException();
      }

      if (value is FieldTypeOptionListBoxItem fieldTypeOptionListBoxItem)
      {
        // Only TopFieldType is an accepted target here, even though Convert accepts three target
        // types.
        if (targetType != typeof(TopFieldType))
        {
          throw new ArgumentException(InvalidTypeToMsg, nameof(targetType));
        }

        return fieldTypeOptionListBoxItem.Option;
      }

      throw new ArgumentException(InvalidTypeFromMsg, nameof(value));
    }
  }
}
