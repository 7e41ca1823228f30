/*
 * Decides whether components of a form count as fully, partly or not answered, and how many repeat
 * iterations a variable list holds. Answered dispatches on component type to per-kind checks.
 * IsVarListAnswered recurses into nested lists, and around a repeating child it disables markup
 * insertion and pushes an unscripted repeat on the parser, restoring both afterwards. MaxAnswer
 * takes the longest repeat answer count at the first repeat level, then can trim trailing empty
 * iterations by calling Answered in max-answer mode, keeping the parser's repeat data stack in
 * step and restoring it. GetAnswer finds answers by name and value type for all of these checks.
 * The same partial class also formats true/false group punctuation, evaluates ROUND and TRUNCATE,
 * and inserts form fields.
 */
using EvmeDex.Platform.Components;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Answers;

namespace EvmeDex.Core.Assembler.Parsers
{
	internal abstract partial class EvaluationParser : CParser, ITextMarkupBuilder
	{
		/// <summary>Formats true/false punctuation based on a Boolean value and a format string.</summary>
		/// <returns>formatted text</returns>
		string FormatTFPunctuation(TrueFalseValue tfVal, string format, Variable variable)
		{
			// Logging comes before any early return, so calls that produce no text are logged too.
			Logger.Log.FormatTFPunctuation(variable?.Name, format, variable?.Type.ToString());
			
			// An unchecked value or a missing variable produces no punctuation at all.
			if (tfVal.GetBool() == false || variable == null)
				return string.Empty;

			// The list returned by GetVarList supplies the siblings to count; without one there is
			// nothing to punctuate.
			Dialog varList = GetVarList(variable);

			if (varList == null)
				return string.Empty;

			GroupFormatParts groupParts = new GroupFormatParts();
			// ComputeGroupParts fills groupParts from the format string; only Mid1Part and
			// Mid2Part are used below.
			ComputeGroupParts(format, groupParts);

			// iLevelCount counts checked true/false siblings in list order, and iMyPos records how
			// many were counted before this variable. For example, if A, B and C are all checked
			// and the variable is C, iMyPos becomes 2 and iLevelCount ends at 3.
			int iLevelCount = 0;
			int iMyPos = 0;
			for (int i = 0; i < varList.ItemsCount; ++i)
			{
				Variable var = GetVar(varList, i) as Variable;

				if ((var != null) && (var.CompType == CompType.trueFalseVarType))
				{
					if (var == variable)
						iMyPos = iLevelCount;

					if ((GetValuePtr(var, null, AnswerUsage.NotTested) as TrueFalseValue).GetBool())
						++iLevelCount;
				}
			}

			int iFillerLen = groupParts.Mid2Part.Length;
			// The variable is last when no checked sibling follows it; in the A, B, C example 2 ==
			// 3 - 1, so C is last.
			bool bLastLevel = (iMyPos == iLevelCount - 1);

			if (bLastLevel && iFillerLen > 0)
			{
				// With exactly two checked items and Mid2Part starting with one of ",;:/.-", the
				// first character is dropped, so a Mid2Part of ", and " yields " and ".
				if (iLevelCount == 2 && ",;:/.-".IndexOf(groupParts.Mid2Part[0]) >= 0)
					return groupParts.Mid2Part.Substring(1, iFillerLen - 1);
				else
					return groupParts.Mid2Part;
			}

			// Reaching here with bLastLevel means Mid2Part is empty. Mid1Part is shortened to its
			// first two characters only when this is not the last item, Mid2Part is empty, and
			// Mid1Part is at least three characters long and starts with punctuation; ", or " then
			// yields ", ".
			if (iMyPos > 0)
			{
				if (bLastLevel || iFillerLen > 0 || groupParts.Mid1Part.Length < 3 || ",;:/.-".IndexOf(groupParts.Mid1Part[0]) < 0)
					return groupParts.Mid1Part;
				else
					return groupParts.Mid1Part.Substring(0, 2);
			}

			// The first checked item, or a variable not counted above, gets no leading
			// punctuation.
			return string.Empty;
		}

		/// <summary>Gets the cached computation info for the given component name, creating it if needed.</summary>
		EvalParserComputationInfo GetComputationInfo(string compName)
		{
			EvalParserComputationInfo compInfo;

			// Entries are created lazily and cached in _compInfo per component name, so later
			// calls with the same name get the same instance.
			if (!_compInfo.TryGetValue(compName, out compInfo))
			{
				compInfo = new EvalParserComputationInfo(compName);
				_compInfo[compName] = compInfo;
			}

			return compInfo;
		}

		#region Evaluation Methods of the ASTNodes -------------------------------
		/// evaluate TRUNCATE and ROUND. use Util::FudgeDouble
		Value RndOrTruncNumber(Token token, CParameters parameters)
		{
			// The digit count is cast to int, truncating toward zero, so 2.9 becomes 2; only 0 to
			// 7 is accepted.
			int n = (int)parameters.GetValParam(1).NumberVal().GetNumber().GetDouble();

			if (n < 0 || n > 7)
			{
				// The error names the function that was called, and null tells the caller
				// evaluation failed.
				SetError(EvmeDex.Core.Assembler.Properties.Resources.BAD_2ND_PARAM_1, GetTokenRange(), token == Token.roundTkn ? "ROUND" : "TRUNCATE");
				return null;
			}

			// The third argument of Util.FudgeDouble is true for ROUND and false for TRUNCATE.
			return new NumberValue(Util.FudgeDouble(parameters.GetValParam(0).NumberVal().GetNumber().GetDouble(), n, token == Token.roundTkn));
		}


		/// <summary>Determine if variables belonging to variable list have been answered</summary>
		AnsweredStatus IsVarListAnswered(Dialog varList, RepeatPtrStack pNdx,
						IAnswerSet pAnsSet, EvaluationParser pParser,
						bool bAskUninitializedOnly, BoolRef pbEmptyDlg, bool bForMaxAnswer)
		{
			// Despite their names, bIncomplete records that some child has answers and bAnswered
			// records that some child is not fully answered. The two flags are combined into the
			// result at the end.
			int iCount = varList.ItemsCount;

			// The list starts out empty and is marked non-empty as soon as a child counts as
			// content.
			if (pbEmptyDlg != null) pbEmptyDlg.Value = true;

			// An empty list counts as none answered in max-answer mode, so MaxAnswer keeps
			// trimming past it, and as all answered otherwise.
			if (iCount == 0)
				return bForMaxAnswer ? AnsweredStatus.noneAnswered : AnsweredStatus.allAnswered;

			// If all of the components are placeholders, we consider this empty.
			Component pCmp;
			bool bAllPlaceholders = true;
			// Null entries and static text count as placeholders; the loop stops at the first real
			// component.
			for (var i = 0; bAllPlaceholders && (i < iCount); ++i)
			{
				pCmp = GetVar(varList, i);
				if (pCmp != null && pCmp.CompType != CompType.staticTextType)
					bAllPlaceholders = false;
			}
			if (bAllPlaceholders)
				return bForMaxAnswer ? AnsweredStatus.noneAnswered : AnsweredStatus.allAnswered;

			// The list's script runs with the answered-state purpose before any answer is
			// inspected.
			if (pParser != null)
				pParser.Script(varList, ParsePurposeType.AnsweredStateDialogScript);

			bool bIncomplete = false, bAnswered = false, bNoVarsSeen = true, bContentFound = false;

			RepeatPtrStack rndx = new RepeatPtrStack(pNdx);

			if (varList.RepeatType == RepeatType.Spreadsheet)
				rndx.SetTopRepeatPtr(0);


			for (var i = 0; i < iCount; ++i)
			{
				bool bIsCompValid = false;
				pCmp = GetVar(varList, i);

				if (pCmp != null && pCmp.CompType != CompType.staticTextType)
					bIsCompValid = true;

				if (!bIsCompValid)
					continue;

				// True/false variables and nested lists inside a true/false group or a spreadsheet
				// list are handled as group members, and only when not limited to uninitialized
				// answers. A checked box counts as content, and an unchecked one is not treated as
				// a missing answer.
				if ((pCmp.CompType == CompType.trueFalseVarType ||
					pCmp.CompType == CompType.variableListType ||
					pCmp.CompType == CompType.variableListType) &&
					(varList.GroupType != TrueFalseGroupType.None ||
					varList.RepeatType == RepeatType.Spreadsheet) &&
					!bAskUninitializedOnly)
				{
					// Setting bNoVarsSeen to false makes the group rules after the loop apply.
					bNoVarsSeen = false;

					if (pCmp.CompType == CompType.variableListType)
					{
						bool bIsRepeatingFolder = false;

						if (pParser != null)
						{
							// A nested Series or Spreadsheet list is only treated as repeating
							// when a parser exists, since the push and pop below need one.
							bIsRepeatingFolder = ((pCmp.CompType == CompType.variableListType) &&
								((pCmp as Dialog).RepeatType == RepeatType.Series ||
								(pCmp as Dialog).RepeatType == RepeatType.Spreadsheet));
						}

						bool bParseEnabled = false;
						RepeatPtrStack rFolderNdx = pNdx;
						if (bIsRepeatingFolder)
						{
							// Markup insertion is turned off and the repeat pushed before
							// recursing with an extra index level. Both are undone in reverse
							// order after the recursive call returns.
							bParseEnabled = pParser.GetMarkupInsertEnabled();
							pParser.SetMarkupInsertEnabled(false);
							// tell the parser this is an unscripted repeat loop so it can track
							// the repeat number appropriately during the lookahead parse phase
							pParser.PushUnscriptedRepeat(pCmp as Dialog);
							rFolderNdx = new RepeatPtrStack(pNdx);
							rFolderNdx.Push();
						}

						BoolRef lpbEmptyDlg = new BoolRef();
						AnsweredStatus eAns = IsVarListAnswered(pCmp as Dialog, rFolderNdx, pAnsSet, pParser, bAskUninitializedOnly, lpbEmptyDlg, bForMaxAnswer);

						// Emptiness propagates upward, so a non-empty child makes this list
						// non-empty.
						if (lpbEmptyDlg.Value == false && pbEmptyDlg != null)
							pbEmptyDlg.Value = false;


						if (bIsRepeatingFolder)
						{
							pParser.PopUnscriptedRepeat();
							pParser.SetMarkupInsertEnabled(bParseEnabled);
						}

						// A partly answered child counts both as content and as a gap.
						if (eAns == AnsweredStatus.someAnswered)
						{
							bIncomplete = true;
							bContentFound = true;
						}
						// An all-answered child counts as content, but when it was empty in
						// max-answer mode it sets bIncomplete to false instead.
						if (eAns == AnsweredStatus.allAnswered)
						{
							if (!lpbEmptyDlg.Value || !bForMaxAnswer)
								bIncomplete = true;
							else
								bIncomplete = false;

							bContentFound = true;
						}

						if (eAns == AnsweredStatus.someAnswered)
							bAnswered = true;
					}
					else
					{
						// Only a true/false answer whose value is true marks content here;
						// unchecked or unanswered boxes do not.
						Answer pAns = GetAnswer(pCmp, pAnsSet);

						if (pAns != null)
						{
							ValType type = pAns.GetValueTypeFromValue(pNdx);

							if (type != ValType.Unanswered || pParser == null || pParser.GetAskMode() == AskMode.askNone)
							{
								if ((type == ValType.TrueFalse) && (pAns.GetValuePtr(pNdx) as TrueFalseValue).GetBool())
									bContentFound = true;
							}
						}

						// A group member makes the list non-empty whether or not it is checked.
						if (pbEmptyDlg != null)
							pbEmptyDlg.Value = false;
					}
					// Group members skip the general tally below, so their effect on bAnswered
					// comes only from the group rules after the loop.
					continue;
				}

				// We get here either because the test above failed, or because
				// the pCmp is any of several other types of components.

				AnsweredStatus eAns2 = AnsweredStatus.noneAnswered;

				// When PushUnscriptedRepeat returns false, no recursion happens and eAns2 stays
				// noneAnswered, which then marks a gap.
				if (pCmp.CompType == CompType.variableListType && pParser != null &&
					((pCmp as Dialog).RepeatType == RepeatType.Series ||
					(pCmp as Dialog).RepeatType == RepeatType.Spreadsheet))
				{
					bool bParseEnabled = pParser.GetMarkupInsertEnabled();
					pParser.SetMarkupInsertEnabled(false);
					Dialog varDlg = (Dialog)pCmp;

					if (pParser.PushUnscriptedRepeat(varDlg))
					{
						RepeatPtrStack r2ndx = new RepeatPtrStack(pNdx);
						r2ndx.Push();

						BoolRef lpbEmptyDlg = new BoolRef();
						eAns2 = IsVarListAnswered(varDlg, r2ndx, pAnsSet, pParser, bAskUninitializedOnly, lpbEmptyDlg, bForMaxAnswer);

						if (lpbEmptyDlg.Value == false && pbEmptyDlg != null)
						{
							pbEmptyDlg.Value = false;
						}

						pParser.PopUnscriptedRepeat();
						pParser.SetMarkupInsertEnabled(bParseEnabled);

						if (eAns2 == AnsweredStatus.someAnswered)
						{
							bIncomplete = true;
						}

						// As in the group branch, an all-answered child that was empty in
						// max-answer mode does not count as content.
						if (eAns2 == AnsweredStatus.allAnswered && (!lpbEmptyDlg.Value || !bForMaxAnswer))
						{
							bIncomplete = true;
						}
					}
				}
				else
				{
					// If we didn't do an unscripted repeat above, we come here to use our standard
					// way of determining if the component in question is answered or not.

					eAns2 = Answered(pCmp, pNdx, null, pAnsSet, pParser, bAskUninitializedOnly, null, bForMaxAnswer);

					// Any other non-placeholder child makes the list non-empty, whatever its
					// answer.
					if (pbEmptyDlg != null)
						pbEmptyDlg.Value = false;

					if (eAns2 == AnsweredStatus.allAnswered || eAns2 == AnsweredStatus.someAnswered)
						bIncomplete = true;
				}

				// A partly answered or unanswered child means the list is not fully answered.
				if ((eAns2 == AnsweredStatus.someAnswered) || (eAns2 == AnsweredStatus.noneAnswered))
					bAnswered = true;

			} // for each component in the group

			// Group rule: NoneOfTheAbove or at least one checked box counts as answered content.
			// Otherwise, except for spreadsheet lists, the group counts as a gap. Three unchecked
			// boxes and nothing else give noneAnswered.
			if (!bNoVarsSeen)
			{
				if (varList.NoneOfTheAbove)
				{
					bIncomplete = true;
				}
				else if (bContentFound)
				{
					bIncomplete = true;
				}
				else if (varList.RepeatType != RepeatType.Spreadsheet)
				{
					bAnswered = true;
				}
			}

			// Content with gaps gives someAnswered, content without gaps gives allAnswered, and no
			// content gives noneAnswered. One answered and one unanswered text variable give
			// someAnswered.
			if (bIncomplete)
			{
				if (bAnswered)
					return AnsweredStatus.someAnswered;
				else
					return AnsweredStatus.allAnswered;
			}

			return AnsweredStatus.noneAnswered;
		}


		/// <summary>
		/// A variable with no answer object contributes 0 iterations.
		/// </summary>
		int GetVariableAnswerCount(Variable variable, RepeatPtrStack topNdx, IAnswerSet pAnsSet)
		{
			var pAns = GetAnswer(variable, pAnsSet);
			return pAns != null ? pAns.GetRepeatAnsCount(topNdx) : 0;
		}

		/// <summary>
		/// The result is the largest count among the children, recursing into nested lists; nulls
		/// and static text count 0. Children with counts 2, 5 and 3 give 5.
		/// </summary>
		int GetVarListAnswerCount(Dialog varList, RepeatPtrStack topNdx, IAnswerSet pAnsSet)
		{
			var count = 0;
			int iLen = varList.ItemsCount;
			for (var i = 0; i < iLen; ++i)
			{
				var component = GetVar(varList, i);

				int cnt;
				if (component == null)
					cnt = 0;
				else if (component.CompType == CompType.variableListType)
					cnt = GetVarListAnswerCount((Dialog)component, topNdx, pAnsSet);
				else if (component.CompType != CompType.staticTextType)
					cnt = GetVariableAnswerCount((Variable)component, topNdx, pAnsSet);
				else
					cnt = 0;

				if (cnt > count)
					count = cnt;
			}
			return count;
		}

		/// <summary>Return the maximal answer index for the variable list </summary>
		/// <returns> >=0: the index of highest unanswered repeat entry in variable list</returns>
		int MaxAnswer(Dialog varList, RepeatPtrStack indices,
						IAnswerSet pAnsSet, EvaluationParser pParser)
		{
			// The returned value is the number of iterations to keep, 0 when none; indices is
			// changed during the call and restored before returning.
			var iCount = varList.ItemsCount;

			var iTopRepeatPtr = indices.GetTopRepeatPtr();

			var iMax = 0;
			// Counts are read at iteration 0 rather than at the caller's current iteration.
			indices.SetTopRepeatPtr(0);// determine max using first repeat level

			// find whether any answers sets for this variable are longer than for any other variable. use
			// 0 as the initial indexing value

			for (var i = 0; i < iCount; ++i)
			{
				var iLength = 0;
				// determine max using first repeat level! don't use indexed value, so can't use Answered!

				var pCmp = GetVar(varList, i);

				if (pCmp != null && pCmp.CompType == CompType.variableListType)
				{
					// Nested lists use the recursive maximum over their own children.
					iLength = GetVarListAnswerCount((Dialog)pCmp, indices, pAnsSet);
				}
				else if (pCmp != null && pCmp.CompType != CompType.staticTextType)
				{
					Answer pAns = GetAnswer(pCmp, pAnsSet);
					if (pAns != null)
					{
						iLength = pAns.GetRepeatAnsCount(indices);
					}
				}
				if (iLength > iMax)
					iMax = iLength;
			}

			var saveTopRepeatInd = 0;
			if (pParser != null)
			{
				// When the parser's repeat stack has a valid level, its top _repeatInd is saved
				// and set to the last iteration (iMax - 1, or 0), matching the first iteration
				// tested below; it is restored after trimming.
				if (pParser._pRptDataStack.StackLevelValid())
				{
					saveTopRepeatInd = pParser._pRptDataStack.GetTopLevelData()._repeatInd;
					pParser._pRptDataStack.GetTopLevelData()._repeatInd = (iMax == 0) ? 0 : iMax - 1;
				}
			}

			// trim the list: 
			//
			// look for the bottom-most iteration of this var list that is
			// answered and not empty.
			//
			if (varList.TrimEndmostIterations)
			{
				// Walks backward from the last iteration and stops at the first one that has an
				// answer and is not empty. With iMax 4, iterations 3 and 4 empty and iteration 2
				// answered, iMax ends at 2. _repeatInd is decremented in step with the iteration
				// tested.
				for (; iMax > 0; --iMax)
				{
					indices.SetTopRepeatPtr(iMax - 1);

					var bEmptyGroup = new BoolRef();
					// bForMaxAnswer is passed as true, so an empty nested list reports
					// noneAnswered and trimming continues.
					if (Answered(varList, indices, null, pAnsSet, pParser, false, bEmptyGroup, true) != AnsweredStatus.noneAnswered && !bEmptyGroup.Value)
						break;

					if (pParser != null)
					{
						if (pParser._pRptDataStack.StackLevelValid())
							pParser._pRptDataStack.GetTopLevelData()._repeatInd--;
					}
				}
			}

			// indices is the caller's own stack, so its top pointer must be put back.
			indices.SetTopRepeatPtr(iTopRepeatPtr);

			if (pParser != null)
			{
				if (pParser._pRptDataStack.StackLevelValid())
					pParser._pRptDataStack.GetTopLevelData()._repeatInd = saveTopRepeatInd;
			}

			return iMax;
		}

		AnsweredStatus IsDatabaseAnswered(Component pCmp, RepeatPtrStack pNdx, IAnswerSet pAnsSet, EvaluationParser pParser, bool bAskUninitializedOnly)
		{
			// Answered routes only dataBaseType components here, which makes the cast hold.
			var pDB = (DataBase)pCmp;

			var iColCount = pDB.GetNumCols();

			// Columns are numbered from 1, and columns without a linked Variable are skipped.
			// Every linked variable must be fully answered, and a database with no columns counts
			// as all answered.
			for (var iOnCol = 1; iOnCol <= iColCount; ++iOnCol)
			{
				if (GetColLinkedVar(pDB, iOnCol) is Variable pVar && Answered(pVar, pNdx, null, pAnsSet, pParser, bAskUninitializedOnly, null) != AnsweredStatus.allAnswered)
					return AnsweredStatus.noneAnswered;
			}

			return AnsweredStatus.allAnswered;
		}

		/// <summary>
		/// A field counts only if it is one of the variable's own names, is present in the value,
		/// is not Unanswered, and has its declared type; a text value in a number field fails.
		/// </summary>
		static bool IsRecordFieldAnswered(RecordVariable recordVar, string recordFieldName, RecordValue recordVal)
		{
			int recVarIdx;
			return recordVar.IsLocalName(recordFieldName, out recVarIdx) && recordVal.HasField(recordFieldName) && recordVal[recordFieldName] is Value recordFieldVal
				? recordFieldVal.Type() != ValType.Unanswered && recordFieldVal.Type() == recordVar.Fields[recVarIdx].Type
				: false;
		}

		AnsweredStatus IsRecordVarAnswered(RecordVariable recordVar, RepeatPtrStack pNdx, string recordFieldName, IAnswerSet pAnsSet, bool bAskUninitializedOnly)
		{
			if (GetAnswer(recordVar, pAnsSet) is Answer pAns)
			{
				if (bAskUninitializedOnly)
				{
					// In uninitialized-only mode only load state matters: answered at load, or not
					// set to warn, counts as answered.
					return pAns.WasAnsweredOnLoad() || !recordVar.WarnIfUnanswered ? AnsweredStatus.allAnswered : AnsweredStatus.noneAnswered;
				}

				if (pAns.GetValueTypeFromValue(pNdx) != ValType.Unanswered)
				{
					Value pVal = pAns.GetValuePtr(pNdx);
					if (pVal != null)
					{
						if (pVal.Type() == ValType.Record)
						{
							RecordValue recordVal = pVal as RecordValue;
							// With a field name, only that field is checked, and a failure falls
							// through to noneAnswered.
							if (recordFieldName != null)
							{
								if (IsRecordFieldAnswered(recordVar, recordFieldName, recordVal))
									return AnsweredStatus.allAnswered;
							}
							else
							{
								bool isAnswered;
								bool isPartial = false;
								bool isFull = true;

								// Look through each of the fields in the record.  If any are answered, return partial.  If all fields are answered, return full.
								if (recordVar.HasFields)
								{
									// Every field is tested. With three fields of which two are
									// answered the result is someAnswered; with none answered it
									// falls through to noneAnswered.
									foreach (RecordFieldDef recordFieldDef in recordVar.Fields)
									{
										isAnswered = IsRecordFieldAnswered(recordVar, recordFieldDef.Name, recordVal);
										isPartial |= isAnswered;
										isFull &= isAnswered;
									}

									if (isFull)
										return AnsweredStatus.allAnswered;
									if (isPartial)
										return AnsweredStatus.someAnswered;
								}
								else
								{
									return AnsweredStatus.allAnswered;  // No fields and is answered.
								}
							}
						}
					}
				}
			}

			return AnsweredStatus.noneAnswered;
		}

		/// <summary>
		/// Same field test as the record overload, checked against the table variable's field
		/// definitions.
		/// </summary>
		static bool IsRecordFieldAnswered(TableVariable tableVar, string recordFieldName, RecordValue recordVal)
		{
			int recVarIdx;
			return tableVar.IsLocalName(recordFieldName, out recVarIdx) && recordVal.HasField(recordFieldName) && recordVal[recordFieldName] is Value recordFieldVal
				? recordFieldVal.Type() != ValType.Unanswered && recordFieldVal.Type() == tableVar.Fields[recVarIdx].Type
				: false;
		}

		/// <summary>
		/// A field counts as answered if any row in the list has it answered.
		/// </summary>
		static bool IsRecordFieldAnswered(TableVariable tableVar, string recordFieldName, RecordListValue recordListVal)
		{
			foreach (Value entryRecordVal in recordListVal)
				if (entryRecordVal is RecordValue entryRecord && IsRecordFieldAnswered(tableVar, recordFieldName, entryRecord))
					return true;

			return false;
		}

		AnsweredStatus IsTableVarAnswered(TableVariable tableVar,
										  RepeatPtrStack pNdx,
										  string recordFieldName,
										  IAnswerSet pAnsSet,
										  bool bAskUninitializedOnly
										 )
		{
			if (GetAnswer(tableVar, pAnsSet) is Answer pAns)
			{
				if (bAskUninitializedOnly)
				{
					return pAns.WasAnsweredOnLoad() || !tableVar.WarnIfUnanswered ? AnsweredStatus.allAnswered : AnsweredStatus.noneAnswered;
				}

				if (pAns.GetValueTypeFromValue(pNdx) != ValType.Unanswered)
				{
					Value pVal = pAns.GetValuePtr(pNdx);
					if (pVal != null)
					{
						// Any record list value that is not Unanswered counts as fully answered;
						// rows and recordFieldName are not examined.
						if (pVal.Type() == ValType.RecordList || pVal.Type() == ValType.RecordList)
						{
							// Return full if we have a non-empty table variable.
							return AnsweredStatus.allAnswered;
						}
					}
				}
			}

			return AnsweredStatus.noneAnswered;
		}

		/// <summary>Are the different select variables answered?</summary>
		AnsweredStatus IsSingleSelectVarAnswered(SingleSelectVariable selVar, RepeatPtrStack pNdx, string recordFieldName, IAnswerSet pAnsSet, bool bAskUninitializedOnly, BoolRef pbEmptyDlg)
		{
			// A select variable always makes its list non-empty.
			if (pbEmptyDlg != null)
				pbEmptyDlg.Value = false;

			if (GetAnswer(selVar, pAnsSet) is Answer pAns)
			{
				AnsweredStatus status = AnsweredStatus.noneAnswered;

				// The first status is only preliminary: the stored value must also pass key
				// validation or field lookup. This applies in uninitialized-only mode as well.
				if (bAskUninitializedOnly)
				{
					if (pAns.WasAnsweredOnLoad() || !selVar.WarnIfUnanswered)
						status = AnsweredStatus.allAnswered;
				}
				else if (pAns.GetValueTypeFromValue(pNdx) != ValType.Unanswered)
					status = AnsweredStatus.allAnswered;

				if (status != AnsweredStatus.noneAnswered)
				{
					if (pAns.GetValuePtr(pNdx) is Value pVal)
					{
						// A value whose key does not validate, or whose field lookup fails, counts
						// as unanswered.
						var validatedKeyVal = recordFieldName == null ? ValidateKey(selVar, pVal) : GetSingleSelectVariableField(selVar, recordFieldName, pVal);

						if (validatedKeyVal != null && validatedKeyVal.Type() != ValType.Unanswered)
							return AnsweredStatus.allAnswered;
					}
				}
			}

			return AnsweredStatus.noneAnswered;
		}

		AnsweredStatus IsMultiSelectVarAnswered(MultiSelectVariable selVar, RepeatPtrStack pNdx, string recordFieldName, IAnswerSet pAnsSet, bool bAskUninitializedOnly, BoolRef pbEmptyDlg)
		{
			// Mirrors the single-select check, using ValidateKeys or GetMultiSelectVariableField
			// on the stored value.
			if (pbEmptyDlg != null)
				pbEmptyDlg.Value = false;

			if (GetAnswer(selVar, pAnsSet) is Answer pAns)
			{
				AnsweredStatus status = AnsweredStatus.noneAnswered;

				if (bAskUninitializedOnly)
				{
					if (pAns.WasAnsweredOnLoad() || !selVar.WarnIfUnanswered)
						status = AnsweredStatus.allAnswered;
				}
				else if (pAns.GetValueTypeFromValue(pNdx) != ValType.Unanswered)
					status = AnsweredStatus.allAnswered;

				if (status != AnsweredStatus.noneAnswered)
				{
					if (pAns.GetValuePtr(pNdx) is Value pVal)
					{
						var validatedKeysVal = recordFieldName == null ? ValidateKeys(selVar, pVal) : GetMultiSelectVariableField(selVar, recordFieldName, pVal);

						if (validatedKeysVal != null && validatedKeysVal.Type() != ValType.Unanswered)
							return AnsweredStatus.allAnswered;
					}
				}
			}

			return AnsweredStatus.noneAnswered;
		}

		/// <summary>Are the different variable types answered?</summary>
		/// <returns>0: not answered. 1: fully answered 2: partially answered</returns>
		AnsweredStatus Answered(Component pCmp, RepeatPtrStack pNdx,
								string recordFieldName, IAnswerSet pAnsSet,
								EvaluationParser pParser, bool bAskUninitializedOnly = false, 
								BoolRef pbEmptyDlg = null, bool bForMaxAnswer = false)
		{
			AnsweredStatus status;

			// recordFieldName only matters for record, table and select variables; bForMaxAnswer
			// only matters for lists.
			switch (pCmp.CompType)
			{
				case CompType.dataBaseType:
					status = IsDatabaseAnswered(pCmp, pNdx, pAnsSet, pParser, bAskUninitializedOnly);
					break;

				case CompType.variableListType:
					status = IsVarListAnswered(pCmp as Dialog, pNdx, pAnsSet, pParser, bAskUninitializedOnly, pbEmptyDlg, bForMaxAnswer);
					break;
				
				case CompType.recordVarType:
					status = IsRecordVarAnswered(pCmp as RecordVariable, pNdx, recordFieldName, pAnsSet, bAskUninitializedOnly);
					break;

				case CompType.tableVarType:
					status = IsTableVarAnswered(pCmp as TableVariable, pNdx, recordFieldName, pAnsSet, bAskUninitializedOnly);
					break;

				case CompType.singleSelectVarType:
					status = IsSingleSelectVarAnswered(pCmp as SingleSelectVariable, pNdx, recordFieldName, pAnsSet, bAskUninitializedOnly, pbEmptyDlg);
					break;

				case CompType.multiSelectVarType:
					status = IsMultiSelectVarAnswered(pCmp as MultiSelectVariable, pNdx, recordFieldName, pAnsSet, bAskUninitializedOnly, pbEmptyDlg);
					break;

				default:
					// Every other non-static kind is cast to Variable and returns directly,
					// without the break. Static text marks the list empty and counts as
					// unanswered.
					if (pCmp.CompType != CompType.staticTextType)
					{
						Variable pVar = (Variable)pCmp;
						if (pbEmptyDlg != null) pbEmptyDlg.Value = false;

						if (GetAnswer(pVar, pAnsSet) is Answer pAns)
						{
							if (bAskUninitializedOnly)
								return pAns.WasAnsweredOnLoad() || !pVar.WarnIfUnanswered ? AnsweredStatus.allAnswered : AnsweredStatus.noneAnswered;
							
							if (pAns.GetValueTypeFromValue(pNdx) != ValType.Unanswered)
								return AnsweredStatus.allAnswered;
						}
					}
					else if (pbEmptyDlg != null)
						pbEmptyDlg.Value = true;
					status = AnsweredStatus.noneAnswered;
					break;
			}

			return status;
		}

		/// <summary>find the answer corresponding to the component</summary>
		/// <returns>the answer</returns>
		Answer GetAnswer(Component comp, IAnswerSet pAnsSet)
		{
			Answer pAns;

			// Database answers are looked up with ValType.DataBase, variables with their own
			// ValType, and static text has none.
			if ( comp.CompType == CompType.dataBaseType )
			{
			   pAns = GetAnswer ( comp.Name, ValType.DataBase, pAnsSet );
			}
			else if (comp.CompType != CompType.staticTextType)
			{
			   Variable pVar = (Variable)comp;
			   pAns = GetAnswer ( pVar.Name, pVar.ValType, pAnsSet );
			   if(pAns != null)
			   {
								   // Each lookup of a variable with SaveAnswer off marks its
								   // answer as not to be saved, even in read-only status checks.
								   if(pVar.SaveAnswer == false)
										pAns.SetDontSave();
			   }
			}
			else 
				pAns = null;

			return pAns;
		}

		#endregion Evaluation Methods of the ASTNodes

		#region Text Markup Building Methods -------------------------------------

		static void InsertFormField(ITextFormProc formProc, string text, bool insertHardReturn = false)
		{
			// The hard return, when requested, is inserted after the field text.
			formProc.InsertField(text);

			if (insertHardReturn)
				formProc.Insert(TEXT_CODE._HRT);
		}

		static void AppendFormField(ITextFormProc formProc, string text, bool insertHardReturn = false)
		{
			// Moves to the last insert position first, so the field follows the previous insertion
			// instead of the current position.
			formProc.GoToLastInsertPos();
			InsertFormField(formProc, text, insertHardReturn);
		}

		#endregion Text Markup Building Methods
	}
}
