/*
 * Defines the text kind of Variable with its display settings, plus static helpers that reshape
 * typed input to fit a validation mask. A mask is a row of slot keys (9 digit, X any char, L
 * lower, U upper, A letter, N letter or digit, H hex digit, in either case); any other char, or a
 * char after '/', is a literal. FitTextToPattern walks input and mask together, using
 * GetCharValidator's cached regexes to keep, convert, drop or insert chars while it moves the
 * caller's caret. Time masks go to FitTextToTime instead. AppendIncompletePattern pads partial
 * input with the mask's remaining literals, and GetPatternLength counts slots.
 */
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace EvmeDex.Platform.Components
{
	/// <summary>
	/// Class that represents a text EvmeDex variable
	/// </summary>
	public class TextVariable : Variable
	{
		private string _answerSuggestionSourceName = string.Empty;
		private string _answerSuggestionSourceColumn = string.Empty;
		private int _fieldHeight;		// height of input field in lines
		private int _maxLength;			// max number of input characters
		private string _validation;     // holds validation mask
		private bool _enterKeyInsertParagraph;
		private AnswerSuggestionStyle _answerSuggestionStyle;
		private static Dictionary<string, CharacterValidator> s_charValidators;

		/// <summary>
		/// Regex that also records whether its pattern is a literal. When input fails to match,
		/// FitTextToPattern inserts a literal's char but drops the input char for a non-literal
		/// slot.
		/// </summary>
		private class CharacterValidator : Regex
		{
			private bool _literal;
			public CharacterValidator(string pattern, bool literal) : base(pattern, RegexOptions.None) { _literal = literal; }
			public bool Literal { get { return _literal; } }
		}

		public TextVariable() { _fieldHeight = 1; _maxLength = 0; _validation = string.Empty; }
		public TextVariable(string name) : base(name) { _fieldHeight = 1; _maxLength = 0; _validation = string.Empty; _enterKeyInsertParagraph = false; }
		public TextVariable(string name, int fieldHeight, int maxLength = 0, string validation = "", bool enterKeyInsertParagraph = false) : base(name) {
			_fieldHeight = fieldHeight;
			_maxLength = maxLength;
			_validation = validation;
			_enterKeyInsertParagraph = enterKeyInsertParagraph;
		}
		public TextVariable(TextVariable other, bool readOnly = false) : base(other, readOnly) {
			_fieldHeight = other._fieldHeight;
			_maxLength = other._maxLength;
			_validation = other._validation;
			_enterKeyInsertParagraph = other._enterKeyInsertParagraph;
			_answerSuggestionSourceName = other._answerSuggestionSourceName;
			_answerSuggestionSourceColumn = other._answerSuggestionSourceColumn;
			_answerSuggestionStyle = other._answerSuggestionStyle;
		}

		public override Component DeepCopy(bool readOnly = false) { return new TextVariable(this, readOnly); }

		public override CompType CompType { get { return CompType.textVarType; } }

		[Browsable(false)]
		public override DialogItemType Type { get { return DialogItemType.TextVariable; } }

		[Browsable(false)]
		public override ValType ValType { get { return ValType.Text; } }

		[LocalizedCategory("Display_Category")]
		[LocalizedDisplayName("TextVarFieldHeight_DisplayName")]
		[LocalizedDescription("TextVarFieldHeight_Description")]
		public int FieldHeight
		{
			get { return _fieldHeight; }
			// Clamped to 0..50 before storing, so 80 stores 50 and -3 stores 0.
			set { SetValue(ref _fieldHeight, Math.Max(0, Math.Min(value, 50)), nameof(FieldHeight)); }
		}

		[LocalizedCategory("Display_Category")]
		[LocalizedDisplayName("TextVarMaxLength_DisplayName")]
		[LocalizedDescription("TextVarMaxLength_Description")]
		public int MaxLength
		{
			get { return _maxLength; }
			set { SetValue(ref _maxLength, Math.Max(0, Math.Min(value, Util.MAX_ANSWER)), "MaxLength"); }
		}

		[LocalizedCategory("Display_Category")]
		[LocalizedDisplayName("TextVarValidation_DisplayName")]
		[LocalizedDescription("TextVarValidation_Description")]
		public string Validation { get { return _validation; } set { SetValue(ref _validation, value, nameof(Validation)); } }

		[LocalizedCategory("Display_Category")]
		[LocalizedDisplayName("TextVarMultiParagraph_DisplayName")]
		[LocalizedDescription("TextVarMultiParagraph_Description")]
		public bool EnterKeyInsertParagraph
		{
			get { return _enterKeyInsertParagraph; }
			set { SetValue(ref _enterKeyInsertParagraph, value, nameof(EnterKeyInsertParagraph)); }
		}

		[LocalizedCategory("Display_Category")]
		[LocalizedDisplayName("TextVar_AnswerSuggestionSourceName_DisplayName")]
		[LocalizedDescription("TextVar_AnswerSuggestionSourceName_Description")]
		public string AnswerSuggestionSourceName
		{
			get { return _answerSuggestionSourceName; }
			set { SetValue(ref _answerSuggestionSourceName, value, nameof(AnswerSuggestionSourceName)); }
		}

		[LocalizedCategory("Display_Category")]
		[LocalizedDisplayName("TextVar_AnswerSuggestionSourceColumn_DisplayName")]
		[LocalizedDescription("TextVar_AnswerSuggestionSourceColumn_Description")]
		public string AnswerSuggestionSourceColumn
		{
			get { return _answerSuggestionSourceColumn; }
			set { SetValue(ref _answerSuggestionSourceColumn, value, nameof(AnswerSuggestionSourceColumn)); }
		}

		[LocalizedCategory("Display_Category")]
		[LocalizedDisplayName("TextVar_AnswerSuggestionSourceStyle_DisplayName")]
		[LocalizedDescription("TextVar_AnswerSuggestionSourceStyle_Description")]
		public AnswerSuggestionStyle AnswerSuggestionStyle
		{
			get { return _answerSuggestionStyle; }
			set { SetValue(ref _answerSuggestionStyle, value, nameof(AnswerSuggestionStyle)); }
		}

		public bool ValidateText(ref TextValue value)
		{
			Util.NotImplemented();
			return false;
		}

		// Returns a validator for a given char validator key...
		private static CharacterValidator GetCharValidator(string key)
		{
			// The first call fills the table with the slot keys. Upper and lower case keys share
			// one validator instance, and none of these is literal.
			if (s_charValidators == null) // Lazy instantiation...
			{
				s_charValidators = new Dictionary<string, CharacterValidator>();
				s_charValidators["X"] = s_charValidators["x"] = new CharacterValidator(".", false);
				s_charValidators["9"] = new CharacterValidator(@"\d", false);
				s_charValidators["L"] = s_charValidators["l"] = new CharacterValidator(@"[a-z\xDF-\xF6\xF8-\xFF\u0153\u0161\u017E]", false);
				s_charValidators["U"] = s_charValidators["u"] = new CharacterValidator(@"[A-Z\xC0-\xD6\xD8-\xDE\u0152\u0160\u0178\u017D]", false);
				s_charValidators["A"] = s_charValidators["a"] = new CharacterValidator(@"[A-Za-z\xC0-\xD6\xD8-\xF6\xF8-\xFF\u0152\u0153\u0160\u0161\u0178\u017D\u017E]", false);
				s_charValidators["N"] = s_charValidators["n"] = new CharacterValidator(@"[0-9A-Za-z\xC0-\xD6\xD8-\xF6\xF8-\xFF\u0152\u0153\u0160\u0161\u0178\u017D\u017E]", false);
				s_charValidators["H"] = s_charValidators["h"] = new CharacterValidator(@"[0-9A-Fa-f]", false);
			} // ...done with lazy instantiation

			CharacterValidator v;

			// Any other key becomes a literal validator, cached under that key. A plain char
			// matches itself and "/x" matches x. A lone '/' from a mask ending in a slash is
			// re-keyed as "//" and matches '/'.
			if (!s_charValidators.TryGetValue(key, out v))
			{
				char literalChar = key[0];
				if (literalChar == '/') // This is a literal slash char...
				{
					if (key.Length > 1)
						literalChar = key[1];
					else
						key = "//"; // Add the slash literal to the key.
				}
				v = new CharacterValidator(Regex.Escape(new string(literalChar, 1)), true);
				s_charValidators[key] = v;
			}

			return v;
		}

		private static Regex s_timeValidatorHM;
		private static Regex s_timeValidatorAP;

		public static bool IsTimePattern(string validation)
		{
			return validation.StartsWith("99:99") && (validation.Length == 5 || validation.Equals("99:99 am", StringComparison.OrdinalIgnoreCase) || validation.Equals("99:99 a.m.", StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// caretPosition is an index into input on entry and into the result on return; a negative
		/// value turns caret tracking off. Example with mask "99/-99" and input "12345": 1 and 2
		/// fill the digit slots. The '-' literal does not match 3, so '-' is inserted and 3 is
		/// retried. 3 and 4 fill the last slots, and 5 is dropped because the mask is used up,
		/// giving "12-34".
		/// </summary>
		public static string FitTextToPattern(string input, string validation, ref int caretPosition)
		{
			if (IsTimePattern(validation))
				return FitTextToTime(input, validation, ref caretPosition);

			StringBuilder output = new StringBuilder();
			int inp, pat;
			string c, p;
			bool freezeCaret = false;
			CharacterValidator cv;

			for (inp = 0, pat = 0; inp < input.Length && pat < validation.Length; inp++, pat++)
			{
				// The caret is remapped only once, when the input index first reaches it, so it
				// lands after any literals already inserted before it.
				if (caretPosition >= 0 && !freezeCaret && inp == caretPosition)
				{
					caretPosition = output.Length;
					freezeCaret = true;
				}

				// A '/' before the mask's last char forms a two-char escape key with the next
				// char, and the post-increment moves pat past both.
				p = validation.Substring(pat, 1);
				if (p[0] == '/' && pat < validation.Length - 1)
					p = validation.Substring(pat++, 2); // Special character (/ prefixed)...
				cv = GetCharValidator(p);

				c = input.Substring(inp, 1);
				if (p.ToUpper(CultureInfo.InvariantCulture) == "U")
					c = c.ToUpper();
				else if (p.ToUpper(CultureInfo.InvariantCulture) == "L")
					c = c.ToLower();

				// A match keeps the char. A literal mismatch emits the mask char and decrements
				// inp, so the same input char is tried on the next slot. A slot mismatch
				// decrements pat, so the bad char is dropped and the slot waits for the next one;
				// "1a2" against "99" gives "12".
				if (cv.IsMatch(c))
					output.Append(c);
				else if (cv.Literal)
				{
					if (p.Length == 1) output.Append(p[0]);
					else output.Append(p[1]);
					inp--;
				}
				else
					pat--;
			}

			if (caretPosition >= 0 && !freezeCaret && inp == caretPosition)
				caretPosition = output.Length;

			return output.ToString();
		}

		/// <summary>
		/// Takes up to two digit runs as hours and minutes plus an optional a/p marker, then
		/// rebuilds them in the mask's layout. Example with mask "99:99 am" and input "930p": 930
		/// is cut to 93, which exceeds 12, so hours is 9 and "30p" is left. Minutes is 30 and the
		/// marker is p, giving " 9:30 p".
		/// </summary>
		private static string FitTextToTime(string input, string validation, ref int caretPosition)
		{
			if (s_timeValidatorHM == null)
			{
				s_timeValidatorHM = new Regex(@"([0-9]+)(.*)");
				s_timeValidatorAP = new Regex(@"\b([APap])(.*)");
			}

			// The marker is upper case only when the mask has 'A' after "99:99 ". The plain mask
			// allows hours up to 23, the others up to 12.
			bool uc = validation.Length > 6 && validation[6] == 'A';
			int maxHours = validation == "99:99" ? 23 : 12;

			bool addColon = false;
			bool addLeadingZero = false;
			bool addSpace = false;
			string hours = null;
			string minutes = null;
			string ampm = null;

			Match match;
			string tail = input;
			string matchString;

			for (int i = 1; i <= 2; i++)
			{
				if (i == 2 && tail.Length > 0)
					addColon = true;

				if ((match = s_timeValidatorHM.Match(tail)).Success)
				{
					matchString = match.Groups[1].ToString();
					tail = match.Groups[2].ToString();

					// A run is cut to two digits and, if it then exceeds the field's limit, to
					// one; the cut digits go back into tail for the next field. Keeping at most
					// two digits also keeps int.Parse in range.
					if (matchString.Length > 2)
					{
						tail = matchString.Substring(2) + tail;
						matchString = matchString.Substring(0, 2);
					}
					if (int.Parse(matchString) > (i == 1 ? maxHours : 59))
					{
						tail = matchString.Substring(1) + tail;
						matchString = matchString.Substring(0, 1);
					}

					if (i == 1)
						hours = matchString;
					else
					{
						minutes = matchString;
						// Text after the minutes means they are complete, so a single minute digit
						// gets a leading zero and a space is added before the marker.
						if (tail.Length > 0) addLeadingZero = true;
					}
				}
			}
			// The marker must start a word, and only its first letter is kept. Text after it sets
			// addSpace, which appends the mask's own suffix from index 7, so "930pm" ends in the
			// mask's "m".
			if ((match = s_timeValidatorAP.Match(tail)).Success)
			{
				ampm = match.Groups[1].ToString();
				tail = match.Groups[2].ToString();
				if (tail.Length > 0) addSpace = true;
				if (uc) ampm = ampm.ToUpper();
				else ampm = ampm.ToLower();
			}

			StringBuilder sb = new StringBuilder();
			if (!string.IsNullOrEmpty(hours))
			{
				if (hours.Length == 1) // adjust caret if we're adding a leading space
				{
					sb.Append(' ');
					if (input.Length > 0 && input[0] != ' ' && caretPosition >= 0)
						caretPosition++;
				}
				sb.Append(hours);

				if (addColon)
				{
					sb.Append(':');
					if (input.IndexOf(':') == -1 && caretPosition >= sb.Length)
						caretPosition++;
				}

				if (!string.IsNullOrEmpty(minutes))
				{
					if (addLeadingZero && minutes.Length == 1)
					{
						if (caretPosition >= sb.Length) caretPosition++;
						sb.Append('0');
					}
					sb.Append(minutes);

					if (maxHours == 12)
					{
						if (addLeadingZero)
						{
							if (caretPosition >= sb.Length) caretPosition++;
							sb.Append(' ');
						}

						if (!string.IsNullOrEmpty(ampm))
						{
							sb.Append(ampm);
							if (caretPosition > sb.Length + tail.Length) caretPosition += ampm.Length;
						}

						if (addSpace && validation.Length > 7)
							sb.Append(validation.Substring(7));
					}
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Pads a partial entry to the mask's full length. The first loop advances the mask one
		/// slot per input char, counting '/x' as one slot, so inp must not hold more chars than the
		/// mask has slots. Remaining slot keys become spaces and literals their own char; "12" with
		/// "99/-99" gives "12-  ".
		/// </summary>
		public static string AppendIncompletePattern(string inp, string pat)
		{
			int lenInp = inp.Length, lenPat = pat.Length;
			// iterate pattern and count bytes
			int p = 0;
			int c;
			for (c = 0; c < lenInp; c++)
			{
				if (pat[p] == '/') p++;
				p++;
			}

			string tag;
			char cc;
			StringBuilder sb = new StringBuilder(inp, lenPat);

			for (; p < lenPat; p++)
			{
				tag = char.ToUpper(pat[p], CultureInfo.InvariantCulture).ToString();
				if (tag == "X" || tag == "9" || tag == "L" || tag == "U" || tag == "A" || tag == "N" || tag == "H")
					cc = ' ';
				else
				{
					if (tag == @"/" && p < pat.Length - 1) tag = pat[++p].ToString();
					else tag = pat[p].ToString();
					cc = tag[0];
				}
				sb.Append(cc);
			}

			return sb.ToString();
		}

		/// <summary>
		/// Counts slots rather than chars, so each '/x' escape counts once; "99/-99" has length 5.
		/// </summary>
		public static int GetPatternLength(string pat)
		{
			int len = 0;
			int lenPat = pat.Length;
			for (int p = 0; p < lenPat; p++)
			{
				if (pat[p] == '/') p++;
				len++;
			}
			return len;
		}
	}
}
