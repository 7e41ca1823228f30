using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Utility;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace EvmeDex.Platform.Components {
	/// <summary>
	/// Static methods and fields for working with formats and coping with invalid format names.
	/// </summary>
	public static class FormatUtil {
		#region Constants

		/// <summary>
		/// Format separator we store and use internally. We handle clients storing the Unicode escaped form for this char instead.
		/// </summary>
		private const char RegSepCh = '~'; // U+007E (0x7E)

		#endregion Constants

		#region Methods Related to Naming Formats

		/// <summary>
		/// Turns a given string into a valid format name by removing or replacing problematic characters such as dashes.
		/// </summary>
		/// <param name="fmtName">Place to store the resultant valid format name</param>
		/// <param name="fmtText">String to be used to formulate the format name.</param>
		/// <param name="fmtType"><see cref="CompType"/> of the format.</param>
		/// <param name="collection">Component collection we are to test eventual uniqueness of <paramref name="fmtName"/> in.</param>
		/// <returns><c>true</c> if no matching format exists under the resulting name, else <c>false</c>.</returns>
		public static bool MakeFormatName(ref string fmtName, string fmtText, CompType fmtType, IComponentCollection collection) {
			// A null name is treated like an empty one, so the method returns false without
			// touching the collection.
			if (fmtName != null) {
				fmtName = fmtName.Trim(' ');
			}
			else {
				fmtName = string.Empty;
			}
			// Cap the raw input at 100 characters before cleaning; the loop below also stops once
			// the cleaned name reaches 100.
			if (fmtName.Length > 100) {
				fmtName = fmtName.Substring(0, 100);
			}
			if (fmtName == string.Empty) {
				return false;
			}
			StringBuilder sb = new StringBuilder();
			bool inLiteralText = false;
			bool inWrapper = false;
			int cLen = 0;

			// Dashes, line breaks and tabs become single spaces, runs of '/' collapse to one,
			// chevrons become angle brackets, and text after a ':' inside a chevron pair is
			// dropped until the closing chevron. For example "a--b" becomes "a b".
			for (int i = 0; i < fmtName.Length && cLen < 100; i++) {
				char ch = fmtName[i];
				switch (ch) {
				case '-':
				case '\r':
				case '\n':
				case '\t':
					if (!inWrapper) {
						if (cLen == 0 || sb[cLen - 1] != ' ') {
							sb.Append(' ');
							cLen++;
						}
					}
					break;
				case '/':
					if (!inWrapper) {
						if (cLen == 0 || sb[cLen - 1] != '/') {
							sb.Append('/');
							cLen++;
						}
					}
					break;
				case '«':
					inLiteralText = true;
					sb.Append('<');
					cLen++;
					break;
				case '»':
					inLiteralText = false;
					inWrapper = false;
					sb.Append('>');
					cLen++;
					break;
				// Outside chevrons a colon turns into a space; inside them it starts the part that
				// is skipped.
				case ':':
					if (inLiteralText) {
						inWrapper = true;
					} else if (cLen == 0 || sb[cLen - 1] != ' ') {
						sb.Append(' ');
						cLen++;
					}
					break;
				default:
					if (!inWrapper) {
						if (ch != ' ' || cLen == 0 || sb[cLen - 1] != ' ') {
							sb.Append(ch);
							cLen++;
						}
					}
					break;
				}
			}
			fmtName = sb.ToString();
			if (string.IsNullOrEmpty(fmtName)) {
				return false;
			}
			// Trim again because the cleaning can leave a leading or trailing space, such as from
			// a leading dash.
			fmtName = fmtName.Trim(' ');

			int key = 0;
			// Probe for a free name, appending 2, 3 and so on. A name held by a format of the same
			// type with the same text stops the loop and returns false, meaning the existing
			// format can be reused.
			while (true) {
				Format existing = (Format)collection.FindComponent(fmtName, CompType.lastType);

				if (existing == null) {
					return true;
				}
				else if (existing.CompType == fmtType) {
					if (fmtType == CompType.multChoiceFormatType) {
						// Multiple-choice formats are compared by their bundled choices, since
						// fmtText for them is the slash-joined form.
						if (BundleMergeText(((MultipleChoiceFormat)existing).Choices.ToArray()) == fmtText) {
							break;
						}
					}
					else if (existing.Text == fmtText) {
						break;
					}
				}
				// Any other clash, including a different component type under the same name, moves
				// to the next numbered name.
				IncrementCompName(ref fmtName, ref key);
			}
			return false;
		}



		/// <summary>
		/// Modifies or adds a "name index" (e.g., 2 for "my var 2") to an object's name.
		/// </summary>
		/// <param name="cName">Name to modify.</param>
		/// <param name="key">Index number (inout parameter), 0 means it does not have an index</param>
		private static void IncrementCompName(ref string cName, ref int key) {
			int cIndex;

			// On the first call, key becomes the length of the base name, so the index is always
			// appended after it. The base is cut to 96 characters so that base plus index stays
			// near the 100 limit.
			if (key == 0) {
				// Don't allow newVarName.length > 100 characters:
				int loc = cName.Length;
				if (loc > 96) {
					loc = 96;
					cName = cName.Substring(0, loc);
				}
				key = loc;
			}

			cIndex = 0;
			// See if string ends with an integer ending at location
			if (cName.Length > key) {
				// Everything past key is the index this method appended before, so it parses as an
				// integer.
				cIndex = int.Parse(cName.Substring(key));
			}

			// Example: "Money" with key 0 becomes "Money1", and the next call gives "Money2".
			cName = cName.Substring(0, key) + ++cIndex;
		}

		#endregion Methods Related to Naming Formats

		#region Multiple Choice Format Helper

		/// <summary>
		/// Bundles an array of component names into a single string suitable for use in a multiple-choice format item.
		/// </summary>
		public static string BundleMergeText(string[] pTable) {
			string pString = "";

			// Trailing empty entries are dropped, but empty entries before the last non-empty one
			// are kept. For example {"a","","b",""} gives "a//b".
			int count = pTable.GetLength(0);
			int usedCount = 0;
			for (int i = 0; i < count; i++) {
				if (pTable[i] != "") {
					usedCount = i + 1;
				}
			}
			for (int i = 0; i < usedCount; i++) {
				pString += pTable[i];
				if (i != usedCount - 1) {
					pString += "/";
				}
			}
			return pString;
		}

		#endregion Multiple Choice Format Helper

		#region Padding

		/// <summary>
		/// Parses a pad specifier such as 'x',&lt;10 or 'x',&gt;10: a quoted pad character, a
		/// comma, then '&lt;' for left padding or '&gt;' for right, followed by a length and
		/// optional unanswered text and font name. It returns false when the fixed five-character
		/// prefix is not present.
		/// </summary>
		public static bool GetPadInfo(string str, out char padChar, out int padLen, out bool padLeft, out string unansStr, out string fontNameStr) {
			padChar = ' ';
			padLen = 0;
			padLeft = false;
			unansStr = string.Empty;
			fontNameStr = string.Empty;

			if (str.Length < 5) {
				return false;
			}

			// Besides the ASCII apostrophe, 0x91 and 0x92 are accepted as quote characters around
			// the pad character.
			if ((str[0] != '\'' && (str[0] != 0x91 && str[0] != 0x92)) ||
				(str[2] != '\'' && (str[0] != 0x91 && str[2] != 0x92)) ||
				(str[3] != ',') || ((str[4] != '<') && (str[4] != '>'))) {
				return false;
			}
			padChar = str[1];
			padLeft = (str[4] == '<');

			// The tokenizer starts at the direction character, which is itself a delimiter, so the
			// first token is the length. A length that does not parse becomes 0.
			TokenString t = new TokenString(str.Substring(4), ",\"<>\u0093\u0094");
			if (!Int32.TryParse(t.Next(), out padLen)) {
				padLen = 0;
			}
			// Double quotes are no longer delimiters after the length, so they can appear in the
			// unanswered text.
			t.NewDelims(",<>\u0093\u0094");
			unansStr = t.Next();
			fontNameStr = t.Next();
			return true;
		}

		#endregion Padding

		#region Escaping and Unescaping Format Strings

		public static string EscapeFormatString(string format) {
			// This method HTML-escapes format strings that include ':' or the chevron characters. We do this for two reasons.
			// First, having HTML-escaped chars inside the style tags confuses xsl:element. (It seems to ignore the HTML escapes
			// and go by the second character, which it thinks is the start of a style tag.) Second, the Answer file itself is
			// an XML file, and off the top of my head I am unsure if it is legal to have ':' as a character in the data.

			if (string.IsNullOrEmpty(format)) {
				return format;
			}

			int len = format.Length;
			StringBuilder sb = new StringBuilder(len);
			bool escaped = false;

			for (int i = 0; i < len; ++i) {
				char ch = format[i];

				switch (ch) {
				case '&':
					// '&' is escaped first so that text already containing an entity survives a
					// round trip through UnescapeFormatString.
					sb.Append("&amp;"); // must escape the escapes
					escaped = true;
					break;
				case ':':
				case '«':
				case '»':
					// Written as a decimal reference such as "&#58;" for ':', which
					// UnescapeFormatString decodes.
					sb.Append(string.Format("&#{0};", (int)ch));
					escaped = true;
					break;
				default:
					sb.Append(ch);
					break;
				}
			}

			// If the string hasn't changed, use the original string rather than the builder's string in order to save GC churn.
			if (!escaped) {
				return format;
			}
			return sb.ToString();
		}

		private static readonly Dictionary<char, string> s_entityNames = new Dictionary<char, string>() {
			{ '&', "amp" },
			{ '<', "lt" },
			{ '>', "gt" },
			{ '"', "quot" },
			{ '\'', "apos" }
		};

		private static bool IsDigit(char ch) {
			return ('0' <= ch) && (ch <= '9');
		}

		private static int DigitValue(char ch) {
			return ch - '0';
		}

		private static bool Match(string s, int i, string pat, out int len) {
			int sLen = s.Length;
			int diff = pat.Length;
			int j;

			for (j = 0; j < diff; ++j) {
				// Stops at the end of the string as well as at a mismatch, so a partial match near
				// the end returns false.
				if (sLen <= i || s[i] != pat[j]) {
					break;
				}

				i++;
			}

			len = j;
			return j == diff;
		}

		private static bool MatchEntityName(string s, int i, out char ch, out int len) {
			foreach (KeyValuePair<char, string> entry in s_entityNames) {
				if (Match(s, i, entry.Value + ';', out int l)) {
					ch = entry.Key;
					len = l;
					return true;
				}
			}

			ch = '\0';
			len = 0;
			return false;
		}

		public static string UnescapeFormatString(string format) {
			// This method interprets character references (numeric XML escapes and HTML character entity references), so
			// that formats are not hampered by HTML escapes.

			if (string.IsNullOrEmpty(format)) {
				return format;
			}

			int len = format.Length;
			StringBuilder sb = new StringBuilder(len);
			bool unescaped = false;

			for (int i = 0; i < len; ++i) {
				char ch = format[i];

				if (ch == '&') {
					if (((i + 1) < len) && (format[i + 1] == '#')) {
						int j = i + 2;
						int n = 0;

						if ((j < len) && (format[j] == 'x' || format[j] == 'X')) { // hex
							j++;
							// Digits stop being read once n passes 0x10FFFF; the reference is then
							// rejected below and the '&' is kept as literal text.
							while ((j < len) && Util.IsHexDigit(format[j]) && n <= 0x10FFFF) {
								n = n * 0x10 + Util.HexValue(format[j]);
								j++;
							}
						}
						else { // dec
							while ((j < len) && IsDigit(format[j]) && n <= 0x10FFFF) {
								n = n * 0xA + DigitValue(format[j]);
								j++;
							}
						}

						// The reference is decoded only when it ends with ';'. Otherwise just the
						// '&' is copied and scanning goes on at the next character.
						if ((j < len) && (format[j] == ';') && n <= 0x10FFFF) {
							if (n <= 0xFFFF) {
								sb.Append((char)n);
							}
							else {
								// Code points above 0xFFFF become a surrogate pair.
								sb.Append(Char.ConvertFromUtf32(n));
							}

							unescaped = true;
							// The loop's ++i then resumes just past the ';'.
							i = j;
						}
						else {
							sb.Append(ch);
						}
					}
					else if (MatchEntityName(format, i + 1, out char matchedCh, out int matchLen)) {
						sb.Append(matchedCh);
						// matchLen includes the ';', so for example "&amp;" advances past all five
						// characters.
						i += matchLen;
						unescaped = true;
					}
					else {
						sb.Append(ch);
					}
				}
				else {
					sb.Append(ch);
				}
			}

			// If the string hasn't changed, use the original string rather than the builder's string to save GC churn.
			return unescaped ? sb.ToString() : format;
		}
		
		/// <summary>
		/// Splits a packed list of formats; this method is part of a new design intended to be intrinsically culture-invariant.
		/// </summary>
		private static IEnumerable<string> Unpack(string s) {
			if (s == null) {
				throw new ArgumentNullException(nameof(s));
			}

			// Each piece is unescaped, trimmed and de-duplicated, and blank pieces are dropped, so
			// packing and then unpacking yields the same list.
			string[] fmts = s.Split(RegSepCh);
			IEnumerable<string> trimmedFmts = fmts.Select(fmt => UnescapeFormatString(fmt)).Where(fmt => !string.IsNullOrWhiteSpace(fmt)).Select(fmt => fmt.Trim());
			IEnumerable<string> distinctFmts = trimmedFmts.Distinct();
			// Materialized so that callers can enumerate it many times without splitting again.
			return distinctFmts.ToList();
		}
		
		/// <summary>
		/// Joins a list of formats into a packed string; this method is part of a new design intended to be intrinsically culture-invariant.
		/// </summary>
		private static string Pack(IEnumerable<string> items) {
			if (items == null) {
				throw new ArgumentNullException(nameof(items));
			}

			string sepStr = RegSepCh.ToString();
			// Escaping the separator keeps a '~' inside a format from splitting it on unpack.
			// EscapeFormatString does not escape '~', so the Replace is needed.
			string escapedSepStr = string.Format("&#{0};", (int)RegSepCh); // NB: don't depend on HTML entity definition being present

			return string
				.Join(sepStr, items
					.Where(item => !string.IsNullOrWhiteSpace(item))
					.Select(item => item.Trim())
					.Distinct()
					.Select(fmt => EscapeFormatString(fmt).Replace(sepStr, escapedSepStr)));
		}
		
		private static IEnumerable<string> GetDefaultFormats(string entry, string dflt) {
			string packed = Util.GetHDRegStringEx("Defaults", entry, true);
			// A blank registry value falls back to the built-in list.
			return string.IsNullOrWhiteSpace(packed) ? Unpack(dflt) : Unpack(packed);
		}
		
		private static IEnumerable<string> GetUserFormats(string entry, string dflt) {
			string packed = Util.GetHDRegString("Defaults", entry, null);
			// Without a user value, the site default list is used, and without that, the built-in
			// list.
			return string.IsNullOrWhiteSpace(packed) ? GetDefaultFormats(entry, dflt) : Unpack(packed);
		}
		
		private static void SetUserFormats(string entry, IEnumerable<string> formats, string dflt) {
			if (formats == null) {
				throw new ArgumentNullException(nameof(formats));
			}
			string packed = Pack(formats);
			string packedDefaults = Pack(GetDefaultFormats(entry, dflt));
			// An empty string is written when the user list equals the defaults or is blank, so
			// later changes to the defaults still reach this user.
			Util.WriteHDRegString("Defaults", entry, (!string.IsNullOrWhiteSpace(packed) && packed != packedDefaults) ? packed : string.Empty);
		}
		
		#endregion Escaping and Unescaping Format Strings
		
		#region New API to Get and Set System, Default, and User Formats

		public static IEnumerable<string> GetSystemTextFormats() {
			return Unpack(EvmeDex.Platform.Components.Properties.Resources.BIC_TEXT_FMTS);
		}
		
		public static IEnumerable<string> GetDefaultTextFormats() {
			return GetDefaultFormats("Text Formats", EvmeDex.Platform.Components.Properties.Resources.BIC_TEXT_FMTS);
		}

		public static IEnumerable<string> GetUserTextFormats() {
			return GetUserFormats("Text Formats", EvmeDex.Platform.Components.Properties.Resources.BIC_TEXT_FMTS);
		}

		public static void SetUserTextFormats(IEnumerable<string> formats) {
			SetUserFormats("Text Formats", formats, EvmeDex.Platform.Components.Properties.Resources.BIC_TEXT_FMTS);
		}
		
		public static IEnumerable<string> GetSystemNumberFormats() {
			return Unpack(EvmeDex.Platform.Components.Properties.Resources.BIC_NUM_FMTS);
		}

		public static IEnumerable<string> GetDefaultNumberFormats() {
			return GetDefaultFormats("Number Formats", EvmeDex.Platform.Components.Properties.Resources.BIC_NUM_FMTS);
		}

		public static IEnumerable<string> GetUserNumberFormats() {
			return GetUserFormats("Number Formats", EvmeDex.Platform.Components.Properties.Resources.BIC_NUM_FMTS);
		}

		public static void SetUserNumberFormats(IEnumerable<string> formats) {
			SetUserFormats("Number Formats", formats, EvmeDex.Platform.Components.Properties.Resources.BIC_NUM_FMTS);
		}
		
		public static IEnumerable<string> GetSystemDateFormats() {
			return Unpack(EvmeDex.Platform.Components.Properties.Resources.BIC_DATE_FMTS);
		}

		public static IEnumerable<string> GetDefaultDateFormats() {
			return GetDefaultFormats("Date Formats", EvmeDex.Platform.Components.Properties.Resources.BIC_DATE_FMTS);
		}

		public static IEnumerable<string> GetUserDateFormats() {
			return GetUserFormats("Date Formats", EvmeDex.Platform.Components.Properties.Resources.BIC_DATE_FMTS);
		}

		public static void SetUserDateFormats(IEnumerable<string> formats) {
			SetUserFormats("Date Formats", formats, EvmeDex.Platform.Components.Properties.Resources.BIC_DATE_FMTS);
		}
		
		public static IEnumerable<string> GetSystemTrueFalseFormats() {
			return Unpack(EvmeDex.Platform.Components.Properties.Resources.BIC_TF_FMTS);
		}

		public static IEnumerable<string> GetDefaultTrueFalseFormats() {
			return GetDefaultFormats("True False Formats", EvmeDex.Platform.Components.Properties.Resources.BIC_TF_FMTS);
		}

		public static IEnumerable<string> GetUserTrueFalseFormats() {
			return GetUserFormats("True False Formats", EvmeDex.Platform.Components.Properties.Resources.BIC_TF_FMTS);
		}

		public static void SetUserTrueFalseFormats(IEnumerable<string> formats) {
			SetUserFormats("True False Formats", formats, EvmeDex.Platform.Components.Properties.Resources.BIC_TF_FMTS);
		}
		
		public static IEnumerable<string> GetSystemListFormats() {
			return Unpack(EvmeDex.Platform.Components.Properties.Resources.BIC_GROUP_FMTS);
		}

		public static IEnumerable<string> GetDefaultListFormats() {
			return GetDefaultFormats("Repeat Formats", EvmeDex.Platform.Components.Properties.Resources.BIC_GROUP_FMTS);
		}

		public static IEnumerable<string> GetUserListFormats() {
			return GetUserFormats("Repeat Formats", EvmeDex.Platform.Components.Properties.Resources.BIC_GROUP_FMTS);
		}

		public static void SetUserListFormats(IEnumerable<string> formats) {
			SetUserFormats("Repeat Formats", formats, EvmeDex.Platform.Components.Properties.Resources.BIC_GROUP_FMTS);
		}

		public static IEnumerable<string> GetSystemInputMasks() {
			return Unpack(EvmeDex.Platform.Components.Properties.Resources.BIC_VALIDATIONS);
		}

		public static IEnumerable<string> GetDefaultInputMasks() {
			return GetDefaultFormats("Text Patterns", EvmeDex.Platform.Components.Properties.Resources.BIC_VALIDATIONS);
		}

		public static IEnumerable<string> GetUserInputMasks() {
			return GetUserFormats("Text Patterns", EvmeDex.Platform.Components.Properties.Resources.BIC_VALIDATIONS);
		}

		public static void SetUserInputMasks(IEnumerable<string> masks) {
			SetUserFormats("Text Patterns", masks, EvmeDex.Platform.Components.Properties.Resources.BIC_VALIDATIONS);
		}

		#endregion New API to Get and Set System, Default, and User Formats

		#region Applying Value Formats

		private static string FormatValue(Value val, string format, LangInfo langInfo) {
			if (val == null) {
				throw new ArgumentNullException("val");
			}
			if (format == null) {
				throw new ArgumentNullException("format");
			}
			if (langInfo == null) {
				throw new ArgumentNullException("langInfo");
			}
			if (!langInfo.IsValid()) {
				throw new ArgumentOutOfRangeException("langInfo");
			}

			// All simple value kinds share one path; only multiple-choice values take a separate
			// format object.
			ValueFormat valFmt = new ValueFormat(format);
			return val.Format(valFmt, langInfo, FORMPROC_SPECIFIC_TYPE.FST_TXT, null);
		}

		public static string FormatTextValue(TextValue val, string format, LangInfo langInfo) {
			return FormatValue(val, format, langInfo);
		}

		public static string FormatNumberValue(NumberValue val, string format, LangInfo langInfo) {
			return FormatValue(val, format, langInfo);
		}

		public static string FormatDateValue(DateValue val, string format, LangInfo langInfo) {
			return FormatValue(val, format, langInfo);
		}

		public static string FormatTrueFalseValue(TrueFalseValue val, string format, LangInfo langInfo) {
			return FormatValue(val, format, langInfo);
		}

		public static string FormatMultiSelectMultipleChoiceValue(MultipleChoiceValue val, MCValueFormat mcValFmt, LangInfo langInfo) {
			if (val == null) {
				throw new ArgumentNullException("val");
			}
			if (mcValFmt == null) {
				throw new ArgumentNullException("mcValFmt");
			}
			if (langInfo == null) {
				throw new ArgumentNullException("langInfo");
			}
			if (!langInfo.IsValid()) {
				throw new ArgumentOutOfRangeException("langInfo");
			}

			return val.Format(mcValFmt, langInfo, FORMPROC_SPECIFIC_TYPE.FST_TXT, null);
		}

		#endregion Applying Value Formats

		#region Parsing Value Formats

		/// <summary>
		/// Infers a reasonable new format from user highlighting of some text.
		/// </summary>
		/// <param name="format">Inferred format.</param>
		/// <returns>True if sensible informaiton provided; false otherwise.</returns>
		public static bool TryParseTextFormat(string selectedText, LangInfo langInfo, out string format) {
			format = string.Empty;

			if (string.IsNullOrWhiteSpace(selectedText)) {
				return false;
			}
			
			selectedText = selectedText.Trim();

			// Only Proper Case text gives a suggestion; it is shown as the example phrase written
			// in that case.
			if (char.IsLetter(selectedText[0]) && Util.GetCase(selectedText) == CaseType.caseInitialUpper) {
				format = Util.ChangeCase("like this", CaseType.caseInitialUpper);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Infers a reasonable new format from user highlighting of a number.
		/// </summary>
		/// <param name="format">Inferred format.</param>
		/// <returns>True if sensible informaiton provided; false otherwise.</returns>
		public static bool TryParseNumberFormat(string selectedText, LangInfo langInfo, out string format) {
			format = string.Empty;

			if (string.IsNullOrWhiteSpace(selectedText)) {
				return false;
			}

			NumberFormatFlags nff = 0;
			int numdigs = 0;
			selectedText = selectedText.Trim();
			if (Lang.ExtractNumberFormat(selectedText, out string fmts, ref nff, langInfo, ref numdigs)) {
				// Builds a sample number that shows the detected options. For example, with
				// separators and no leading-zero suppression the sample is 9999.1234567.
				double pos = 9;
				double L0 = 0.1234567;
				double pct = 1;
				if ((nff & NumberFormatFlags.NF_COMMA) != 0 || (nff & NumberFormatFlags.NF_COMMA) == 0 && (nff & NumberFormatFlags.NF_GT_1000) != 0) {
					pos = 9999;
				}
				if ((nff & NumberFormatFlags.NF_ZERO_DEC) != 0) {
					L0 = 0;
				}
				if ((nff & NumberFormatFlags.NF_PERCENT) != 0) {
					// A percent format multiplies by 100, so the sample is divided by 100 first.
					pct /= 100;
				}

				Number n = new Number(pct * (pos + L0));
				Lang.FormatNumber(fmts, n.GetDouble(), out format, langInfo, numdigs, '\0', '\0');

				// A plain thousands format gives no suggestion, but the method still returns true.
				if (format == "9,999") {
					format = string.Empty;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Infers a reasonable new format from user highlighting of a date.
		/// </summary>
		/// <param name="format">Inferred format.</param>
		/// <returns>True if sensible informaiton provided; false otherwise.</returns>
		public static bool TryParseDateFormat(string selectedText, LangInfo langInfo, out string format) {
			format = string.Empty;

			if (string.IsNullOrWhiteSpace(selectedText)) {
				return false;
			}

			string[] legacy = { "d/m/yyyy", "dd/mm/yyyy" };
			selectedText = selectedText.Trim();
			if (Lang.ExtractDateFormat(selectedText, out string fmts, langInfo, out int dateInfo)) {
				// Known formats are searched in priority order: user, default, built-in, then two
				// fixed day-first patterns. The first whose extracted form matches is returned as
				// written.
				IEnumerable<string> defaultFormats = GetUserDateFormats()
					.Concat(GetDefaultDateFormats())
					.Concat(GetSystemDateFormats())
					.Concat(legacy)
					.Distinct();
				foreach (string defaultFormat in defaultFormats) {
					if (Lang.ExtractDateFormat(defaultFormat, out string extracted, langInfo, out int extractedInfo)) {

						// The selected text extracts to the same format as a known format...
						if (extracted == fmts) {
							format = defaultFormat;
							return true;
						}

						// ...or to the same format once the known format is normalized.
						extracted = Lang.NormalizeExtractedDateFormat(extracted);
						if (extracted == fmts) {
							format = defaultFormat;
							return true;
						}
					}
				}

				/*
				 * No known format matched; use the extracted format itself, or else an example date formatted with it.
				 */
				if (Lang.UnextractDateFormat(fmts, out format)) {
					return true;
				}

				// As a last resort, the suggestion is an example date shown in the extracted
				// format.
				Lang.FormatDate(fmts, Lang.GetExampleDate(), out format, langInfo, dateInfo);
				return true;
			}
			return false;
		}

		#endregion Parsing Value Formats
	}
}
