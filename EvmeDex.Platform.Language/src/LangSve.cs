/*
 * Supplies Swedish language data and conversions between numbers and number words. LoadString
 * hands out fixed tilde-separated tables and format strings by identifier. DecodeCardinal scans a
 * string left to right, matching one number word at a time through the Get helpers, each of which
 * returns the matched length and reports the word's token kind, value and whether it was an
 * ordinal; the previous token decides which helpers are tried next. EncodeCardinal works the other
 * way, writing a whole number as words by groups of three digits from the lowest up.
 */
namespace EvmeDex.Platform.Language {
    internal static class LangSve {
        #region Private Constants

        /// <summary>
        /// Thirty-one tilde-separated day ordinals in digit form, day 1 first.
        /// </summary>
        private const string DAY_NUM_ORDINAL =
            "1e~2e~3e~4e~5e~6e~7e~8e~9e~10e~11e~12e~13e~14e~15e~16e~17e~18e~19e~20e~21e~22e~23e~24e~25e~26e~27e~28e~29e~30e~31e";

        /// <summary>
        /// Written day ordinals for days 1 to 18; DAY_ALPHA_ORDINAL1 continues with days 19 to 31,
        /// so together the two lists hold 31 entries.
        /// </summary>
        private const string DAY_ALPHA_ORDINAL =
            "eerste~tweede~derde~vierde~vijfde~zesde~zevende~achtste~negende~tiende~elfde~twaalfde~dertiende~veertiende~vijftiende~zestiende~zeventiende~achtiende";

        private const string DAY_ALPHA_ORDINAL1 =
            "negentiende~twintigste~eenentwintigste~tweeentwintigste~drieentwintigste~vierentwintigste~vijfentwintigste~zesentwintigste~zevenentwintigste~achtentwintigste~negenentwintigste~dertigste~eenendertigste";

        /// <summary>
        /// Twelve month names, January first; MONTH_SHORT keeps the same order.
        /// </summary>
        private const string MONTH_LONG = "januari~februari~mars~april~maj~juni~juli~augusti~september~oktober~november~december";

        private const string MONTH_SHORT = "jan~febr~mars~apr~maj~juni~juli~aug~sept~okt~nov~dec";

        /// <summary>
        /// Seven weekday names starting with Sunday; WEEKDAY_SHORT keeps the same order.
        /// </summary>
        private const string WEEKDAY_LONG = "söndag~måndag~tisdag~onsdag~torsdag~fredag~lördag";

        private const string WEEKDAY_SHORT = "sö~må~ti~on~to~fr~lö";

        private const string YEAR_ONE = "een~twee";

        private const string AND_STR = "%sen%s";

        private const string OR_STR = "%sof%s";

        private const string NUM_MINUS = "minus";

        private const string NUM_PERCENT = "percent";

        private const string THOUSANDS_SEP = "\u00A0"; // non-breaking space

        private const string DECIMAL_PNT = ",";

        private const string NUM_FIRST_LETTERS = "ETDVZAN";

        private const string DEFAULT_DATE_FORMAT = "d mmmm yyyy";

        private const string DEFAULT_DATE_ENTRY_FORMAT = "yyyy-mm-dd";

        /// <summary>
        /// EncodeCardinal returns a fixed phrase instead of words for any num above this.
        /// </summary>
        private const double MAX_VALUE = 1e11;

        #endregion

        #region Local Constants

        private const string Alp_Zero = "noll";

        private const int Alp_ZeroLen = 4;

        private const string Alp_Start = "tefsanåhm"; // alphabetical word start

        private const string Alp_Hundred = "hundra";

        private const int Alp_HundredLen = 6;

        /// <summary>
        /// Ordinal zero; EncodeCardinal writes it for zero when ordinal is set, and GetZero
        /// recognizes it alongside Alp_Zero.
        /// </summary>
        private const string Ord_Zero = "nulde";

        private const int Ord_ZeroLen = 5;

        /// <summary>
        /// Joining word between ones and tens, as in fyraentjugo for 24; EncodeCardinal uses
        /// Alp_And2 after två and tre, and GetAnd accepts either form.
        /// </summary>
        private const string Alp_And = "en";

        private const int Alp_AndLen = 2;

        private const string Alp_And2 = "ën";

        private const int Alp_And2Len = 2;

        /// <summary>
        /// DecodeCardinal checks this word before any number word and reports it through a negative
        /// actLen.
        /// </summary>
        private const string Comma_Str = "komma";

        private const int Comma_StrLen = 5;

        /// <summary>
        /// spaceChar that DecodeCardinal reports for values under 100 when no separator was seen
        /// between words.
        /// </summary>
        private const char SepChar = ' ';

        #endregion

        /// <summary>
        /// Kind of the last word DecodeCardinal consumed; it decides which words may come next.
        /// </summary>
        private enum AlpToken {
            noneTkn = 0,
            onesTkn = 1,
            teensTkn = 2,
            tensTkn = 3,
            hundredTkn = 4,
            powerTkn = 5,
            andTkn = 6
        }

        /// <summary>
        /// Cardinal teens 10 to 19. Each Len array holds the length of the word at the same index
        /// in its table, so the two must change together.
        /// </summary>
        private static readonly string[] s_alp_Teens = {"tio", "elva", "tolv", "tretton", "fjorton", "femton", "sexton", "sjutton", "arton", "nitton", null};

        private static readonly int[] s_alp_TeensLen = {3, 4, 4, 7, 7, 6, 6, 7, 5, 6};

        /// <summary>
        /// Cardinal ones 1 to 9 at index value minus 1; EncodeCardinal also uses them as the
        /// hundreds multiplier.
        /// </summary>
        private static readonly string[] s_alp_Ones = {"en", "två", "tre", "fyra", "fem", "sex", "sju", "åtta", "nio", null};

        private static readonly int[] s_alp_OnesLen = {2, 3, 3, 4, 3, 3, 3, 4, 3};

        /// <summary>
        /// Cardinal tens 20 to 90 at index tens digit minus 2.
        /// </summary>
        private static readonly string[] s_alp_Tens = {"tjugo", "trettio", "fyrtio", "femtio", "sextio", "sjuttio", "åttio", "nittio", null};

        private static readonly int[] s_alp_TensLen = {5, 7, 6, 6, 6, 7, 5, 6};

        /// <summary>
        /// Power words, index 0 for thousands and each next index 1000 times larger. EncodeCardinal
        /// takes this table when a group is exactly 1 and the Mult table when it is larger, as in
        /// enmiljon against tvåmiljoner.
        /// </summary>
        private static readonly string[] s_alp_One_Powers_Of_Ten = {"tusen", "miljon", "miljard", "biljon", "biljard", null};

        private static readonly string[] s_alp_Mult_Powers_Of_Ten = {"tusen", "miljoner", "miljarder", "biljoner", "biljarder", null};

        /// <summary>
        /// Ordinal power words by the same index; GetPower checks them before the cardinal forms.
        /// </summary>
        private static readonly string[] s_ord_Powers_Of_Ten = {"duizendste", "miljoenste", "miljardste", "biljoenste", "biljardste"};

        private static readonly string[] s_ord_Ones = {"första", "andra", "tredje", "fjärde", "femte", "sjätte", "sjunde", "åttonde", "nionde"};

        private static readonly int[] s_ord_OnesLen = {6, 5, 6, 6, 5, 6, 6, 7, 6};

        private static readonly string[] s_ord_Teens = {"tionde", "elfte", "tolfte", "trettonte", "fjortonte", "femtonte", "sextonte", "sjuttonte", "artonte", "nittonte"};

        private static readonly int[] s_ord_TeensLen = {6, 5, 6, 9, 9, 8, 8, 9, 7, 8};

        /// <summary>
        /// Ordinal tens; in an ordinal the tens word comes last, so it carries the ending.
        /// </summary>
        private static readonly string[] s_ord_Tens = {"tjugonde", "trettionde", "fyrtionde", "femtionde", "sextionde", "sjuttionde", "åttionde", "nittionde"};

        private static readonly int[] s_ord_TensLen = {8, 10, 9, 9, 9, 10, 8, 9};

        /// <summary>
        /// DecodeCardinal tries to match a word only when the current character, lowercased, is in
        /// Alp_Start; space and hyphen are handled as separators and any other character ends the
        /// scan.
        /// </summary>
        private static bool IsAlpStart(char ch) {
            return Alp_Start.IndexOf(char.ToLower(ch)) >= 0;
        }

        /// <summary>
        /// Tries 1 to 9 and returns the matched length, or 0 with the ref arguments untouched. At
        /// each value the ordinal form is tested first, so femte reads as ordinal 5 with length 5
        /// rather than fem. Callers try GetTens and GetTeens first because fem and sex are prefixes
        /// of femtio, sexton and similar words.
        /// </summary>
        private static int GetOnes(string buf, ref int val, ref AlpToken tkn, ref bool ordinal) {
            for (var ixOnes = 1; ixOnes <= 9; ixOnes++) {
                if (buf.StartsWith(s_ord_Ones[ixOnes - 1], System.StringComparison.OrdinalIgnoreCase)) {
                    val = ixOnes;
                    tkn = AlpToken.onesTkn;
                    ordinal = true;
                    return s_ord_OnesLen[ixOnes - 1];
                }

                if (buf.StartsWith(s_alp_Ones[ixOnes - 1], System.StringComparison.OrdinalIgnoreCase)) {
                    val = ixOnes;
                    tkn = AlpToken.onesTkn;
                    ordinal = false;
                    return s_alp_OnesLen[ixOnes - 1];
                }
            }

            return 0;
        }

        /// <summary>
        /// Same scheme for 10 to 19, indexed from 10; the ordinal is tested first so tionde is not
        /// cut short to tio.
        /// </summary>
        private static int GetTeens(string buf, ref int val, ref AlpToken tkn, ref bool ordinal) {
            for (var ixOnes = 10; ixOnes <= 19; ixOnes++) {
                if (buf.StartsWith(s_ord_Teens[ixOnes - 10], System.StringComparison.OrdinalIgnoreCase)) {
                    val = ixOnes;
                    tkn = AlpToken.teensTkn;
                    ordinal = true;
                    return s_ord_TeensLen[ixOnes - 10];
                }

                if (buf.StartsWith(s_alp_Teens[ixOnes - 10], System.StringComparison.OrdinalIgnoreCase)) {
                    val = ixOnes;
                    tkn = AlpToken.teensTkn;
                    ordinal = false;
                    return s_alp_TeensLen[ixOnes - 10];
                }
            }

            return 0;
        }

        /// <summary>
        /// Same scheme for tens; val is the tens digit times 10, so trettio gives 30.
        /// </summary>
        private static int GetTens(string buf, ref int val, ref AlpToken tkn, ref bool ordinal) {
            for (var ixOnes = 2; ixOnes <= 9; ixOnes++) {
                if (buf.StartsWith(s_ord_Tens[ixOnes - 2], System.StringComparison.OrdinalIgnoreCase)) {
                    val = ixOnes * 10;
                    tkn = AlpToken.tensTkn;
                    ordinal = true;
                    return s_ord_TensLen[ixOnes - 2];
                }

                if (buf.StartsWith(s_alp_Tens[ixOnes - 2], System.StringComparison.OrdinalIgnoreCase)) {
                    val = ixOnes * 10;
                    tkn = AlpToken.tensTkn;
                    ordinal = false;
                    return s_alp_TensLen[ixOnes - 2];
                }
            }

            return 0;
        }

        /// <summary>
        /// Tries powers in rising order up to maxPower, multiplying power by 1000 each step, so
        /// index 0 gives 1000, 1 gives a million and 2 a billion. On a match val takes that power
        /// and maxPower drops below the matched index, so after miljon only tusen may follow and
        /// after tusen no power word is accepted. ordinal is reset on entry; with mult 1 the
        /// singular table supplies both match and length.
        /// </summary>
        private static int GetPower(string buf, ref int val, ref AlpToken tkn, ref int maxPower, ref bool ordinal, int mult) {
            var power = 1;
            ordinal = false;
            for (var ixOnes = 0; ixOnes <= maxPower; ixOnes++) {
                power *= 1000;
                var len = s_ord_Powers_Of_Ten[ixOnes].Length;
                // A matched ordinal power word keeps its ordinal length, and DecodeCardinal stops
                // after it.
                if (buf.StartsWith(s_ord_Powers_Of_Ten[ixOnes], System.StringComparison.OrdinalIgnoreCase)) {
                    ordinal = true;
                }
                else {
                    if (mult == 1) {
                        len = s_alp_One_Powers_Of_Ten[ixOnes].Length;
                        if (!buf.StartsWith(s_alp_One_Powers_Of_Ten[ixOnes], System.StringComparison.OrdinalIgnoreCase)) {
                            len = 0;
                        }
                    }
                    else {
                        len = s_alp_Mult_Powers_Of_Ten[ixOnes].Length;
                        if (!buf.StartsWith(s_alp_One_Powers_Of_Ten[ixOnes], System.StringComparison.OrdinalIgnoreCase)) {
                            len = 0;
                        }
                    }
                }

                if (len != 0) {
                    val = power;
                    tkn = AlpToken.powerTkn;
                    maxPower = ixOnes - 1;
                    return len;
                }
            }

            return 0;
        }

        /// <summary>
        /// Matches hundra and, directly after it, a case-insensitive ste, which sets ordinal and
        /// returns 9 instead of 6. tkn becomes hundredTkn only on a match; otherwise nothing
        /// changes and 0 is returned.
        /// </summary>
        private static int GetHundred(string buf, ref AlpToken tkn, ref bool ordinal) {
            var len = Alp_Hundred.Length;
            if (buf.StartsWith(Alp_Hundred, System.StringComparison.OrdinalIgnoreCase)) {
                // check for the ordinal suffix "ste"
                if (len + 2 < buf.Length && char.ToUpper(buf[len]) == 'S' && char.ToUpper(buf[len + 1]) == 'T' && char.ToUpper(buf[len + 2]) == 'E') {
                    ordinal = true;
                }
                else {
                    ordinal = false;
                }

                tkn = AlpToken.hundredTkn;
                return len + (ordinal ? 3 : 0);
            }

            return 0;
        }

        /// <summary>
        /// Recognizes noll as cardinal zero of length 4 or nulde as ordinal zero of length 5.
        /// </summary>
        private static int GetZero(string buf, ref bool ordinal) {
            if (buf.StartsWith(Alp_Zero, System.StringComparison.OrdinalIgnoreCase)) {
                ordinal = false;
                return Alp_ZeroLen;
            }

            if (buf.StartsWith(Ord_Zero, System.StringComparison.OrdinalIgnoreCase)) {
                ordinal = true;
                return Ord_ZeroLen;
            }

            return 0;
        }

        /// <summary>
        /// Matches en or ën, returns 2 and sets tkn to andTkn; val is untouched because the joining
        /// word adds nothing to the number.
        /// </summary>
        private static int GetAnd(string buf, ref AlpToken tkn) {
            if (buf.StartsWith(Alp_And, System.StringComparison.OrdinalIgnoreCase)) {
                tkn = AlpToken.andTkn;
                return Alp_AndLen;
            }

            if (buf.StartsWith(Alp_And2, System.StringComparison.OrdinalIgnoreCase)) {
                tkn = AlpToken.andTkn;
                return Alp_And2Len;
            }

            return 0;
        }

        /// <summary>
        /// Maps a LangInfo identifier to the matching constant; an unknown id yields string.Empty
        /// rather than an error.
        /// </summary>
        public static void LoadString(int id, out string s) {
            switch (id) {
                case LangInfo.DAY_NUM_ORDINAL:
                    s = DAY_NUM_ORDINAL;
                    break;
                case LangInfo.DAY_ALPHA_ORDINAL:
                    s = DAY_ALPHA_ORDINAL;
                    break;
                case LangInfo.DAY_ALPHA_ORDINAL1:
                    s = DAY_ALPHA_ORDINAL1;
                    break;
                case LangInfo.MONTH_LONG:
                    s = MONTH_LONG;
                    break;
                case LangInfo.MONTH_SHORT:
                    s = MONTH_SHORT;
                    break;
                case LangInfo.WEEKDAY_LONG:
                    s = WEEKDAY_LONG;
                    break;
                case LangInfo.WEEKDAY_SHORT:
                    s = WEEKDAY_SHORT;
                    break;
                case LangInfo.YEAR_ONE:
                    s = YEAR_ONE;
                    break;
                case LangInfo.AND_STR:
                    s = AND_STR;
                    break;
                case LangInfo.OR_STR:
                    s = OR_STR;
                    break;
                case LangInfo.NUM_MINUS:
                    s = NUM_MINUS;
                    break;
                case LangInfo.NUM_PERCENT:
                    s = NUM_PERCENT;
                    break;
                case LangInfo.THOUSANDS_SEP:
                    s = THOUSANDS_SEP;
                    break;
                case LangInfo.DECIMAL_PNT:
                    s = DECIMAL_PNT;
                    break;
                case LangInfo.NUM_FIRST_LETTERS:
                    s = NUM_FIRST_LETTERS;
                    break;
                case LangInfo.DEFAULT_DATE_FORMAT:
                    s = DEFAULT_DATE_FORMAT;
                    break;
                case LangInfo.DEFAULT_DATE_ENTRY_FORMAT:
                    s = DEFAULT_DATE_ENTRY_FORMAT;
                    break;
                default:
                    s = string.Empty;
                    break;
            }
        }

        // ----------------------------------------------------------------------------- 
        // Convert a Swedish cardinal string to a number. 
        // The length of the recognized text is copied to actLen. 
        // Returns false if the string does not start with a number word. 
        // ----------------------------------------------------------------------------- 
        public static bool DecodeCardinal(out double num, string str, out int actLen, out bool ordinal, out char spaceChar, out int gender) {
            // gender is always 0; spaceChar stays '\0' unless a separator is seen between words or
            // the default applies at the end.
            ordinal = false;
            spaceChar = '\0';
            gender = 0 /* GENDER_NEUT */;

            // Holds the first space or hyphen seen; it moves into spaceChar only when a later word
            // is consumed, so a trailing separator is not reported.
            char nextSpaceChar = '\0';
            AlpToken prevTkn = AlpToken.noneTkn;

            var strLen = str.Length;
            var len = 0;
            var maxPower = 2; // ixOnes is zero based, so the highest power accepted is ixOnes = 2
            actLen = 0;
            num = 0;

            // check for a comma
            if (str.StartsWith(Comma_Str, System.StringComparison.OrdinalIgnoreCase)) {
                // A negative length marks the decimal comma word: the caller gets -5 with num 0.
                actLen = -Comma_StrLen;
                ordinal = false;
                return true;
            }

            var status = true;
            var done = false;

            var OrdFlag = false;
            // part collects the current group, for example 5 for fem and then 500 after hundra;
            // num takes finished groups when a power word follows ones, teens or tens, and any
            // remaining part is added after the loop.
            var val = 0;
            var part = 0;
            // The loop runs to ixStr == strLen so that the '\0' read past the end finishes the
            // last token.
            for (var ixStr = 0; ixStr <= strLen && !done;) {
                var ch = ixStr < strLen ? str[ixStr] : '\0';
                if (IsAlpStart(ch)) {
                    OrdFlag = false;
                    var buf = str.Substring(ixStr);
                    switch (prevTkn) {
                        case AlpToken.noneTkn:
                        case AlpToken.hundredTkn:
                        case AlpToken.powerTkn:
                            // Zero is accepted only as the first word and ends the number at once.
                            if (prevTkn == AlpToken.noneTkn) {
                                if ((len = GetZero(buf, ref ordinal)) > 0) {
                                    ixStr += len;
                                    actLen = ixStr;
                                    done = true;
                                    continue;
                                }
                            }

                            // A power word may start the number or follow hundra. A part of 0
                            // counts as 1, so tusen alone gives 1000 and hundra tusen gives
                            // 100000. The product stays in part, so later ones, teens or tens add
                            // to it.
                            if (prevTkn == AlpToken.noneTkn || prevTkn == AlpToken.hundredTkn) {
                                if ((len = GetPower(buf, ref val, ref prevTkn, ref maxPower, ref ordinal, part)) > 0) {
                                    ixStr += len;
                                    actLen = ixStr;
                                    if (part == 0) {
                                        part = 1;
                                    }

                                    part *= val;
                                    // An ordinal word must be last, so reading one stops the scan.
                                    done = ordinal;
                                    if (nextSpaceChar != 0 && spaceChar == 0) {
                                        spaceChar = nextSpaceChar;
                                    }

                                    break;
                                }
                            }

                            // Tens are tried before teens and ones so that a longer word sharing a
                            // prefix, such as femtio over fem, wins.
                            if ((len = GetTens(buf, ref val, ref prevTkn, ref ordinal)) > 0 || (len = GetTeens(buf, ref val, ref prevTkn, ref ordinal)) > 0 || (len = GetOnes(buf, ref val, ref prevTkn, ref ordinal)) > 0) {
                                ixStr += len;
                                actLen = ixStr;
                                part += val;
                                done = ordinal;
                                if (nextSpaceChar != 0 && spaceChar == 0) {
                                    spaceChar = nextSpaceChar;
                                }
                            }
                            else if ((len = GetHundred(buf, ref prevTkn, ref ordinal)) > 0) {
                                ixStr += len;
                                actLen = ixStr;
                                if (part == 0) {
                                    part = 1;
                                }

                                part *= 100;
                                done = ordinal;
                                if (nextSpaceChar != 0 && spaceChar == 0) {
                                    spaceChar = nextSpaceChar;
                                }
                            }
                            else {
                                // Failure is reported only when the very first word is not a
                                // number word; after hundra or a power word an unknown word just
                                // ends the number.
                                status = prevTkn != AlpToken.noneTkn;
                                done = true;
                            }

                            break;
                        case AlpToken.onesTkn:
                        case AlpToken.teensTkn:
                        case AlpToken.tensTkn:
                            // After a ones word, a joining en or ën (as in fyraentjugo) or hundra
                            // may follow. The joining word advances ixStr without moving actLen,
                            // so text ending in it reports only the ones word as read.
                            if (prevTkn == AlpToken.onesTkn) {
                                if ((len = GetAnd(buf, ref prevTkn)) > 0) {
                                    ixStr += len;
                                    break;
                                }

                                if ((len = GetHundred(buf, ref prevTkn, ref ordinal)) > 0) {
                                    ixStr += len;
                                    actLen = ixStr;
                                    // For fem then hundra part becomes 500, and prevTkn is now
                                    // hundredTkn, so a following power word multiplies the whole
                                    // part.
                                    part *= 100;
                                    done = ordinal;
                                    if (nextSpaceChar != 0 && spaceChar == 0) {
                                        spaceChar = nextSpaceChar;
                                    }

                                    break;
                                }
                            }

                            // A power word after ones, teens or tens closes the group: in
                            // femtusentre, fem then tusen adds 5000 to num, part restarts at 0,
                            // tre makes part 3, and the total is 5003.
                            if ((len = GetPower(buf, ref val, ref prevTkn, ref maxPower, ref ordinal, part)) > 0) {
                                ixStr += len;
                                actLen = ixStr;
                                num += part * val;
                                part = 0;
                                done = ordinal;
                                if (nextSpaceChar != 0 && spaceChar == 0) {
                                    spaceChar = nextSpaceChar;
                                }
                            }
                            else {
                                // Any other word ends the number, and the group read so far moves
                                // into num.
                                num += part;
                                part = 0;
                                done = true;
                            }

                            break;
                        case AlpToken.andTkn:
                            // After the joining word only a tens word is accepted, added to the
                            // ones already in part; otherwise the scan ends without counting the
                            // joining word in actLen.
                            if ((len = GetTens(buf, ref val, ref prevTkn, ref ordinal)) > 0) {
                                ixStr += len;
                                actLen = ixStr;
                                part += val;
                                done = ordinal;
                                if (nextSpaceChar != 0 && spaceChar == 0) {
                                    spaceChar = nextSpaceChar;
                                }
                            }
                            else {
                                done = true;
                            }

                            break;
                    }
                }
                else if (ch == ' ' || ch == '-') {
                    // treat '-' as a space!
                    ixStr++;
                    if (OrdFlag) {
                        done = true;
                    }
                    else if (nextSpaceChar == 0) {
                        // Only the first separator is remembered; fem-tusen reports '-'.
                        nextSpaceChar = ch;
                    }
                }
                else {
                    // Any other character, including the '\0' read past the end, stops the scan.
                    done = true;
                }
            }

            // Adds the last open group. For fyraentjugo num is 0 and part is 24, giving 24, and
            // because that is under 100 with no separator seen, spaceChar becomes a space.
            num += part;
            if (num < 100 && spaceChar == 0) {
                spaceChar = SepChar;
            }

            return status;
        }

        /// <summary>
        /// Writes the whole part of num as one unbroken word, building three-digit groups from the
        /// lowest up and placing each before the text already built; the result is both returned
        /// and stored in numStr.
        /// </summary>
        public static string EncodeCardinal(double num, out string numStr, bool ordinal, char spaceChar, int gender, int country) {
            numStr = string.Empty;

            var strSepChar = spaceChar != 0 ? spaceChar.ToString() : string.Empty;

            var str = string.Empty;
            string retStr;
            double intgr;

            // The digits written come from intgr, computed from num plus 0.05; no fractional
            // digits are ever written.
            EvmeDex.Platform.Utility.Util.Modf(num + 0.05, out intgr);
            var iNum = intgr;
            if (iNum == 0) {
                numStr = ordinal ? Ord_Zero : Alp_Zero;
            }
            else if (num > MAX_VALUE) {
                numStr = "groter dan honderd miljard";
            }
            else {
                // ordered stays true only until the first non-zero group is written; count is the
                // group index, 0 for units, 1 for thousands and so on.
                var ordered = ordinal;
                var count = 0;
                while ((int)iNum != 0) {
                    double quo;
                    // Taking quo as the whole part of iNum / 1000, parts is the lowest three
                    // digits: for 24005 the first pass gives 5 and leaves iNum at 24.005, the next
                    // gives 24, and the loop ends once iNum falls below 1.
                    EvmeDex.Platform.Utility.Util.Modf(iNum / 1000.0, out quo);
                    var parts = (int)(iNum - quo * 1000.0);
                    iNum = iNum / 1000.0;
                    if (parts > 0) {
                        str = string.Empty;
                        // Only the lowest non-zero group takes ordinal endings, because ordered is
                        // cleared after the first group is written.
                        var ordFlag = ordered && count == 0;
                        // A group above 1 takes the plural power word, as in tvåmiljoner against
                        // enmiljon.
                        var multFlag = parts > 1;
                        // Hundreds are the ones word for the hundreds digit followed by hundra, so
                        // 300 gives trehundra. ste is added only for an ordinal group that ends on
                        // an exact hundred, since count is 0 whenever ordFlag holds.
                        if (parts > 99) {
                            str = s_alp_Ones[parts / 100 - 1];
                            str += Alp_Hundred;
                            parts %= 100;
                            if (count != 0 || parts == 0) {
                                if (ordFlag) {
                                    str += "ste";
                                }
                            }
                        }

                        // Covers 1 to 9 and 20 to 99, while 10 to 19 use the teens table. The ones
                        // word precedes the tens word, joined by en or ën, so 24 is fyraentjugo
                        // and 22 is tvåëntjugo; the ordinal ones form is used only when no tens
                        // word follows to carry the ending.
                        if (parts > 19 || parts < 10) {
                            var iTens = parts / 10;
                            parts %= 10;
                            if (parts != 0) {
                                var ixOnes = parts - 1;
                                str += ordFlag && iTens == 0 ? s_ord_Ones[ixOnes] : s_alp_Ones[ixOnes];
                            }

                            if (iTens != 0) {
                                if (parts != 0) {
                                    // put 'en' or 'ën' between ones and tens
                                    str += parts != 2 && parts != 3 ? Alp_And : Alp_And2; // en | ën
                                }

                                var ixTens = iTens - 2;
                                str += ordFlag ? s_ord_Tens[ixTens] : s_alp_Tens[ixTens];
                            }
                        }
                        else if (parts > 9) {
                            var ixTeens = parts - 10;
                            str += ordFlag ? s_ord_Teens[ixTeens] : s_alp_Teens[ixTeens];
                        }

                        // Groups above the units get their power word; when this is the lowest
                        // non-zero group of an ordinal, the ordinal power word is used, so ordinal
                        // 2000 is två followed by the ordinal thousands word.
                        if (count != 0) {
                            string pwr;
                            if (ordered) {
                                pwr = s_ord_Powers_Of_Ten[count - 1];
                            }
                            else {
                                pwr = multFlag ? s_alp_Mult_Powers_Of_Ten[count - 1] : s_alp_One_Powers_Of_Ten[count - 1];
                            }

                            str += pwr;
                        }

                        // Each new, higher group goes in front of the text built so far, with no
                        // separator between groups.
                        retStr = numStr;
                        numStr = str;
                        numStr += retStr;
                        ordered = false;
                    }

                    count++;
                }
            }

            return numStr;
        }

        /// <summary>
        /// Returns 1, the suffix length, when buf starts with e or E, otherwise 0; val is not used,
        /// and a null or empty buf gives 0.
        /// </summary>
        public static int IsOrdinalSuffix(int val, string buf) {
            // "e" is the only ordinal suffix
            return !string.IsNullOrEmpty(buf) && (buf[0] == 'e' || buf[0] == 'E') ? 1 : 0;
        }

        /// <summary>
        /// Always yields e whatever val is, matching the digit-form day ordinals such as 1e.
        /// </summary>
        public static void GetOrdinalSuffix(int val, out string buf) {
            buf = "e";
        }
        
        /// <summary>
        /// Returns mergeText unchanged for this language; a is not read.
        /// </summary>
        public static string CheckAndUpdateCurrencyToSingular(double a, string mergeText) {
            return mergeText;
        }
    }
}
