/*
 * Formats a double as text with a caller-chosen currency sign, thousands separator and decimal
 * mark. The number is first written in the invariant culture, so '.' is the decimal point.
 * Separators are then inserted every three digits to its left, the point is swapped for the chosen
 * mark, and the currency sign is put in front.
 */
using System;
using System.Globalization;
using System.Text;

namespace EvmeDex.Platform.Utility {
    /// <summary>
    /// A '\0' separator or currency sign means that character is left out.
    /// </summary>
    public class HD_FLOATFORMAT {
        public char _cCurrencySign;
        public char _cDecimalSign;
        public char _cSeparator;
    }

    public static class FloatFmt {

        public static string FloatFormatStringExt(double value, HD_FLOATFORMAT format, short decimalPlaces) {
            if (format == null) {
                throw new ArgumentNullException("format");
            }

            // R (round-trippable) was not guaranteed to produce a valid result in some
            // circumstances. F (fixed-point) is better as long as decimalPlaces is valid.
            string tempString = value.ToString("F" + decimalPlaces, CultureInfo.InvariantCulture);
            // len tracks the builder's length as separators are inserted. separatorInsertPos
            // starts at the '.' or, when there is no fraction, at the end of the text.
            int len = tempString.Length;
            int decimalPointPos = tempString.IndexOf('.');
            StringBuilder sb = new StringBuilder();

            if (!String.IsNullOrEmpty(tempString)) {
	            for (int i = 0; i < tempString.Length; ++i) {
		            sb.Append(tempString[i]);
	            }
            }

            const int digitsPerSeparator = 3;
            int separatorInsertPos = decimalPointPos >= 0 ? decimalPointPos : -1;

            if (separatorInsertPos < 0) {
                separatorInsertPos = len;
            }

            if (format._cSeparator != '\0') {
                // Walks left from the decimal point in steps of three and stops before the first
                // digit or a leading minus. For example, 1234567.89 becomes 1,234,567.89, and -123
                // gets no separator after the sign.
                for (int pos = separatorInsertPos - digitsPerSeparator; pos > 0 && sb[pos - 1] != '-'; pos -= digitsPerSeparator) {
                    sb.Insert(pos, format._cSeparator);
                    ++len;
                    ++separatorInsertPos;
                }
            }

            // With no fraction the position is past the end, so the mark is appended here and
            // stripped again below. For example, -1234 with zero places becomes -1,234. and then
            // -1,234.
            if (separatorInsertPos < sb.Length) {
                sb[separatorInsertPos] = format._cDecimalSign;
            } else {
                sb.Append(format._cDecimalSign);
            }

            if (format._cDecimalSign != '\0') {
                int pos = separatorInsertPos + 1;

                for (int i = 0; i < decimalPlaces; ++i) {
                    if (pos >= len) {
                        sb.Append('0');
                    }

                    ++pos;
                }
            }

            if (format._cCurrencySign != '\0') {
                sb.Insert(0, format._cCurrencySign);
            }

            // strip trailing decimal separator chars
            if (sb.Length > 0 && sb[sb.Length - 1] == format._cDecimalSign) {
                sb.Remove(sb.Length - 1, 1);
            }

			// strip negative sign if it doesn't matter (decimal precision was zero and the result would be "-0")
			if (sb.Length > 0 && sb[0] == '-' && sb.Length > 1 && sb[1] == '0')
			{
				// Removes the sign only when every digit after the decimal mark is '0', so -0.00
				// becomes 0.00 but -0.05 keeps it.
				bool strip = true;

				if (sb.Length > 2 && sb[2] == format._cDecimalSign)
				{
					for (int i = 3; i < sb.Length; i++)
					{
						if (sb[i] != '0')
						{
							strip = false;
							break;
						}
					}
				}

				if (strip)
				{
					sb.Remove(0, 1);
				}
			}

            return sb.ToString();
        }


    }
}
