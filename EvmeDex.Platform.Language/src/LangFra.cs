using System;
using System.Text;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Language {

/*************************************************************************
	StringId's for French
 *************************************************************************/
	static class LangFra {
		/// <summary>
		/// Tilde-separated list read by position, so the entry for day n must stay at index n-1;
		/// removing or reordering a "~" shifts every later day.
		/// </summary>
		private const string DAY_NUM_ORDINAL = "1er~2ème~3ème~4ème~5ème~6ème~7ème~8ème~9ème~10ème~11ème~12ème~13ème~14ème~15ème~16ème~17ème~18ème~19ème~20ème~21ème~22ème~23ème~24ème~25ème~26ème~27ème~28ème~29ème~30ème~31ème";	//	STR-1  *** Each language puts DayOrdinal  for all 31 days here, separated with ~ ***
		/// <summary>
		/// The spelled day ordinals are split over this constant and DAY_ALPHA_ORDINAL1; this part
		/// holds days 1 to 18 and the next holds 19 to 31, so the two together must give exactly 31
		/// entries.
		/// </summary>
		private const string DAY_ALPHA_ORDINAL = "premier~deux~trois~quatre~cinq~six~sept~huit~neuf~dix~onze~douze~treize~quatorze~quinze~seize~dix-sept~dix-huit";	//	STR-2  *** Each language puts DayAlpOrd for all 31 days here, separated with ~ ***
		private const string DAY_ALPHA_ORDINAL1 = "dix-neuf~vingt~vingt-et-un~vingt-deux~vingt-trois~vingt-quatre~vingt-cinq~vingt-six~vingt-sept~vingt-huit~vingt-neuf~trente~trente-et-un";	//	STR-3  *** Each language puts DayAlpOrd for all 31 days here, separated with ~ ***

		/// <summary>
		/// Months are taken by position, January first, so exactly 12 tilde-separated entries are
		/// needed.
		/// </summary>
		private const string MONTH_LONG     = "janvier~février~mars~avril~mai~juin~juillet~août~septembre~octobre~novembre~décembre";	//	STR-4	*** Each language puts MonthLong  for all 12 months here, separated with ~ ***
		private const string MONTH_SHORT    = "jan~fév~mar~avr~mai~jun~jul~aoû~sep~oct~nov~déc";	//	STR-5	*** Each language puts MonthShort for all 12 months here, separated with ~ ***
		/// <summary>
		/// Weekdays start on Sunday here; entry 0 is "dimanche", and WEEKDAY_SHORT must keep the
		/// same order.
		/// </summary>
		private const string WEEKDAY_LONG   = "dimanche~lundi~mardi~mercredi~jeudi~vendredi~samedi";	//	STR-6	*** Each language puts DayLong    for all 7  days here, separated with ~ ***
		private const string WEEKDAY_SHORT  = "dim~lun~mar~mer~jeu~ven~sam";	//	STR-7	*** Each language puts DayShort   for all 7  days here, separated with ~ ***
		private const string YEAR_ONE       = "mille~deux";	//	STR-8	*** Each language puts YearOne and YearOne0 here, separated with ~ ***
		/// <summary>
		/// Each %s is filled with a value, so the word sits between the two placeholders; OR_STR
		/// below follows the same layout.
		/// </summary>
		private const string AND_STR        = "%set%s";	//	STR-9 */	*** Each language puts its hKeyAnd test here, using %s conventions
												 //    Each language puts its hKeyOr test here, using %s conventions
		private const string OR_STR         = "%sou%s";	//STR-10*/
		private const string NUM_MINUS      = "moins";	//	STR-11	*** Each language puts NumMinus   here ***
		private const string NUM_PERCENT    = "pour cent";	//	STR-12	*** Each language puts NumPercent here ***
		/// <summary>
		/// A non-breaking space, so a number split into groups of thousands never wraps across a
		/// line.
		/// </summary>
		private const string THOUSANDS_SEP  = "\x00a0";	//	STR-13 */	*** Each language puts ThousandsSep char here, must leave space before close quote ***
												//    Each language puts DecimalPoint char here, must leave space before close quote ***
		private const string DECIMAL_PNT    = ",";	//STR-14 */
		/// <summary>
		/// One letter for each of the 10 'power' words, so the order of the letters matters and the
		/// length must stay 10.
		/// </summary>
		private const string NUM_FIRST_LETTERS = "UDTQCSHNVM";	//	STR-15	*** Each language puts the first letter of the 10 'power' words here ***
		private const string DEFAULT_DATE_FORMAT = "d mmmm yyyy";	//	STR-16	***	Each language puts lang's initial default date format here ***
		private const string DEFAULT_DATE_ENTRY_FORMAT = "dd/mm/yyyy";	//	STR-17	***	Each language puts lang's initial default date entry format here ***

													/*--------------------------------------------------------------------------*/
		private const double MAX_VALUE        = 100000000000.0;   //	MORE-1/* The value one more than the maximum value output by this */
													/*       language module.  Must be 1.0e11(100000000000.0) or less  */
													/*--------------------------------------------------------------------------*/

		// Key Words - These words will only be recognized if preceded by a Name Break

		/* Each language puts hKeyAnd test here, all lower case (case insensitive) and not more than
   15 characters, even if the name limit is longer than 15.  Check only PSZ[0]. */
		private const string Alp_And = "et";

		/// <summary>
		/// The trailing null ends the list; the decoder reads only entries 0 and 1.
		/// </summary>
		private static readonly string[] s_alp_Zero = {"zéro", "zéro", null };	// STR-57	Each language puts CardZero words here

		/// <summary>
		/// Index is digit minus one, so s_alp_Ones[0] is 1 and s_alp_Ones[8] is 9; GetOnes and
		/// EncodeCardinal both depend on this offset.
		/// </summary>
		private static readonly string[] s_alp_Ones = { "un", "deux", "trois", "quatre", "cinq", "six", "sept", "huit", "neuf", null };	// STR-58

		/// <summary>
		/// Lines up with s_alp_Ones by index; each entry is the ordinal form of the same digit.
		/// </summary>
		private static readonly string[] s_ord_Ones = {"unième", "deuxième", "troisième", "quatrième", "cinquième", "sixième", "septième", "huitième", "neuvième", null};	// STR-62

		/* Each language puts CardTens words here */
		private static readonly string[] s_alp_Tens = { "vingt", "trente", "quarante", "cinquante", "soixante", "soixante", "quatre-vingt", "quatre-vingt", null };	// STR-63

		/* Each language puts CardTensOrd words (no S suffixes) here */
		private static readonly string[] s_ord_Tens = { "vingtième", "trentième", "quarantième", "cinquantième", "soixantième", "soixante-dixième", "quatre-vingtième", "quatre-vingt-dixième"};	// STR-67

		/* Each language puts CardTeens here */
		private static readonly string[] s_alp_Teens = { "dix", "onze", "douze", "treize", "quatorze", "quinze", "seize", "dix-sept", "dix-huit", "dix-neuf", null};	// STR-68

		/* Each language puts CardTeensOrd here */
		private static readonly string[] s_ord_Teens  = { "dixième", "onzième", "douzième", "treizième", "quatorzième", "quinzième", "seizième", "dix-septième", "dix-huitième", "dix-neuvième" };	// STR-72

		private static readonly string[] s_alp_Hundred = { "cent" };	// STR-76 /* Each language puts CardHundred here */
		/// <summary>
		/// Index i stands for 1000^(i+1): mille, million, milliard. The decoder's maxPower starts
		/// at 2, the last real entry, so the null is never reached.
		/// </summary>
		private static readonly string[] s_alp_Powers_Of_Ten = { "mille", "million", "milliard", null };	// STR-77	Each language puts CardPowersOfTen here
		private static readonly string[] s_ord_Powers_Of_Ten = { "millième", "millionième", "milliardième" };	// STR-81	Each language puts CardPowersOfTenOrd here

		private const string Ord_Zero    = "zéro";
		private const string Ord_Hundred = "centième";

		// Tokens for distinguishing between the END of a quantity expression and
		// an ordinal word.  (i.e. for reporting back a3).
		private enum AlpToken { noneTkn = 0, onesTkn = 1, teensTkn = 2, tensTkn = 3, hundredTkn = 4, powerTkn = 5, andTkn = 6 };


		/// <summary>
		/// Returns true and sets val to 1..9 when buf is a whole unit word; ordinal tells whether
		/// the ordinal form matched. On no match the ref arguments are left unchanged.
		/// </summary>
		private static bool GetOnes(string buf, ref int val, ref AlpToken tkn, ref bool ordinal) {
			for(var i = 1; i <= 9; i++) {
				if(string.Equals(buf, s_alp_Ones[i-1], StringComparison.OrdinalIgnoreCase)) {
					val = i;
					tkn = AlpToken.onesTkn;
					ordinal = false;
					return true;
				}
				if(string.Equals(buf, s_ord_Ones[i-1], StringComparison.OrdinalIgnoreCase)) {
					val = i;
					tkn = AlpToken.onesTkn;
					ordinal = true;
					return true;
				}
			}
			return false;
		}
		
		private static bool GetTeens(string buf, ref int val, ref AlpToken tkn, ref bool ordinal) {
			for(var i = 10; i <= 19; i++) {
				if(string.Equals(buf, s_alp_Teens[i-10], StringComparison.OrdinalIgnoreCase)) {
					val = i;
					tkn = AlpToken.teensTkn;
					ordinal = false;
					return true;
				}
				if(string.Equals(buf, s_ord_Teens[i-10], StringComparison.OrdinalIgnoreCase)) {
					val = i;
					tkn = AlpToken.teensTkn;
					ordinal = true;
					return true;
				}
			}
			return false;
		}
		
		private static bool GetTens(string buf, ref int val, ref AlpToken tkn, ref bool ordinal) {
			for(var i = 2; i <= 9; i++ ) {
				if(string.Equals(buf, s_alp_Tens[i-2], StringComparison.OrdinalIgnoreCase)) {
					val = i * 10;
					tkn = AlpToken.tensTkn;
					ordinal = false;
					return true;
				}
				if(string.Equals( buf, s_ord_Tens[i-2], StringComparison.OrdinalIgnoreCase)) {
					val = i * 10;
					tkn = AlpToken.tensTkn;
					ordinal = true;
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Only powers up to maxPower are tried. On a match maxPower drops below the one found, so
		/// after "million" only "mille" can come next, and a larger power after a smaller one is
		/// refused.
		/// </summary>
		private static bool GetPower(string buf, ref int val, ref AlpToken tkn, ref int maxPower, ref bool ordinal) {
			var v = 1;
			int olen;
			for(var i = 0; i <= maxPower; i++) {
				v *= 1000;
				olen = s_alp_Powers_Of_Ten[i].Length;
				// StartsWith is called on the table word, so buf only has to be a prefix of it;
				// "mill" matches "mille" at i=0 before the longer words are tried.
				if( s_alp_Powers_Of_Ten[i].StartsWith( buf, StringComparison.OrdinalIgnoreCase)) {
					ordinal = false;
					val = v;
					tkn = AlpToken.powerTkn;
					// After "mille" maxPower becomes -1, so the loop finds no further power word.
					maxPower = i-1;
					return true;
				}
				olen = s_ord_Powers_Of_Ten[i].Length;
				if( s_ord_Powers_Of_Ten[i].StartsWith(buf, StringComparison.OrdinalIgnoreCase)) {
					ordinal = true;
					val = v;
					tkn = AlpToken.powerTkn;
					maxPower = i-1;
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Also a prefix test, so "cent" and its leading parts are accepted; the plural "cents" is
		/// changed to "cent" earlier, in DecodeCardinal.
		/// </summary>
		private static bool GetHundred(string buf, ref AlpToken tkn, ref bool ordinal) {
			if(s_alp_Hundred[0].StartsWith(buf, StringComparison.OrdinalIgnoreCase)) {
				ordinal = false;
				tkn = AlpToken.hundredTkn;
				return true;
			}
			if(Ord_Hundred.StartsWith(buf, StringComparison.OrdinalIgnoreCase)) {
				ordinal = true;
				tkn = AlpToken.hundredTkn;
				return true;
			}
			return false;
		}
		
		private static bool GetZero(string buf, ref bool ordinal) {
			// The two zero entries are the same word, so this first test matches before the
			// ordinal test below; for "zéro" ordinal always ends up false.
			if(string.Equals(buf, s_alp_Zero[0], StringComparison.OrdinalIgnoreCase)|| string.Equals( buf, s_alp_Zero[1], StringComparison.OrdinalIgnoreCase)) {
				ordinal = false;
				return true;
			}
			if(string.Equals(buf, Ord_Zero, StringComparison.OrdinalIgnoreCase)) {
				ordinal = true;
				return true;
			}
			return false;
		}

		private static bool GetAnd(string buf, ref AlpToken tkn) {
			if(string.Equals( buf, Alp_And, StringComparison.OrdinalIgnoreCase)) {
				tkn = AlpToken.andTkn;
				return true;
			}
			return false;
		}

		//------------------------------------------------------------------------
		// This is a pile of strings, the 'magic' strings for this language.
		//------------------------------------------------------------------------

		public static void LoadString(int id, out string s) {
			// Ids not listed here give an empty string, not an error, so a missing entry is
			// silent.
			switch(id) {
				case LangInfo.DAY_NUM_ORDINAL: s=DAY_NUM_ORDINAL; break;
				case LangInfo.DAY_ALPHA_ORDINAL: s=DAY_ALPHA_ORDINAL; break;
				case LangInfo.DAY_ALPHA_ORDINAL1: s=DAY_ALPHA_ORDINAL1; break;
				case LangInfo.MONTH_LONG: s=MONTH_LONG; break;
				case LangInfo.MONTH_SHORT: s=MONTH_SHORT; break;
				case LangInfo.WEEKDAY_LONG: s=WEEKDAY_LONG; break;
				case LangInfo.WEEKDAY_SHORT: s=WEEKDAY_SHORT; break;
				case LangInfo.YEAR_ONE: s=YEAR_ONE; break;
				case LangInfo.AND_STR: s=AND_STR; break;
				case LangInfo.OR_STR: s=OR_STR; break;
				case LangInfo.NUM_MINUS: s=NUM_MINUS; break;
				case LangInfo.NUM_PERCENT: s=NUM_PERCENT; break;
				case LangInfo.THOUSANDS_SEP: s=THOUSANDS_SEP; break;
				case LangInfo.DECIMAL_PNT: s=DECIMAL_PNT; break;
				case LangInfo.NUM_FIRST_LETTERS: s=NUM_FIRST_LETTERS; break;
				case LangInfo.DEFAULT_DATE_FORMAT: s=DEFAULT_DATE_FORMAT; break;
				case LangInfo.DEFAULT_DATE_ENTRY_FORMAT: s=DEFAULT_DATE_ENTRY_FORMAT; break;
				default:  s = string.Empty; break;
			}
		}


		//////////////////////////
		// ALPHANUMERIC DECODING //
		//////////////////////////

		//------------------------------------------------------------------------
		//
		//  This is the main decoding routine.
		public static bool DecodeCardinal(out double num, string str, out int actLen, out bool ordinal, out char spaceChar, out int gender) {
			ordinal = false;
			spaceChar = ' ';
			gender = 0;
			// define some counters:
			var token = AlpToken.noneTkn;    // last token we processed
			var strlen = str.Length;     // length of str
			// Index into s_alp_Powers_Of_Ten; 2 lets "milliard" be the first power word found.
			var maxPower = 2;  // maximum power of ten word we can
			// expect to find
			actLen = 0;   // length of string we've processed
			num = 0.0; // running total
			var rv = true;  // return value
			var done = false; // set to true when we should stop processing
			// Set after 60 or 80, so that a teen or unit that follows is added on: "soixante-dix"
			// is 60+10=70 and "quatre-vingt-dix-neuf" is 80+19=99.
			var teensFlag = false; // set to true when we encounter certain
			// numbers in the tens place - e.g. "soixante-dix"
			var val = 0;   // temp value for current word/token
			var i=0;   // more counters....
			var j=0;
			var k=0;
			var bufLen=0;
			var sb = new StringBuilder();
			// Runs one step past the end with '\0' so the last word is still processed.
			for(i = 0; i <= strlen && !done; i++) {
				char c;
				if(i < strlen)
					c = str[i];
				else
					c = '\0';
				// A hyphen right after a one-letter buffer ends the word instead of joining it.
				if(c == '-' && bufLen == 1) {
					c = ' ';
					bufLen = 0;
				}

				// We've hit something that isn't a letter and isn't a hyphen - try to process it.
				if((k != 0) && !char.IsLetter(c) && c != '-') {
					bufLen = 0;
					var buf = sb.ToString();
					sb.Clear();
					k = 0;
					// Words that are not in the tables are mapped to table forms: plurals become
					// singular, and "premier" and "second" become ordinal 1 and 2.
					if(buf.StartsWith("premier", StringComparison.OrdinalIgnoreCase))
						buf = "unième";
					else if(buf.StartsWith("second", StringComparison.OrdinalIgnoreCase))
						buf = "deuxième";
					else if(buf.StartsWith("cents", StringComparison.OrdinalIgnoreCase))
						buf = "cent";
					else if(buf.StartsWith("quatre-vingts", StringComparison.OrdinalIgnoreCase))
						buf = "quatre-vingt";
					else if(buf.StartsWith("millions", StringComparison.OrdinalIgnoreCase))
						buf = "million";
					else if(buf.StartsWith("milliards", StringComparison.OrdinalIgnoreCase))
						buf = "milliard";


					// This must come before the switch: after 60 or 80, "dix" or "neuf" has to add
					// to val instead of starting a new group.
					if(teensFlag) {
						if(GetTeens(buf, ref j, ref token, ref ordinal)) {
							actLen = i;
							val += j;
							teensFlag = false;
							token = AlpToken.onesTkn;
							continue;
						}
						if(GetOnes(buf, ref j, ref token, ref ordinal)) {
							actLen = i;
							val += j;
							teensFlag = false;
							token = AlpToken.onesTkn;
							continue;
						}
						GetAnd(buf, ref token);
					}
					switch(token)			// scan the word based on position
					{
						case AlpToken.noneTkn:
						case AlpToken.powerTkn:	// huge numbers
							if(token == AlpToken.noneTkn) {
								if(GetZero(buf, ref ordinal)) {
									actLen = i;
									done = true;
									continue;
								}
								// A bare "cent" at the start stands for one hundred: val 0 becomes
								// 1, then 1*100 = 100.
								if(GetHundred(buf, ref token, ref ordinal)) {
									if(val == 0)
										val = 1;
									val *= 100;
									// An ordinal word ends the number, so parsing stops there.
									done = ordinal;
									actLen = i;
									continue;
								}
								if(GetPower(buf, ref j, ref token, ref maxPower, ref ordinal)) {
									actLen = i;
									// A leading power word with no count, such as "mille", stands
									// for 1*1000.
									num = j;
									val = 0;
									done = ordinal;
									continue;
								}
							}

							// Inline 1000's of numbers
							if(GetOnes(buf, ref j, ref token, ref ordinal) ||
								GetTens(buf, ref j, ref token, ref ordinal) ||
								GetTeens(buf, ref j, ref token, ref ordinal)) {
								actLen = i;
								val = j;
								done = ordinal;
								// Values from 60 to 99 wait for a following teen or unit word.
								if(val > 59 && val < 100)
									teensFlag = true;
								continue;
							}

							if(GetHundred(buf, ref token, ref ordinal)) {
								actLen = i;
								if(val==0)	// Cent vingt-trois
									val = 1;
								val *= 100;
								done = ordinal;
								continue;
							}
							// With nothing accepted, the noneTkn path returns false.
							rv = token != AlpToken.noneTkn;
							done = true;
							continue;

						case AlpToken.onesTkn:		// Huge numbers big ones.
						case AlpToken.teensTkn:
							// "cent" multiplies only a single digit (deux cent = 200), never a
							// teen.
							if((token==AlpToken.onesTkn) && (val < 10) &&
								GetHundred(buf, ref token, ref ordinal)) {
								actLen = i;
								val *= 100;
								done = ordinal;
								continue;
							}

							if(GetPower(buf, ref j, ref token, ref maxPower, ref ordinal)) {
								actLen = i;
								// Flushes the group into num: "trois mille" adds 3*1000.
								num += val * (double)j;
								val = 0;
								done = ordinal;
								continue;
							}
							// add the current value to the return value,
							// mark this word/token done, and continue:
							num += val;
							val = 0;
							done = true;
							continue;

						case AlpToken.tensTkn:	// Hundreds of....
						case AlpToken.hundredTkn:
						case AlpToken.andTkn:
							if( (token == AlpToken.hundredTkn) || (token == AlpToken.andTkn)) {
								if(GetTeens(buf, ref j, ref token, ref ordinal)) {
									actLen = i;
									val += j;
									done = ordinal;
									continue;
								}
								if(GetTens(buf, ref j, ref token, ref ordinal)) {
									actLen = i;
									val += j;
									done = ordinal;
									if(j > 59 && j < 100) {
										teensFlag = true;
									}
									continue;
								}
							}
							// In the shown code j is the value of the last tens or teens word, so
							// "et" is taken only after tens from 20 to 70, as in "vingt et un".
							if((j >=20) && (j <= 70) && GetAnd(buf, ref token) ) {
								continue;
							}
							
							if(GetOnes(buf, ref j, ref token, ref ordinal)) {
								actLen = i;
								val += j;
								done = ordinal;
								continue;
							}

							// A power word cannot come straight after "et".
							if(token != AlpToken.andTkn && GetPower(buf, ref j, ref token, ref maxPower, ref ordinal)) {
								actLen = i;
								num += val * (double)j;
								if(token != AlpToken.powerTkn) {
									j = 0;
								}
								val = 0;
								done = ordinal;
								continue;
							}

							// add the current value to the return value,
							// mark this word/token done, and continue:
							num += val;
							val = 0;
							done = true;
							continue;
							}// switch(token)
						} // if((k != 0) && !char.IsLetter(c) && c != '-')
						if(char.IsLetter(c)) {
							// add it on to the current word:
							if(k == 18) {
								if (num == 0)
									rv = false;
								break;
							}
							sb.Append(c);
							k++;
						}
						else{
							switch(c) {
								case '-' : case ' ' :
									if(c == '-') {
										sb.Append(c);
										k++;
										bufLen++;
									}
									break;
								default:
									done = true;	// we're outta here
									continue;
						}
					}	// if(char.IsLetter(c))
				}	// for(...)
			// Adds the last group that no power word has flushed yet.
			num += val;
			return rv;
		}

//////////////////////////
// ALPHANUMERIC ENCODING //
//////////////////////////

		public static string EncodeCardinal(double num, out string numStr, bool ordinal, char spaceChar, int gender, int country) {
			numStr = string.Empty;
			var sepStr = string.Empty;
			string tmp;	// temp pointer to numStr;
			double powTen, numRect;

			// Adds .05 before the fraction is cut off, so values just under a whole number still
			// round up to it.
			Util.Modf((num+.05), out numRect);
			var tmpRect = numRect;

			if(tmpRect == 0) {
				numStr = ordinal ? Ord_Zero : s_alp_Zero[0];
				return numStr;
			}
			if(num > MAX_VALUE) {
				numStr = "plus grand que 100 milliards";
				return (numStr);
			}

			// Only the lowest group carries the ordinal ending; ordered is cleared once the first
			// non-zero group is written.
			var ordered = ordinal;
			var curPowTen = 0;
			while((int)tmpRect != 0) {
				int v;
				string tmp2;
				// Takes one group: for 1234567, powTen is 1234 and tenPow is 567.
				Util.Modf(tmpRect / 1000.0, out powTen);
				var tenPow = (int) (tmpRect - powTen * 1000.0);
				if(tenPow > 0) {
					tmp2 = string.Empty;
					var ordPart = ordered && curPowTen == 0;
					// The ordinal of exactly 1 is "premier", not "unième".
					if( tmpRect == 1.0 && ordered && curPowTen == 0 ) {
						tmp2 = "premier";
						tenPow = 0;
					}
					if(tenPow > 99) {

						var sPlural = false;
						// From 200 up, "cent" gets a count word and takes an "s" only when nothing
						// follows in the lowest group: "deux cents" but "deux cent un".
						if(tenPow > 199) {
							if(ordered) {
								v = tenPow / 100 - 1;
								tenPow = tenPow % 100;
								tmp2 += s_alp_Ones[v];
								tmp2 += " ";
								if(tenPow == 0 && curPowTen == 0)
									tmp2 += Ord_Hundred;
								else
									tmp2 += s_alp_Hundred[0];
							} else {
								v = tenPow / 100 - 1;
								tenPow = tenPow % 100;
								tmp2 += s_alp_Ones[v];
								tmp2 += " ";
								tmp2 += s_alp_Hundred[0];
								sPlural = true;
							} 
						} else {
							tenPow = tenPow % 100;
							tmp2 += ordPart && tenPow == 0 ? Ord_Hundred : s_alp_Hundred[0];
						}
						if(tenPow != 0)
							tmp2 += " ";
						else if(tenPow == 0 && sPlural && curPowTen == 0)
							tmp2 += "s";
					}
					// The 70s are 60 plus a teen: 71 is "soixante et onze" and 75 is
					// "soixante-quinze".
					if(tenPow >= 70 && tenPow <= 79) {
						v = tenPow / 10 - 2;
						tenPow = tenPow % 10;
						if(tenPow == 0)
							tmp2 += ordPart ? s_ord_Tens[v] : s_alp_Tens[v];
						else
							tmp2 += s_alp_Tens[v];
						if((ordPart == false) || (tenPow != 0)) {
							if(tenPow == 1) {
								tmp2 += " ";
								tmp2 += Alp_And;
								tmp2 += " ";
								v = tenPow / 10 - 2;
								tmp2 += ordPart ? s_ord_Teens[1] : s_alp_Teens[1];
								tenPow = 0;
							} else {
								v = tenPow;
								tmp2 += "-";
								tmp2 += ordPart ? s_ord_Teens[v] : s_alp_Teens[v];
								tenPow = 0;
							}
						}
					}
					// 80 alone takes an "s" ("quatre-vingts"), but 81 to 89 do not.
					if(tenPow > 79 && tenPow < 90) {
						v = tenPow / 10 - 2;
						tenPow = tenPow % 10;
						if(ordPart && tenPow == 0)
							tmp2 += s_ord_Tens[v];
						else
							tmp2 += s_alp_Tens[v];
						if(tenPow != 0)
							tmp2 += "-";
						else if(!ordPart || tenPow != 0)
							tmp2 += "s";
					}
					// The 90s are 80 plus a teen: 90 is "quatre-vingt-dix" and 91 is
					// "quatre-vingt-onze".
					if(tenPow > 89 && tenPow < 100) {
						v = tenPow / 10 - 2;
						tenPow = tenPow % 10;
						if(ordPart && tenPow == 0)
							tmp2 += s_ord_Tens[v];
						else
							tmp2 += s_alp_Tens[v];

						if(tenPow == 0) {
							if(!ordPart || tenPow != 0) {
								tmp2 += "-";
								tmp2 += s_alp_Teens[0];
							}
						}
						else if(tenPow == 1) {
							v = tenPow / 10 - 2;
							tmp2 += "-";
							tmp2 += ordPart ? s_ord_Teens[1] : s_alp_Teens[1];
							tenPow = 0;
						} else {
							v = tenPow;
							tmp2 += "-";
							tmp2 += ordPart ? s_ord_Teens[v] : s_alp_Teens[v];
							tenPow = 0;
						}
					}
					// The tens from 20 to 69 join 1 with "et" and other units with a hyphen.
					if (tenPow > 19 && tenPow < 70) {
						v = tenPow / 10 - 2;
						tenPow = tenPow % 10;
						if(ordPart && tenPow == 0)
							tmp2 += s_ord_Tens[v];
						else
							tmp2 += s_alp_Tens[v];

						if(tenPow > 1)
							tmp2 += "-";
						if( tenPow == 1) {
							tmp2 += " ";
							tmp2 += Alp_And;
							tmp2 += " ";
						}
					}
					if(tenPow > 9 && tenPow < 70) {
						v = tenPow - 10;
						tmp2 += ordPart ? s_ord_Teens[v] : s_alp_Teens[v];
					} else if(tenPow != 0) {
						v = tenPow - 1;
						tmp2 += ordPart ? s_ord_Ones[v] : s_alp_Ones[v];
					}
					// The checks below look at the whole num: from 1000 to 1999 the count word is
					// dropped, so 1000 to 1999 are written "mille ..." and not "un mille".
					if(curPowTen != 0) {
						if (num < 1000.0 || num > 1999.0)
						{
							tmp2 += " ";
						}
						if (num > 999.0 && num < 2000.0 && tenPow == 1)
						{
							tmp2 = string.Empty;
						}
						if (ordered)
						{
							tmp2 += s_ord_Powers_Of_Ten[curPowTen - 1];
						}
						else
						{
							tmp2 += s_alp_Powers_Of_Ten[curPowTen - 1];
							// Only million and milliard take a plural "s"; mille never does.
							if (curPowTen == 2 || curPowTen == 3)
							{
								if((int)(tmpRect - powTen * 1000.0) != 1)
									tmp2 += "s";

							}
						}
					}
					// Each group is placed in front, since groups are built from the lowest one
					// upward.
					tmp = numStr;
					numStr = tmp2;
					numStr += sepStr;
					numStr += tmp;
					sepStr = " ";
					ordered = false;
				}
				curPowTen++;
				tmpRect /= 1000.0;
			}
			return numStr;
		}

		//////////////////
		// ORDINAL WORDS //
		//////////////////

		//------------------------------------------------------------------------
		//
		//  IsOrdinalSuffix()
		//
		//  Tests a string buffer to see if it is an ordinal suffix valid
		//  for the value 'val'.
		//
		//  Returns the number of characters consumed.
		//------------------------------------------------------------------------

		public static int IsOrdinalSuffix(int val, string buf) {
			// 1 takes "er" as a prefix match; every other value must equal "ème" exactly. The
			// return value is the number of characters matched, or 0.
			if(val == 1) {
				if(buf.StartsWith("er", StringComparison.OrdinalIgnoreCase))
					return 2;
				else
					return 0;
			}
			else {
				if(string.Equals(buf, "ème", StringComparison.OrdinalIgnoreCase))
					return 3;
				else
					return 0;
			}
		}

		//------------------------------------------------------------------------
		//
		//  GetOrdinalSuffix()
		//
		//  copy an ordinal suffix appropriate for the value 'val' into 'buf'.
		//
		//------------------------------------------------------------------------

		public static void GetOrdinalSuffix(int val, out string buf) {
			if(val == 1) {
				buf = "er";
			}
			else {
				buf = "ème";
			}
		}

		/// <summary>
		/// For French the text is returned unchanged.
		/// </summary>
		public static string CheckAndUpdateCurrencyToSingular(double a, string mergeText) {
			return mergeText;
		}
	}
}
