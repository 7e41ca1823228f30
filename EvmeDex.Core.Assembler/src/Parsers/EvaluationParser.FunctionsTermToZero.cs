/*
 * Implements a set of built-in expression functions for the evaluation parser: loan term and
 * payment, remainder, text replace, join, strip and trim, picking an item from choice, table and
 * multi-select answers, rounding, sums over repeated answers, dates, union, and answered, zero and
 * value checks. Each *FuncEval method takes a CParameters holding evaluated arguments or variable
 * references and returns a new Value, falling back to UnansweredValue when the inputs do not fit.
 * The text functions share one backslash escape set, turned into a string by UnescapeCharacters or
 * into a list of units by ParseCharacterEntities. Strip and Trim test those units with
 * LookupCharEntity while scanning inward from both ends. Functions that read answers pass
 * AnswerUsage.Tested | AnswerUsage.Referenced so that what they read is recorded as used.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Text;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Resources = EvmeDex.Platform.Parser.Properties.Resources;

namespace EvmeDex.Core.Assembler.Parsers
{
	internal abstract partial class EvaluationParser : CParser, ITextMarkupBuilder
	{
		/// <summary>
		/// Computes a term from five numeric arguments: rate (argument 0), argument 1, argument 2,
		/// argument 3 and a begin-of-period flag (argument 4). The positive-rate case uses a
		/// logarithmic closed form, and the zero or negative-rate case uses a linear one.
		/// </summary>
		private Value TermFuncEval(CParameters parameters)
		{
			double pay = parameters.GetValParam(0).NumberVal().GetNumber().GetDouble(),
				bal = parameters.GetValParam(1).NumberVal().GetNumber().GetDouble(),
				paym = parameters.GetValParam(2).NumberVal().GetNumber().GetDouble(),
				payments = parameters.GetValParam(3).NumberVal().GetNumber().GetDouble(),
				isBeginning = parameters.GetValParam(4).NumberVal().GetNumber().GetDouble(),
				term = 0;
			double rate = pay,
				payment = paym,
				loanBal = bal,
				numberPayments = payments,
				payAtPeriodBegin = isBeginning;
			// Any nonzero flag is turned into 1, so the flag works as a 0/1 multiplier on rate in
			// the formulas below.
			if (payAtPeriodBegin != 0)
				payAtPeriodBegin = 1;
			if (rate > 0)
			{
				// Worked example: rate 0.1, argument 1 = 10, argument 2 = 0, argument 3 = -21,
				// flag 0 gives 10/0.1 = 100, then ln((100+21)/100)/ln(1.1) = ln(1.21)/ln(1.1) = 2.
				term = (Math.Log((loanBal * (1 + rate * payAtPeriodBegin) / rate - numberPayments) / (loanBal *
				          (1 + rate * payAtPeriodBegin) / rate + payment))) / Math.Log(rate + 1);
			}
			else if (loanBal > 0)
			{
				// Linear form used when rate is zero or negative: for example, arguments 3 and 2
				// summing to -40 with argument 1 = 10 give a term of 4.
				term = -(numberPayments + payment)/loanBal;
			}
			else
			{
				// A rate that is not positive together with a non-positive argument 1 would divide
				// by zero or less, so no number is returned.
				return new UnansweredValue();
			}
			return new NumberValue(term);
		}
		
		/// <summary>
		/// Computes a periodic payment from rate (argument 0), number of periods (argument 1),
		/// balance (argument 2), argument 3 and a begin-of-period flag (argument 4). This argument
		/// order differs from TermFuncEval.
		/// </summary>
		private Value PaymentFuncEval(CParameters parameters)
		{
			double rate = parameters.GetValParam(0).NumberVal().GetNumber().GetDouble(),
				bal	= parameters.GetValParam(2).NumberVal().GetNumber().GetDouble(),
				paym = parameters.GetValParam(3).NumberVal().GetNumber().GetDouble(),
				payments = parameters.GetValParam(1).NumberVal().GetNumber().GetDouble(),
				isBeginning = parameters.GetValParam(4).NumberVal().GetNumber().GetDouble(),
				payment = 0;
		 	double pay = rate,
				payAtPeriodBegin = isBeginning,
				loanBal = bal,
				numberPayments = payments;
			if (payAtPeriodBegin != 0)
				payAtPeriodBegin = 1;
			if (pay > 0 && numberPayments > 0 && payAtPeriodBegin >=0)
			{
				// Worked example: rate 0.1, 2 periods, balance 100, argument 3 = 0, flag 0 gives
				// -(100·1.21)/(10·0.21) = -121/2.1 ≈ -57.62. A flag of 1 multiplies the
				// denominator by 1.1.
				payment =	-(loanBal * Math.Pow(1 + pay, numberPayments) + paym)/((1 + pay *	
				     payAtPeriodBegin)/pay * (Math.Pow(1 + pay, numberPayments) - 1));
			}
			else if (numberPayments > 0)
			{
				// Rate not positive: spreads balance plus argument 3 evenly, so balance 100 over 4
				// periods gives -25. Zero or fewer periods yields Unanswered.
				payment = -(paym + loanBal) / numberPayments; 
			}
			else
			{
				return new UnansweredValue();
			}
			return new NumberValue(payment);
		}

		private Value RemainderFuncEval(CParameters parameters)
		{
			// Passes the two numbers straight to Util.Fmod and wraps the result. Nothing here
			// checks for a zero divisor.
			return new NumberValue(Util.Fmod(parameters.GetValParam(0).NumberVal().GetNumber().GetDouble(),
				parameters.GetValParam(1).NumberVal().GetNumber().GetDouble()));
		}
		
		/// <summary>
		/// Expands backslash escapes without regard to case: \\ gives a backslash, \h a soft hyphen
		/// (U+00AD), \l CRLF, \p a pilcrow plus CRLF, \s a no-break space (U+00A0) and \t a tab.
		/// For example, "a\Tb" becomes a tab between a and b.
		/// </summary>
		private static string UnescapeCharacters(string text)
		{
			int len = text.Length;
			StringBuilder sb = new StringBuilder(len);
			int i = 0;
			while (i < len)
			{
				// The i < len - 1 test keeps a trailing lone backslash from reading past the end,
				// so that backslash is copied as is.
				if (text[i] == '\\' && i < len - 1)
				{
					switch (Char.ToLower(text[i + 1]))
					{
						case '\\':
							sb.Append('\\', 1);
							i += 2;
							break;
						case 'h':
							sb.Append('\u00AD', 1);
							i += 2;
							break;
						case 'l':
							sb.Append("\r\n");
							i += 2;
							break;
						case 'p':
							sb.Append('\u00B6', 1); // Pilcrow, AKA Paragraph mark
							sb.Append("\r\n");
							i += 2;
							break;
						case 's':
							sb.Append('\u00A0', 1);
							i += 2;
							break;
						case 't':
							sb.Append('\t', 1);
							i += 2;
							break;
						default:
							// For an unknown escape such as "\x", only the backslash is copied
							// here. The next character is handled on the following pass, so "\x"
							// stays "\x".
							sb.Append(text[i++], 1);
							break;
					}
				}
				else
				{
					sb.Append(text[i++], 1);
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Replaces at most maxReplacements occurrences, left to right, ignoring case. Only the
		/// search and replacement strings are unescaped, not the base text. A count of zero or less
		/// leaves the text unchanged, and the cast truncates a fractional count.
		/// </summary>
		private Value ReplaceFuncEval(CParameters parameters)
			{
				string strBaseText = parameters.GetValParam(0).TextVal().GetText();
				string strSearch = UnescapeCharacters(parameters.GetValParam(1).TextVal().GetText());
				string strReplace = UnescapeCharacters(parameters.GetValParam(2).TextVal().GetText());
				int maxReplacements = (int)parameters.GetValParam(3).NumberVal().GetNumber().GetDouble();

				int searchLen = strSearch.Length;
				int replaceLen = strReplace.Length;

				// Example: base "aAa", search "a", replace "b", count 2 gives "bba", because
				// matching uses OrdinalIgnoreCase.
				int index = strBaseText.IndexOf(strSearch, 0, StringComparison.OrdinalIgnoreCase);
				for (int i = 0; i < maxReplacements; i++)
				{
					if (index < 0) break;
					
					strBaseText = strBaseText.Substring(0, index) + strReplace + strBaseText.Substring(index + searchLen);
					// Searching resumes after the inserted replacement, so replacement text that
					// contains the search string is not matched again. With an empty search
					// string, the replacement is inserted repeatedly at consecutive positions
					// instead.
					index = strBaseText.IndexOf(strSearch, index + replaceLen, StringComparison.OrdinalIgnoreCase);
				}
				return new TextValue(strBaseText);
			}
		
		/// <summary>
		/// Returns the 1-based Nth item from a multiple-choice answer, a table row or cell, or a
		/// multi-select selection, depending on the variable's component type. Any index or type
		/// mismatch falls through to Unanswered, except a multiple-choice index out of range.
		/// </summary>
		private Value SelectionFuncEval(CParameters parameters)
		{
			Variable var = parameters.GetVarParam(0).Var();
			
			if (var.CompType == CompType.multChoiceVarType)
			{
				MultipleChoiceVariable mcVar = parameters.GetVarParam(0).MultChoiceVar();
				Value v = GetValuePtr(mcVar, parameters.GetVarParam(0).GetRepeatPtrStack(), 
				                      AnswerUsage.Tested | AnswerUsage.Referenced);
				if (v == null || v.Type() != ValType.MultipleChoice)
				{
					return new UnansweredValue();
				}
				MultipleChoiceValue mcVal = (MultipleChoiceValue)v;
				int choiceNo = (int)parameters.GetValParam(1).NumberVal().GetNumber().GetDouble();
				// An out-of-range choice number gives an empty text rather than Unanswered, so
				// choice 0 or choice 5 of 3 both yield "".
				if (choiceNo < 1 || choiceNo > mcVal.GetNumChoices())
				{
					return new TextValue();
				}
				return new TextValue(mcVal.GetChoice(choiceNo - 1));
			}
			
			if (var.CompType == CompType.tableVarType)
			{
				TableVariable tableVar = (TableVariable)var;
				Value tableVal = GetValuePtr(tableVar, parameters.GetVarParam(0).GetRepeatPtrStack(), 
				                             AnswerUsage.Tested | AnswerUsage.Referenced);
				if (tableVal != null && tableVal.Type() == ValType.RecordList)
				{
					RecordListValue recList = (RecordListValue)tableVal;
					int rowNo = (int)parameters.GetValParam(1).NumberVal().GetNumber().GetDouble();
					if (rowNo >= 1 && rowNo <= recList.Count)
					{
						string strColName = parameters.GetVarParam(0).GetRecordFieldName();
						// With no record field name the whole row is returned. With one, the
						// column list is fetched and indexed by the same row number.
						if (strColName == null)
						{
							// Return the selected row.
							return recList[rowNo - 1].ValueCopy();
						}
						
						// Return the selected cell from the selected row.
						tableVal = GetTableVariableField(tableVar, recList, strColName);
						if (tableVal != null)
						{
							// The column list's own Count is checked again, because it may be
							// shorter than the record list. A shorter column makes the method end
							// in Unanswered.
							switch (tableVal.Type())
							{
								case ValType.TextList:
									if (rowNo <= ((TextListValue)tableVal).Count)
									{
										return ((TextListValue)tableVal)[rowNo - 1].ValueCopy();
									}
									break;
								case ValType.NumberList:
									if (rowNo <= ((NumberListValue)tableVal).Count)
									{
										return ((NumberListValue)tableVal)[rowNo - 1].ValueCopy();
									}
									break;
								case ValType.DateList:
									if (rowNo <= ((DateListValue)tableVal).Count)
									{
										return ((DateListValue)tableVal)[rowNo - 1].ValueCopy();
									}
									break;
								case ValType.TrueFalseList:
									if (rowNo <= ((TrueFalseListValue)tableVal).Count)
									{
										return ((TrueFalseListValue)tableVal)[rowNo - 1].ValueCopy();
									}
									break;
								case ValType.RecordList:
									if (rowNo <= ((RecordListValue)tableVal).Count)
									{
										return (((RecordListValue)tableVal)[rowNo - 1]).ValueCopy();
									}
									break;
							}
						}
					}
				}
			}
			
			if (var.CompType == CompType.multiSelectVarType)
			{
				MultiSelectVariable multiSelectVar = (MultiSelectVariable)var;
				Value selectionsVal = GetValuePtr(multiSelectVar, parameters.GetVarParam(0).GetRepeatPtrStack(), 
				                                  AnswerUsage.Tested | AnswerUsage.Referenced);
				if (selectionsVal != null)
				{
					string strColName = parameters.GetVarParam(0).GetRecordFieldName();
					// With no field name, the value from ValidateKeys is indexed. Otherwise the
					// named field's list is indexed by the selection number.
					Value colVal = strColName == null ? ValidateKeys(multiSelectVar, selectionsVal) : 
						GetMultiSelectVariableField(multiSelectVar, strColName, selectionsVal);
					
					if (colVal != null)
					{
						int selectionNo = (int)parameters.GetValParam(1).NumberVal().GetNumber().GetDouble();
						if (selectionNo >= 1)
						{
							switch (colVal.Type())
							{
								case ValType.TextList:
									if (selectionNo <= ((TextListValue)colVal).Count)
									{
										return ((TextListValue)colVal)[selectionNo - 1].ValueCopy();
									}
									break;
								case ValType.NumberList:
									if (selectionNo <= ((NumberListValue)colVal).Count)
									{
										return ((NumberListValue)colVal)[selectionNo - 1].ValueCopy();
									}
									break;
								case ValType.DateList:
									if (selectionNo <= ((DateListValue)colVal).Count)
									{
										return ((DateListValue)colVal)[selectionNo - 1].ValueCopy();
									}
									break;
								case ValType.TrueFalseList:
									if (selectionNo <= ((TrueFalseListValue)colVal).Count)
									{
										return ((TrueFalseListValue)colVal)[selectionNo - 1].ValueCopy();
									}
									break;
								case ValType.RecordList:
									if (selectionNo <= ((RecordListValue)colVal).Count)
									{
										return (((RecordListValue)colVal)[selectionNo - 1]).ValueCopy();
									}
									break;
							}
						}
					}
				}
			}

			// Reached by every path that did not return an element, including component types
			// other than the three handled above.
			return new UnansweredValue();
		}

		/// <summary>
		/// Round and Truncate share RndOrTruncNumber and differ only in the token passed.
		/// </summary>
		private Value RoundFuncEval(CParameters parameters)
		{
			return RndOrTruncNumber(Token.roundTkn, parameters);
		}

		/// <summary>
		/// Joins text argument 0 with the unescaped text argument 1, so "a" and "\s" give "a"
		/// followed by a no-break space. A non-text first argument gives an empty text, and a
		/// non-text second argument gives Unanswered.
		/// </summary>
		private Value SpaceFuncEval(CParameters parameters)
		{
			string resultString = string.Empty;
			
			if (parameters.GetValParam(0).GetValType() == ValType.Text)
			{
				resultString = parameters.GetValParam(0).TextVal().GetText();
				if (parameters.GetValParam(1).GetValType() == ValType.Text)
				{
					resultString += UnescapeCharacters(parameters.GetValParam(1).TextVal().GetText());
				}
				else
				{
					return new UnansweredValue();
				}
			}
			return new TextValue(resultString);
		}

		/// <summary>
		/// Splits text into units using the same escapes as UnescapeCharacters, appending to
		/// charEntities without clearing it. "\p" becomes one unit (pilcrow plus CRLF), "\l"
		/// becomes one CRLF unit, and an unknown escape such as "\x" gives "\" and "x" as separate
		/// units.
		/// </summary>
		private static void ParseCharacterEntities(string text, List<string> charEntities)
		{
			int len = text.Length;
			string charEntity;
			int i = 0;
			while (i < len)
			{
				if (text[i] == '\\' && i < len - 1)
				{
					switch (Char.ToLower(text[i + 1]))
					{
						case '\\':
							charEntity = "\\";
							i += 2;
							break;
						case 'h':
							charEntity = "\u00AD";
							i += 2;
							break;
						case 'l':
							charEntity = "\r\n";
							i += 2;
							break;
						case 'p':
							charEntity = "\u00B6" + "\r\n"; // Pilcrow followed by Enter
							i += 2;
							break;
						case 's':
							charEntity = "\u00A0";
							i += 2;
							break;
						case 't':
							charEntity = "\t";
							i += 2;
							break;
						default:
							charEntity = text[i++].ToString();
							break;
					}
				}
				else
				{
					charEntity = text[i++].ToString();
				}
				charEntities.Add(charEntity);
			}
		}

		/// <summary>
		/// Linear, case-insensitive search, so a set built from "X" also matches "x".
		/// </summary>
		private static bool LookupCharEntity(List<string> charEntities, string entityText)
		{
			for (int i = 0; i < charEntities.Count; i++)
			{
				if (String.Equals(entityText, charEntities[i], StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Removes units in the set given by argument 1 from the start when argument 2 is true and
		/// from the end when argument 3 is true. Example: "xxabx" with set "x" and both flags true
		/// gives "ab".
		/// </summary>
		private Value StripFuncEval(CParameters parameters)
		{
			string baseText = parameters.GetValParam(0).TextVal().GetText();
			if (!string.IsNullOrEmpty(baseText))
			{
				string entityText;
				List<string> charEntities = new List<string>();
				ParseCharacterEntities(parameters.GetValParam(1).TextVal().GetText(), charEntities);
				int start = 0;
				int end = baseText.Length - 1;
				if (parameters.GetValParam(2).TrueFalseVal().GetBool())
				{
					bool done = false;
					while (!done && start <= end)
					{
						// CRLF and pilcrow plus CRLF are matched as whole units, so they are
						// stripped only if "\l" or "\p" is in the set. A set holding only a
						// carriage return does not match a CRLF pair.
						if (baseText[start] == '\r' && start < end && baseText[start + 1] == '\n')
						{
							entityText = "\r\n";
						}
						else if (baseText[start] == '\u00B6' && start < end - 1 && baseText[start + 1] == '\r' && 
							baseText[start + 2] == '\n')
						{
							entityText = "\u00B6" + "\r\n"; // Pilcrow followed by Enter
						}
						else
						{
							entityText = baseText[start].ToString();
						}
						if (LookupCharEntity(charEntities, entityText))
						{
							start += entityText.Length;
						}
						else
						{
							done = true;
						}
					}
					// The leading scan consumed everything, so the text is emptied and the
					// trailing loop and final Substring are skipped.
					if (start > end)
					{
						baseText = string.Empty;
					}
				}
				if (parameters.GetValParam(3).TrueFalseVal().GetBool())
				{
					bool done = false;
					while (!string.IsNullOrEmpty(baseText) && !done && end >= start)
					{
						// The end > start and end - 1 > start tests stop a multi-character unit
						// from reaching into characters already removed at the start.
						if (baseText[end] == '\n' && end > start && baseText[end - 1] == '\r')
						{
							if (end - 1 > start && baseText[end - 2] == '\u00B6')
							{
								entityText = "\u00B6" + "\r\n"; // Pilcrow followed by Enter
							}
							else
							{
								entityText = "\r\n";
							}
						}
						else
						{
							entityText = baseText[end].ToString();
						}
						if (LookupCharEntity(charEntities, entityText))
						{
							// The unit begins at index 0 with nothing stripped from the start, so
							// the whole text is removed. Otherwise end moves left past the unit,
							// and if it drops below start the Substring below has length 0.
							if (entityText.Length > end)
							{
								baseText = string.Empty;
							}
							else
							{
								end -= entityText.Length;
							}
						}
						else
						{
							done = true;
						}
					}
				}
				charEntities.Clear();
				if (!string.IsNullOrEmpty(baseText))
				{
					// start and end are inclusive bounds of what remains. For " ab\t" with both
					// ends stripped, start 1 and end 2 give "ab".
					return new TextValue(baseText.Substring(start, (end - start) + 1));
				}
			}
			return new TextValue(string.Empty);
		}
		
		/// <summary>
		/// Works like StripFuncEval with both flags on and a fixed set of space, tab and CRLF. A
		/// lone line feed and a pilcrow plus CRLF unit stop the scan and are kept.
		/// </summary>
		private Value TrimFuncEval(CParameters parameters)
		{
			string baseText = parameters.GetValParam(0).TextVal().GetText();
			if (!string.IsNullOrEmpty(baseText))
			{
				string entityText;
				List<string> charEntities = new List<string>();
				// Escaped form of the set, expanded by ParseCharacterEntities into the units
				// space, tab and CRLF.
				ParseCharacterEntities(" \\t\\l", charEntities);
				int start = 0;
				int end = baseText.Length - 1;

				bool done = false;
				while (!done && start <= end)
				{
					if (baseText[start] == '\r' && start < end && baseText[start + 1] == '\n')
					{
						entityText = "\r\n";
					}
					else if (baseText[start] == '\u00B6' && start < end - 1 && baseText[start + 1] == '\r' && 
						baseText[start + 2] == '\n')
					{
						entityText = "\u00B6" + "\r\n"; // Pilcrow followed by Enter
					}
					else
					{
						entityText = baseText[start].ToString();
					}
					if (LookupCharEntity(charEntities, entityText))
					{
						start += entityText.Length;
					}
					else
					{
						done = true;
					}
				}
				
				if (start > end)
				{
					baseText = string.Empty;
				}

				done = false;
				while (!string.IsNullOrEmpty(baseText) && !done && end >= start)
				{
					if (baseText[end] == '\n' && end > start && baseText[end - 1] == '\r')
					{
						if (end - 1 > start && baseText[end - 2] == '\u00B6')
						{
							entityText = "\u00B6" + "\r\n"; // Pilcrow followed by Enter
						}
						else
						{
							entityText = "\r\n";
						}
					}
					else
					{
						entityText = baseText[end].ToString();
					}
					if (LookupCharEntity(charEntities, entityText))
					{
						if (entityText.Length > end)
						{
							baseText = string.Empty;
						}
						else
						{
							end -= entityText.Length;
						}
					}
					else
					{
						done = true;
					}
				}
				
				charEntities.Clear();
				if (!string.IsNullOrEmpty(baseText))
				{
					return new TextValue(baseText.Substring(start, (end - start) + 1));
				}
			}
			return new TextValue(string.Empty);
		}
		
		/// <summary>
		/// Builds a field name from the list name, an underscore and the column name with spaces
		/// trimmed from both ends, so "Clients" and " Name " give "Clients_Name". Names longer than
		/// 100 characters are cut to 100.
		/// </summary>
		private string ConvertColName(string listName, string colName)
		{
			string columnName = listName + "_" + colName.Trim(new[] {' '});
			if (columnName.Length > 100)
			{
				columnName = columnName.Substring(0, 100); // Field name length limit.
			}
			return columnName;
		}
		/// <summary>
		/// Sums number answers across one repeat level. A value argument is returned as a number
		/// copy or Unanswered. A computed variable returns its stored total, or 0 if no computation
		/// info exists. Other variable types give Unanswered.
		/// </summary>
		private Value SumNumFuncEval(CParameters parameters)
		{
			if (parameters.GetPassType(0) == ParameterDef.PassType.passByValue)
			{
				if (parameters.GetValParam(0).GetValType() != ValType.Number)
				{
					return new UnansweredValue();
				}
				return parameters.GetValParam(0).NumberVal().ValueCopy();
			}
			if (parameters.GetVarParam(0).VarType() == CompType.numberVarType)
			{
				NumberVariable numVar = parameters.GetVarParam(0).NumberVar();
				RepeatPtrStack rptPtrStk = new RepeatPtrStack();
				// An explicit index is assigned to a new stack, and a level is pushed whose top
				// pointer the loop steps through. Without an index, GetSumIndex must fill the
				// stack, or the result is Unanswered.
				if (parameters.GetVarParam(0).GetRepeatPtrStack() != null)
				{
					rptPtrStk.Assign(parameters.GetVarParam(0).GetRepeatPtrStack());
					rptPtrStk.Push();
				}
				else if (!GetSumIndex(parameters.GetVarParam(0).NumberVar(), rptPtrStk))
				{
					return new UnansweredValue();
				}
				
				Answer ans = GetAnswer(numVar, rptPtrStk, AnswerUsage.Tested | AnswerUsage.Referenced);
				int count = ans.GetRepeatAnsCount(rptPtrStk);
				Value v;
				double sum = 0;
				rptPtrStk.SetTopRepeatPtr(0);
				for (int i = 0; i < count; i++)
				{
					rptPtrStk.SetTopRepeatPtr(i);
					v = ans.GetValuePtr(rptPtrStk);
					MarkVariable(numVar, v, AnswerUsage.Tested | AnswerUsage.Referenced);
					// Answers that are not numbers, such as unanswered repeats, are skipped but
					// still marked. Repeats holding 3, unanswered and 4 sum to 7.
					if (v.Type() == ValType.Number)
					{
						sum += ((NumberValue)v).GetNumber().GetDouble();
					}
				}
				rptPtrStk.SetTopRepeatPtr(count);
				
				return new NumberValue(sum);
			}
			if (parameters.GetVarParam(0).VarType() == CompType.compVarType)
			{
				// An explicit index on a computed variable reports NO_EXPL_INDEX_SUM but does not
				// stop evaluation, and the stored total is still returned.
				if (parameters.GetVarParam(0).GetRepeatPtrStack() != null)
				{
					SetError(Resources.NO_EXPL_INDEX_SUM, GetTokenRange());
				}
				EvalParserComputationInfo compInfo = GetComputationInfo(parameters.GetVarParam(0).ComputedVar().Name);
				if (compInfo != null)
				{
					return compInfo.GetTotal();
				}
				return new NumberValue(0);
			}
			return new UnansweredValue();
		}
		
		/// <summary>
		/// Keeps only day, month and year from GetLocalizedDateTime, so the time of day is dropped.
		/// </summary>
		private Value TodayFuncEval(CParameters parameters)
		{
			DateTime todaysDate = GetLocalizedDateTime();
			return new DateValue(todaysDate.Day, todaysDate.Month, todaysDate.Year);
		}

		private Value TruncateFuncEval(CParameters parameters)
		{
			return RndOrTruncNumber(Token.truncateTkn, parameters);
		}
		
		/// <summary>
		/// Unites two multiple-choice values or two lists. Unanswered is returned when the types do
		/// not match.
		/// </summary>
		private Value UnionFuncEval(CParameters parameters)
		{
			Value val1 = parameters.GetValParam(0).Val();
			Value val2 = parameters.GetValParam(1).Val();
			if ((val1 != null && val1.Type() == ValType.MultipleChoice) ||
			    (val2 != null && val2.Type() == ValType.MultipleChoice))
			{
				// If either side is multiple choice, the second one must be. A non-choice first
				// side then just yields a copy of the second.
				if (val2 == null || val2.Type() != ValType.MultipleChoice)
				{
					return new UnansweredValue();
				}
				MultipleChoiceValue mcv;
				if (val1 != null && val1.Type() == ValType.MultipleChoice)
				{
					// The result keeps the first value's choices in order, then adds each choice
					// from the second that HasChoice does not already find.
					mcv = (MultipleChoiceValue) val1.ValueCopy();
					MultipleChoiceValue mcv2 = (MultipleChoiceValue) val2;
					for (int i = 0; i < mcv2.GetNumChoices(); i++)
					{
						if (!mcv.HasChoice(mcv2.GetChoice(i)))
						{
							mcv.AddChoice(mcv2.GetChoice(i), false);
						}
					}
				}
				else
				{
					mcv = (MultipleChoiceValue)val2.ValueCopy();
				}
				return mcv;
			}
			
			if (val1 != null && Value.IsListType(val1.Type()) && val2 != null && Value.IsListType(val2.Type()))
			{
				ValType elementType = ValType.UntypedList;
				// The first list's type decides the result type, unless it is untyped, in which
				// case the second list's type is used.
				if (val1.Type() == ValType.UntypedList)
				{
					elementType = val2.Type();
				}
				else
				{
					elementType = val1.Type();
				}
				ValType itemType = Value.GetListItemType(elementType);
				List<Value> items = new List<Value>();
				
				IEnumerable<Value> allItems = ((IEnumerable<Value>)(ListValue)val1).Concat((ListValue)val2);
				// Unanswered items are dropped. Any other item whose type differs from the list's
				// item type makes the whole union Unanswered.
				foreach (Value v in allItems.Where(item => item.Type() != ValType.Unanswered))
				{
					if (v.Type() != itemType)
					{
						return new UnansweredValue();
					}
					Boolean found = false;
					for (int i = 0; !found && i < items.Count; i++)
					{
						// Duplicates are found through Equal returning a true TrueFalseValue,
						// keeping first occurrences. Number lists [1,2] and [2,3] give [1,2,3].
						TrueFalseValue tf = v.Equal(items[i]) as TrueFalseValue;
						if (tf != null && tf.Type() == ValType.TrueFalse && tf.GetBool())
						{
							found = true;
						}
					}
					if (!found)
					{
						items.Add(v);
					}
				}
				
				switch (elementType)
				{
					case ValType.TextList:
						return new TextListValue(items);
					case ValType.NumberList:
						return new NumberListValue(items);
					case ValType.DateList:
						return new DateListValue(items);
					case ValType.TrueFalseList:
						return new TrueFalseListValue(items);
					case ValType.RecordList:
						return new RecordListValue(items);
					case ValType.UntypedList:
						// Two untyped lists give a new, empty untyped list. A list type not
						// covered here falls through to Unanswered.
						return new UntypedListValue();
				}
			}
			return new UnansweredValue();
		}
		
		/// <summary>
		/// Returns the variable's value, or argument 1 when the variable has no value or is
		/// unanswered.
		/// </summary>
		private Value ValueFuncEval(CParameters parameters)
		{
			Value value = GetValuePtr(parameters.GetVarParam(0).Var(), 
			                          parameters.GetVarParam(0).GetRepeatPtrStack(), 
			                          AnswerUsage.Tested | AnswerUsage.Referenced);
			if (value == null || value.Type() == ValType.Unanswered)
			{
				value = parameters.GetValParam(1).Val();
			}
			return value.ValueCopy();
		}

		/// <summary>
		/// Reads Value on the nullable date, which throws InvalidOperationException when the date
		/// is empty. A date is therefore required here.
		/// </summary>
		private Value YearOfFuncEval(CParameters parameters)
		{
			return new NumberValue(parameters.GetValParam(0).DateVal().GetDate().Value.Year);
		}
		
		/// <summary>
		/// Util.YearsFrom runs only when both dates are present. Otherwise the result is
		/// Unanswered.
		/// </summary>
		private Value YearsFromFuncEval(CParameters parameters)
		{
			DateTime? date1 = parameters.GetValParam(0).DateVal().GetDate();
			DateTime? date2 = parameters.GetValParam(1).DateVal().GetDate();
			if (date1.HasValue && date2.HasValue)
			{
				return new NumberValue(Util.YearsFrom(date1.Value, date2.Value));
			}
			return new UnansweredValue();
		}

		/// <summary>
		/// A value argument that is unanswered gives 0, and any other value, of any type, is
		/// returned as a copy. A variable argument gives its number, or 0 if it has no number
		/// value.
		/// </summary>
		private Value ZeroFuncEval(CParameters parameters)
		{
			if (parameters.GetPassType(0) == ParameterDef.PassType.passByValue)
			{
				if (parameters.GetValParam(0).GetValType() == ValType.Unanswered)
				{
					return new NumberValue(0.0);
				}
				return parameters.GetValParam(0).Val().ValueCopy();
			}

			// The repeat pointer stack is passed as null, so any index attached to the variable
			// parameter is not used here.
			Value val = GetValueCopy(parameters.GetVarParam(0).Var(), null, 
			                         AnswerUsage.Tested | AnswerUsage.Referenced);
			if (val != null && val.Type() == ValType.Number)
			{
				return val;
			}
			return new NumberValue(0.0);
		}
		
		/// <summary>
		/// A value argument counts as answered unless it is Unanswered. A variable reference counts
		/// as answered when Answered reports all or some answered.
		/// </summary>
		private Value AnsweredFuncEval(CParameters parameters)
		{
			if (parameters.GetPassType(0) == ParameterDef.PassType.passByValue)
			{
				return new TrueFalseValue(parameters.GetValParam(0).GetValType() != ValType.Unanswered);
			}
			// The variable parameter carries no variable, so its own value decides the result.
			if (parameters.GetVarParam(0).Var() == null)
			{
				return new TrueFalseValue(parameters.GetVarParam(0).Val().GetValType() != ValType.Unanswered);
			}
			VariableParameter varParam = parameters.GetVarParam(0);
			AnsweredStatus ansStatus = Answered(varParam.Var(), varParam.GetRepeatPtrStack(), 
			                                    varParam.GetRecordFieldName(), null, false);
			return new TrueFalseValue(ansStatus == AnsweredStatus.allAnswered || ansStatus == AnsweredStatus.someAnswered);
		}

		/// <summary>
		/// Hands MaxAnswer a new stack built from ndx, not the caller's ndx object itself.
		/// </summary>
		private int GetMaxAnswerForCOUNT(Dialog pVarList, RepeatPtrStack ndx)
		{

			RepeatPtrStack rptPtrStk = new RepeatPtrStack(ndx);

			return MaxAnswer(pVarList, rptPtrStk);
		}

		/// <summary>
		/// In a script parse context, rejects an identifier that names a script parameter, a local
		/// variable or a column of _optSrcComp, reporting an error and returning null. Otherwise it
		/// parses a component.
		/// </summary>
		private Component ParseAskComponent()
		{
			bool isScriptValLocalName;
			int iScriptValIndex;
			if (_localVals != null && _token == Token.identTkn && InScriptParseContext() &&
			    _localVals.IsLocalName(GetTokenText(), out isScriptValLocalName, out iScriptValIndex))
			{
				// The isScriptValLocalName flag set by IsLocalName chooses between the parameter
				// message and the local-variable message.
				SetError(isScriptValLocalName ? Resources.DA_NO_PARAMS_EXPECTED : Resources.DA_NO_LOCALVARS_EXPECTED, GetTokenRange());
				return null;
			}
			if (_optSrcComp != null && _token == Token.identTkn && InScriptParseContext() &&
				 _optSrcComp.IsLocalName(GetTokenText(), out iScriptValIndex))
			{
				SetError(Resources.DA_NO_COLUMN_EXPECTED, GetTokenRange());
				return null;
			}
			
			// XORing the same M_NULL_MASK three times gives the same mask as XORing it once.
			return ParseComponent(CompMask.M_ALL_COMPONENTS ^ CompMask.M_NULL_MASK ^ CompMask.M_NULL_MASK ^ CompMask.M_NULL_MASK, null);
		}
	}
}
