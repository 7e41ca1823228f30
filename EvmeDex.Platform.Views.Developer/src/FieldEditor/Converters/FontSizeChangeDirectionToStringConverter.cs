using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Common.Converters;
using System;

namespace EvmeDex.Platform.Views.Developer.FieldEditor.Converters
{
  /// <summary>
  /// Converts from a FontSizeChangeDirection value to one of the localized strings used to represent the various direction values.
  /// </summary>
  public class FontSizeChangeDirectionToStringConverter : OneWaySelfMarkupExtensionConverterBase
  {
    /// <summary>
    /// Uses the same resource name as FieldEditorResources.Resources.
    /// </summary>
    static readonly ResourceAccessor sResourceAccessor = new ResourceAccessor("FieldEditorLocResources");

    public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value == null || value.GetType() != typeof(FontSizeChangeDirection))
      {
        throw new ArgumentException(string.Format("Must be a {0} enum value", typeof(FontSizeChangeDirection)), nameof(value));
      }

      if (targetType != typeof(string))
      {
        throw new ArgumentException(string.Format("Target type must be {0}", typeof(string)), nameof(targetType));
      }

      // The resource key is the enum type name and the value name joined by an underscore, e.g.
      // FontSizeChangeDirection_Up for a value named Up.
      string res = string.Format("{0}_{1}", value.GetType().Name, value);

      // Any failure in the lookup falls back to the key itself, so an unlocalized value still
      // shows readable text instead of breaking the binding.
      try
      {
        return sResourceAccessor.GetLocalizedString(res);
      }
      catch
      {
        // No resource for the value -- just return a string with the same format as the resources.
        return res;
      }
    }
  }
}
