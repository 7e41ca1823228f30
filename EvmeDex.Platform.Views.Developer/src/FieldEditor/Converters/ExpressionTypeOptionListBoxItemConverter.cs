/*
 * Converts an ExpressionValueFieldType to the option item shown for it, and an item back to its
 * Option. The template and image insert types reuse items from
 * MergeFieldEditorVM.SupportedMergeFieldTypeOptions. Every other value except none gets a new item
 * whose name and image come from ComponentDisplayInfo.CompTypeDataMap by way of a CompType.
 */
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Common.Converters;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using System;
using System.Linq;

namespace EvmeDex.Platform.Views.Developer.FieldEditor.Converters
{
  public class ExpressionTypeOptionListBoxItemConverter : SelfMarkupExtensionConverterBase
  {
    const string InvalidTypeToMessage = "Invalid type to convert to.";
    const string InvalidTypeFromMessage = "Invalid type to convert from.";

    public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value == null)
      {
        throw new ArgumentNullException(nameof(value));
      }

      ExpressionValueFieldType optionType;
      if (value is ExpressionValueFieldType type)
        optionType = type;
      else
      {
        throw new ArgumentException(InvalidTypeFromMessage, nameof(value));
      }

      if (targetType != typeof(ExpressionTypeOptionListBoxItem) && targetType != typeof(OptionsItem) && targetType != typeof(IOptionsItem))
      {
        throw new ArgumentException(InvalidTypeToMessage, nameof(targetType));
      }

      // none returns null before any lookup is attempted.
      if (optionType == ExpressionValueFieldType.none)
      {
        return null;
      }

      if (optionType == ExpressionValueFieldType.insertTemplateType)
      {
        // FirstOrDefault yields null when the shared list lacks an entry for this type, so a
        // missing entry gives no item instead of an exception.
        return MergeFieldEditorVM.SupportedMergeFieldTypeOptions.FirstOrDefault(f => f.Option == ExpressionValueFieldType.insertTemplateType);
      }

      if (optionType == ExpressionValueFieldType.insertImageType)
      {
        return MergeFieldEditorVM.SupportedMergeFieldTypeOptions.FirstOrDefault(f => f.Option == ExpressionValueFieldType.insertImageType);
      }

      ExpressionTypeOptionListBoxItem item = new ExpressionTypeOptionListBoxItem(optionType, false);
      // expressionType maps directly to CompType.expressionType. Every other value is resolved
      // through ExpressionTypeComponentMap.GetCompType before the display data lookup.
      CompType compType = optionType == ExpressionValueFieldType.expressionType ? CompType.expressionType : ExpressionTypeComponentMap.GetCompType(optionType);
      var data = ComponentDisplayInfo.CompTypeDataMap[compType];

      // Only ItemName and ImagePath are copied here; ItemAltName is not set by this converter.
      item.ItemName = data.ItemName;
      item.ImagePath = data.ImagePath;
      return item;
    }

    public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value == null)
      {
        throw new ArgumentNullException();
      }

      ExpressionTypeOptionListBoxItem expressionOptionListBoxItem;
      if (value is ExpressionTypeOptionListBoxItem lb)
        expressionOptionListBoxItem = lb;
      else
      {
        throw new ArgumentException(InvalidTypeFromMessage, nameof(value));
      }

      // Only ExpressionValueFieldType is accepted as a target, whereas Convert accepts three
      // target types.
      if (targetType != typeof(ExpressionValueFieldType))
      {
        throw new ArgumentException(InvalidTypeToMessage, nameof(targetType));
      }

      return expressionOptionListBoxItem.Option;
    }
  }
}
