/*
 * Converts an IfFieldTypes value to a new IfFieldTypeOptionListBoxItem, named and given an image
 * from IfFieldTypeInfo.IfFieldTypeDataMap, and converts an item back to its Option. None and null
 * pair up across the two directions: Convert turns None into null, and ConvertBack turns null into
 * None.
 */
using EvmeDex.Platform.Views.Common.Converters;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using System;

namespace EvmeDex.Platform.Views.Developer.FieldEditor.Converters
{
  public class IfFieldTypeOptionListBoxItemConverter: SelfMarkupExtensionConverterBase
  {
    const string InvalidTypeToMessage = "Invalid type to convert to.";
    const string InvalidTypeFromMessage = "Invalid type to convert from.";

    public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if(value == null)
      {
        throw new ArgumentNullException();
      }

      IfFieldTypes optionType;
      if(value is IfFieldTypes type)
        optionType = type;
      else
      {
        throw new ArgumentException(InvalidTypeFromMessage, nameof(value));
      }

      if(targetType != typeof(IfFieldTypeOptionListBoxItem) && targetType != typeof(OptionsItem) && targetType != typeof(IOptionsItem))
      {
        throw new ArgumentException(InvalidTypeToMessage, nameof(targetType));
      }

      // None is handled before the map lookup, so the map needs entries only for the other values.
      if(optionType == IfFieldTypes.None)
      {
        return null;
      }

      Views.Common.OptionData data = IfFieldTypeInfo.IfFieldTypeDataMap[optionType];
      // A new item is built on each call. Only ItemName and ImagePath are copied from the map
      // entry.
      return new IfFieldTypeOptionListBoxItem(optionType, false)
      {
        ItemName = data.ItemName,
        ImagePath = data.ImagePath
      };
    }

    public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // A null item maps back to None instead of throwing, unlike the other option converters
      // here.
      if(value == null)
      {
        return IfFieldTypes.None;
      }

      IfFieldTypeOptionListBoxItem optionListBoxItem;
      if(value is IfFieldTypeOptionListBoxItem lb)
        optionListBoxItem = lb;
      else
      {
        throw new ArgumentException(InvalidTypeFromMessage, nameof(value));
      }

      if(targetType != typeof(IfFieldTypes))
      {
        throw new ArgumentException(InvalidTypeToMessage, nameof(targetType));
      }

      return optionListBoxItem.Option;
    }
  }
}
