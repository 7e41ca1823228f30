/*
 * Wraps a nullable DateTime as a Value. It formats the date through the language helpers in Lang,
 * and it shifts the date by a DMYValue in Plus and Minus. It also compares the date with other
 * DateValues, producing TrueFalseValue results. Any operand type it does not handle goes to the
 * base Value implementation. A null date gives UnansweredValue from arithmetic, and false from
 * each ordering comparison.
 */
using System;
using System.Diagnostics;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Answers
{
	[DebuggerDisplay("{DebuggerDisplay,nq}")]
	public class DateValue : Value
	{
		private DateTime? _date;

		public DateValue()
		{
		}

		public DateValue(DateValue other)
			: base(other)
		{
			_date = other._date;
		}

		public DateValue(DateTime? val)
		{
			_date = val;
		}

		public DateValue(int day, int month, int year)
		{
			_date = Util.CreateDate(day, month, year);
		}

		public DateValue(string dateStr)
		{
			_date = Util.StrToDate(dateStr);
		}

		#region Base-Class Overrides

		public override ValType Type() => ValType.Date;


		public override string TypeName() => Value.ValueName(Type());

		/// <summary>
		/// maxLen is not consulted. The text is always day and month padded to two digits, then the
		/// full year, so day 5, month 3 gives "05 03 " followed by the year.
		/// </summary>
		public override void ToString(out string outStr, int maxLen)
		{
			int day, month, year;

			if (_date.HasValue)
			{
				day = _date.Value.Day;
				month = _date.Value.Month;
				year = _date.Value.Year;
			}
			else
			{
				// With no date, the fixed triple 1/1/10000 is printed as "01 01 10000".
				day = 1;
				month = 1;
				year = 10000;
			}

			outStr = string.Format("{0:D2} {1:D2} {2}", day, month, year);
		}

		public override string ToString()
		{
			ToString(out string result, 128);
			return result;
		}

		public override string Format(ValueFormat pValFmt, LangInfo pLangInfo, FORMPROC_SPECIFIC_TYPE fst = FORMPROC_SPECIFIC_TYPE.FST_RTF, string betweenTextValue = null)
		{
			string dateFormat = pValFmt.FormatString;
			// Called before the empty check, with dateFormat passed by ref. Its result later
			// decides whether MakeDontBreakValue rewrites the finished text for the output type
			// fst.
			bool dontBreak = IsDontBreakFormat(ref dateFormat);

			// An empty or null format falls back to the language's default date format.
			if (string.IsNullOrEmpty(dateFormat))
				dateFormat = pLangInfo.GetDefaultDateFormat();

			// ExtractDateFormat yields both the normalized pattern and a language ID. FormatDate
			// then needs both, and it receives _date even when it is null.
			Lang.ExtractDateFormat(dateFormat, out string normalizedFormat, pLangInfo, out int langID);
			Lang.FormatDate(normalizedFormat, _date, out string result, pLangInfo, langID);

			if (dontBreak)
				MakeDontBreakValue(ref result, fst);

			return result;
		}

		public override Value ValueCopy()
		{
			return new DateValue(this);
		}

		/// <summary>
		/// The DMY amount is truncated toward zero by the int cast, so 2.9 days adds 2 days.
		/// AddMonths clamps to the last valid day of the month. A null date, or a unit outside the
		/// three cases, yields UnansweredValue.
		/// </summary>
		public override Value Plus(Value operand)
		{
			if (operand.Type() == ValType.DMY)
			{
				if (_date.HasValue)
				{
					var dmyVal = (DMYValue)operand;

					switch (dmyVal.GetUnit())
					{
						case DateUnit.dateDays: return new DateValue(_date.Value.AddDays((int)dmyVal.GetDMY()));
						case DateUnit.dateMonths: return new DateValue(_date.Value.AddMonths((int)dmyVal.GetDMY()));
						case DateUnit.dateYears: return new DateValue(_date.Value.AddYears((int)dmyVal.GetDMY()));
					}
				}

				return new UnansweredValue();
			}
			return base.Plus(operand);
		}

		public override Value Minus(Value operand)
		{
			if (operand.Type() == ValType.DMY)
			{
				if (_date.HasValue)
				{
					var dmyVal = (DMYValue)operand;

					switch (dmyVal.GetUnit())
					{
						// Subtraction negates the truncated amount, so subtracting 1.7 months adds
						// -1 month.
						case DateUnit.dateDays: return new DateValue(_date.Value.AddDays(0 - (int)dmyVal.GetDMY()));
						case DateUnit.dateMonths: return new DateValue(_date.Value.AddMonths(0 - (int)dmyVal.GetDMY()));
						case DateUnit.dateYears: return new DateValue(_date.Value.AddYears(0 - (int)dmyVal.GetDMY()));
					}
				}

				return new UnansweredValue();
			}
			return base.Minus(operand);
		}

		public override Value LessThan(Value operand)
		{
			if (operand.Type() != ValType.Date)
				return base.LessThan(operand);

			var thisVal = _date;
			var operandVal = ((DateValue)operand).GetDate();
			// If either date is null the result is false, so two missing dates are never ordered
			// against each other.
			return new TrueFalseValue(thisVal != null && operandVal != null && thisVal < operandVal);
		}

		public override Value GreaterThan(Value operand)
		{
			if (operand.Type() != ValType.Date)
				return base.GreaterThan(operand);

			var thisVal = _date;
			var operandVal = ((DateValue)operand).GetDate();
			return new TrueFalseValue(thisVal != null && operandVal != null && thisVal > operandVal);
		}

		public override Value LessThanEqual(Value operand)
		{
			if (operand.Type() != ValType.Date)
				return base.LessThanEqual(operand);

			var thisVal = _date;
			var operandVal = ((DateValue)operand).GetDate();
			return new TrueFalseValue(thisVal != null && operandVal != null && thisVal <= operandVal);
		}

		public override Value GreaterThanEqual(Value operand)
		{
			if (operand.Type() != ValType.Date)
				return base.GreaterThanEqual(operand);

			var thisVal = _date;
			var operandVal = ((DateValue)operand).GetDate();
			return new TrueFalseValue(thisVal != null && operandVal != null && thisVal >= operandVal);
		}

		public override Value Equal(Value operand)
		{
			if (operand.Type() != ValType.Date)
				return base.Equal(operand);

			var thisVal = _date;
			var operandVal = ((DateValue)operand).GetDate();
			// Nullable equality is used here, so two null dates compare equal, and a null date
			// never equals a present one.
			return new TrueFalseValue(thisVal == operandVal);
		}

		public override Value NotEqual(Value operand)
		{
			if (operand.Type() != ValType.Date)
				return base.NotEqual(operand);

			var thisVal = _date;
			var operandVal = ((DateValue)operand).GetDate();
			return new TrueFalseValue(thisVal != operandVal);
		}

		#endregion

		public DateTime? GetDate() => _date;

		public void SetDate(DateTime? newVal)
		{
			_date = newVal;
		}

		// For debugger
		internal override string DebuggerDisplay => Format(new ValueFormat("D MMM YYYY"), Lang.GetLangInfo(LanguageCode.enu), FORMPROC_SPECIFIC_TYPE.FST_TXT);
	}
}
