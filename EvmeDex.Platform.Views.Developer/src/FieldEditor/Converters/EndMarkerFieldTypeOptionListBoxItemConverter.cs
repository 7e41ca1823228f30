/*
 * Maps a FieldType to a newly built EndMarkerFieldTypeOptionListBoxItem and maps an item back to
 * its Option. The item's name, image and alternate name come from
 * EndMarkerFieldVM.EndMarkerFieldTypeDataMap. Null and FieldType.None both convert to no item.
 */
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Common.Converters;
using System;

namespace EvmeDex.Platform.Views.Developer.FieldEditor.Converters
{
  public class EndMarkerFieldTypeOptionListBoxItemConverter : SelfMarkupExtensionConverterBase
  {
    public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // Null is returned before any type check, so an unset source does not throw on the forward
      // path, unlike ConvertBack.
      if (value == null)
      {
        return null;
      }

      FieldType fieldType;
      if (value is FieldType type)
        fieldType = type;
      else
      {
        throw new ArgumentException("Invalid type to convert from.", nameof(value));
      }

      if (targetType != typeof(EndMarkerFieldTypeOptionListBoxItem) && targetType != typeof(OptionsItem) && targetType != typeof(EvmeDex.Platform.Views.Developer.Common.Interfaces.IOptionsItem))
      {
        throw new ArgumentException("Invalid type to convert to.", nameof(targetType));
      }

      // None is handled before the map lookup. Every other value that reaches the lookup needs an
      // entry in the map.
      if (fieldType == FieldType.None)
      {
        return null;
      }

      Views.Common.OptionData data = EndMarkerFieldVM.EndMarkerFieldTypeDataMap[fieldType];
      // A new item is built on each call, so the result is never the same instance as an item held
      // elsewhere.
      return new EndMarkerFieldTypeOptionListBoxItem()
      {
        ItemName = data.ItemName,
        ImagePath = data.ImagePath,
        ItemAltName = data.ItemAltName
      };
    }

    public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value == null)
      {
        throw new ArgumentNullException();
      }

      EndMarkerFieldTypeOptionListBoxItem endMarkerFieldTypeOptionListBoxItem;
      if (value is EndMarkerFieldTypeOptionListBoxItem lb)
        endMarkerFieldTypeOptionListBoxItem = lb;
      else
      {
        throw new ArgumentException("Invalid type to convert from.", nameof(value));
      }

      // ConvertBack returns the entry's Option and accepts FieldType or TopFieldType as the target type.
      if (targetType != typeof(Common.TopFieldType) && targetType != typeof(FieldType))
      {
        throw new ArgumentException("Invalid type to convert to.", nameof(targetType));
      }

      return endMarkerFieldTypeOptionListBoxItem.Option;
    }
  }
}
