/*
 * Gives English wording for numbers, ordinals, dates and lists through static members that share
 * only read-only tables. DecodeCardinal reads spelled-out numbers into a double. It classifies
 * each word with the Get* helpers according to the token read before it. EncodeCardinal goes the
 * other way, building words three digits at a time, and the zero word chosen while decoding
 * travels back to it through spaceChar. Ordinal suffixes, a table of fixed strings keyed by
 * LangInfo ids, and singular currency wording through CurrencyFormatterService complete the class.
 */
using System;
using System.Collections.Generic;
using System.Text;
using EvmeDex.Platform.Language.Currency;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Language
{
	internal static class LangEng
	{
		/// <summary>
		/// Kind of the last accepted word; DecodeCardinal switches on it to decide which words may
		/// come next.
		/// </summary>
		private enum AlpToken
		{
			noneTkn = 0,
			onesTkn, teensTkn, tensTkn,
			hundredTkn,
			powerTkn,
			andTkn
		}

		/// <summary>
		/// Order matters: DecodeCardinal stores the matched zero word as spaceChar, offset from a
		/// space, and EncodeCardinal subtracts a space to read it back, so ' ' gives "no", '!'
		/// gives "zero" and '"' gives "none".
		/// </summary>
		static readonly string[] s_alp_Zero = new string[] { "no", "zero", "none", null };	
		/// <summary>
		/// Ones, teens and tens are looked up at value minus 1, 10 and 2; the trailing null entries
		/// lie past the ranges the loops use.
		/// </summary>
		static readonly string[] s_alp_Teens = new string[] { "ten", "eleven", "twelve", "thirteen", "fourteen", "fifteen", "sixteen", "seventeen", "eighteen", "nineteen", null};
		static readonly string[] s_alp_Ones = new string[] { "one", "two", "three", "four", "five", "six", "seven", "eight", "nine", null };
		static readonly string[] s_alp_Tens = new string[] { "twenty", "thirty", "forty", "fifty", "sixty", "seventy", "eighty", "ninety", null };
		/// <summary>
		/// Indexes 0, 1 and 2 stand for 10^3, 10^6 and 10^9; GetPower and EncodeCardinal both rely
		/// on this order.
		/// </summary>
		static readonly string[] s_alp_Powers_Of_Ten = new string[] { "thousand", "million", "billion", null };

		/// <summary>
		/// Each ordinal table lines up with its cardinal table at the same index, so one loop index
		/// can try both forms.
		/// </summary>
		static readonly string[] s_ord_Ones = new string[] { "first", "second", "third", "fourth", "fifth", "sixth", "seventh", "eighth", "ninth" };
		static readonly string[] s_ord_Teens = new string[] { "tenth", "eleventh", "twelfth", "thirteenth", "fourteenth", "fifteenth", "sixteenth", "seventeenth", "eighteenth", "nineteenth" };
		static readonly string[] s_ord_Tens = new string[] { "twentieth", "thirtieth", "fortieth", "fiftieth", "sixtieth", "seventieth", "eightieth", "ninetieth" };

		/// <summary>
		/// Tilde-separated lists returned by LoadString; the spelled day ordinals are split across
		/// two strings, 1 to 18 and 19 to 31.
		/// </summary>
		private const string DAY_NUM_ORDINAL = "1st~2nd~3rd~4th~5th~6th~7th~8th~9th~10th~11th~12th~13th~14th~15th~16th~17th~18th~19th~20th~21st~22nd~23rd~24th~25th~26th~27th~28th~29th~30th~31st";
		private const string DAY_ALPHA_ORDINAL = "first~second~third~fourth~fifth~sixth~seventh~eighth~ninth~tenth~eleventh~twelfth~thirteenth~fourteenth~fifteenth~sixteenth~seventeenth~eighteenth";
		private const string DAY_ALPHA_ORDINAL1 = "nineteenth~twentieth~twenty-first~twenty-second~twenty-third~twenty-fourth~twenty-fifth~twenty-sixth~twenty-seventh~twenty-eighth~twenty-ninth~thirtieth~thirty-first";
		private const string MONTH_LONG = "january~february~march~april~may~june~july~august~september~october~november~december";
		private const string MONTH_SHORT = "jan~feb~mar~apr~may~jun~jul~aug~sep~oct~nov~dec";
		private const string WEEKDAY_LONG = "sunday~monday~tuesday~wednesday~thursday~friday~saturday";
		private const string WEEKDAY_SHORT = "sun~mon~tue~wed~thu~fri~sat";
		private const string YEAR_ONE = "one~two";
		private const string AND_STR = "%sand%s";
		private const string OR_STR = "%sor%s";
		private const string NUM_MINUS = "minus";
		private const string NUM_PERCENT = "percent";
		private const string THOUSANDS_SEP = ",";
		private const string DECIMAL_PNT = ".";
		private const string NUM_FIRST_LETTERS = "OTFSENZ";

		private const string DEFAULT_DATE_FORMAT = "d Mmmm yyyy";
		private const string DEFAULT_DATE_ENTRY_FORMAT = "dd/mm/yyyy";

		/// <summary>
		/// Above this value EncodeCardinal returns a fixed phrase instead of words.
		/// </summary>
		private const double MAX_VALUE = 1.0e+11;

		private const string Alp_Hundred = "hundred";
		private const string Ord_Zero = "zeroth";
		private const string Alp_And = "and";

		/// <summary>
		/// Each entry holds singular and plural names for a unit and its subunit, plus a
		/// case-insensitive pattern for text such as "ten dollars and five cents". Pounds appear
		/// twice so that both "pennies" and "pence" match.
		/// </summary>
		static readonly List<ICurrencyFormatter> s_currencyFormats = new List<ICurrencyFormatter>()
		{
			new CurrencyFormatter(
				"dollar",
				"dollars",
				"cent",
				"cents",
				"(?i)^[\\w\\-\\s]+ dollars and [\\w\\-]+ cents$"),
			new CurrencyFormatter(
				"euro",
				"euros",
				"cent",
				"cents",
				"(?i)^[\\w\\-\\s]+ euros and [\\w\\-]+ cents$"),
			new CurrencyFormatter(
				"pound",
				"pounds",
				"penny",
				"pennies",
				"(?i)^[\\w\\-\\s]+ pounds and [\\w\\-]+ pennies$"),
			new CurrencyFormatter(
				"pound",
				"pounds",
				"pence",
				"pence",
				"(?i)^[\\w\\-\\s]+ pounds and [\\w\\-]+ pence$")
		};

		/// <summary>
		/// Compares the whole word, ignoring case, with "one".."nine" and "first".."ninth". On a
		/// match it sets val to 1..9, tkn to onesTkn and ordinal to the form found; on no match it
		/// leaves them untouched.
		/// </summary>
		private static bool GetOnes(string buf, ref int val, ref AlpToken tkn, ref bool ordinal)
		{
			for (int i = 1; i <= 9; i++)
			{
				if (string.Equals(buf, s_alp_Ones[i - 1], StringComparison.OrdinalIgnoreCase))
				{
					val = i;
					tkn = AlpToken.onesTkn;
					ordinal = false;
					return true;
				}
				if (string.Equals(buf, s_ord_Ones[i - 1], StringComparison.OrdinalIgnoreCase))
				{
					val = i;
					tkn = AlpToken.onesTkn;
					ordinal = true;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Same pattern as GetOnes for 10..19.
		/// </summary>
		private static bool GetTeens(string buf, ref int val, ref AlpToken tkn, ref bool ordinal)
		{
			for (int i = 10; i <= 19; i++)
			{
				if (string.Equals(buf, s_alp_Teens[i - 10], StringComparison.OrdinalIgnoreCase))
				{
					val = i;
					tkn = AlpToken.teensTkn;
					ordinal = false;
					return true;
				}
				if (string.Equals(buf, s_ord_Teens[i - 10], StringComparison.OrdinalIgnoreCase))
				{
					val = i;
					tkn = AlpToken.teensTkn;
					ordinal = true;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Same pattern for the tens; val gets i * 10, so "forty" or "fortieth" both yield 40.
		/// </summary>
		private static bool GetTens(string buf, ref int val, ref AlpToken tkn, ref bool ordinal)
		{
			for (int i = 2; i <= 9; i++)
			{
				if (string.Equals(buf, s_alp_Tens[i - 2], StringComparison.OrdinalIgnoreCase))
				{
					val = i * 10;
					tkn = AlpToken.tensTkn;
					ordinal = false;
					return true;
				}
				if (string.Equals(buf, s_ord_Tens[i - 2], StringComparison.OrdinalIgnoreCase))
				{
					val = i * 10;
					tkn = AlpToken.tensTkn;
					ordinal = true;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Tries only indexes 0..maxPower, accepting the word bare or followed by exactly "th". ten
		/// grows by 1000 per index, so "million" yields 1000000. On success maxPower drops below
		/// the matched index, so later powers must be smaller: after "million" only "thousand" is
		/// allowed, and after "thousand" none.
		/// </summary>
		private static bool GetPower(string buf, ref int val, ref AlpToken tkn, ref int maxPower, ref bool ordinal)
		{
			int ten = 1;
			for (int i = 0; i <= maxPower; i++)
			{
				int n = s_alp_Powers_Of_Ten[i].Length;
				ten *= 1000;
				if (buf.StartsWith(s_alp_Powers_Of_Ten[i], StringComparison.OrdinalIgnoreCase))
				{
					// Any other ending, such as "thousands", rejects the word at once rather than
					// trying the next power.
					if (n == buf.Length)
						ordinal = false;
					else if (	n + 2 == buf.Length
							&&  Char.ToUpper(buf[n]) == 'T'
							&&  Char.ToUpper(buf[n + 1]) == 'H' )
						ordinal = true;
					else
						return false;
					val = ten;
					tkn = AlpToken.powerTkn;
					maxPower = i - 1;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Same ending rule as GetPower, "hundred" or "hundredth"; the caller does the multiplying
		/// by 100.
		/// </summary>
		private static bool GetHundred(string buf, ref AlpToken tkn, ref bool ordinal)
		{
			int n = Alp_Hundred.Length;
			if (buf.StartsWith(Alp_Hundred, StringComparison.OrdinalIgnoreCase))
			{
				if (n == buf.Length)
					ordinal = false;
				else if (	n + 2 == buf.Length
						&&	Char.ToUpper(buf[n]) == 'T'
						&&	Char.ToUpper(buf[n + 1]) == 'H' )
					ordinal = true;
				else
					return false;
				tkn = AlpToken.hundredTkn;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns 1, 2 or 3 for "no", "zero" or "none", and 1 with ordinal set for "zeroth"; 0
		/// means no zero word.
		/// </summary>
		private static int GetZero(string buf, ref bool ordinal)
		{
			if (string.Equals(buf, s_alp_Zero[0], StringComparison.OrdinalIgnoreCase))
				return 1;
			else if (string.Equals(buf, s_alp_Zero[1], StringComparison.OrdinalIgnoreCase))
				return 2;
			else if (string.Equals(buf, s_alp_Zero[2], StringComparison.OrdinalIgnoreCase))
				return 3;
			else if (string.Equals(buf, Ord_Zero, StringComparison.OrdinalIgnoreCase))
			{
				ordinal = true;
				return 1;
			}
			return 0;
		}

		/// <summary>
		/// DecodeCardinal calls this only right after "hundred".
		/// </summary>
		private static bool GetAnd(string buf, ref AlpToken tkn)
		{
			if (string.Equals(buf, Alp_And, StringComparison.OrdinalIgnoreCase))
			{
				tkn = AlpToken.andTkn;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Unknown ids yield an empty string rather than an error.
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
				default: s = String.Empty; break;
			}
		}

		/// <summary>
		/// Only ASCII letters form words; accented letters end a word just as punctuation does.
		/// </summary>
		private static bool IsLetter(char ch)
		{
			return ch < 128 && char.IsLetter(ch);
		}

		/// <summary>
		/// Parses from the start of str. num gets the value and actLen the index just past the last
		/// word taken. The result is false when the first word is not a number. The loop runs to i
		/// == len and treats that position as '\0', so the last word is judged too.
		/// </summary>
		public static bool DecodeCardinal(out double num, string str, out int actLen, out bool ordinal, out char spaceChar, out int gender)
		{
			gender = 0;	// no gender in English
			ordinal = false;
			spaceChar = ' ';

			AlpToken tkn = AlpToken.noneTkn;
			bool ok = true;
			int len = str.Length;
			int maxPower = 2;
			actLen = 0;
			num = 0;

			// x holds the group below the current power and num holds the finished groups. For
			// example, "three hundred and forty-two thousand" goes three x=3, hundred x=300, and,
			// forty x=340, two x=342, thousand num=342000 x=0.
			int x = 0;
			int val = 0;
			bool done = false;
			int part = 0;
			int i = 0;
			StringBuilder buf = new StringBuilder();
			while (i <= len && !done)
			{
				char c = i < len ? str[i] : '\0';
				// A finished word is judged by the token before it. The character that ended the
				// word is not otherwise examined, so only a separator met with no word pending can
				// end the scan.
				if (part > 0 && !IsLetter(c))
				{
					string s = buf.ToString();
					buf.Clear();
					part = 0;

					switch (tkn)
					{
						case AlpToken.noneTkn:
						case AlpToken.powerTkn:
							int z;
							if (tkn == AlpToken.noneTkn)
							{
								// Zero words count only as the first word. They end the scan with
								// num 0 and record the word used in spaceChar, except "zeroth".
								z = GetZero(s, ref ordinal);
								if (z > 0)
								{
									actLen = i;
									if (!ordinal)
										spaceChar = (char)(' ' + z - 1);
									done = true;
									break;
								}
							}
							if (	 GetOnes(s, ref val, ref tkn, ref ordinal)
								||	 GetTens(s, ref val, ref tkn, ref ordinal)
								||	 GetTeens(s, ref val, ref tkn, ref ordinal))
							{
								actLen = i;
								x = val;
								// An ordinal word ends the number, so each accepting branch sets
								// done from ordinal.
								done = ordinal;
								break;
							}
							// Fails only when no number word was read yet. After a power, an
							// unknown word just ends the scan, with actLen still after the power.
							ok = tkn != AlpToken.noneTkn;
							done = true;
							break;
						case AlpToken.onesTkn:
						case AlpToken.teensTkn:
							// x < 10 limits "hundred" to a single leading digit word, so
							// "twenty-five hundred" or "eleven hundred" stops before "hundred".
							if (tkn == AlpToken.onesTkn && x < 10 && GetHundred(s, ref tkn, ref ordinal))
							{
								actLen = i;
								x *= 100;
								done = ordinal;
								break;
							}
							if (GetPower(s, ref val, ref tkn, ref maxPower, ref ordinal))
							{
								actLen = i;
								num += (double)x * val;
								x = 0;
								done = ordinal;
								break;
							}
							// Any other word ends the number and is not counted in actLen.
							num += x;
							x = 0;
							done = true;
							break;
						case AlpToken.tensTkn:
						case AlpToken.hundredTkn:
						case AlpToken.andTkn:
							// After "hundred", "and" is accepted without moving actLen, so a
							// trailing "and" is left unread.
							if (tkn == AlpToken.hundredTkn && GetAnd(s, ref tkn))
								break;
							// Teens and tens may follow only "hundred" or "and", never another
							// tens word.
							if (tkn == AlpToken.hundredTkn || tkn == AlpToken.andTkn)
							{
								if (	GetTeens(s, ref val, ref tkn, ref ordinal)
									||	GetTens(s, ref val, ref tkn, ref ordinal))
								{
									actLen = i;
									x += val;
									done = ordinal;
									break;
								}
							}
							if (GetOnes(s, ref val, ref tkn, ref ordinal))
							{
								actLen = i;
								x += val;
								done = ordinal;
								break;
							}
							// A power word cannot follow "and" directly.
							if (tkn != AlpToken.andTkn && GetPower(s, ref val, ref tkn, ref maxPower, ref ordinal))
							{
								actLen = i;
								num += (double)x * val;
								x = 0;
								done = ordinal;
								break;
							}
							num += x;
							x = 0;
							done = true;
							break;
					}
				}
				else if (IsLetter(c))
				{
					// A word longer than 18 letters stops the loop. Success then depends on num
					// alone, which does not yet include the pending x.
					if (part == 18)
					{
						ok = num != 0;
						break;
					}
					buf.Append(c);
					part++;
				}
				else
				{
					// Spaces and hyphens between words are skipped; any other character met with
					// no word pending ends the scan.
					switch (c)
					{
						case ' ':	break;
						case '-':	break;
						default:	done = true; break;
					}
				}
				i++;
			}
			// Adds the last group, the one no power word followed.
			num += x;
			return ok;
		}

		/// <summary>
		/// Returns the same string it stores in numStr. country 44 adds "and" in British style,
		/// spaceChar picks the zero word, and ordinal changes only the last spoken word.
		/// </summary>
		public static string EncodeCardinal(double num, out string numStr, bool ordinal, char spaceChar, int gender, int country)
		{
			if (Double.IsNaN(num))
				throw new FormatException("Cannot process a NaN value");

			string sep = string.Empty;
			bool uk = country == 44;
			numStr = string.Empty;

			double n;
			// The out value is used as the whole part of num + 0.05.
			Util.Modf(num + 0.05, out n);
			if (n == 0)
				numStr = ordinal ? Ord_Zero : s_alp_Zero[spaceChar - ' '];
			else if (num > MAX_VALUE)
				numStr = "greater than 100 billion";
			else
			{
				bool ord = ordinal;
				int thousand = 0;
				// Each pass takes the lowest three digits into m and divides n by 1000. thousand
				// is the group index: 1 gets "thousand", 2 "million", 3 "billion". For example, an
				// ordinal 1200000 skips the zero group, makes "two hundred thousandth" at index 1,
				// then prepends "one million".
				while ((int)n != 0)
				{
					double d;
					Util.Modf(n / 1000.0, out d);
					int m = (int)(n - d * 1000.0);
					n /= 1000.0;
					if (m > 0)
					{
						string hun = string.Empty;
						// Ordinal endings go on the units words only when the lowest nonzero group
						// is group 0; otherwise "th" goes on its power word below.
						bool ordZero = ord && thousand == 0;
						bool prevHundred = false;
						if (m > 99)
						{
							prevHundred = true;
							hun = s_alp_Ones[m / 100 - 1];
							hun += " ";
							hun += Alp_Hundred;
							m %= 100;
							if (m > 0)
								hun += " ";
							else if (ordZero)
								hun += "th";
						}
						// British style adds "and" before the tens and units when this group had a
						// hundred, or when it is group 0 with higher groups left. So 1005 gives
						// "one thousand and five" and 342 gives "three hundred and forty-two".
						if (uk && m > 0 && ((n >= 1 && thousand == 0) || prevHundred))
						{
							hun += Alp_And;
							hun += " ";
						}

						int j;
						if (m > 19)
						{
							j = m / 10 - 2;
							m %= 10;
							// With no units left, an ordinal tens word such as "fortieth" ends the
							// group; otherwise a hyphen joins the units, as in "forty-two".
							hun += ordZero && m == 0 ? s_ord_Tens[j] : s_alp_Tens[j];
							if (m != 0)
								hun += "-";
						}
						if (m > 9)
						{
							j = m - 10;
							hun += ordZero ? s_ord_Teens[j] : s_alp_Teens[j];
						}
						else if (m != 0)
						{
							j = m - 1;
							hun += ordZero ? s_ord_Ones[j] : s_alp_Ones[j];
						}
						if (thousand != 0)
						{
							hun += " ";
							hun += s_alp_Powers_Of_Ten[thousand - 1];
							if (ord)
								hun += "th";
						}
						// Groups are built from low to high, so each new one is prepended with the
						// separator.
						string hold = numStr;
						numStr = hun;
						numStr += sep;
						numStr += hold;
						sep = " ";
						// Only the first nonzero group found, the lowest, can be ordinal.
						ord = false;
					}
					thousand++;
				}
			}
			return numStr;
		}

		/// <summary>
		/// Returns 2 when buf starts with the suffix that fits val, else 0. Values ending in 11, 12
		/// and 13 take "th", so 22 needs "nd" and 112 needs "th".
		/// </summary>
		public static int IsOrdinalSuffix(int val, string buf)
		{
			if (buf.Length < 2)
			{
				return 0;
			}
			switch (val % 10)
			{
				case 1:	// st
					if (val % 100 != 11)
					{
						if (buf.StartsWith("st", StringComparison.OrdinalIgnoreCase))
						{
							return 2;
						}
						return 0;
					}
					break;
				case 2:	// nd
					if (val % 100 != 12)
					{
						if (buf.StartsWith("nd", StringComparison.OrdinalIgnoreCase))
						{
							return 2;
						}
						return 0;
					}
					break;
				case 3:	// rd
					if (val % 100 != 13)
					{
						if (buf.StartsWith("rd", StringComparison.OrdinalIgnoreCase))
						{
							return 2;
						}
						return 0;
					}
					break;
			}
			if (buf.StartsWith("th", StringComparison.OrdinalIgnoreCase))
			{
				return 2;
			}
			return 0;
		}

		/// <summary>
		/// Same rule as IsOrdinalSuffix, producing the suffix instead: 1 gives "st", 11 "th", 23
		/// "rd".
		/// </summary>
		public static void GetOrdinalSuffix(int val, out string buf)
		{
			switch (val % 10)
			{
				case 1:	// st
					if (val % 100 != 11)
					{
						buf = "st";
						return;
					}
					break;
				case 2:	// nd
					if (val % 100 != 12)
					{
						buf = "nd";
						return;
					}
					break;
				case 3:	// rd
					if (val % 100 != 13)
					{
						buf = "rd";
						return;
					}
					break;
			}
			buf = "th";
		}

		/// <summary>
		/// Passes the currency table above, with the amount and text, to CurrencyFormatterService.
		/// </summary>
		public static string CheckAndUpdateCurrencyToSingular(double answerValue, string mergeText)
		{
			var formatter = new CurrencyFormatterService();
			return formatter.CheckAndUpdateCurrencyToSingular(s_currencyFormats, answerValue, mergeText);
		}
	}
}
