/*
 * Holds a boolean answer and supplies the Value hierarchy's boolean operators and a formatter for
 * output. ToString and the string constructor use the fixed TRUE and FALSE words, while Format
 * shows resource texts or texts taken from the format string. And, Or, Equal and NotEqual act only
 * on true/false operands and return a new value; other operands go to the base class.
 */
using System;
using System.Diagnostics;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Utility;
using resources = EvmeDex.Platform.Answers.Properties.Resources;

namespace EvmeDex.Platform.Answers
{
    /// <summary>
    /// Summary description for TrueFalseValue.
    /// </summary>
    [DebuggerDisplay("{DebuggerDisplay,nq}")]
    public class TrueFalseValue : Value
    {
        #region Constants
        public const string TRUE_STR = "TRUE";
        public const string FALSE_STR = "FALSE";
        /// <summary>
        /// These are the resource texts, used by Format when the format string is empty; the fixed
        /// constants above serve ToString and parsing.
        /// </summary>
        static readonly string s_trueText = resources.FPDS_TRUE;
        static readonly string s_falseText = resources.FPDS_FALSE;
        #endregion

        #region Attributes
        bool _boolVal;
        #endregion

        #region Methods

        public TrueFalseValue() => _boolVal = false;

        public TrueFalseValue(TrueFalseValue other) : base(other)
            => _boolVal = other.GetBool();
        public TrueFalseValue(bool val)
            => _boolVal = val;

        /// <summary>
        /// Only "TRUE", in any case, yields true; any other string, including null, empty or "yes",
        /// yields false.
        /// </summary>
        public TrueFalseValue(string tfStr)
            => _boolVal = string.Equals(tfStr, TRUE_STR, StringComparison.OrdinalIgnoreCase);

        public override ValType Type() => ValType.TrueFalse;

        public override string TypeName() => ValueName(Type());

        public override void ToString(out string outStr, int maxLen)
            => outStr = _boolVal ? TRUE_STR : FALSE_STR;

        public override string ToString() => _boolVal ? TRUE_STR : FALSE_STR;

        public override string Format(ValueFormat pValFmt, LangInfo pLangInfo, FORMPROC_SPECIFIC_TYPE fst = FORMPROC_SPECIFIC_TYPE.FST_RTF, string betweenTextValue = null)
        {
            string format = pValFmt.FormatString;
            bool dontBreak = IsDontBreakFormat(ref format);
            string trueText = s_trueText;
            string falseText = s_falseText;
            // A non-empty format supplies the true and false texts as '/'-separated tokens, the
            // first for true and the next for false. A leading '/' leaves the true text blank, so
            // the first token becomes the false text.
            if (!string.IsNullOrEmpty(format))
            {
                TokenString t = new TokenString(format, "/");
                if (format[0] == '/')
                    trueText = string.Empty;
                else
                    trueText = t.Next();
                falseText = t.Next();

            }
            // The no-break treatment is applied only to the text that will be returned.
            if (dontBreak)
            {
                if (_boolVal)
                    MakeDontBreakValue(ref trueText, fst);
                else
                    MakeDontBreakValue(ref falseText, fst);
            }
            return _boolVal ? trueText : falseText;
        }

        public override Value ValueCopy() => new TrueFalseValue(this);

        /// <summary>
        /// Builds a new value, so this one is left unchanged, as in the operators below.
        /// </summary>
        public override Value Not() => new TrueFalseValue(!_boolVal);

        /// <summary>
        /// Operands of any other type are left to the base class.
        /// </summary>
        public override Value And(Value operand)
        {
            if (operand.Type() != ValType.TrueFalse)
            {
                return base.And(operand);
            }
            return new TrueFalseValue(_boolVal && ((TrueFalseValue)operand).GetBool());
        }

        public override Value Or(Value operand)
        {
            if (operand.Type() != ValType.TrueFalse)
            {
                return base.Or(operand);
            }

            return new TrueFalseValue(_boolVal || ((TrueFalseValue)operand).GetBool());
        }

        public override Value Equal(Value operand)
        {
            if (operand.Type() != ValType.TrueFalse)
            {
                return base.Equal(operand);
            }

            return new TrueFalseValue(_boolVal == ((TrueFalseValue)operand).GetBool());
        }

        public override Value NotEqual(Value operand)
        {
            if (operand.Type() != ValType.TrueFalse)
            {
                return base.NotEqual(operand);
            }

            return new TrueFalseValue(_boolVal != ((TrueFalseValue)operand).GetBool());
        }

        public bool GetBool() => _boolVal;

        public void SetBool(bool newVal) => _boolVal = newVal;

        /// <summary>
        /// This string is shown in the Debugger QuickWatch Watch and Memory Windows
        /// </summary>
        internal override string DebuggerDisplay => ToString();
        #endregion
    }
}
