/*
 * Holds a string answer and gives it text behaviour in the Value hierarchy: formatting,
 * concatenation, comparison and substring tests. Format picks one of four routes from the format
 * string: the raw text, a clock-time rewrite, an x/X/_ character mask or a case change, each
 * optionally passed through MakeDontBreakValue. The operator overrides handle text operands here,
 * and Equal and NotEqual also handle multiple-choice ones; any other operand goes to the Value
 * base class.
 */
using System;
using System.Diagnostics;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Language;

namespace EvmeDex.Platform.Answers
{
	/// <summary>
	/// Summary description for TextValue.
	/// </summary>
	[DebuggerDisplay("{DebuggerDisplay,nq}")]
	public class TextValue : Value
	{
		// attributes
		string _text;

		// methods
		public TextValue() :
			this(string.Empty)
		{
		}

		/// <summary>
		/// Null becomes an empty string; because SetText and the copy constructor follow the same
		/// rule, _text is never null, so no method below checks it.
		/// </summary>
		public TextValue(string val)
            =>
            _text = val ?? string.Empty;

        public TextValue(TextValue other) : base(other)
			=> _text = other.GetText();

		public override ValType Type() => ValType.Text;

        public override string TypeName() => ValueName(Type());

        public override void ToString(out string outStr, int maxLen)
            => outStr = _text.Clip(maxLen);

        public override string ToString() => _text;

        /// <summary>
        /// Returns the length of the leading run of s whose characters all occur in pat: "xx_9"
        /// with pat "xX_" gives 3, and a string made only of pattern characters gives its full
        /// length.
        /// </summary>
        private static int Tcsspn(string s, string pat)
		{
			int len = s.Length, i;
			for (i = 0; i < len; i++)
				if (pat.IndexOf(s[i]) < 0)
					return i;

			return len;
		}

		public override string Format(ValueFormat pValFmt, LangInfo pLangInfo, FORMPROC_SPECIFIC_TYPE fst = FORMPROC_SPECIFIC_TYPE.FST_RTF, string betweenTextValue = null)
		{
            string format = pValFmt.FormatString;
			// IsDontBreakFormat takes the format by reference; the string it leaves is what the
			// branches below test.
			bool bDontBreak = IsDontBreakFormat(ref format);
            if (string.IsNullOrEmpty(format))
            {
                var result = _text;
                if (bDontBreak) { MakeDontBreakValue(ref result, fst); }
                return result;
            }
            // A format that starts with a digit and has four or more characters is a time layout;
            // only layouts starting "08:00" or "8:00" rewrite the text, and any other, such as
            // "1234", is itself returned.
            if (char.IsDigit(format[0]) && format.Length >= 4)
            {
                // time format... add or remove the leading 0...
                bool bNeedsLeadingZero = format.IndexOf("08:00") == 0;
                bool bLacksLeadingZero = format.IndexOf("8:00") == 0;
                if (bNeedsLeadingZero || bLacksLeadingZero)
                {
                    string left = string.Empty;
                    string right = string.Empty;
                    bool foundColon = false;
                    // Scans at most five characters of the text: up to two digits before the first
                    // colon form the hour, and up to two after it form the minutes. A colon with
                    // no hour before it gives hour 8, and a one-digit hour gets a leading 0 only
                    // for the "08:00" style.
                    for (int i = 0; i < 5; i++)
                    {
                        if (i >= _text.Length)
                            break;
                        char ch = _text[i];
                        if (!foundColon && Char.IsDigit(ch) && left.Length < 2)
                            left += ch;
                        if (ch == ':')
                        {
                            if (string.IsNullOrEmpty(left))
                                left = "8";
                            if (left.Length == 1 && bNeedsLeadingZero)
                                left = "0" + left;
                            foundColon = true;
                        }
                        else if (foundColon && right.Length < 2 && Char.IsDigit(ch))
                        {
                            right += ch;
                        }
                    }
                    // Missing minutes become "00", and a single digit is padded on the right, so
                    // "9:3" becomes "9:30".
                    if (string.IsNullOrEmpty(right))
                        right = "00";
                    else if (right.Length < 2)
                        right += "0";
                    string result = left + ":" + right;
                    // The part of the format after its "8:00" or "08:00" prefix is appended: text
                    // "9:30 pm" with format "08:00 AM" gives hour "09", minutes "30" and suffix "
                    // AM", so "09:30 AM".
                    int leadingZeroOffset = bNeedsLeadingZero ? 1 : 0;
                    if (format.Length > (4 + leadingZeroOffset))
                    {
                        result += format.Substring(4 + leadingZeroOffset, format.Length - (4 + leadingZeroOffset));
                        // If the text holds a p in either case, the first A, or failing that the
                        // first a, becomes P or p, which turns that example into "09:30 PM".
                        int ap = result.IndexOf("A");
                        if (ap == -1)
                            ap = result.IndexOf("a");
                        if (ap != -1 && _text.IndexOf("p", StringComparison.OrdinalIgnoreCase) >= 0)
                            result = result.Substring(0, ap) + (result[ap] == 'a' ? 'p' : 'P') + result.Substring(ap + 1);
                    }
                    if (bDontBreak) { MakeDontBreakValue(ref result, fst); }
                    return result;
                }
                if (bDontBreak) { MakeDontBreakValue(ref format, fst); }
                return format;
            }
            else if (format.Length == Tcsspn(format, "xX_"))
            {
                // The format holds only x, X and _, so it acts as a mask: characters at x or X
                // positions are kept and those at _ are dropped, up to the end of the shorter
                // string; "ABCDEFG" with "xxx__xx" gives "ABCFG".
                var result = string.Empty;
                for (int i = 0; i < format.Length && i < _text.Length; i++)
                    if (format[i] != '_')
                        result += _text[i];
                if (bDontBreak) { MakeDontBreakValue(ref result, fst); }
                return result;
            }
            else
            {
                // Any other format is read as a case rule by GetCase and applied by ChangeCase.
                var result = _text.ChangeCase(format.GetCase());
                if (bDontBreak) { MakeDontBreakValue(ref result, fst); }
                return result;
            }
        }

        public override Value ValueCopy() => new TextValue(this);

        public override Value Plus(Value operand)
        {
            if (operand.Type() == ValType.Text)
            {
                return new TextValue(_text + ((TextValue)operand).GetText());
            }
            return base.Plus(operand);
        }

        /// <summary>
        /// Equality uses this ordinal, case-insensitive comparison, while ordering uses
        /// CollateOperand's current-culture one, so the two may disagree on culture-specific
        /// characters. Both cast to TextValue, so callers must check the operand type first, as
        /// every caller here does.
        /// </summary>
        public int CompareOperand(Value operand)
            => string.Compare(_text, ((TextValue)operand).GetText(), StringComparison.OrdinalIgnoreCase);

        public int CollateOperand(Value operand)
            => string.Compare(_text, ((TextValue)operand).GetText(), StringComparison.CurrentCultureIgnoreCase);

        public override Value LessThan(Value operand)
        {
            if (operand.Type() == ValType.Text)
                return new TrueFalseValue(CollateOperand(operand) < 0);
            return base.LessThan(operand);
        }

        public override Value GreaterThan(Value operand)
        {
            if (operand.Type() == ValType.Text)
                return new TrueFalseValue(CollateOperand(operand) > 0);
            return base.GreaterThan(operand);
        }

        public override Value LessThanEqual(Value operand)
        {
            if (operand.Type() == ValType.Text)
                return new TrueFalseValue(CollateOperand(operand) <= 0);
            return base.LessThanEqual(operand);
        }

        public override Value GreaterThanEqual(Value operand)
        {
            if (operand.Type() == ValType.Text)
                return new TrueFalseValue(CollateOperand(operand) >= 0);
            return base.GreaterThanEqual(operand);
        }

        /// <summary>
        /// A multiple-choice operand counts as equal when it reports this text as one of its
        /// choices; NotEqual negates the same test.
        /// </summary>
        public override Value Equal(Value operand)
        {
            if (operand.Type() == ValType.Text)
                return new TrueFalseValue(CompareOperand(operand) == 0);
            else if (operand.Type() == ValType.MultipleChoice)
                return new TrueFalseValue(((MultipleChoiceValue)operand).HasChoice(_text));
            return base.Equal(operand);
        }

        public override Value NotEqual(Value operand)
        {
            if (operand.Type() == ValType.Text)
                return new TrueFalseValue(CompareOperand(operand) != 0);
            else if (operand.Type() == ValType.MultipleChoice)
                return new TrueFalseValue(!((MultipleChoiceValue)operand).HasChoice(_text));
            return base.NotEqual(operand);
        }

        /// <summary>
        /// Contains is ordinal and case-insensitive, while StartsWith and EndsWith below ignore
        /// case under the current culture. An empty operand makes all three true.
        /// </summary>
        public override Value Contains(Value operand)
        {
            if (operand.Type() == ValType.Text)
            {
                string s2 = ((TextValue)operand).GetText();
                return new TrueFalseValue(_text.IndexOf(s2, StringComparison.OrdinalIgnoreCase) >= 0);
            }
            return base.Contains(operand);
        }

        public override Value StartsWith(Value operand)
        {
            if (operand.Type() == ValType.Text)
            {
                string s2 = ((TextValue)operand).GetText();
                return new TrueFalseValue(_text.StartsWith(s2, true, System.Globalization.CultureInfo.CurrentCulture));
            }
            return base.StartsWith(operand);
        }

        public override Value EndsWith(Value operand)
        {
            if (operand.Type() == ValType.Text)
            {
                string s2 = ((TextValue)operand).GetText();
                return new TrueFalseValue(_text.EndsWith(s2, true, System.Globalization.CultureInfo.CurrentCulture));
            }
            return base.EndsWith(operand);
        }

        public string GetText() => _text;

        public void SetText(string newVal) => _text = newVal ?? string.Empty;

        /// <summary>
        /// This string is shown in the Debugger QuickWatch Watch and Memory Windows
        /// </summary>
        internal override string DebuggerDisplay { get { return _text.StrToCSharpLiteral(false); } }
    }
}
