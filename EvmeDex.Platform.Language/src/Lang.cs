using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace EvmeDex.Platform.Language
{
	/// <summary>
	/// Languages and the formatting of numbers and dates by example. A format is written as an
	/// example of the number 9 ("9,999.00", "nine", "9th", "IX") or of the date Sunday, June 3,
	/// 1990 ("June 3, 1990", "03 JUN 90", "3rd day of June, 1990"); ExtractNumberFormat and
	/// ExtractDateFormat turn it into a pattern that FormatNumber and FormatDate apply.
	/// Date patterns are words of d, m and y letters (d dd dth dw ddd dddd m mm mmm mmmm yy
	/// yyyy; the case of a name token gives the case of the name: Mmmm "June", MMMM "JUNE");
	/// number patterns are numeric patterns like "#,##0.00" or one of "@roman", "@ordnum" and
	/// "@words".
	/// </summary>
	public static partial class Lang
	{
		private sealed class LanguageEntry
		{
			public LanguageCode Code;
			public string Id;
			public Func<string> Name;
		}

		private static readonly LanguageEntry[] s_languages =
		{
			new LanguageEntry { Code = LanguageCode.enu, Id = "en-US", Name = () => Properties.Resources.HD_LANG_ENGLISH_US },
			new LanguageEntry { Code = LanguageCode.eng, Id = "en-GB", Name = () => Properties.Resources.HD_LANG_ENGLISH_UK },
			new LanguageEntry { Code = LanguageCode.deu, Id = "de-DE", Name = () => Properties.Resources.HD_LANG_GERMAN },
			new LanguageEntry { Code = LanguageCode.dea, Id = "de-AT", Name = () => Properties.Resources.HD_LANG_AUSTRIAN_GERMAN },
			new LanguageEntry { Code = LanguageCode.des, Id = "de-CH", Name = () => Properties.Resources.HD_LANG_SWISS_GERMAN },
			new LanguageEntry { Code = LanguageCode.fra, Id = "fr-FR", Name = () => Properties.Resources.HD_LANG_FRENCH },
			new LanguageEntry { Code = LanguageCode.esn, Id = "es-ES", Name = () => Properties.Resources.HD_LANG_SPANISH },
			new LanguageEntry { Code = LanguageCode.nld, Id = "nl-NL", Name = () => Properties.Resources.HD_LANG_DUTCH },
			new LanguageEntry { Code = LanguageCode.ita, Id = "it-IT", Name = () => Properties.Resources.HD_LANG_ITALIAN },
			new LanguageEntry { Code = LanguageCode.nor, Id = "nb-NO", Name = () => Properties.Resources.HD_LANG_NORWEGIAN },
			new LanguageEntry { Code = LanguageCode.sve, Id = "sv-SE", Name = () => Properties.Resources.HD_LANG_SWEDISH },
			new LanguageEntry { Code = LanguageCode.ara, Id = "ar-SA", Name = () => Properties.Resources.HD_LANG_ARABIC },
			new LanguageEntry { Code = LanguageCode.ptb, Id = "pt-BR", Name = () => Properties.Resources.HD_LANG_PORTUGUESE },
			new LanguageEntry { Code = LanguageCode.csy, Id = "cs-CZ", Name = () => Properties.Resources.HD_LANG_CZECH },
			new LanguageEntry { Code = LanguageCode.are, Id = "ar-EG", Name = () => Properties.Resources.HD_LANG_ARABIC_EGYPT },
			new LanguageEntry { Code = LanguageCode.chs, Id = "zh-CN", Name = () => Properties.Resources.HD_LANG_CHINESE_PRC },
			new LanguageEntry { Code = LanguageCode.dan, Id = "da-DK", Name = () => Properties.Resources.HD_LANG_DANISH },
			new LanguageEntry { Code = LanguageCode.jpn, Id = "ja-JP", Name = () => Properties.Resources.HD_LANG_JAPANESE },
			new LanguageEntry { Code = LanguageCode.plk, Id = "pl-PL", Name = () => Properties.Resources.HD_LANG_POLISH },
			new LanguageEntry { Code = LanguageCode.rus, Id = "ru-RU", Name = () => Properties.Resources.HD_LANG_RUSSIAN },
			new LanguageEntry { Code = LanguageCode.tha, Id = "th-TH", Name = () => Properties.Resources.HD_LANG_THAI },
			new LanguageEntry { Code = LanguageCode.zhh, Id = "zh-HK", Name = () => Properties.Resources.HD_LANG_CHINESE_HONGKONG },
			new LanguageEntry { Code = LanguageCode.bel, Id = "be-BY", Name = () => Properties.Resources.HD_LANG_BELARUSIAN },
			new LanguageEntry { Code = LanguageCode.eti, Id = "et-EE", Name = () => Properties.Resources.HD_LANG_ESTONIAN },
			new LanguageEntry { Code = LanguageCode.lth, Id = "lt-LT", Name = () => Properties.Resources.HD_LANG_LITHUANIAN },
			new LanguageEntry { Code = LanguageCode.lvi, Id = "lv-LV", Name = () => Properties.Resources.HD_LANG_LATVIAN },
		};

		private static LanguageEntry Find(LanguageCode code) => s_languages.FirstOrDefault(l => l.Code == code);

		#region Language codes

		/// <summary>The language's ID, a culture name such as "en-US"; empty for noLanguage.</summary>
		public static string GetLangID(LanguageCode code) => Find(code)?.Id ?? string.Empty;

		/// <summary>The language's old three-letter ID, such as "ENU"; empty for noLanguage.</summary>
		public static string GetOldLangID(LanguageCode code) => Find(code) == null ? string.Empty : code.ToString().ToUpperInvariant();

		public static string GetLangName(LanguageCode code) => Find(code)?.Name() ?? string.Empty;

		/// <summary>The language of an ID or an old ID (any letter case); noLanguage when there is none.</summary>
		public static LanguageCode GetLanguage(string langID)
		{
			string id = (langID ?? string.Empty).Trim();
			var entry = s_languages.FirstOrDefault(l => string.Equals(l.Id, id, StringComparison.OrdinalIgnoreCase)
				|| string.Equals(l.Code.ToString(), id, StringComparison.OrdinalIgnoreCase));
			return entry?.Code ?? LanguageCode.noLanguage;
		}

		public static bool IsOldLanguageCode(string langID)
		{
			string id = (langID ?? string.Empty).Trim();
			return s_languages.Any(l => string.Equals(l.Code.ToString(), id, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>The process's default language (GLOBAL_LANG.DefLang), US English when none is set.</summary>
		public static LanguageCode GetDefLang() => GLOBAL_LANG.DefLang != LanguageCode.noLanguage ? GLOBAL_LANG.DefLang : LanguageCode.enu;

		/// <summary>The date that date formats are examples of: GLOBAL_LANG.PExampleDate, else June 3, 1990.</summary>
		public static DateTime? GetExampleDate() => GLOBAL_LANG.PExampleDate ?? new DateTime(1990, 6, 3);

		#endregion Language codes

		#region Word lists

		private static readonly string[] s_monthLong = { "january", "february", "march", "april", "may", "june", "july", "august", "september", "october", "november", "december" };
		private static readonly string[] s_monthShort = { "jan", "feb", "mar", "apr", "may", "jun", "jul", "aug", "sep", "oct", "nov", "dec" };
		private static readonly string[] s_weekdayLong = { "sunday", "monday", "tuesday", "wednesday", "thursday", "friday", "saturday" };
		private static readonly string[] s_weekdayShort = { "sun", "mon", "tue", "wed", "thu", "fri", "sat" };

		/// <summary>The '~'-separated list of the language's string id, or the English list.</summary>
		private static string[] GetList(LangInfo li, int id, string[] english)
		{
			string[] list = li?._keyTab?[id - LangInfo.DAY_NUM_ORDINAL];
			if (list == null && li?._lpfnLoadString != null)
			{
				li.LoadString(id, out string s);
				list = string.IsNullOrEmpty(s) ? null : s.Split('~');
			}
			return list ?? english;
		}

		private static string[] DayOrdinalWords(LangInfo li)
		{
			if (li?._rgszDayFirst != null && li._rgszDayFirst.All(s => s != null))
				return li._rgszDayFirst;
			var words = GetList(li, LangInfo.DAY_ALPHA_ORDINAL, null);
			var more = GetList(li, LangInfo.DAY_ALPHA_ORDINAL1, null);
			if (words != null && more != null && words.Length + more.Length == 31)
				return words.Concat(more).ToArray();
			var english = new string[31];
			for (int i = 0; i < 31; i++)
				english[i] = EnglishOrdinalWord(i + 1);
			return english;
		}

		private static readonly string[] s_ordOnes = { "first", "second", "third", "fourth", "fifth", "sixth", "seventh", "eighth", "ninth" };
		private static readonly string[] s_ordTeens = { "tenth", "eleventh", "twelfth", "thirteenth", "fourteenth", "fifteenth", "sixteenth", "seventeenth", "eighteenth", "nineteenth" };

		private static string EnglishOrdinalWord(int day)
		{
			if (day < 10) return s_ordOnes[day - 1];
			if (day < 20) return s_ordTeens[day - 10];
			string tens = day < 30 ? "twent" : "thirt";
			return day % 10 == 0 ? tens + "ieth" : tens + "y-" + s_ordOnes[day % 10 - 1];
		}

		private static string OrdinalSuffix(LangInfo li, int value)
		{
			if (li?._lpfnGetOrdinalSuffix != null)
			{
				li.GetOrdinalSuffix(value, out string suffix);
				return suffix;
			}
			int tens = value % 100;
			if (tens < 11 || tens > 13)
			{
				switch (value % 10)
				{
					case 1: return "st";
					case 2: return "nd";
					case 3: return "rd";
				}
			}
			return "th";
		}

		private enum LetterCase { Lower, Capitalized, Title, Upper }

		private static LetterCase CaseOf(string text)
		{
			var letters = text.Where(char.IsLetter).ToArray();
			if (letters.Length > 1 && letters.All(char.IsUpper))
				return LetterCase.Upper;
			if (letters.Length == 0 || !char.IsUpper(letters[0]))
				return LetterCase.Lower;
			var words = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Where(w => char.IsLetter(w[0])).ToArray();
			return words.Length > 1 && words.All(w => char.IsUpper(w[0])) ? LetterCase.Title : LetterCase.Capitalized;
		}

		private static string ApplyCase(string text, LetterCase letterCase)
		{
			switch (letterCase)
			{
				case LetterCase.Upper:
					return text.ToUpperInvariant();
				case LetterCase.Capitalized:
					return text.Length == 0 ? text : char.ToUpperInvariant(text[0]) + text.Substring(1);
				case LetterCase.Title:
					var sb = new StringBuilder(text);
					for (int i = 0; i < sb.Length; i++)
						if (i == 0 || sb[i - 1] == ' ')
							sb[i] = char.ToUpperInvariant(sb[i]);
					return sb.ToString();
				default:
					return text;
			}
		}

		#endregion Word lists

		#region Dates

		private static readonly HashSet<string> s_dateTokens = new HashSet<string> { "d", "dd", "dth", "dw", "ddd", "dddd", "m", "mm", "mmm", "mmmm", "yy", "yyyy" };

		private static readonly Regex s_pieces = new Regex(@"\p{L}+|\d+|[^\p{L}\d]+", RegexOptions.Compiled);

		private static bool IsDateToken(string word) => s_dateTokens.Contains(word.ToLowerInvariant());

		/// <summary>
		/// Turns a date format (an example of the example date, or a pattern) into a pattern.
		/// False when the text shows no part of a date. dateInfo is always 0 here.
		/// </summary>
		public static bool ExtractDateFormat(string dateFormat, out string format, LangInfo langInfo, out int dateInfo)
		{
			dateInfo = 0;
			format = null;
			if (string.IsNullOrWhiteSpace(dateFormat))
				return false;
			var pieces = s_pieces.Matches(dateFormat.Trim()).Cast<Match>().Select(m => m.Value).ToList();
			bool isExample = pieces.Any(p => char.IsDigit(p[0]) || (char.IsLetter(p[0]) && !IsDateToken(p) && DateWord(langInfo, p) != null));
			if (!isExample)
			{
				format = dateFormat.Trim();
				return pieces.Any(p => char.IsLetter(p[0]) && IsDateToken(p));
			}
			var parts = ReadDate(pieces, langInfo, GetExampleDate());
			if (parts == null)
				return false;
			format = string.Concat(parts.Select(p => p.Token ?? p.Text));
			return true;
		}

		/// <summary>Puts the name tokens in their capitalized form (Mmmm, Ddd, Dw), as dates in text are written.</summary>
		public static string NormalizeExtractedDateFormat(string format)
		{
			if (format == null)
				return null;
			return s_pieces.Replace(format, m =>
			{
				string lower = m.Value.ToLowerInvariant();
				return IsDateToken(m.Value) && (lower == "mmm" || lower == "mmmm" || lower == "ddd" || lower == "dddd" || lower == "dw")
					? char.ToUpperInvariant(lower[0]) + lower.Substring(1)
					: m.Value;
			});
		}

		/// <summary>A pattern is itself a date format that ExtractDateFormat accepts; false when it holds no date token.</summary>
		public static bool UnextractDateFormat(string format, out string dateFormat)
		{
			dateFormat = format;
			return !string.IsNullOrEmpty(format) && s_pieces.Matches(format).Cast<Match>().Any(m => char.IsLetter(m.Value[0]) && IsDateToken(m.Value));
		}

		/// <summary>Writes the date in the pattern; an empty result for no date.</summary>
		public static void FormatDate(string format, DateTime? date, out string result, LangInfo langInfo, int dateInfo)
		{
			if (date == null || string.IsNullOrEmpty(format))
			{
				result = string.Empty;
				return;
			}
			DateTime d = date.Value;
			var sb = new StringBuilder();
			foreach (Match m in s_pieces.Matches(format))
			{
				string piece = m.Value;
				if (!char.IsLetter(piece[0]) || !IsDateToken(piece))
				{
					sb.Append(piece);
					continue;
				}
				LetterCase letterCase = CaseOf(piece);
				switch (piece.ToLowerInvariant())
				{
					case "d": sb.Append(d.Day); break;
					case "dd": sb.Append(d.Day.ToString("00")); break;
					case "dth": sb.Append(d.Day).Append(OrdinalSuffix(langInfo, d.Day)); break;
					case "dw": sb.Append(ApplyCase(DayOrdinalWords(langInfo)[d.Day - 1], letterCase)); break;
					case "ddd": sb.Append(ApplyCase(GetList(langInfo, LangInfo.WEEKDAY_SHORT, s_weekdayShort)[(int)d.DayOfWeek], letterCase)); break;
					case "dddd": sb.Append(ApplyCase(GetList(langInfo, LangInfo.WEEKDAY_LONG, s_weekdayLong)[(int)d.DayOfWeek], letterCase)); break;
					case "m": sb.Append(d.Month); break;
					case "mm": sb.Append(d.Month.ToString("00")); break;
					case "mmm": sb.Append(ApplyCase(GetList(langInfo, LangInfo.MONTH_SHORT, s_monthShort)[d.Month - 1], letterCase)); break;
					case "mmmm": sb.Append(ApplyCase(GetList(langInfo, LangInfo.MONTH_LONG, s_monthLong)[d.Month - 1], letterCase)); break;
					case "yy": sb.Append((d.Year % 100).ToString("00")); break;
					case "yyyy": sb.Append(d.Year.ToString("0000")); break;
				}
			}
			result = sb.ToString();
		}

		/// <summary>
		/// Reads a date written in words and numbers ("June 3, 1990", "3/6/90", "3rd of June 1990").
		/// Numbers whose order is not fixed by a month name follow the format's order, else the
		/// language's (month first or day first). False, with date unchanged, when it is no valid
		/// date on or after 1/1/1000.
		/// </summary>
		public static bool DecodeDate(string text, LangInfo langInfo, ref DateTime? date, string format)
		{
			if (string.IsNullOrWhiteSpace(text))
				return false;
			var pieces = s_pieces.Matches(text.Trim()).Cast<Match>().Select(m => m.Value).ToList();
			bool? monthFirst = null;
			if (!string.IsNullOrEmpty(format))
			{
				var tokens = s_pieces.Matches(format).Cast<Match>().Select(m => m.Value.ToLowerInvariant()).Where(s_dateTokens.Contains).ToList();
				int di = tokens.FindIndex(t => t[0] == 'd'), mi = tokens.FindIndex(t => t[0] == 'm');
				if (di >= 0 && mi >= 0)
					monthFirst = mi < di;
			}
			var parts = ReadDate(pieces, langInfo, null, monthFirst);
			if (parts == null)
				return false;
			int day = 0, month = 0, year = 0;
			foreach (var p in parts.Where(p => p.Token != null))
			{
				switch (p.Token.ToLowerInvariant())
				{
					case "d": case "dd": case "dth": case "dw": day = p.Value; break;
					case "m": case "mm": case "mmm": case "mmmm": month = p.Value; break;
					case "yy": year = CultureInfo.InvariantCulture.Calendar.ToFourDigitYear(p.Value); break;
					case "yyyy": year = p.Value; break;
				}
			}
			if (day < 1 || month < 1 || month > 12 || year < 1000 || year > 9999 || day > DateTime.DaysInMonth(year, month))
				return false;
			date = new DateTime(year, month, day);
			return true;
		}

		private sealed class DatePart
		{
			public string Text;
			public string Token;
			public int Value;
		}

		/// <summary>A month, weekday or ordinal day word: (token, value), or null.</summary>
		private static Tuple<string, int> DateWord(LangInfo li, string word)
		{
			string lower = word.ToLowerInvariant();
			int i;
			if ((i = Array.IndexOf(GetList(li, LangInfo.MONTH_LONG, s_monthLong), lower)) >= 0) return Tuple.Create("mmmm", i + 1);
			if ((i = Array.IndexOf(GetList(li, LangInfo.MONTH_SHORT, s_monthShort), lower)) >= 0) return Tuple.Create("mmm", i + 1);
			if ((i = Array.IndexOf(GetList(li, LangInfo.WEEKDAY_LONG, s_weekdayLong), lower)) >= 0) return Tuple.Create("dddd", i);
			if ((i = Array.IndexOf(GetList(li, LangInfo.WEEKDAY_SHORT, s_weekdayShort), lower)) >= 0) return Tuple.Create("ddd", i);
			if ((i = Array.IndexOf(DayOrdinalWords(li), lower)) >= 0) return Tuple.Create("dw", i + 1);
			return null;
		}

		/// <summary>
		/// Marks the date parts of a text. With an example date, numbers that equal its day, month
		/// or year are those parts; other numbers go by order (month first when monthFirst, else
		/// as the language says). Null when no part of a date is found.
		/// </summary>
		private static List<DatePart> ReadDate(List<string> pieces, LangInfo li, DateTime? example, bool? monthFirst = null)
		{
			var parts = new List<DatePart>();
			for (int i = 0; i < pieces.Count; i++)
			{
				string piece = pieces[i];
				if (char.IsLetter(piece[0]))
				{
					var word = DateWord(li, piece);
					// A hyphenated ordinal day word such as "twenty-first" comes in three pieces.
					if (word == null && i + 2 < pieces.Count && pieces[i + 1] == "-" && char.IsLetter(pieces[i + 2][0]))
					{
						word = DateWord(li, piece + "-" + pieces[i + 2]);
						if (word != null && word.Item1 == "dw")
							piece = piece + "-" + pieces[i += 2];
						else
							word = null;
					}
					if (word == null)
						parts.Add(new DatePart { Text = piece });
					else
						parts.Add(new DatePart { Text = piece, Token = CaseToken(word.Item1, piece), Value = word.Item2 });
					continue;
				}
				if (!char.IsDigit(piece[0]))
				{
					parts.Add(new DatePart { Text = piece });
					continue;
				}
				int value = int.Parse(piece, CultureInfo.InvariantCulture);
				var part = new DatePart { Text = piece, Value = value };
				// An ordinal suffix right after the number makes it the day ("3rd").
				if (i + 1 < pieces.Count && char.IsLetter(pieces[i + 1][0])
					&& string.Equals(pieces[i + 1], OrdinalSuffix(li, value), StringComparison.OrdinalIgnoreCase))
				{
					part.Token = "dth";
					part.Text += pieces[++i];
				}
				else if (piece.Length == 4)
					part.Token = "yyyy";
				parts.Add(part);
			}

			var open = parts.Where(p => p.Token == null && p.Text.Length > 0 && char.IsDigit(p.Text[0])).ToList();
			bool hasDay = parts.Any(p => p.Token == "dth" || (p.Token != null && p.Token.ToLowerInvariant() == "dw"));
			bool hasMonth = parts.Any(p => p.Token != null && p.Token.ToLowerInvariant().StartsWith("mmm"));
			bool hasYear = parts.Any(p => p.Token == "yyyy");
			if (example != null)
			{
				DateTime e = example.Value;
				foreach (var p in open)
				{
					if (!hasDay && p.Value == e.Day) { p.Token = p.Text.Length == 2 ? "dd" : "d"; hasDay = true; }
					else if (!hasMonth && p.Value == e.Month) { p.Token = p.Text.Length == 2 ? "mm" : "m"; hasMonth = true; }
					else if (!hasYear && p.Value == e.Year % 100 && p.Text.Length == 2) { p.Token = "yy"; hasYear = true; }
				}
				open = open.Where(p => p.Token == null).ToList();
			}
			bool byMonthFirst = monthFirst ?? (li == null || li.IsMonthFirst());
			foreach (var p in open)
			{
				bool dayFits = !hasDay && p.Value >= 1 && p.Value <= 31 && p.Text.Length <= 2;
				bool monthFits = !hasMonth && p.Value >= 1 && p.Value <= 12 && p.Text.Length <= 2;
				if (monthFits && (byMonthFirst || !dayFits))
				{
					p.Token = p.Text.Length == 2 ? "mm" : "m";
					hasMonth = true;
				}
				else if (dayFits)
				{
					p.Token = p.Text.Length == 2 ? "dd" : "d";
					hasDay = true;
				}
				else if (!hasYear && p.Text.Length <= 2)
				{
					p.Token = "yy";
					hasYear = true;
				}
				else
					return null;
			}
			return parts.Any(p => p.Token != null) ? parts : null;
		}

		/// <summary>The token in the letter case of the word it stands for ("June" gives "Mmmm").</summary>
		private static string CaseToken(string token, string word)
		{
			switch (CaseOf(word))
			{
				case LetterCase.Upper: return token.ToUpperInvariant();
				case LetterCase.Lower: return token;
				default: return char.ToUpperInvariant(token[0]) + token.Substring(1);
			}
		}

		#endregion Dates

		#region Numbers

		/// <summary>
		/// Turns a number format (an example of the number 9) into a pattern. The flags tell what
		/// the example shows: thousands separators, more than three digits, no decimals, a percent
		/// sign, a plus sign. False when the text is no number format.
		/// </summary>
		public static bool ExtractNumberFormat(string numberFormat, out string format, ref NumberFormatFlags flags, LangInfo langInfo, ref int gender)
		{
			format = null;
			flags = 0;
			string text = (numberFormat ?? string.Empty).Trim();
			if (text.Length == 0)
				return false;

			// A numeric pattern ("#,##0.00") is taken as it is.
			if (Regex.IsMatch(text, @"^\+?[#,]*0+(\.0+)?%?$"))
			{
				format = text;
				flags |= text.Contains(",") ? NumberFormatFlags.NF_COMMA : 0;
				flags |= text.Contains(".") ? 0 : NumberFormatFlags.NF_ZERO_DEC;
				flags |= text.Contains("%") ? NumberFormatFlags.NF_PERCENT : 0;
				flags |= text.StartsWith("+") ? NumberFormatFlags.NF_PLUS : 0;
				return true;
			}

			char thousands = SeparatorOf(langInfo?._thousandsSep ?? '\0', ',');
			char decimalPoint = SeparatorOf(langInfo?._decimalPoint ?? '\0', '.');
			var m = Regex.Match(text, @"^(?<sign>[+-]?)(?<int>\d{1,3}(?:" + Regex.Escape(thousands.ToString()) + @"\d{3})+|\d+)(?:"
				+ Regex.Escape(decimalPoint.ToString()) + @"(?<frac>\d+))?(?<pct>\s?%)?$");
			if (m.Success)
			{
				bool grouped = m.Groups["int"].Value.IndexOf(thousands) >= 0;
				string digits = m.Groups["int"].Value.Replace(thousands.ToString(), "");
				var sb = new StringBuilder();
				if (m.Groups["sign"].Value == "+")
				{
					sb.Append('+');
					flags |= NumberFormatFlags.NF_PLUS;
				}
				if (grouped)
				{
					sb.Append("#,##");
					flags |= NumberFormatFlags.NF_COMMA;
				}
				else if (digits.Length > 3)
					flags |= NumberFormatFlags.NF_GT_1000;
				// Leading zeros ("09") give a minimum number of digits.
				sb.Append(digits.StartsWith("0") ? new string('0', digits.Length) : "0");
				if (m.Groups["frac"].Success)
					sb.Append('.').Append(new string('0', m.Groups["frac"].Value.Length));
				else
					flags |= NumberFormatFlags.NF_ZERO_DEC;
				if (m.Groups["pct"].Success)
				{
					sb.Append('%');
					flags |= NumberFormatFlags.NF_PERCENT;
				}
				format = sb.ToString();
				return true;
			}

			if (Regex.IsMatch(text, "^[IVXLCDM]+$|^[ivxlcdm]+$") && Roman.DecodeRoman(out _, text))
			{
				format = char.IsUpper(text[0]) ? "@roman upper" : "@roman lower";
				return true;
			}

			var ord = Regex.Match(text, @"^(\d+)(\p{L}+)$");
			if (ord.Success && string.Equals(ord.Groups[2].Value, OrdinalSuffix(langInfo, int.Parse(ord.Groups[1].Value, CultureInfo.InvariantCulture)), StringComparison.OrdinalIgnoreCase))
			{
				format = "@ordnum";
				return true;
			}

			if (langInfo?._lpfnDecodeCardinal != null
				&& langInfo.DecodeCardinal(out _, text, out int actLen, out bool ordinal, out char spaceChar, out int wordGender)
				&& actLen == text.Length)
			{
				gender = wordGender;
				format = string.Format(CultureInfo.InvariantCulture, "@words {0} {1} {2}", CaseOf(text), ordinal ? 1 : 0, spaceChar - ' ');
				return true;
			}
			return false;
		}

		private static char SeparatorOf(char languageSeparator, char fallback) => languageSeparator != '\0' ? languageSeparator : fallback;

		/// <summary>
		/// Writes the number in the pattern. The separators are the given ones, else the
		/// language's, else ',' and '.'. An empty pattern means the language's default ("#,##0").
		/// </summary>
		public static void FormatNumber(string format, double value, out string result, LangInfo langInfo, int gender, char thousandsSep, char decimalSep)
		{
			if (string.IsNullOrEmpty(format))
				format = !string.IsNullOrEmpty(langInfo?._defNumFmt) ? langInfo._defNumFmt : Properties.Resources.NV_DEF_NUM_FMT;

			if (format.StartsWith("@"))
			{
				string[] parts = format.Split(' ');
				long whole = (long)Math.Round(value, MidpointRounding.AwayFromZero);
				switch (parts[0])
				{
					case "@roman":
						result = Roman.EncodeRoman(whole);
						if (parts.Length > 1 && parts[1] == "lower")
							result = result.ToLowerInvariant();
						return;
					case "@ordnum":
						result = whole.ToString(CultureInfo.InvariantCulture) + OrdinalSuffix(langInfo, (int)(Math.Abs(whole) % 1000));
						return;
					case "@words":
						if (langInfo?._lpfnEncodeCardinal != null && parts.Length == 4)
						{
							var letterCase = (LetterCase)Enum.Parse(typeof(LetterCase), parts[1]);
							bool ordinal = parts[2] == "1";
							char spaceChar = (char)(' ' + int.Parse(parts[3], CultureInfo.InvariantCulture));
							langInfo.EncodeCardinal(Math.Abs(value), out string words, ordinal, spaceChar, gender);
							if (value < 0 && !string.IsNullOrEmpty(langInfo._minusStr))
								words = langInfo._minusStr + " " + words;
							result = ApplyCase(words, letterCase);
							return;
						}
						format = "0";
						break;
					default:
						format = "0";
						break;
				}
			}

			bool plus = format.StartsWith("+");
			string pattern = plus ? format.Substring(1) : format;
			string invariant = value.ToString(pattern, CultureInfo.InvariantCulture);
			char thousands = thousandsSep != '\0' ? thousandsSep : SeparatorOf(langInfo?._thousandsSep ?? '\0', ',');
			char decimalPoint = decimalSep != '\0' ? decimalSep : SeparatorOf(langInfo?._decimalPoint ?? '\0', '.');
			var sb = new StringBuilder(invariant.Length + 1);
			if (plus && value > 0)
				sb.Append('+');
			foreach (char c in invariant)
				sb.Append(c == ',' ? thousands : c == '.' ? decimalPoint : c);
			result = sb.ToString();
		}

		#endregion Numbers
	}
}
