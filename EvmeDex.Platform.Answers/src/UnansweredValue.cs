/*
 * Represents a question left unanswered, and turns named unanswered styles into UnansweredFormat
 * values and then into placeholder text. Format on an instance ignores the language and output
 * type and always uses the VarnStars style, which wraps the format string in asterisks.
 */
using System;
using System.Diagnostics;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Answers
{
	/// <summary>
	/// Summary description for UnansweredValue.
	/// </summary>
	[DebuggerDisplay("{DebuggerDisplay,nq}")]
	public class UnansweredValue : Value
	{
		/// <summary>
		/// Names match ignoring case; any unrecognized string, including an empty one, falls
		/// through to VarnStars, while null throws.
		/// </summary>
		public static UnansweredFormat StringToUnansweredFormat(string str)
		{
			if (str == null) { throw new ArgumentNullException(nameof(str)); }

			if (string.Equals(str, "Nothing", StringComparison.OrdinalIgnoreCase))
			{
				return UnansweredFormat.Blank;
			}
			else if (string.Equals(str, "Asterisks", StringComparison.OrdinalIgnoreCase))
			{
				return UnansweredFormat.Stars;
			}
			else if (string.Equals(str, "Underscores", StringComparison.OrdinalIgnoreCase))
			{
				return UnansweredFormat.Underscores;
			}
			else if (string.Equals(str, "[Variable]", StringComparison.OrdinalIgnoreCase))
			{
				return UnansweredFormat.VarnBrackets;
			}
			else // "Asterisks Or Var"
			{
				return UnansweredFormat.VarnStars;
			}
		}

		public static string FormatUnansweredValue(ValueFormat pValFmt, UnansweredFormat unansFormat)
		{
            if (pValFmt == null) { throw new ArgumentNullException(nameof(pValFmt)); }
			// Blank, and any style not listed in the switch, leaves this empty string.
			string outString = string.Empty;
			
			switch (unansFormat)
			{
				case UnansweredFormat.Stars:
					outString = "***";
					break;
				case UnansweredFormat.Underscores:
					outString = "_________________";
					break;
				case UnansweredFormat.VarnStars:
					// With format string "Name", VarnStars gives "***Name***" and VarnBrackets
					// gives "[Name]".
					outString = "***" + pValFmt.FormatString + "***";
					break;
				case UnansweredFormat.VarnBrackets:
					outString = "[" + pValFmt.FormatString + "]";
					break;
			}
			return outString;
		}		

		public UnansweredValue()
		{
		}
        public UnansweredValue(UnansweredValue other) : base(other)
		{
		}

        public override ValType Type() => ValType.Unanswered;

        public override string TypeName() => ValueName(Type());

        public override string Format(ValueFormat pValFmt, LangInfo pLangInfo, FORMPROC_SPECIFIC_TYPE fst = FORMPROC_SPECIFIC_TYPE.FST_RTF, string betweenTextValue = null)
        {
            return FormatUnansweredValue(pValFmt, UnansweredFormat.VarnStars);
        }

        public override Value ValueCopy() => new UnansweredValue(this);

        /// <summary>
        /// This string is shown in the Debugger QuickWatch Watch and Memory Windows
        /// </summary>
        internal override string DebuggerDisplay { get { return "UNANSWERED"; } }
	}
}
