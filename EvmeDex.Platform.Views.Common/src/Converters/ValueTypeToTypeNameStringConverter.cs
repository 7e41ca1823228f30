/*
 * Maps a ValType value to a localized display name from ViewsResources for binding to string
 * properties. Convert checks the target type, then the value, then picks the matching resource in
 * a switch.
 */
namespace EvmeDex.Platform.Views.Common.Converters
{
    using System;
    using System.Globalization;

    using Answers;

    using LocalResources;

    /// <summary>
    /// Converts <see cref="ValType"/> values to their string equivalents.
    /// </summary>
    public class ValueTypeToTypeNameStringConverter : OneWaySelfMarkupExtensionConverterBase
    {
        public override object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Only string targets are accepted, and any other targetType throws before value is
            // looked at. A binding to a non-string property therefore fails at once instead of
            // receiving null.
            if (targetType != typeof(string))
            {
                throw new ArgumentException("targetType");
            }

            ValType valType;
            // Null or a value of any other type returns null rather than throwing.
            if (value is ValType)
            {
                valType = (ValType)value;
            }
            else
            {
                return null;
            }

            // Starting from the empty string lets the Undefined case fall through with no
            // assignment, so it returns an empty string, not null.
            var localizedValueType = string.Empty;

            switch (valType)
            {
                case ValType.Text:
                    localizedValueType = ViewsResources.TextValType;
                    break;
                case ValType.TextList:
                    localizedValueType = ViewsResources.TextListValType;
                    break;
                case ValType.Number:
                    localizedValueType = ViewsResources.NumberValType;
                    break;
                case ValType.NumberList:
                    localizedValueType = ViewsResources.NumberListValType;
                    break;
                case ValType.Date:
                    localizedValueType = ViewsResources.DateValType;
                    break;
                case ValType.DateList:
                    localizedValueType = ViewsResources.DateListValType;
                    break;
                case ValType.TrueFalse:
                    localizedValueType = ViewsResources.TrueFalseValType;
                    break;
                case ValType.TrueFalseList:
                    localizedValueType = ViewsResources.TrueFalseListValType;
                    break;
                case ValType.MultipleChoice:
                    localizedValueType = ViewsResources.MultipleChoiceValType;
                    break;
                case ValType.Record:
                    localizedValueType = ViewsResources.RecordValType;
                    break;
                case ValType.RecordList:
                    localizedValueType = ViewsResources.RecordListValType;
                    break;
                case ValType.Image:
                    localizedValueType = ViewsResources.ImageValType;
                    break;
                case ValType.None:
                    localizedValueType = ViewsResources.NoneValType;
                    break;
                // Undefined keeps the empty string and shows as blank instead of reaching the
                // default throw.
                case ValType.Undefined:
                    break;
                // A value outside the listed members, such as an integer cast to ValType with no
                // matching name, throws. A new ValType member therefore needs its own case here.
                default:
                    throw new ArgumentOutOfRangeException("value");
            }

            return localizedValueType;
        }
    }
}
