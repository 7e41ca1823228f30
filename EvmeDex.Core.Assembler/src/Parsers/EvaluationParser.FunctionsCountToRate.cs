/*
 * Evaluates the built-in functions of the document language: counting, dates, text, comparison,
 * math and financial functions. Each evaluator reads its arguments by position from CParameters,
 * through GetValParam for values and GetVarParam for variables, and returns a new Value. Failure
 * takes three forms: UnansweredValue, null (DATE OF, and MAX or MIN when the comparison yields
 * null), or a recorded SetError. Variable arguments are re-read through GetValuePtr, which marks
 * the answer as tested and referenced. RATE is solved numerically: Run_guess_rate repeatedly
 * evaluates Rate_guess, while FUTURE VALUE and PRESENT VALUE use closed formulas.
 */
using System;
using System.ComponentModel;
using System.Linq;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Parser.Properties;
using EvmeDex.Platform.Utility;
using C = EvmeDex.Platform.Components;
using EvmeDex.Platform.FormProc;

namespace EvmeDex.Core.Assembler.Parsers
{
	abstract partial class EvaluationParser : CParser, ITextMarkupBuilder
	{
		#region Functions

		/// <summary>
		/// COUNT takes one of five routes: a value passed directly, a multiple-choice variable, a
		/// table variable (whole table or one field), a multi-select variable, or otherwise a
		/// repeated dialog. Any route that finds nothing countable falls through to the
		/// UnansweredValue at the end.
		/// </summary>
		Value CountFuncEval(CParameters parameters)
		{
			if (parameters.GetPassType(0) == ParameterDef.PassType.passByValue)
			{
				//Check to see if it's a multichoice answer
				switch (parameters.GetValParam(0).GetValType())
				{
					case ValType.MultipleChoice:
						MultipleChoiceValue multipleChoiceValue = parameters.GetValParam(0).MultChoiceVal();
						// Choices {"A","B"} give 2. Only a lone "None of the Above" choice is
						// turned into 0; any other single choice gives 1.
						int choiceCount = multipleChoiceValue.GetNumChoices();
						//Special case for 'no choice' multiple choice answers. Since we only can return a single value from a function we must
						//return one for this case as well. We'll return zero here so that things don't break.
						if (choiceCount == 1 && multipleChoiceValue.GetChoice(0) == "None of the Above")
							choiceCount = 0;
						return new NumberValue(choiceCount);
					// Each list type reports its Count; other value types, such as plain text or a
					// number, reach default and end as UnansweredValue.
					case ValType.TextList:
						return new NumberValue(((TextListValue)parameters.GetValParam(0).Val()).Count);
					case ValType.NumberList:
						return new NumberValue(((NumberListValue)parameters.GetValParam(0).Val()).Count);
					case ValType.DateList:
						return new NumberValue(((DateListValue)parameters.GetValParam(0).Val()).Count);
					case ValType.TrueFalseList:
						return new NumberValue(((TrueFalseListValue)parameters.GetValParam(0).Val()).Count);
					case ValType.RecordList:
						return new NumberValue(((RecordListValue)parameters.GetValParam(0).Val()).Count);
					case ValType.UntypedList:
						return new NumberValue(((UntypedListValue)parameters.GetValParam(0).Val()).Count);
					default:
						break;
				};
			}
			else if (parameters.GetVarParam(0).VarType() == C.CompType.multChoiceVarType)
			{
				//Re-evaluate the MC answer
				Value Value = GetValuePtr(parameters.GetVarParam(0).MultChoiceVar(), parameters.GetVarParam(0).GetRepeatPtrStack(), AnswerUsage.Tested | AnswerUsage.Referenced);
				// A null or non-multiple-choice answer leaves this branch without a return, giving
				// UnansweredValue.
				if (Value != null)
				{
					if (Value.Type() == ValType.MultipleChoice)
					{
						MultipleChoiceValue multipleChoiceValue = (MultipleChoiceValue)Value;
						int choiceCount = multipleChoiceValue.GetNumChoices();
						//Special case for 'no choice' multiple choice answers. Since we only can return a single value from a function we must
						//return one for this case as well. We'll return zero here so that things don't break.
						if (choiceCount == 1 && multipleChoiceValue.GetChoice(0) == "None of the Above")
							choiceCount = 0;
						return new NumberValue(choiceCount);
					}
				}
			}
			else if (parameters.GetVarParam(0).VarType() == C.CompType.tableVarType)
			{
				C.TableVariable tableVariable = (C.TableVariable)parameters.GetVarParam(0).Var();
				Value value = GetValuePtr(tableVariable, parameters.GetVarParam(0).GetRepeatPtrStack(), AnswerUsage.Tested | AnswerUsage.Referenced);
				if (value != null && value.Type() == ValType.RecordList)
				{
					RecordListValue recordList = (RecordListValue)value;
					// A null field name counts the records of the whole table; a field name counts
					// the list that GetTableVariableField extracts for that field.
					string fieldName = parameters.GetVarParam(0).GetRecordFieldName();
					if (fieldName == null)
						return new NumberValue(recordList.Count);
					else
					{
						value = GetTableVariableField(tableVariable, recordList, fieldName);
						if (value != null)
						{
							switch (value.Type())
							{
								case ValType.TextList:
									return new NumberValue(((TextListValue)value).Count);
								case ValType.NumberList:
									return new NumberValue(((NumberListValue)value).Count);
								case ValType.DateList:
									return new NumberValue(((DateListValue)value).Count);
								case ValType.TrueFalseList:
									return new NumberValue(((TrueFalseListValue)value).Count);
								case ValType.RecordList:
									return new NumberValue(((RecordListValue)value).Count);
								case ValType.UntypedList:
									return new NumberValue(((UntypedListValue)value).Count);
								default:
									break;
							};
						}
					}
				}
			}
			else if (parameters.GetVarParam(0).VarType() == C.CompType.multiSelectVarType)
			{
				C.MultiSelectVariable m = (C.MultiSelectVariable)parameters.GetVarParam(0).Var();
				Value value = GetValuePtr(m, parameters.GetVarParam(0).GetRepeatPtrStack(), AnswerUsage.Tested | AnswerUsage.Referenced);
                if (value != null)
                {
                    string fieldName = parameters.GetVarParam(0).GetRecordFieldName();

                    // With a field name the field's list is counted; otherwise the value from
                    // ValidateKeys is counted.
                    Value v = (fieldName != null) ? GetMultiSelectVariableField(m, fieldName, value) : ValidateKeys(m, value);
                    if (v != null)
                    {
                        switch (v.Type())
                        {
                            case ValType.TextList:
                                return new NumberValue(((TextListValue)v).Count);
                            case ValType.NumberList:
                                return new NumberValue(((NumberListValue)v).Count);
                            case ValType.DateList:
                                return new NumberValue(((DateListValue)v).Count);
                            case ValType.TrueFalseList:
                                return new NumberValue(((TrueFalseListValue)v).Count);
                            case ValType.RecordList:
                                return new NumberValue(((RecordListValue)v).Count);
                            case ValType.UntypedList:
                                return new NumberValue(((UntypedListValue)v).Count);
                            default:
                                break;
                        };
                    }
                }
			}
			else //It's a normal repeat number
			{
				// An index is not allowed when counting a dialog; the error is recorded, but
				// evaluation still goes on to compute a count.
				if (parameters.GetVarParam(0).GetRepeatPtrStack() != null)
					SetError(EvmeDex.Core.Assembler.Properties.Resources.INDEX_NOT_VALID_ON_DIALOG_COUNT, GetTokenRange());

				//We set this up as a possible return rather than on return to avoid potential crashes from re-evaluation.
				RepeatPtrStack pRepeatPtrStack = new RepeatPtrStack();
				// GetCountIndex fills the fresh stack for the variable list and reports whether
				// the argument can be counted; false records an invalid-parameter error and ends
				// in UnansweredValue.
				if (GetCountIndex(parameters.GetVarParam(0).VarList(), pRepeatPtrStack))
				{
					int nIndexCount = pRepeatPtrStack.GetTopOfStack();

					bool bRestorePushedRepeat = false;
					// When the count needs a deeper repeat level than _pRptDataStack currently
					// has, an unscripted repeat is pushed so that both stacks match in depth. It
					// is popped right after GetMaxAnswerForCOUNT, leaving the caller's repeat
					// context unchanged.
					if (nIndexCount > _pRptDataStack.GetTopOfStack())
					{
						PushUnscriptedRepeat(parameters.GetVarParam(0).VarList());
						bRestorePushedRepeat = true;
					}
					//GetMaxAnswerForCOUNT expects the list stack to be the same length as the repeatptrstack
					int nMaxCount = GetMaxAnswerForCOUNT(parameters.GetVarParam(0).VarList(), pRepeatPtrStack);

					//Handle the push above so that referencing COUNT(listname) doesn't return the number of rows for the last index.
					//Otherwise, people might use it in repeat tables, and that won't work from within a repeat
					if (bRestorePushedRepeat)
						PopUnscriptedRepeat();
					return new NumberValue(nMaxCount);
				}
				else
					SetError(EvmeDex.Core.Assembler.Properties.Resources.IVALID_COUNT_PARAMETER, GetTokenRange());
			}
			return new UnansweredValue();
		}

		/// <summary>
		/// DATE OF takes day, month and year in that order. The int casts truncate fractions, so
		/// 3.9 becomes day 3. An impossible date such as 31, 2, 2024 records BAD_DATE_CREATE and
		/// returns null rather than UnansweredValue.
		/// </summary>
		Value DateOfFuncEval(CParameters parameters)
		{
			//Note: the first 3 parameters have been validated by the compiler to be numbers
			int day = (int)parameters.GetValParam(0).NumberVal().GetNumber().GetDouble();
			int month = (int)parameters.GetValParam(1).NumberVal().GetNumber().GetDouble();
			int year = (int)parameters.GetValParam(2).NumberVal().GetNumber().GetDouble();

			if (Util.IsValidDate(day, month, year))
				return new DateValue(day, month, year);
			else
			{
				SetError(EvmeDex.Core.Assembler.Properties.Resources.BAD_DATE_CREATE, GetTokenRange(), "DATE OF");
				return null;
			}
		}

		Value DayOfFuncEval(CParameters parameters)
		{
			// Precondition: the date argument must hold a value, since reading Value from an empty
			// nullable throws InvalidOperationException.
			return new NumberValue(parameters.GetValParam(0).DateVal().GetDate().Value.Day);
		}

		Value DayOfWeekFuncEval(CParameters parameters)
		{
			// The DayOfWeek enum cast gives 0 for Sunday through 6 for Saturday.
			return new NumberValue((int)parameters.GetValParam(0).DateVal().GetDate().Value.DayOfWeek);
		}

		Value DaysFromFuncEval(CParameters parameters)
		{
			DateTime? date1 = parameters.GetValParam(0).DateVal().GetDate();
			DateTime? date2 = parameters.GetValParam(1).DateVal().GetDate();

			// If either date is empty the result is UnansweredValue; otherwise the number comes
			// from Util.DaysFrom.
			if (date1.HasValue && date2.HasValue)
				return new NumberValue(Util.DaysFrom(date1.Value, date2.Value));
			else
				return new UnansweredValue();
		}

		/// <summary>
		/// FIRST returns the leftmost characters. Count is clamped to the text length, and a
		/// non-positive count gives empty text. For example, "Hello" with 3 gives "Hel", and with
		/// 10 gives "Hello".
		/// </summary>
		Value FirstFuncEval(CParameters parameters)
		{
			int count = (int)parameters.GetValParam(1).NumberVal().GetNumber().GetDouble();
			string s = parameters.GetValParam(0).TextVal().GetText();
			if (s.Length < count)
				count = s.Length;
			if (string.IsNullOrEmpty(s) || count <= 0)
				return new TextValue(string.Empty);
			return new TextValue(s.Substring(0, count));
		}

		Value FormatFuncEval(CParameters parameters)
		{
			HDStringTable table = new HDStringTable();
			ValType type = parameters.GetValParam(0).GetValType();
			// For lists, the final separator goes in slot 0 and the ordinary separator in slot 1
			// of the table passed to FormatValue.
			if (Value.IsListType(type))
			{
				//Note that the lengths of these strings have been ensured by the compiler.
				string separator = parameters.GetValParam(1).TextVal().GetText();
				string finalSeparator = parameters.GetValParam(2).TextVal().GetText();
				table[0] = finalSeparator;
				table[1] = separator;
				return new TextValue(FormatValue(parameters.GetValParam(0).Val(), table, null, null));
			}
			else
			{
				//Note that the length of this string has been ensured by the compiler.
				int index = (type == ValType.MultipleChoice) ? 1 : 0;
				table[index] = parameters.GetValParam(1).TextVal().GetText();
				return new TextValue(FormatValue(parameters.GetValParam(0).Val(), table, null, null));
			}
		}

		/// <summary>
		/// INTEGER keeps only a leading optional sign and the digits that follow it. For example, "
		/// -42.7abc" is trimmed and cut to "-42", giving -42.
		/// </summary>
		Value IntegerFuncEval(CParameters parameters)
		{
			string str = parameters.GetValParam(0).TextVal().GetText().Trim();

			//We want this function to parse the initial numeric portion of the param string correctly,
			//so we need to first chop off any extra characters.
			int start = 0;
			int length = str.Length;

			//Handle sign symbol.
			if (start < length && (str[start] == '+' || str[start] == '-'))
				start++;

			while (start < length)
			{
				if ('0' <= str[start] && str[start] <= '9')
					start++;
				else
					break;
			}
			// The string is cut only when a non-digit was found; a fully numeric string is parsed
			// as it stands.
			if (start < length)
				str = str.Substring(0, start);

			int num;
			// Anything TryParse rejects yields 0: an empty string, no digits ("abc" or a bare
			// "-"), or a value outside the Int32 range such as "99999999999".
			num = Int32.TryParse(str, out num) ? num : 0;

			return new NumberValue(num);
		}

        /// <summary>
        /// LAST returns the rightmost count characters, clamped as in FirstFuncEval. For example,
        /// "Hello" with 2 gives "lo".
        /// </summary>
        Value LastFuncEval(CParameters parameters)
		{
			int count = (int)parameters.GetValParam(1).NumberVal().GetNumber().GetDouble();
			string s = parameters.GetValParam(0).TextVal().GetText();
			if (s.Length < count)
				count = s.Length;
			if (string.IsNullOrEmpty(s) || count <= 0)
				return new TextValue(string.Empty);
			return new TextValue(s.Substring(s.Length - count, count));
		}

		Value LengthFuncEval(CParameters parameters)
		{
			return new NumberValue(parameters.GetValParam(0).TextVal().GetText().Length);
		}

		/// <summary>
		/// MAX returns a copy of the larger argument. On a tie GreaterThan is false, so the second
		/// argument is chosen. A null comparison result is returned unchanged.
		/// </summary>
		Value MaxFuncEval(CParameters parameters)
		{
			Value result = parameters.GetValParam(0).Val().GreaterThan(parameters.GetValParam(1).Val());

			if (result != null)
			{
				if (((TrueFalseValue)result).GetBool())
					result = parameters.GetValParam(0).Val().ValueCopy();
				else
					result = parameters.GetValParam(1).Val().ValueCopy();
			}

			return result;
		}

		/// <summary>
		/// MID's start is 1-based and is converted to 0-based here. A start outside the text gives
		/// empty text, and count is trimmed to the characters that remain. For example, "Hello", 2,
		/// 3 gives "ell", and "Hello", 4, 10 gives start 3, count 2 and "lo".
		/// </summary>
		Value MidFuncEval(CParameters parameters)
		{
			int start = (int)parameters.GetValParam(1).NumberVal().GetNumber().GetDouble() - 1;
			int count = (int)parameters.GetValParam(2).NumberVal().GetNumber().GetDouble();

			string s = parameters.GetValParam(0).TextVal().GetText();
			if (start < 0 || start >= s.Length)
				s = string.Empty;
			else if (s.Length < start + count)
				count = s.Length - start;

			if (string.IsNullOrEmpty(s) || count <= 0)
				return new TextValue(string.Empty);
			return new TextValue(s.Substring(start, count));
		}

		/// <summary>
		/// MIN mirrors MaxFuncEval: a true GreaterThan picks the second argument, so on a tie the
		/// first argument is copied. A null comparison result passes through.
		/// </summary>
		Value MinFuncEval(CParameters parameters)
		{
			Value result = parameters.GetValParam(0).Val().GreaterThan(parameters.GetValParam(1).Val());

			if (result != null)
			{
				if (((TrueFalseValue)result).GetBool())
					result = parameters.GetValParam(1).Val().ValueCopy();
				else
					result = parameters.GetValParam(0).Val().ValueCopy();
			}

			return result;
		}

		Value MonthOfFuncEval(CParameters parameters)
		{
			return new NumberValue(parameters.GetValParam(0).DateVal().GetDate().Value.Month);
		}

		Value MonthsFromFuncEval(CParameters parameters)
		{
			DateTime? date1 = parameters.GetValParam(0).DateVal().GetDate();
			DateTime? date2 = parameters.GetValParam(1).DateVal().GetDate();

			// Works like DaysFromFuncEval, but uses Util.MonthsFrom.
			if (date1.HasValue && date2.HasValue)
				return new NumberValue(Util.MonthsFrom(date1.Value, date2.Value));
			else
				return new UnansweredValue();
		}

		/// <summary>
		/// OTHER returns the free-text part of an answer. It gives empty text when the answer
		/// matches a predefined option and the answer text when it does not. It gives
		/// UnansweredValue when the answer is missing or of the wrong type, or when no route
		/// applies. A value passed directly always gives empty text.
		/// </summary>
		Value OtherFuncEval(CParameters parameters)
		{
			if (parameters.GetPassType(0) == ParameterDef.PassType.passByValue)
				return new TextValue(string.Empty);
			else if (parameters.GetVarParam(0).VarType() == C.CompType.multChoiceVarType)
			{
				C.MultipleChoiceVariable multipleChoiceVariable = parameters.GetVarParam(0).MultChoiceVar();
				Value choiceAnswer = GetValuePtr(multipleChoiceVariable, parameters.GetVarParam(0).GetRepeatPtrStack(), AnswerUsage.Tested | AnswerUsage.Referenced);
				if (choiceAnswer == null || choiceAnswer.Type() != ValType.MultipleChoice)
					return new UnansweredValue();

				// Only the first selected choice is checked. For example, with options
				// {"Red","Blue"}, the answer "Blue" gives empty text and "Green" gives "Green".
				string text = ((MultipleChoiceValue)choiceAnswer).GetChoice(0);
				return (multipleChoiceVariable.Options.IndexOf(text) != -1) ? new TextValue(string.Empty) : new TextValue(text);
			}
			else if (parameters.GetVarParam(0).VarType() == C.CompType.textVarType)
			{
				C.TextVariable textVariable = parameters.GetVarParam(0).TextVar();
				Value textAnswer = GetValuePtr(textVariable, parameters.GetVarParam(0).GetRepeatPtrStack(), AnswerUsage.Tested | AnswerUsage.Referenced);
				if (textAnswer == null || textAnswer.Type() != ValType.Text)
					return new UnansweredValue();

				string text = ((TextValue)textAnswer).GetText();

				// Without a suggestion source, any text answer is returned whole.
				string sourceName = textVariable.AnswerSuggestionSourceName;
				if (string.IsNullOrWhiteSpace(sourceName))
					return new TextValue(text);

				string sourceColumn = textVariable.AnswerSuggestionSourceColumn;
				// The source must resolve to a list, fixed table, variable list or table variable
				// that recognises the configured column as a local name. Otherwise the method
				// falls through to UnansweredValue.
				C.Component sourceComponent = GetComponent(sourceName, C.CompMask.M_LIST_VAR | C.CompMask.M_FIXEDTABLE | C.CompMask.M_VARIABLE_LIST | C.CompMask.M_TABLE_VAR);
				if (sourceComponent != null)
				{
					int columnIndex;
					if (sourceComponent is C.IOptionSourceComponent sourceColumnComponent && sourceColumnComponent.IsLocalName(sourceColumn, out columnIndex))
					{
						Value tableValue = GetTableValue(sourceComponent);
						int rowCount = GetTableRowCount(sourceComponent, tableValue);
						// Each row of the source column is compared. The first equal cell shows
						// the answer came from the suggestions, so empty text is returned.
						for (int i = 0; i < rowCount; i++)
						{
							if (IsValueEqualToCell(textAnswer, sourceComponent, null, tableValue, i, columnIndex))
								return new TextValue(string.Empty);
						}

						return new TextValue(text);
					}
				}
			}

			return new UnansweredValue();
		}

		/// <summary>
		/// A cell counts as equal only when Equal yields a TrueFalseValue holding true; a null or
		/// any other result counts as not equal.
		/// </summary>
		bool IsValueEqualToCell(Value comparisonValue, C.Component tableComp, C.Component[] location, Value tableValue, int row, int col)
		{
			Value result = GetTableCell(tableComp, location, tableValue, row, col).Equal(comparisonValue);
			return result != null && result.Type() == ValType.TrueFalse && ((TrueFalseValue)result).GetBool();
		}

		/// <summary>
		/// Only table variables are resolved here, using the repeat indices that GetRepeatIndices
		/// finds for the variable; any other component type yields null.
		/// </summary>
		Value GetTableValue(C.Component tableComp)
		{
			Value tableValue = null;
			if (tableComp.CompType == C.CompType.tableVarType)
			{
				//Find the indices of this variable
				C.Variable variable = (C.Variable)tableComp;
				RepeatPtrStack variableRepeatPtrStack = new RepeatPtrStack();
				GetRepeatIndices(variable, variableRepeatPtrStack);
				tableValue = GetValuePtr(variable, variableRepeatPtrStack, AnswerUsage.Tested | AnswerUsage.Referenced);
			}
			return tableValue;
		}

		/// <summary>
		/// POSITION returns the 1-based, case-insensitive position of searchText in text, or 0 when
		/// it is absent.
		/// </summary>
		Value PositionFuncEval(CParameters parameters)
		{
			string text = parameters.GetValParam(0).TextVal().GetText();
			string searchText = parameters.GetValParam(1).TextVal().GetText();
			bool isLast = parameters.GetValParam(2).TrueFalseVal().GetBool();

			int indexOfFirstCharacter = text.IndexOf(searchText, 0, StringComparison.OrdinalIgnoreCase);
			// To find the last match, the search restarts one character after each hit until none
			// remains. For example, "abcABC" searched for "bc" hits index 1, then 4, then nothing,
			// giving 5.
			if (isLast)
			{
				int oldIndexOfFirstCharacter = indexOfFirstCharacter;
				while (oldIndexOfFirstCharacter != -1)
				{
					indexOfFirstCharacter = oldIndexOfFirstCharacter;
					// The length check keeps the next start index within what IndexOf accepts.
					oldIndexOfFirstCharacter = (indexOfFirstCharacter < text.Length) ? text.IndexOf(searchText, indexOfFirstCharacter + 1, StringComparison.OrdinalIgnoreCase) : -1;
				}
			}
			return new NumberValue((indexOfFirstCharacter == -1) ? 0 : indexOfFirstCharacter + 1);
		}
		/// <summary>
		/// Math.Pow follows IEEE rules, so a negative base with a fractional exponent yields NaN
		/// inside the NumberValue.
		/// </summary>
		Value PowerFuncEval(CParameters parameters)
		{
            return new NumberValue(Math.Pow(parameters.GetValParam(0).NumberVal().GetNumber().GetDouble(), parameters.GetValParam(1).NumberVal().GetNumber().GetDouble()));
        }
		Value ExpFuncEval(CParameters parameters)
		{
            return new NumberValue(Math.Exp(parameters.GetValParam(0).NumberVal().GetNumber().GetDouble()));
        }

		/// <summary>
		/// Natural logarithm: per Math.Log, zero gives negative infinity and a negative input gives
		/// NaN.
		/// </summary>
		Value LnFuncEval(CParameters parameters)
		{
            return new NumberValue(Math.Log(parameters.GetValParam(0).NumberVal().GetNumber().GetDouble()));
        }
		/// <summary>
		/// Base-10 logarithm, with the same zero and negative cases as LnFuncEval.
		/// </summary>
		Value LogFuncEval(CParameters parameters)
		{
            return new NumberValue(Math.Log10(parameters.GetValParam(0).NumberVal().GetNumber().GetDouble()));
        }
		/// <summary>
		/// Math.Sqrt of a negative number yields NaN.
		/// </summary>
		Value SqrtFuncEval(CParameters parameters)
		{
            return new NumberValue(Math.Sqrt(parameters.GetValParam(0).NumberVal().GetNumber().GetDouble()));
		}
		/// <summary>
		/// Rounds toward negative infinity, so -2.5 gives -3; CeilingFuncEval rounds toward
		/// positive infinity, so -2.5 gives -2.
		/// </summary>
		Value FloorFuncEval(CParameters parameters)
		{
            return new NumberValue(Math.Floor(parameters.GetValParam(0).NumberVal().GetNumber().GetDouble()));
		}
		Value CeilingFuncEval(CParameters parameters)
		{
            return new NumberValue(Math.Ceiling(parameters.GetValParam(0).NumberVal().GetNumber().GetDouble()));
		}

        //Financial Functions
        private static double Run_guess_rate(double pv, double pmt, double periods, double fv, double type)
		{
			// Searches for a rate at which Rate_guess is zero in three stages. A quadratic gives a
			// starting guess, doubling or halving brackets a sign change, and bisection narrows
			// the bracket. A non-finite result (NaN or infinity) signals failure to RateFuncEval.
			double divdnd;
			double oldValue;
			double newValue;
			double upperBound = 0;
			double lowerBound = 0;
			double upperValue = 0;
			double lowerValue = 0;
			double rate = 0;
            double par_type;
            var needle = false;
            int haywire = 0;

			// With no payments the equation solves directly. For example, pv 100, fv -121 and
			// periods 2 give 1.21 to the power 0.5, minus 1, which is 0.1.
			if (pmt == 0)
			{
				rate = Math.Pow(-fv/pv, 1/periods) - 1;
			}
			else
			{
				// For the quadratic estimate only, a zero pv with type 0 is treated as type 1;
				// Rate_guess still receives the original type.
				if (pv == 0 && type ==0)
					par_type = 1;
				else
					par_type = type;

				// divdnd, oldValue and newValue start as the a, b and c coefficients of a
				// quadratic whose root estimates the rate. All three variables are reused later
				// for other values.
				divdnd = pmt * periods * par_type * (1 - periods) - pv * periods * (1 + periods);
				oldValue = pmt * periods * (1 - periods) - 2 * periods * (pmt * par_type + pv);
				newValue = -2 * (fv + pmt * periods + pv);

				double discriminant = Math.Pow(oldValue, 2) - (4 * divdnd * newValue);


				if (discriminant < 0)
				{
					// Math.Pow(-1, 0.5) is NaN, so a negative discriminant makes RATE unanswered.
					rate = Math.Pow(-1, 0.5);
				}
				else
				{
					// The + root is taken unless it is not positive, in which case the - root is
					// used; the second probe is then set to double the first.
					newValue = (-oldValue + System.Math.Sqrt(discriminant)) / (2 * divdnd);
					if (newValue <= 0)
						newValue = (-oldValue - System.Math.Sqrt(discriminant)) / (2 * divdnd);

					oldValue = newValue * 2;

					double checkZeroA = Rate_guess(newValue, pv, pmt, periods, fv, type);
					double checkZeroB = Rate_guess(oldValue, pv, pmt, periods, fv, type);


					// If both probes lie on the same side of zero there is no bracket yet. The
					// probe closer to zero becomes the start, and needle records whether it was
					// the smaller probe (halved next) or the larger one (doubled next).
					if (checkZeroA > 0 && checkZeroB > 0 || checkZeroA < 0 && checkZeroB < 0)
					{
						if (System.Math.Abs(checkZeroA) < System.Math.Abs(checkZeroB))
						{
							needle = true;
							rate = newValue;
							divdnd = checkZeroA;
						}
						else
						{
							needle = false;
							rate = oldValue;
							divdnd = checkZeroB; 
						}

						if (divdnd < 0)
						{
							lowerBound = rate;
							lowerValue = divdnd;
						}
						else
						{
							upperBound = rate;
							upperValue = divdnd;
						}

						// Stepping continues until Rate_guess changes sign relative to divdnd, the
						// value at the start; the rate from that step becomes the opposite bound.
						do
						{
							if (needle)
								rate = rate / 2;
							else
								rate = rate * 2;

							newValue = Rate_guess(rate, pv, pmt, periods, fv, type);
						} while ((divdnd > 0 && newValue > 0) || (divdnd < 0 && newValue < 0));
						
						// A NaN or infinite function value stops the search and is returned as is,
						// which RateFuncEval treats as unanswered.
						if (!(newValue <= double.MaxValue && newValue >= double.MinValue))
							return newValue;

						if (divdnd < 0)
						{
							upperBound = rate;
							upperValue = newValue;
						}
						else
						{
							lowerBound = rate;
							lowerValue = newValue;
						}
					}
					else
					{
						// A sign change between the two probes already brackets the root: the
						// probe with the negative value becomes the lower bound and the other the
						// upper bound.
						if (checkZeroA < 0)
						{
							lowerBound = newValue;
							lowerValue = checkZeroA;
							upperBound = oldValue;
							upperValue = checkZeroB;
						}
						else
						{
							lowerBound = oldValue;
							lowerValue = checkZeroB;
							upperBound = newValue;
							upperValue = checkZeroA;
						}
					}

					// needle is reused here as the converged flag.
					needle = false;
					do
					{
						// Each midpoint value replaces a bound only if it is closer to zero than
						// that bound's current value. The loop stops once its magnitude falls
						// below RUN_RATE_EPSILON.
						rate = (upperBound + lowerBound) / 2;
						divdnd = Rate_guess(rate, pv, pmt, periods, fv, type);

						if (System.Math.Abs(divdnd) < RUN_RATE_EPSILON)
							needle = true;
						else if (divdnd < 0)
						{
							if (divdnd > lowerValue)
							{
								lowerBound = rate;
								lowerValue = divdnd;
							}
						}
						else
						{
							if (divdnd < upperValue)
							{
								upperBound = rate;
								upperValue = divdnd;
							}
						}

						haywire++;

						// If PARSE_MAX_MANUAL_INDEX rounds pass without converging, positive
						// infinity is returned, which RateFuncEval turns into UnansweredValue.
						if (haywire >= PARSE_MAX_MANUAL_INDEX)
						{
							//Return maximum double value to block value
							return Double.PositiveInfinity;
						}
					} while (!needle);
				}
			}
			return rate;
		}

		
		/// <summary>
		/// Computes fv + pv(1+rate)^periods + pmt(1+rate*type)/rate*((1+rate)^periods - 1), whose
		/// zero is the rate RATE looks for. A rate of exactly 0 divides by zero and gives a
		/// non-finite result.
		/// </summary>
		private static double Rate_guess(double rate, double pv, double pmt, double periods, double fv, double type)
		{
			double value;
			double param;

			param = Math.Pow(1 + rate, periods);
			value = fv + pv * param + pmt * ((1 + rate * type) / rate) * (param - 1);
			return value;
		}

		/// <summary>
		/// Parameter 0 is used as the rate, 1 as periods, 2 as payment and 3 as present value. The
		/// value read into interest_rate (parameter 4) is used as the timing flag, and any non-zero
		/// value becomes 1.
		/// </summary>
		Value FutureValueFuncEval(CParameters parameters)
		{
			//Note: the first 5 parameters have been validated by the compiler to be numbers
			//Also note that our order of parameters doesn't match Excel's because we want 
			//existing docs to still work.
			double matpayType		= parameters.GetValParam(0).NumberVal().GetNumber().GetDouble();
			double periods			= parameters.GetValParam(1).NumberVal().GetNumber().GetDouble();
			double payment			= parameters.GetValParam(2).NumberVal().GetNumber().GetDouble();
			double present_value	= parameters.GetValParam(3).NumberVal().GetNumber().GetDouble();
			double interest_rate	= parameters.GetValParam(4).NumberVal().GetNumber().GetDouble();

			double fTmp			= 0.0;
			double param_nRate	= matpayType;
			double param_nPer	= periods;
			double param_nPmt	= payment;
			double param_nPv	= present_value;
			double param_nType	= interest_rate;

			if (param_nType != 0)
				param_nType = 1;

			// A positive rate uses the annuity formula: rate 0.1, periods 2, payment 0 and present
			// value 100 give -121. A zero or negative rate uses the linear form: payment 10 over
			// 12 periods with no present value gives -120.
			if (param_nRate > 0)
				fTmp = -param_nPmt * ((1 + param_nRate * param_nType) / param_nRate) * (Math.Pow(1 + param_nRate, param_nPer) - 1) - param_nPv * Math.Pow(1 + param_nRate, param_nPer);
			else
				fTmp = -(param_nPmt * param_nPer + param_nPv);

			return new NumberValue(fTmp);
		}

		/// <summary>
		/// Parameters play the same roles as in FutureValueFuncEval, with the future value in
		/// position 3.
		/// </summary>
		Value PresentValueFuncEval(CParameters parameters)
		{
			//Note: the first 5 parameters have been validated by the compiler to be numbers
			//Also note that our order of parameters doesn't match Excel's because we want 
			//existing docs to still work.
			double matpayType		= parameters.GetValParam(0).NumberVal().GetNumber().GetDouble();
			double periods			= parameters.GetValParam(1).NumberVal().GetNumber().GetDouble();
			double payment			= parameters.GetValParam(2).NumberVal().GetNumber().GetDouble();
			double future_value		= parameters.GetValParam(3).NumberVal().GetNumber().GetDouble();
			double interest_rate	= parameters.GetValParam(4).NumberVal().GetNumber().GetDouble();

			double fTmp			= 0.0;
			double param_nRate	= matpayType;
			double param_nPer	= periods;
			double param_nPmt	= payment;
			double param_nFv	= future_value;
			double param_nType	= interest_rate;

			if (param_nType != 0)
				param_nType = 1;

			// Discounts the balance by (1+rate)^periods: rate 0.1, periods 2, payment 0 and future
			// value -121 give 100. Non-positive rates use the linear form.
			if (param_nRate > 0)
				fTmp = (-param_nPmt * ((1 + param_nRate * param_nType) / param_nRate) * (Math.Pow(1 + param_nRate, param_nPer) - 1) - param_nFv) / Math.Pow(1 + param_nRate, param_nPer);
			else
				fTmp = -(param_nPmt * param_nPer + param_nFv);

			return new NumberValue(fTmp);
		}

		Value RateFuncEval(CParameters parameters)
		{
			//Note: the first 5 parameters have been validated by the compiler to be numbers
			//Also note that our order of parameters doesn't match Excel's because we want 
			//existing docs to still work.
			double periods			= parameters.GetValParam(0).NumberVal().GetNumber().GetDouble();
			double matpayType		= parameters.GetValParam(1).NumberVal().GetNumber().GetDouble();
			double payment			= parameters.GetValParam(2).NumberVal().GetNumber().GetDouble();
			double present_value	= parameters.GetValParam(3).NumberVal().GetNumber().GetDouble();
			double interest_rate	= parameters.GetValParam(4).NumberVal().GetNumber().GetDouble();

			double fTmp = 0.0;
			double param_nPer = matpayType;
			double param_nRate = periods;
			double param_nPv = present_value;
			double param_nType = interest_rate;

			if (param_nType != 0)
				param_nType = 1;

			// Run_guess_rate's pv, pmt, periods and fv slots receive parameters 2, 1, 0 and 3 in
			// that order, and its type slot receives the normalized flag.
			fTmp=Run_guess_rate(payment, param_nPer, param_nRate, param_nPv, param_nType);

			// The range test is false for NaN and for both infinities, so any failed solve becomes
			// UnansweredValue.
			if (fTmp <= Double.MaxValue && fTmp >= Double.MinValue)
				return new NumberValue(fTmp);
			else
				return  new UnansweredValue();
		}

		#endregion
    }
}
