/*
 * Converts between whole numbers and Roman numerals. The symbol strings and s_oneVal are indexed
 * by place, thousands first, and both methods walk the places in that order. DecodeRoman consumes
 * each place's symbols from the input, and EncodeRoman writes each decimal digit of values from 1
 * to 3999 from the same tables.
 */
using System.Text;

namespace EvmeDex.Platform.Language {
    public static class Roman {
        /// <summary>
        /// Ten[i] and Five[i] are the ten and five symbols for the place whose one symbol is
        /// One[i], so at index 3 they are X, V and I. Thousands have neither, and EncodeRoman never
        /// reads those slots because its thousands digit is at most 3.
        /// </summary>
        private const string Ten = "@MCX";

        private const string Five = "@DLV";

        private const string One = "MCXI";

        private static readonly int[] s_oneVal = {1000, 100, 10, 1};

        public static bool DecodeRoman(out double value, string str) {
            value = 0;
            if (string.IsNullOrEmpty(str)) {
                return false;
            }

            var ixPos = 1;
            var strLen = str.Length;
            var ch = char.ToUpper(str[0]);

            for (var ixOnes = 0; ixOnes < 4; ixOnes++) {
                var cntFive = false;

                if (ch == Five[ixOnes]) {
                    value += 5 * s_oneVal[ixOnes];
                    ch = ixPos < strLen ? char.ToUpper(str[ixPos++]) : (char)0;
                    cntFive = true;
                }

                if (ch == One[ixOnes]) {
                    value += s_oneVal[ixOnes];
                    ch = ixPos < strLen ? char.ToUpper(str[ixPos++]) : (char)0;
                    if (!cntFive && ch == Ten[ixOnes]) {
                        value += 8 * s_oneVal[ixOnes];
                        ch = ixPos < strLen ? char.ToUpper(str[ixPos++]) : (char)0;
                    }

                    else if (!cntFive && ch == Five[ixOnes]) {
                        value += 3 * s_oneVal[ixOnes];
                        ch = ixPos < strLen ? char.ToUpper(str[ixPos++]) : (char)0;
                    }
                    else if (ch == One[ixOnes]) {
                        value += s_oneVal[ixOnes];
                        ch = ixPos < strLen ? char.ToUpper(str[ixPos++]) : (char)0;
                        if (ch == One[ixOnes]) {
                            value += s_oneVal[ixOnes];
                            ch = ixPos < strLen ? char.ToUpper(str[ixPos++]) : (char)0;
                        }
                    }
                }
            }

            // True only when every character was used; otherwise value keeps the partial sum, so
            // IIII gives 3 and false.
            return ch == 0;
        }

        /// <summary>
        /// Returns an empty string for values below 1 or from 4000 up; a fractional value is cut to
        /// its whole part, so 3.7 gives III.
        /// </summary>
        public static string EncodeRoman(double value) {
            var sb = new StringBuilder();
            if (value >= 4000 || value < 1) {
                return sb.ToString();
            }

            // Adding 10000 gives a five-digit string whose first digit is skipped, so digit ixOnes
            // + 1 belongs to place ixOnes; 1994 becomes 11994 and is written M, CM, XC, IV, giving
            // MCMXCIV.
            var str = ((int)(value + 10000)).ToString();
            for (var ixOnes = 0; ixOnes < str.Length - 1; ixOnes++) {
                switch (str[ixOnes + 1]) {
                    case '0':
                        break;
                    case '8':
                        sb.Append(Five[ixOnes]);
                        sb.Append(One[ixOnes]);
                        sb.Append(One[ixOnes]);
                        sb.Append(One[ixOnes]);
                        break;
                    case '3':
                        sb.Append(One[ixOnes]);
                        sb.Append(One[ixOnes]);
                        sb.Append(One[ixOnes]);
                        break;
                    case '2':
                        sb.Append(One[ixOnes]);
                        sb.Append(One[ixOnes]);
                        break;
                    case '1':
                        sb.Append(One[ixOnes]);
                        break;
                    case '4':
                        sb.Append(One[ixOnes]);
                        sb.Append(Five[ixOnes]);
                        break;
                    case '5':
                        sb.Append(Five[ixOnes]);
                        break;
                    case '6':
                    case '7':
                        sb.Append(Five[ixOnes]);
                        sb.Append(One[ixOnes]);
                        if (str[ixOnes + 1] != '6') {
                            sb.Append(One[ixOnes]);
                        }

                        break;
                    case '9':
                        sb.Append(One[ixOnes]);
                        sb.Append(Ten[ixOnes]);
                        break;
                }
            }

            return sb.ToString();
        }
    }
}
