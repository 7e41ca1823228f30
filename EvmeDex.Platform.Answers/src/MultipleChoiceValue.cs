using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Answers
{
    /// <summary>
    /// Represents a multiple-choice value.
    /// </summary>
    [DebuggerDisplay("{DebuggerDisplay,nq}")]
    public class MultipleChoiceValue : Value
    {
        /// <summary>
        /// private members
        /// </summary>
        private string _varName;
        /// <summary>
        /// Choices are kept in insertion order; AddChoice skips case-insensitive duplicates, but
        /// the constructors and SetChoices copy the given table as is.
        /// </summary>
        private HDStringTable _choices;

        /// <summary>
        /// default constructor
        /// </summary>
        public MultipleChoiceValue()
        {
            _varName = String.Empty;
            _choices = new HDStringTable();
        }

        /// <summary>
        /// copy constructor
        /// </summary>
        /// <param name="other"></param>
        public MultipleChoiceValue(MultipleChoiceValue other) : base(other)
        {
            _varName = other.GetVarName();
            // The table is copied, so changes to either value's choices never reach the other.
            _choices = new HDStringTable(other.GetChoices());
        }
        /// <summary>
        /// constructor.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="chosen"></param>
        public MultipleChoiceValue(string name, HDStringTable chosen)
        {
            _varName = name;
            _choices = new HDStringTable(chosen);
        }
        /// <summary>
        /// Backwards compatibility.
        /// </summary>
        /// <param name="vName"></param>
        /// <param name="choice"></param>
        public MultipleChoiceValue(string vName, string choice)
        {
            _varName = vName;
            _choices = new HDStringTable();
            // An empty or null choice is appended here without the checks AddChoice applies.
            _choices.AppendString(choice);
        }
        /// <summary>
        /// type accessor
        /// </summary>
        /// <returns></returns>
        public override ValType Type()
        {
            return ValType.MultipleChoice;
        }
        /// <summary>
        /// type name accessor
        /// </summary>
        /// <returns></returns>
        public override string TypeName()
        {
            return ValueName(Type());
        }
        /// <summary>
        /// string accessor
        /// </summary>
        /// <param name="outStr"></param>
        /// <param name="maxLen"></param>
        public override void ToString(out string outStr, int maxLen)
        {
            // A null delimiter character separates and terminates choices, matching the
            // parameterless ToString.
            outStr = ToString('\0', maxLen);
        }
        /// <summary>
        /// ToString.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return ToString('\0');
        }
        /// <summary>
        /// ToString returns a delimited string containing the choices.
        /// Note that this method does NOT add a space after
        /// each delimiter, since multiple choice internal data never
        /// includes spaces.
        /// </summary>
        /// <param name="delimiter"></param>
        public string ToString(char delimiter, int maxLen = -1)
        {
            int nChoices = GetNumChoices();
            if (maxLen >= 0) {
                //  maximum length specified.  Make sure our maximum
                //  length will hold at least a single character plus
                //  a delimiter.
                if (maxLen < (nChoices == 0 ? 1 : 2)) {
                    throw new ArgumentOutOfRangeException("maxLen");
                }
            }
            // The lone delimiter keeps an empty value parseable when it is referenced within a
            // formula.
            if (0 == nChoices)
            {
                //  return the delimiter as the string for this value
                //  so it can be parsed correctly when referenced 
                //  within a formula.
                return delimiter.ToString();
            }
            StringBuilder sbOut = new StringBuilder();
            for (int i = 0; i < nChoices; i++)
            {
                String szChoice = GetChoice(i);
                sbOut.Append(szChoice);
                sbOut.Append(delimiter);
            }
            String szString;
            szString = sbOut.ToString();

            // Every choice already ends with a delimiter, so with maxLen 5 and choices "ab","cd"
            // the built text "ab,cd," is clipped to 4 as "ab,c", its last char is replaced to give
            // "ab,,", and the final append makes "ab,,," of length 5.
            if (-1 < maxLen) {
                //  Clip to length less one for the trailing delimiter.
                szString = Util.Clip(szString, maxLen - 1);
                if (szString.Length == maxLen - 1) {
                    //  Make room for the trailing delimiter by chopping off
                    //  the end char (which might be a multi-byte char).
                    szString = szString.Substring(0, szString.Length - 1) + delimiter;
                }
            }
            //  Add a trailing delimiter so that answers to questions after
            //  this one aren't glommed together.
            szString = szString + delimiter;
            return szString;
        }

        /// <summary>
        /// Format
        /// Perform format operation on current object. All format flags have
        /// been stripped from the format string. If the change in capitalization
        /// applies only to the first letter of the answer, that's handled in this function.
        /// </summary>
        public override String Format(ValueFormat pValFmt, LangInfo pLangInfo, FORMPROC_SPECIFIC_TYPE fst = FORMPROC_SPECIFIC_TYPE.FST_RTF, String betweenTextValue = null)
        {
            if( null == pValFmt )
            {
                throw new ArgumentNullException("pValFmt");
            }
            // The cast throws InvalidCastException for any format that is not an MCValueFormat.
            MCValueFormat pMCValFmt = (MCValueFormat)pValFmt;
            String styleString = pMCValFmt.FormatString;
            bool bDontBreak = IsDontBreakFormat(ref styleString);
            String pStr;
            CaseType ct = CaseType.caseNoChange;
            GroupFormatParts gfp = new GroupFormatParts();
            // Line breaks are the default separators and are replaced when a group style string
            // sets the parts.
            gfp.Mid1Part = "\r\n";
            gfp.Mid2Part = "\r\n";
            bool bNoSeps = true;

            /// 'Like' is a special MC value format, as is multiselect support. Both of these cases
            /// handled outside.
            if (StrContainsI(styleString, "like") || !pMCValFmt.IsMultiSel)
            {
                ct = Util.GetCase(styleString);
            }
            else if (!String.IsNullOrEmpty(styleString))
            {
                bNoSeps = false;
                ct = gfp.SetGroupPartsAndFindCaseType(styleString);
            }
            StringBuilder pBuildStr = new StringBuilder();
            int iNumChoices = _choices.NumEntries();
            for (int i = 0; i < iNumChoices; i++)
            {
                if (0 == i)
                {
                    pBuildStr.Append(gfp.PrePart);
                }
                else
                {
                    // The part after item i-1 depends on its position and the total, which lets
                    // the last separator differ from the middle ones.
                    pBuildStr.Append(gfp.GetPart(i-1, iNumChoices));
                }
                // Choice text comes from the format object, not from this value's own table,
                // though the count comes from this value.
                var szVal = pMCValFmt.GetChoice(i);
                if (bNoSeps)
                {
                    pBuildStr.Append(Util.ChangeCase(szVal, ct));
                    /// If the first CT is CT_TOUPPER after a change in case, make sure the next
                    /// string is left alone, or else the first letter of each item will be capped.
                    if (CaseType.caseAllUpper == ct)
                    {
                        ct = CaseType.caseNoChange;
                    }
                }
                else
                {
                    if (CaseType.caseAllUpper == ct)
                    {
                        // In group mode only the first letter of the first item is capitalized,
                        // and later items get no case change at all.
                        if (!String.IsNullOrEmpty(szVal))
                        {
                            szVal = Util.CharToUpper(szVal[0]) + szVal.Substring(1);
                        }
                        ct = CaseType.caseNoChange;
                    }
                    else
                    {
                        szVal = Util.ChangeCase(szVal, ct);
                    }
                    pBuildStr.Append(szVal);
                }
            }
            // A closing part follows the last item; with no choices the result holds no group
            // parts at all.
            if (iNumChoices > 0)
            {
                pBuildStr.Append(gfp.GetPart(iNumChoices - 1, iNumChoices));
            }
            if (bDontBreak)
            {
                MakeDontBreakValue(pBuildStr, fst);
            }
            pStr = pBuildStr.ToString();
            return pStr;
        }

        /// <summary>
        /// ValueCopy.
        /// </summary>
        /// <returns></returns>
        public override Value ValueCopy()
        {
            return new MultipleChoiceValue(this);
        }
        /// <summary>
        /// Equal.
        /// </summary>
        /// <param name="operand"></param>
        /// <returns></returns>
        public override Value Equal(Value operand)
        {
            if (operand.Type() == ValType.Text)
            {
                // Against text, equality means the text is one of the choices, ignoring case, not
                // that the whole value matches.
                return new TrueFalseValue(_choices.Index(((TextValue)operand).GetText(), StringComparison.OrdinalIgnoreCase) != -1);
            }
            else if (operand.Type() == ValType.MultipleChoice)
            {
                return new TrueFalseValue(Equal(((MultipleChoiceValue)operand).GetChoices()));
            }
            return base.Equal(operand);
        }
        /// <summary>
        /// NotEqual.
        /// </summary>
        /// <param name="operand"></param>
        /// <returns></returns>
        public override Value NotEqual(Value operand)
        {
            if (operand.Type() == ValType.Text)
            {
                return new TrueFalseValue(_choices.Index(((TextValue)operand).GetText(), StringComparison.OrdinalIgnoreCase) == -1);
            }
            else if (operand.Type() == ValType.MultipleChoice)
            {
                return new TrueFalseValue(!Equal(((MultipleChoiceValue)operand).GetChoices()));
            }
            return base.NotEqual(operand);
        }
        /// <summary>
        /// GetVarName.
        /// </summary>
        /// <returns></returns>
        public string GetVarName()
        {
            return _varName;
        }
        /// <summary>
        /// set variable name.
        /// </summary>
        /// <param name="newName"></param>
        public void SetVarName(string newName)
        {
            _varName = newName;
        }
        /// <summary>
        /// choices accessor
        /// </summary>
        /// <returns></returns>
        public HDStringTable GetChoices()
        {
            return _choices;
        }
        /// <summary>
        /// choices mutator.
        /// </summary>
        /// <param name="newVal"></param>
        public void SetChoices(HDStringTable newVal)
        {
            _choices = new HDStringTable(newVal);
        }
        /// <summary>
        /// AddChoice.
        /// </summary>
        /// <param name="newChoice"></param>
        /// <param name="bAllowEmptyChoice"></param>
        public void AddChoice(string newChoice, bool bAllowEmptyChoice = false)
        {
            if (bAllowEmptyChoice || !string.IsNullOrEmpty(newChoice))
            {
                // Duplicate detection ignores case, so "Yes" is not added when "yes" is present.
                if (!HasChoice(newChoice))
                {
                    _choices.AppendString(newChoice);
                }
            }
        }
        /// <summary>
        /// Equal
        /// </summary>
        /// <param name="compChoices"></param>
        public bool Equal(HDStringTable compChoices)
        {
            int i;
            int nChoices;
            bool equal;

            nChoices = _choices.NumEntries();
            // Equal counts are required first; then every choice of the other table must be found
            // here ignoring case, so order does not matter.
            equal = (nChoices == compChoices.NumEntries());
            if (equal)
            {
                for (i = 0; i < nChoices && _choices.Index(compChoices[i], StringComparison.OrdinalIgnoreCase) != -1; i++)
                {
                    ;
                }
                // The loop stops at the first missing choice, so reaching nChoices means all were
                // found.
                equal = (i >= nChoices);    //  equal if we iterated all choices
            }
            return equal;
        }

        /// <summary>
        /// GetChoice.
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public string GetChoice(int i)
        {
            return _choices[i];
        }
        /// <summary>
        /// GetNumChoices.
        /// </summary>
        /// <returns></returns>
        public int GetNumChoices()
        {
            return _choices.NumEntries();
        }
        /// <summary>
        /// HasChoice.
        /// </summary>
        /// <param name="choice"></param>
        /// <returns></returns>
        public bool HasChoice(string choice)
        {
            return (_choices.Index(choice, StringComparison.OrdinalIgnoreCase) != -1);
        }

        /// <summary>
        /// Compare two strings for equality ignoring spaces and case issues.
        /// </summary>
        /// <param name="s"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        private static bool CompareSpaceStrings(String s, String t)
        {
            int sLen = s.Length, tLen = t.Length;
            int i = 0, j = 0;
            // Spaces are skipped on both sides independently, so "a b" matches "AB".
            while (i < sLen && j < tLen)
            {
                if (' ' == s[i])
                {
                    i += 1;
                    continue;
                }
                if (' ' == t[j])
                {
                    j += 1;
                    continue;
                }
                if (Util.CharToUpper(s[i]) != Util.CharToUpper(t[j]))
                {
                    return false;
                }
                i += 1;
                j += 1;
            }
            // Trailing spaces left on either string do not prevent a match.
            while (i < sLen && ' ' == s[i])
            {
                i++;
            }
            while (j < tLen && ' ' == t[j])
            {
                j++;
            }

            return (i == sLen) && (j == tLen);
        }

        private static char UpperChar(char c)
        {
            return Util.CharToUpper(c);
        }

        private static bool StrContainsI(string szStr, string szSubStr)
        {
            int i = 0;

            // Spaces are skipped before each match attempt, so the search can only start at a
            // non-space character.
            while (i < szStr.Length)
            {
                //  skip leading spaces
                while (i < szStr.Length && szStr[i] == ' ')
                {
                    i++;
                }
                if (i == szStr.Length)
                    break;		//  nothing left -- hops out of while loop

                int j = 0;
                for (int k = i; j < szSubStr.Length && k < szStr.Length && UpperChar(szSubStr[j]) == UpperChar(szStr[k]); ++j, ++k)
                {
                    ;
                }
                if (j == szSubStr.Length)
                {
                    return true;	//  whole thing must match
                }
                ++i;			//  start looking at next char
            }
            return false;		//  nothing left - match not found
        }

        [ExcludeFromCodeCoverage]
        internal override string DebuggerDisplay
        {
            get
            {
                return String.Join(", ", Enumerable.Range(0, GetNumChoices()).Select(i => Util.StrToCSharpLiteral(GetChoice(i), false)));
            }
        }
    }
}
