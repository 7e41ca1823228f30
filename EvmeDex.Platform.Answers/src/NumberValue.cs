using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Answers
{
    [DebuggerDisplay("{DebuggerDisplay,nq}")]
    public class NumberValue : Value
    {
        /// <summary>
        /// private members
        /// </summary>
        private Number _number;

        /// <summary>
        /// default constructor
        /// </summary>
        public NumberValue()
        {
            _number = new Number();
        }
        /// <summary>
        /// copy constructor.
        /// </summary>
        /// <param name="other"></param>
        public NumberValue(NumberValue other)
            : base(other)
        {
            _number = new Number(other.GetNumber());
        }
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="val"></param>
        public NumberValue(double val)
        {
            _number = new Number(val);
        }
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="val"></param>
        public NumberValue(int val)
        {
            _number = new Number(val);
        }
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="val"></param>
        public NumberValue(Number val)
        {
            _number = new Number(val);
        }
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="numStr"></param>
        public NumberValue(string numStr)
        {
            //  don't bother parsing to Double because HS StringToDouble is more robust at parsing
            //  anyway.
            _number = new Number(Util.StrToDouble(numStr, 0.0));
        }
        /// <summary>
        /// type accessor.
        /// </summary>
        /// <returns></returns>
        public override ValType Type()
        {
            return ValType.Number;
        }
        /// <summary>
        /// type name accessor.
        /// </summary>
        /// <returns></returns>
        public override string TypeName() //override in derived classes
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
            //  Default precision of 7 decimal places is huge for numbers like currency, so strip
            //  trailing zeros.
            //  NOTE:  This will repercuss in apparent precision beyond 2 decimal values.
            //  For consistency, send back a standard English format representation, maintaining
            //  maximum precision consistent with other metrics.
            outStr = _number.GetDouble().ToString("F7", CultureInfo.InvariantCulture);
            // Trailing zeros are trimmed, and the decimal point too when nothing follows it:
            // 12.5000000 becomes 12.5 and 3.0000000 becomes 3.
            int i = outStr.Length;
            int iLastNonZeroDigit = i;
            for (int j = i - 1; j >= 0; j--)
            {
                if (outStr[j] == '0')
                {
                    iLastNonZeroDigit = j;
                }
                else if (outStr[j] == '.')
                {
                    /// Is final digit to keep.
                    iLastNonZeroDigit = j;
                    break;
                }
                else
                {
                    break;
                }
            }
            if (iLastNonZeroDigit < i)
            {
                outStr = outStr.Substring(0, iLastNonZeroDigit);
            }
            outStr = Util.Clip(outStr, maxLen);
        }
        /// <summary>
        /// ToString.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            string ret;
            // 128 bounds the clipped text produced by the string accessor.
            ToString(out ret, 128);	//	no more than 128 for numbers
            return ret;
        }
        /// <summary>
        /// Format
        /// Perform format operation on the current number. All format flags have
        /// been stripped from the format string. If no format string is given,
        /// the language's default number format is used.
        /// </summary>
        public override String Format(ValueFormat pValFmt,LangInfo pLangInfo, FORMPROC_SPECIFIC_TYPE fst = FORMPROC_SPECIFIC_TYPE.FST_RTF, String betweenTextValue = null)
        {

            // pValFmt is dereferenced below without a check, so a null format throws there.
            Logger.Log.Format(pValFmt?.FormatString);
            // Null separators are passed on when the format is not a number format.
            char decSep = '\0';
            char thouSep = '\0';
            int argGender = 0;
            if( pValFmt.Type() == ValueFormat.VALUE_FORMAT_TYPE.VALFORMAT_NUMBER )
            {
                NumberValueFormat pNum = (NumberValueFormat)pValFmt;
                thouSep = pNum.ThousandsSeparator;
                decSep = pNum.DecimalSeparator;
            }
            string szFormatString;
            String styleString = pValFmt.FormatString;
            bool bDontBreak = IsDontBreakFormat(ref styleString);
            if( String.IsNullOrEmpty(styleString) )
            {
                szFormatString = pLangInfo._defNumFmt;
                argGender = pLangInfo._defNumGender;
            }
            else
            {
                // ExtractNumberFormat reports what the style string shows in these flags.
                NumberFormatFlags numFmtFlags = 0;
                Lang.ExtractNumberFormat(styleString, out szFormatString, ref numFmtFlags, pLangInfo, ref argGender);
            }
            string szStr;
            Lang.FormatNumber(szFormatString, _number.GetDouble(), out szStr, pLangInfo,
                argGender, thouSep, decSep);
            if (bDontBreak)
            {
                MakeDontBreakValue(ref szStr, fst);
            }
            return szStr;
        }
        /// <summary>
        /// ValueCopy.
        /// </summary>
        /// <returns></returns>
        public override Value ValueCopy()
        {
            return new NumberValue(this);
        }
        /// <summary>
        /// Minus.
        /// </summary>
        /// <returns></returns>
        public override Value Minus()
        {
            // Each arithmetic result is a new value; this instance's number is not changed.
            return new NumberValue(-_number);
        }
        /// <summary>
        /// Plus.
        /// </summary>
        /// <param name="operand"></param>
        /// <returns></returns>
        public override Value Plus(Value operand)
        {
            if (operand.Type() != ValType.Number)
            {
                return base.Plus(operand);
            }
            return new NumberValue(_number + ((NumberValue)operand).GetNumber());
        }
        /// <summary>
        /// Minus.
        /// </summary>
        /// <param name="operand"></param>
        /// <returns></returns>
        public override Value Minus(Value operand)
        {
            if (operand.Type() != ValType.Number)
            {
                return base.Minus(operand);
            }
            return new NumberValue(_number - ((NumberValue)operand).GetNumber());
        }
        /// <summary>
        /// Multiply.
        /// </summary>
        /// <param name="operand"></param>
        /// <returns></returns>
        public override Value Multiply(Value operand)
        {
            if (operand.Type() != ValType.Number)
            {
                return base.Multiply(operand);
            }
            return new NumberValue(_number * ((NumberValue)operand).GetNumber());
        }
        /// <summary>
        /// Divide.
        /// </summary>
        /// <param name="operand"></param>
        /// <returns></returns>
        public override Value Divide(Value operand)
        {
            if (operand.Type() != ValType.Number)
            {
                return base.Divide(operand);
            }
            return new NumberValue(_number / ((NumberValue)operand).GetNumber());
        }
        /// <summary>
        /// LessThan.
        /// </summary>
        /// <param name="operand"></param>
        /// <returns></returns>
        public override Value LessThan(Value operand)
        {
            if (operand.Type() == ValType.Number)
            {
                // Both sides are adjusted at 7 digits before comparing, matching the 7 decimal
                // places of ToString, so tiny floating-point differences do not change the result.
                Double d1 = Util.FudgeDouble(_number.GetDouble(),7,true);
                Double d2 = Util.FudgeDouble(((NumberValue)operand).GetNumber().GetDouble(),7,true);
                return new TrueFalseValue(d1 < d2);
            }
            return base.LessThan(operand);
        }
        /// <summary>
        /// GreaterThan.
        /// </summary>
        /// <param name="operand"></param>
        /// <returns></returns>
        public override Value GreaterThan(Value operand)
        {
            if (operand.Type() == ValType.Number)
            {
                Double d1 = Util.FudgeDouble(_number.GetDouble(),7,true);
                Double d2 = Util.FudgeDouble(((NumberValue)operand).GetNumber().GetDouble(), 7, true);
                return new TrueFalseValue(d1 > d2);
            }
            return base.GreaterThan(operand);
        }
        /// <summary>
        /// LessThanEqual.
        /// </summary>
        /// <param name="operand"></param>
        /// <returns></returns>
        public override Value LessThanEqual(Value operand)
        {
            if (operand.Type() == ValType.Number)
            {
                Double d1 = Util.FudgeDouble(_number.GetDouble(), 7, true);
                Double d2 = Util.FudgeDouble(((NumberValue)operand).GetNumber().GetDouble(), 7, true);
                return new TrueFalseValue(d1 <= d2);
            }
            return base.LessThanEqual(operand);
        }
        /// <summary>
        /// GreaterThanEqual.
        /// </summary>
        /// <param name="operand"></param>
        /// <returns></returns>
        public override Value GreaterThanEqual(Value operand)
        {
            if (operand.Type() == ValType.Number)
            {
                Double d1 = Util.FudgeDouble(_number.GetDouble(), 7, true);
                Double d2 = Util.FudgeDouble(((NumberValue)operand).GetNumber().GetDouble(), 7, true);
                return new TrueFalseValue(d1 >= d2);
            }
            return base.GreaterThanEqual(operand);
        }
        /// <summary>
        /// Equal.
        /// </summary>
        /// <param name="operand"></param>
        /// <returns></returns>
        public override Value Equal(Value operand)
        {
            if (operand.Type() == ValType.Number)
            {
                Double d1 = Util.FudgeDouble(_number.GetDouble(), 7, true);
                Double d2 = Util.FudgeDouble(((NumberValue)operand).GetNumber().GetDouble(), 7, true);
                return new TrueFalseValue(d1 == d2);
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
            if (operand.Type() == ValType.Number)
            {
                Double d1 = Util.FudgeDouble(_number.GetDouble(), 7, true);
                Double d2 = Util.FudgeDouble(((NumberValue)operand).GetNumber().GetDouble(), 7, true);
                return new TrueFalseValue(d1 != d2);
            }
            return base.NotEqual(operand);
        }
        /// <summary>
        /// number accessor.
        /// </summary>
        /// <returns></returns>
        public Number GetNumber()
        {
            return _number;
        }
        /// <summary>
        /// number mutator.
        /// </summary>
        /// <param name="newVal"></param>
        public void SetNumber(Number newVal)
        {
            // The value is copied into the existing number, so holders of GetNumber see the
            // change.
            _number.SetDouble(newVal.GetDouble());
        }

        public void ApplyPercent()
        {
            // A stored 25 becomes 0.25.
            _number.SetDouble(_number.GetDouble() / 100);
        }
        [ExcludeFromCodeCoverage]
        internal override string DebuggerDisplay
        {
            get
            {
                return ToString();
            }
        }
    }
}
