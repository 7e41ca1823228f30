/*
 * Two-way WPF converter between a fill character and its text form, with the null character
 * standing for "no fill".
 */
using System;
using EvmeDex.Platform.Views.Common.Converters;

namespace EvmeDex.Platform.Views.Developer.Common.Converters
{
    public class FillCharToStringConverter : SelfMarkupExtensionConverterBase
    {
        /// <summary>
        /// Shown as an empty string, and returned when the text is empty or only whitespace.
        /// </summary>
        private const char EmptyFillChar = '\0';

        public override object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            char ch;
            // Anything other than a boxed char throws, including null.
            if (value is char)
            {
                ch = (char)value;
            }
            else
            {
                throw new ArgumentException("Unsupported source type.", nameof(value));
            }

            // The target type must be exactly string; other types, including object, are rejected.
            if (targetType != typeof(string))
            {
                throw new ArgumentException("Unsupported target type.", nameof(targetType));
            }

            return FillCharacterToString(ch);
        }

        public override object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            string s = value as string;
            // A null value is rejected here too, because null is not a string.
            if (!(value is string))
            {
                throw new ArgumentException("Unsupported source type.", nameof(value));
            }

            if (targetType != typeof(char))
            {
                throw new ArgumentException("Unsupported target type.", nameof(targetType));
            }

            return StringToFillCharacter(s);
        }

        private static string FillCharacterToString(char ch)
        {
            if (ch != EmptyFillChar)
                return ch.ToString();

            return string.Empty;
        }

        private static char StringToFillCharacter(string s)
        {
            // Only the first non-blank character survives the trim: "  ab " gives 'a', and "   "
            // gives the empty fill char.
            s = s.Trim();
            if (s != string.Empty)
            {
                return s[0];
            }

            return EmptyFillChar;
        }
    }
}
