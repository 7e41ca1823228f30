/*
 * Converts a TextRepeatType to a new TextRepeatTypeOptionListBoxItem whose name and image come
 * from RepeatFieldVM.TextRepeatTypeDataMap, and converts an item back to its TextRepeatType
 * Option. Null throws in both directions, and TextRepeatType.None converts to no item.
 */
using EvmeDex.Platform.Views.Common.Converters;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using System;

namespace EvmeDex.Platform.Views.Developer.FieldEditor.Converters
{
  public class TextRepeatTypeOptionListBoxItemConverter : SelfMarkupExtensionConverterBase
  {
    const string InvalidTypeToMessage = "Invalid type to convert to.";
    const string InvalidTypeFromMessage = "Invalid type to convert from.";

    public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value == null)
      {
        throw new ArgumentNullException();
      }

      // The pattern check rejects any boxed value that is not a TextRepeatType, such as a plain
      // int, with an ArgumentException.
      TextRepeatType textRepeatType;
      if (value is TextRepeatType type)
        textRepeatType = type;
      else
      {
        throw new ArgumentException(InvalidTypeFromMessage, nameof(value));
      }

      if (targetType.IsSubclassOf(typeof(IOptionsItem)))
      {
        throw new ArgumentException(InvalidTypeToMessage, nameof(targetType));
      }

      // None gets null before the lookup, so the map needs entries only for the other values.
      if (textRepeatType == TextRepeatType.None)
      {
        return null;
      }

      var data = RepeatFieldVM.TextRepeatTypeDataMap[textRepeatType];

      // A fresh item is made on each call, and ItemAltName is not set.
      return new TextRepeatTypeOptionListBoxItem(textRepeatType, false)
      {
        ItemName = data.ItemName,
        ImagePath = data.ImagePath
      };
    }

    public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value == null)
      {
        throw new ArgumentNullException();
      }

      TextRepeatTypeOptionListBoxItem optionListBoxItem;
      if (value is TextRepeatTypeOptionListBoxItem lb)
        optionListBoxItem = lb;
      else
      {
        throw new ArgumentException(InvalidTypeFromMessage, nameof(value));
      }

      // ConvertBack accepts only TextRepeatType as the target.
      if (targetType != typeof(TextRepeatType))
      {
        throw new ArgumentException(InvalidTypeToMessage, nameof(targetType));
      }

      return optionListBoxItem.Option;
    }
  }
}
