/*
 * Holds the Dutch number and date wording for the language layer and converts between Dutch number
 * words and numeric values. LoadString returns tilde-separated word lists and format strings by
 * id. DecodeCardinal scans text left to right with a small token state machine, using the Get*
 * matchers on each remaining substring and keeping a running group value before adding it to the
 * total. EncodeCardinal goes the other way: it splits the whole part into three-digit periods from
 * the lowest up and builds words for each period. The cardinal and ordinal word tables and their
 * parallel length arrays are shared by both directions.
 */
using System;

namespace EvmeDex.Platform.Language
{
    internal static class LangNld
    {

        /// <summary>
        /// Maps a LangInfo id to one of the constants below; ids not listed produce an empty string
        /// rather than an error.
        /// </summary>
        public static void LoadString(int id, out string s)
        {
            switch (id)
            {
                case LangInfo.DAY_NUM_ORDINAL: s = DAY_NUM_ORDINAL; break;
                case LangInfo.DAY_ALPHA_ORDINAL: s = DAY_ALPHA_ORDINAL; break;
                case LangInfo.DAY_ALPHA_ORDINAL1: s = DAY_ALPHA_ORDINAL1; break;
                case LangInfo.MONTH_LONG: s = MONTH_LONG; break;
                case LangInfo.MONTH_SHORT: s = MONTH_SHORT; break;
                case LangInfo.WEEKDAY_LONG: s = WEEKDAY_LONG; break;
                case LangInfo.WEEKDAY_SHORT: s = WEEKDAY_SHORT; break;
                case LangInfo.YEAR_ONE: s = YEAR_ONE; break;
                case LangInfo.AND_STR: s = AND_STR; break;
                case LangInfo.OR_STR: s = OR_STR; break;
                case LangInfo.NUM_MINUS: s = NUM_MINUS; break;
                case LangInfo.NUM_PERCENT: s = NUM_PERCENT; break;
                case LangInfo.THOUSANDS_SEP: s = THOUSANDS_SEP; break;
                case LangInfo.DECIMAL_PNT: s = DECIMAL_PNT; break;
                case LangInfo.NUM_FIRST_LETTERS: s = NUM_FIRST_LETTERS; break;
                case LangInfo.DEFAULT_DATE_FORMAT: s = DEFAULT_DATE_FORMAT; break;
                case LangInfo.DEFAULT_DATE_ENTRY_FORMAT: s = DEFAULT_DATE_ENTRY_FORMAT; break;
                default: s = string.Empty; break;
            }
        }

        #region public API

        /// <summary>
        /// Kinds of word DecodeCardinal can have just matched; the previous kind decides which
        /// words may legally follow.
        /// </summary>
        private enum AlpToken
        { noneTkn, onesTkn, teensTkn, tensTkn, hundredTkn, powerTkn, andTkn };

        /// <summary>
        /// Thirty-one numeric day ordinals with the Dutch "e" suffix, separated by "~", matching
        /// what GetOrdinalSuffix returns.
        /// </summary>
        private const string DAY_NUM_ORDINAL =
                                  "1e~2e~3e~4e~5e~6e~7e~8e~9e~10e" +
                                 "~11e~12e~13e~14e~15e~16e~17e~18e~19e~20e" +
                                 "~21e~22e~23e~24e~25e~26e~27e~28e~29e~30e" +
                                 "~31e" ;

        /// <summary>
        /// Day-of-month ordinals for 1 to 18; DAY_ALPHA_ORDINAL1 continues from 19 to 31, so the
        /// two lists together give 31 entries.
        /// </summary>
        private const string DAY_ALPHA_ORDINAL =
                                  "eerste~tweede~derde~vierde~vijfde~zesde~zevende~achtste~negende~tiende" +
                                 "~elfde~twaalfde~dertiende~veertiende~vijftiende~zestiende~zeventiende~achtiende" ;

        private const string DAY_ALPHA_ORDINAL1 =
                                 "negentiende~twintigste~eenentwintigste~tweeentwintigste~drieentwintigste" +
                                 "~vierentwintigste~vijfentwintigste~zesentwintigste~zevenentwintigste~achtentwintigste" +
                                 "~negenentwintigste~dertigste~eenendertigste" ;

        private const string MONTH_LONG =
                                 "januari~februari~maart~april~mei~juni" +
                                 "~juli~augustus~september~oktober~november~december" ;

        private const string MONTH_SHORT =
                                 "jan~feb~mrt~apr~mei~jun~jul~aug~sept~okt~nov~dec";

        private const string WEEKDAY_LONG =
                                 "zondag~maandag~dinsdag~woensdag~donderdag~vrijdag~zaterdag";

        private const string WEEKDAY_SHORT =
                                 "zo~ma~di~wo~do~vr~za";

        /// <summary>
        /// Tilde-separated word list returned for the YEAR_ONE id.
        /// </summary>
        private const string YEAR_ONE = "een~twee";

        /// <summary>
        /// The two "%s" markers stand for the operands placed around the conjunction.
        /// </summary>
        private const string AND_STR = "%sen%s";
        private const string OR_STR = "%sof%s";
        private const string NUM_MINUS = "minus";
        private const string NUM_PERCENT = "percent";
        /// <summary>
        /// Dutch number formatting groups thousands with a period and uses a comma as the decimal
        /// point.
        /// </summary>
        private const string THOUSANDS_SEP = ".";
        private const string DECIMAL_PNT = ",";
        /// <summary>
        /// These are the uppercase initials of the cardinal ones words een through negen, with the
        /// initials each word shares listed once.
        /// </summary>
        private const string NUM_FIRST_LETTERS = "ETDVZAN";
        private const string DEFAULT_DATE_FORMAT = "d mmmm yyyy";
        private const string DEFAULT_DATE_ENTRY_FORMAT = "d-m-yyyy";
        /// <summary>
        /// One hundred billion ("honderd miljard"); EncodeCardinal substitutes a fixed phrase for
        /// any value above this.
        /// </summary>
        private const double MAX_VALUE = 100000000000.0;
        #endregion public API

        #region private

        //words dealing with cardinal numbers

        private const string Alp_Zero = "nul";
        /// <summary>
        /// Each *Len field or array holds the character count of its word, so a matcher can return
        /// how far to advance without recomputing lengths.
        /// </summary>
        private const int Alp_ZeroLen = 3;
        /// <summary>
        /// Indexed by ones digit: entry 0 is ten, entry 9 is nineteen; the trailing null sits
        /// beyond the ten entries the loops read.
        /// </summary>
        private static readonly string[] s_alp_Teens = new string[]
                       {"tien", "elf", "twaalf", "dertien", "veertien", "vijftien",
                       "zestien", "zeventien", "achttien", "negentien", 
                       null };
        private static readonly int[] s_alp_TeensLen = new int[]
                       { 4, 3, 6, 7, 8, 8, 7, 9, 8, 9 };
        /// <summary>
        /// Entry i holds the word for i + 1, so a digit d is looked up at d - 1.
        /// </summary>
        private static readonly string[] s_alp_Ones = new string[]
                       {"een", "twee", "drie", "vier", "vijf", "zes", "zeven", "acht",
                       "negen", 
                       null };
        /// <summary>
        /// Every character a recognized number word can begin with, including the accented forms
        /// that open "ën" and "één"; DecodeCardinal only tries to match words at these characters.
        /// </summary>
        private const string Alp_Start = "tedvzanhmbëé";
        /// <summary>
        /// The length arrays run parallel to their word arrays and must be edited together with
        /// them.
        /// </summary>
        private static readonly int[] s_alp_OnesLen = new int[]
                       { 3, 4, 4, 4, 4, 3, 5, 4, 5 };
        /// <summary>
        /// Entry i holds the word for (i + 2) * 10, from twenty at index 0 to ninety at index 7.
        /// </summary>
        private static readonly string[] s_alp_Tens = new string[]
                       {"twintig",  "dertig",  "veertig",  "vijftig", 
                       "zestig",  "zeventig",  "tachtig",  "negentig", 
                       null };
        private static readonly int[] s_alp_TensLen = new int[] { 7, 6, 7, 7, 6, 8, 7, 8 };
        private const string Alp_Hundred = "honderd";
        private const int Alp_HundredLen = 7;
        /// <summary>
        /// Entry i is 1000 raised to i + 1: duizend is 10^3, miljoen 10^6, and so on.
        /// </summary>
        private static readonly string[] s_alp_Powers_Of_Ten = new string[]
                       {"duizend",  "miljoen",  "miljard",  "biljoen",  "biljard", 
                       null };

        //words dealing with ordinal numbers

        private const string Ord_Zero = "nulde";
        private const int Ord_ZeroLen = 5;
        /// <summary>
        /// Parallel to s_alp_Powers_Of_Ten, with the same index-to-power mapping.
        /// </summary>
        private static readonly string[] s_ord_Powers_Of_Ten = new string[]
                       {"duizendste", "miljoenste", "miljardste", "biljoenste", "biljardste"};
        private static readonly string[] s_ord_Ones = new string[]
                       {"eerste", "tweede", "derde", "vierde", "vijfde", "zesde", 
                       "zevende", "achtste", "negende"};
        private static readonly int[] s_ord_OnesLen = new int[]
                       { 6, 6, 5, 6, 6, 5, 7, 7, 7 };
        private static readonly string[] s_ord_Teens = new string[]
                       {"tiende", "elfde", "twaalfde", "dertiende", "veertiende", "vijftiende", 
                       "zestiende", "zeventiende", "achttiende", "negentiende"};
        private static readonly int[] s_ord_TeensLen = new int[]
                       {6, 5, 8, 9, 10, 10, 9, 11, 10, 11 };
        private static readonly string[] s_ord_Tens = new string[]
                       {"twintigste",  "dertigste",  "veertigste",  "vijftigste", 
                       "zestigste",  "zeventigste",  "tachtigste",  "negentigste"};
        private static readonly int[] s_ord_TensLen = new int[]
                       {10, 9, 10, 10, 9, 11, 10, 11};

        /// <summary>
        /// "en" joins a ones digit to a tens word, as in "vijfentwintig"; the "ën" form below is
        /// used after twee and drie.
        /// </summary>
        private const string Alp_And = "en";
        private const int Alp_AndLen = 2;

        private const string Alp_And2 = "ën";
        private const int Alp_And2Len = 2;

        private const string Comma_Str = "komma";
        private const int Comma_StrLen = 5;

        private const char SepChar = ' ';

        #region casting helper methods

        /// <summary>
        /// Case-insensitive test against Alp_Start; a character outside that set ends word
        /// matching.
        /// </summary>
        private static bool IsAlpStart(char ch)
        {
            return Alp_Start.IndexOf(Char.ToLower(ch)) < 0 ? false : true;
        }


        /// <summary>
        /// Tries ones from 1 to 9 and returns the matched length, or 0 with nothing changed. The
        /// ordinal form is tested first because "achtste", "zevende" and "negende" begin with their
        /// cardinal forms and must win the longer match.
        /// </summary>
        private static int GetOnes(string buf, ref int val, ref AlpToken tkn, ref bool ordinal)
        {
            for (int i = 1; i <= 9; i++)
            {
                if (buf.StartsWith(s_ord_Ones[i - 1], StringComparison.OrdinalIgnoreCase))
                {
                    val = i;
                    tkn = AlpToken.onesTkn;
                    ordinal = true;
                    return s_ord_OnesLen[i - 1];
                }
                else if (buf.StartsWith(s_alp_Ones[i - 1], StringComparison.OrdinalIgnoreCase))
                {
                    val = i;
                    tkn = AlpToken.onesTkn;
                    ordinal = false;
                    return s_alp_OnesLen[i - 1];
                }
            }
            // The accented "één" does not appear in s_alp_Ones, so it is matched separately as a
            // cardinal 1 of length 3.
            if (buf.StartsWith("één", StringComparison.OrdinalIgnoreCase))
            {
                val = 1;
                tkn = AlpToken.onesTkn;
                ordinal = false;
                return 3;
            }
            return 0;
        }


        /// <summary>
        /// Same pattern as GetOnes for 10 to 19: the ordinal is tested before the cardinal, val
        /// receives the number itself, and 0 is returned when nothing matches.
        /// </summary>
        private static int GetTeens(string buf, ref int val, ref AlpToken tkn, ref bool ordinal)
        {
            for (int i = 10; i <= 19; i++)
            {
                if (buf.StartsWith(s_ord_Teens[i - 10], StringComparison.OrdinalIgnoreCase))
                {
                    val = i;
                    tkn = AlpToken.teensTkn;
                    ordinal = true;
                    return s_ord_TeensLen[i - 10];
                }
                else if (buf.StartsWith(s_alp_Teens[i - 10], StringComparison.OrdinalIgnoreCase))
                {
                    val = i;
                    tkn = AlpToken.teensTkn;
                    ordinal = false;
                    return s_alp_TeensLen[i - 10];
                }
            }
            return 0;
        }


        /// <summary>
        /// Matches twenty to ninety and sets val to i * 10; for example "dertigste" gives val 30
        /// with ordinal true and length 9.
        /// </summary>
        private static int GetTens(string buf, ref int val, ref AlpToken tkn, ref bool ordinal)
        {
            for (int i = 2; i <= 9; i++)
            {
                if (buf.StartsWith(s_ord_Tens[i - 2], StringComparison.OrdinalIgnoreCase))
                {
                    val = i * 10;
                    tkn = AlpToken.tensTkn;
                    ordinal = true;
                    return s_ord_TensLen[i - 2];
                }
                else if (buf.StartsWith(s_alp_Tens[i - 2], StringComparison.OrdinalIgnoreCase))
                {
                    val = i * 10;
                    tkn = AlpToken.tensTkn;
                    ordinal = false;
                    return s_alp_TensLen[i - 2];
                }
            }
            return 0;
        }


        /// <summary>
        /// Only power indexes 0 through maxPower are tried. On a match, val becomes 1000^(i+1), and
        /// maxPower drops to i - 1, so later powers in the same number must be smaller. For
        /// example, after "miljoen" (i = 1) only "duizend" can follow.
        /// </summary>
        private static int GetPower(string buf, ref int val, ref AlpToken tkn,
                             ref int maxPower, ref bool ordinal, int mult)
        {
            int i, len, tmpPower = 1;

            ordinal = false;
            // tmpPower grows by one factor of 1000 on each pass, so it always equals the power of
            // the index being tested.
            for (i = 0; i <= maxPower; i++)
            {
                tmpPower *= 1000;
                len = s_ord_Powers_Of_Ten[i].Length;
                if (buf.StartsWith(s_ord_Powers_Of_Ten[i], StringComparison.OrdinalIgnoreCase))
                    ordinal = true;
                else
                {
                    len = s_alp_Powers_Of_Ten[i].Length;
                    if (!buf.StartsWith(s_alp_Powers_Of_Ten[i], StringComparison.OrdinalIgnoreCase))
                        len = 0;
                }

                if (len != 0)
                {
                    val = tmpPower;
                    tkn = AlpToken.powerTkn;
                    maxPower = i - 1;
                    return len;
                }
            }
            return 0;
        }

        /// <summary>
        /// Matches "honderd" and treats a following "ste" as the ordinal "honderdste". The bound
        /// check needs index oLen + 2 to exist, so for the 10-character "honderdste" it tests 9
        /// &lt; 10 and returns 10.
        /// </summary>
        private static int GetHundred(string buf, ref AlpToken tkn, ref bool ordinal)
        {
            int oLen = Alp_Hundred.Length;
            if (buf.StartsWith(Alp_Hundred, StringComparison.OrdinalIgnoreCase))
            {
                if (((oLen + 2) < buf.Length) &&
                    (Char.ToUpper(buf[oLen]) == 'S') &&
                    (Char.ToUpper(buf[oLen + 1]) == 'T') &&
                    (Char.ToUpper(buf[oLen + 2]) == 'E'))
                    ordinal = true;
                else
                    ordinal = false;
                tkn = AlpToken.hundredTkn;
                return oLen + (ordinal ? 3 : 0);
            }

            return 0;
        }

        /// <summary>
        /// The cardinal "nul" is tested before the ordinal "nulde".
        /// </summary>
        private static int GetZero(string buf, ref bool ordinal)
        {
            if (buf.StartsWith(Alp_Zero, StringComparison.OrdinalIgnoreCase))
            {
                ordinal = false;
                return Alp_ZeroLen;
            }
            if (buf.StartsWith(Ord_Zero, StringComparison.OrdinalIgnoreCase))
            {
                ordinal = true;
                return Ord_ZeroLen;
            }
            return 0;
        }


        /// <summary>
        /// Accepts either conjunction form and returns its length of 2; the caller does not move
        /// actLen past it, so a dangling "en" is not counted as part of the number.
        /// </summary>
        private static int GetAnd(string buf, ref AlpToken tkn)
        {
            if (buf.StartsWith(Alp_And, StringComparison.OrdinalIgnoreCase))
            {
                tkn = AlpToken.andTkn;
                return Alp_AndLen;
            }
            else if (buf.StartsWith(Alp_And2, StringComparison.OrdinalIgnoreCase))
            {
                tkn = AlpToken.andTkn;
                return Alp_And2Len;
            }
            return 0;
        }

        #endregion casting helper methods
        #region decoding-related helper methods

        // decodes a Dutch number into its double equivalent; returns true if success
        // a negative actLen indicates that str starts with the decimal 'comma' word
        public static bool DecodeCardinal(out double num,
                                        string str,
                                        out int actLen,
                                        out bool ordinal,
                                        out char spaceChar,
                                        out int gender)
        {
            // Index i is the highest power of ten still allowed, starting at 2 (miljard). j
            // accumulates the current group below the next power word, k receives each matched
            // word's value, num collects completed groups, and actr is the scan position.
            int len;
            int n = str.Length, i = 2, j = 0, k = 0, actr = 0;
            bool retBool = true, done = false, sawWhiteSpace = false;
            ordinal = false;
            spaceChar = (char)0;
            gender = 0;
            char prevSpace = (char)0;
            AlpToken prevTkn = AlpToken.noneTkn;

            actLen = 0;
            num = 0;

            // A leading "komma" is reported alone through a negative actLen, so the caller can
            // handle the decimal part.
            if (str.StartsWith(Comma_Str, StringComparison.OrdinalIgnoreCase))
            {
                actLen = -Comma_StrLen;
                ordinal = false;
                return true;
            }
            // The loop runs one step past the end and reads '\0' there, so a number that ends the
            // string still reaches the code that closes the final group.
            while (actr <= n && !done)
            {
                char ch = (actr < n) ? str[actr] : '\0';
                if (IsAlpStart(ch))
                {
                    sawWhiteSpace = false;
                    string subStr = str.Substring(actr);
                    switch (prevTkn)
                    {
                        case AlpToken.noneTkn:
                        case AlpToken.hundredTkn:
                        case AlpToken.powerTkn:

                            // After nothing, "honderd" or a power word, the order is: zero (only
                            // at the start), then a power (only at the start or after honderd),
                            // then tens, teens and ones with the longer words first, and finally
                            // honderd.
                            if (prevTkn == AlpToken.noneTkn && ((len = GetZero(subStr, ref ordinal)) > 0))
                            {
                                actr += len;
                                actLen = actr;
                                done = true;
                                break;
                            }
                            else
                                if (((prevTkn == AlpToken.noneTkn) || (prevTkn == AlpToken.hundredTkn)) &&
                                    ((len = GetPower(subStr, ref k, ref prevTkn, ref i, ref ordinal, j)) > 0))
                            {
                                // A power with nothing before it counts as 1 of that power. For
                                // example, "duizend" makes j = 1 * 1000, and "honderdduizend"
                                // multiplies j = 100 by 1000.
                                actr += len;
                                actLen = actr;
                                if (j == 0)
                                    j = 1;
                                j *= k;
                                done = ordinal;
                                if (prevSpace != (char)0 && spaceChar == (char)0)
                                    spaceChar = prevSpace;
                            }
                            else if ((((len = GetTens(subStr, ref k, ref prevTkn, ref ordinal)) > 0) ||
                                ((len = GetTeens(subStr, ref k, ref prevTkn, ref ordinal)) > 0) ||
                                ((len = GetOnes(subStr, ref k, ref prevTkn, ref ordinal)) > 0)))
                            {
                                // For example, "tweehonderd drie" gives j = 200 after honderd,
                                // then adds 3 here to reach 203.
                                actr += len;
                                actLen = actr;
                                j += k;
                                done = ordinal;
                                if (prevSpace != (char)0 && spaceChar == (char)0)
                                    spaceChar = prevSpace;
                            }
                            else
                                if ((len = GetHundred(subStr, ref prevTkn, ref ordinal)) > 0)
                                {
                                    // A bare "honderd" also starts from 1, giving 100.
                                    actr += len;
                                    actLen = actr;
                                    if (j == 0) j = 1;
                                    j *= 100;
                                    done = ordinal;
                                    if (prevSpace != (char)0 && spaceChar == (char)0)
                                        spaceChar = prevSpace;
                                }
                                else
                                {
                                    // Failure is reported only when the very first word is
                                    // unrecognized; a stray word after a valid prefix ends the
                                    // scan successfully.
                                    retBool = (prevTkn != AlpToken.noneTkn);
                                    done = true;
                                }
                            break;
                        case AlpToken.onesTkn:
                        case AlpToken.teensTkn:
                        case AlpToken.tensTkn:
                            // After a ones word, "en" or "ën" may lead to a tens word, and honderd
                            // multiplies the ones digit, as in "drie" + "honderd" = 300.
                            if (prevTkn == AlpToken.onesTkn)
                                if ((len = GetAnd(subStr, ref prevTkn)) > 0)
                                {
                                    actr += len;
                                    break;
                                }
                                else
                                    if ((len = GetHundred(subStr, ref prevTkn, ref ordinal)) > 0)
                                {
                                    actr += len;
                                    actLen = actr;
                                    j *= 100;
                                    done = ordinal;
                                    if (prevSpace != (char)0 && spaceChar == (char)0)
                                        spaceChar = prevSpace;
                                    break;
                                }

                            // A power word closes the current group: "drieduizend" adds 3 * 1000
                            // to num and resets j so a lower group can start.
                            if ((len = GetPower(subStr, ref k, ref prevTkn, ref i, ref ordinal, j)) > 0)
                            {
                                actr += len;
                                actLen = actr;
                                num += j * k;
                                j = 0;
                                done = ordinal;
                                if (prevSpace != (char)0 && spaceChar == (char)0)
                                    spaceChar = prevSpace;
                            }
                            else
                            {
                                // Any other word after ones, teens or tens ends the number, with
                                // the group value kept.
                                num += j;
                                j = 0;
                                done = true;
                            }
                            break;
                        // Only a tens word may follow the conjunction: "eenentwintig" gives 1 + 20
                        // = 21.
                        case AlpToken.andTkn:
                            if ((len = GetTens(subStr, ref k, ref prevTkn, ref ordinal)) > 0)
                            {
                                actr += len;
                                actLen = actr;
                                j += k;
                                done = ordinal;
                                if (prevSpace != (char)0 && spaceChar == (char)0)
                                    spaceChar = prevSpace;
                            }
                            else
                            {
                                done = true;
                            }
                            break;
                    }
                }
                else
                {
                    // A space or hyphen is skipped, and the first one seen is remembered so that
                    // it becomes spaceChar once the next word matches.
                    if ((ch == SepChar) ||
                        (ch == '-')) // number delimiters
                    {
                        ++actr;
                        if (sawWhiteSpace)
                            done = true;
                        else if (prevSpace == (char)0)
                            prevSpace = ch;
                    }
                    else
                        done = true;
                }
            }

            // Folds the still-open group into the total, for example the 203 in "tweehonderd
            // drie".
            num += j;

            // Values under 100 with no recorded delimiter default to a space separator.
            if ((num < 100) && (spaceChar == (char)0))
                spaceChar = ' ';

            return retBool;

        }

        /// <summary>
        /// The integer part is taken from the out argument of Util.Modf applied to num + .05.
        /// </summary>
        private static double GetIntPart(double num)
        {
            double intPart;
            EvmeDex.Platform.Utility.Util.Modf(num + .05, out intPart);
            return intPart;
        }


        /// <summary>
        /// Returns the lowest three-digit period and divides the remainder by 1000 without
        /// truncating. For example, 1234567 yields 567 and leaves 1234.567; the next calls yield
        /// 234 and then 1, leaving a value whose cast to long is 0.
        /// </summary>
        private static int GetNextPeriodValue(ref double valueYetToSpell)
        {
            double t;
            EvmeDex.Platform.Utility.Util.Modf(valueYetToSpell / 1000, out t);

            int three = (int)(valueYetToSpell - (t * 1000));
            valueYetToSpell = valueYetToSpell / 1000;

            return three;
        }
        #endregion decoding-related helper methods
        #region encoding-related helper methods

        /// <summary>
        /// Periods are spelled from the lowest up and each is prepended to numStr. count is the
        /// period index that chooses the power word, and ordinal forms apply only to the lowest
        /// non-zero period and its power. For example, 2021 becomes "eenentwintig", then
        /// "tweeduizend " is prepended, giving "tweeduizend eenentwintig".
        /// </summary>
        public static string EncodeCardinal(double num, out string numStr,
                                              bool ordinal, char spaceChar, int gender, int country)
        {

            numStr = string.Empty;

            string powerStr = string.Empty;
            string retStr;
            int j, k;
            // Zero and the over-limit check use intPart and num respectively.
            double intPart = GetIntPart(num);

            if (intPart == 0)
                numStr = ordinal ? Ord_Zero : Alp_Zero;
            else if (num > MAX_VALUE)
                numStr = "groter dan honderd miljard";
            else
            {
                // Cleared after the first non-zero period, so only the rightmost spelled period
                // can be ordinal.
                bool fOrdinalize = ordinal;
                double partToSpell = intPart;
                short count = 0;

                // Zero periods still advance count, so 1000 skips period 0 and spells period 1
                // with "duizend".
                while ((long)partToSpell != 0)
                {
                    int ioSpell = GetNextPeriodValue(ref partToSpell);
                    if (ioSpell > 0)
                    {
                        retStr = string.Empty;
                        // Ordinal digit words are used only in period 0. When lower periods are
                        // zero, the ordinal still reaches the power word through fOrdinalize, so
                        // an ordinal 1000 becomes "duizendste".
                        bool fOrdinalizeCurrent = fOrdinalize && count == 0;
                        var hundreds = ioSpell / 100;
                        var tens = (ioSpell / 10) % 10;
                        var ones = ioSpell % 10;
                        if (hundreds > 0)
                        {
                            // A lone hundred is written "honderd", not "eenhonderd"; from two
                            // hundred up the digit is prefixed, as in "tweehonderd".
                            if (hundreds >= 2)
                                retStr += s_alp_Ones[hundreds - 1];
                            retStr += Alp_Hundred;
                            if (tens == 0 && ones == 0 && fOrdinalizeCurrent)
                                retStr += "ste";
                        }
                        // In this branch the ones word comes before the tens word, as in
                        // "vijfenveertig" for 45.
                        if (tens == 0 || tens > 1)
                        {
                            // A single thousand is written "duizend", not "eenduizend": period 1
                            // equal to exactly 1 gets no ones word.
                            if (ones > 0
                                && !(count == 1 && ones == 1 && tens == 0 && hundreds == 0))
                            {
                                // The whole number 1, as a cardinal, uses the accented "één".
                                if (intPart == 1 && !fOrdinalizeCurrent)
                                    retStr += "één";
                                else
                                    retStr += (fOrdinalizeCurrent && tens == 0 ? s_ord_Ones : s_alp_Ones)[ones - 1];
                            }
                            if (tens > 1)
                            {
                                // "ën" follows twee and drie, as in "tweeëntwintig" and
                                // "drieëndertig"; other ones digits take "en".
                                if (ones > 0)
                                    retStr += ones == 2 || ones == 3 ? Alp_And2 : Alp_And;
                                // With an ordinal, only the tens word takes the ordinal ending, as
                                // in "eenentwintigste".
                                retStr += (fOrdinalizeCurrent ? s_ord_Tens : s_alp_Tens)[tens - 2];
                            }
                        }
                        else if (tens == 1)
                            retStr += (fOrdinalizeCurrent ? s_ord_Teens : s_alp_Teens)[ones];
                        // Periods from millions up are set off by spaces on both sides, for
                        // example "twee miljoen "; thousands attach directly, as in "tweeduizend
                        // ".
                        if (count > 0)
                        {
                            if (fOrdinalize)
                                powerStr = s_ord_Powers_Of_Ten[count - 1];
                            else
                                powerStr = s_alp_Powers_Of_Ten[count - 1];
                            j = retStr.Length - 1;
                            if (j > 0 && count > 1)
                                if (retStr[j] != (char)0 && retStr[j] != SepChar)
                                    retStr = retStr + SepChar;
                            retStr = retStr + powerStr + SepChar;
                        }
                        // Prepending keeps the higher periods to the left of the lower ones
                        // already spelled.
                        numStr = retStr + numStr;
                        fOrdinalize = false;
                    }
                    count++;
                }

            }

            // Removes the single trailing separator left after a power word, so 1000 yields
            // "duizend".
            k = numStr.Length - 1;
            if (k >= 0 && numStr[k] == SepChar)
                numStr = numStr.Substring(0, k);

            return numStr;
        }
        #endregion encoding-related helper methods

        // check the buff for an ordinal suffix
        public static int IsOrdinalSuffix(int val, string buf)
        {
            // The result depends only on whether buf starts with "e" or "E", the Dutch numeric
            // ordinal suffix, as in "3e"; 1 is returned for a match and 0 for empty or other
            // input.
            if (string.IsNullOrEmpty(buf))
                return 0;
            if (buf[0] == 'e' || buf[0] == 'E')
                return 1;

            return 0;
        }


        /// <summary>
        /// Every value receives the same suffix "e".
        /// </summary>
        public static void GetOrdinalSuffix(int val, out string buf)
        {
            buf = "e";
        }

        /// <summary>
        /// Returns mergeText unchanged whatever the amount.
        /// </summary>
        public static string CheckAndUpdateCurrencyToSingular(double a, string mergeText)
        {
            return mergeText;
        }
        #endregion private
    }
}
