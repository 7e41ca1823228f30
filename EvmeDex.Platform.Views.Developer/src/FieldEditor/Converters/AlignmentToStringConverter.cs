/*
 * Translates an H.Align value into a localized label from FieldEditorLocResources, and a label
 * back into H.Align, for two-way bindings. Only Left gets the AlignLeft label, and any other value
 * shows as AlignRight. On the way back, only the AlignRight text yields Right, and every other
 * string yields Left.
 */
using EvmeDex.Platform.Views.Common.Converters;
using EvmeDex.Platform.Views.Developer.FieldEditor.LocalResources;
using System;

namespace EvmeDex.Platform.Views.Developer.FieldEditor.Converters
{
  using H = Parser.Fields.TextualField;
  /// <summary>
  /// Converts between H.Align values and strings provided by <see cref="FieldEditorLocResources"/>.
  /// </summary>
  public class AlignmentToStringConverter : SelfMarkupExtensionConverterBase
  {
    public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // The pattern test also fails for null, so a null source throws here instead of being passed
      // through.
      if (!(value is H.Align align))
      {
        throw new ArgumentException("Unsupported source type.", nameof(value));
      }

      if (targetType != typeof(string))
        throw new ArgumentException("Unsupported target type.", nameof(targetType));

      return AlignmentToString(align);
    }

    public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (!(value is string s))
      {
        throw new ArgumentException("Unsupported source type.", nameof(value));
      }

      if (targetType != typeof(H.Align))
        throw new ArgumentException("Unsupported target type.", nameof(targetType));

      return StringToAlignment(s);
    }


    static string AlignmentToString(H.Align align)
    {
      return
        align == H.Align.Left ? FieldEditorLocResources.AlignLeft :
                                FieldEditorLocResources.AlignRight;
    }

    /// <summary>
    /// String == is an ordinal, case-sensitive match against the current resource text, so text
    /// that differs only in case becomes Left.
    /// </summary>
    static H.Align StringToAlignment(string s)
    {
      return
        s == FieldEditorLocResources.AlignRight ? H.Align.Right :
                                                  H.Align.Left;
    }
  }
}
