/*
 * Parses bracketed repeat indexes, turns multiple-choice values into text or mark strings,
 * reshapes the repeat list of the innermost active repeat, and copies REPEAT blocks or table rows
 * in the document. The repeat helpers share the top-level REPEAT_DATA_STRUCT of _pRptDataStack.
 * FilterRepeatList and SortRepeatList rewrite its _repeatMap and _repeatCnt in place, so any later
 * walk over _repeatInd visits only the kept repeats, in the sorted order. The document methods
 * share _formProc and _marker, which marks the start of the repeating text. They always move the
 * position back to _marker so parsing resumes at the first copy.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.FormProc;

namespace EvmeDex.Core.Assembler.Parsers
{
	using Properties = EvmeDex.Platform.Parser.Properties;

	internal abstract partial class EvaluationParser
		: CParser,
		  ITextMarkupBuilder
	{
		#region Parse Index (i.e. []) Methods

		/// <summary>
		/// Reads one or more comma-separated index expressions after '[' and pushes each numeric
		/// index onto indexInfo as a zero-based repeat pointer. An unanswered index sets
		/// unansIndexParsed and pushes nothing. On success the current token is the one after ']'.
		/// </summary>
		private bool ParseManualIndex(RepeatPtrStack indexInfo, ref bool unansIndexParsed)
		{
			Value pVal = null;
			unansIndexParsed = false;

			// The last component scan position is saved now because evaluating the index
			// expressions moves it. It is put back after the closing bracket so the indexes do not
			// change which component counts as last scanned.
			ParseContext top_parse_context = GetTopParseContext();
			var lastCompScanPos = top_parse_context != null ? top_parse_context.GetLastCompScanPosition() : 0;
			do
			{
				// The stack may hold at most three levels. A fourth comma-separated index is
				// reported as a missing ']'.
				if (indexInfo.GetTopOfStack() >= 3)
				{
					SetSyntaxError(Properties.Resources.EXPECTING_RIGHT_BRACKET);
					return false;
				}

				GetNextToken(true);
				pVal = Expression(ValType.Number);
				if (pVal == null)
					return false;

				if (pVal.Type() == ValType.Unanswered)
					unansIndexParsed = true;
				else
				{
					if (pVal.Type() != ValType.Number)
					{
						SetSyntaxError(Properties.Resources.EXPECTING_NUM_VAL);
						pVal = null;
						return false;
					}
					int lPtr = 0;
					// When evaluation is off, or an earlier index in the same brackets was
					// unanswered, the pointer stays 0 and only the nesting depth is recorded.
					if (EvalOn() && !unansIndexParsed)
					{
						// Indexes are one-based in the source text. For example, [3] gives pointer
						// 2, and [0] or a negative index clamps to pointer 0.
						lPtr = (int)((NumberValue)pVal).GetNumber().GetDouble() - 1;
						if (lPtr < 0)
							lPtr = 0;
						else if (lPtr >= Math.Max(_parseItem.MaxRepeatCount, PARSE_MAX_MANUAL_INDEX))
						{
							string sError = String.Empty;
							// The error text depends on which limit was passed: the item's
							// preferred maximum is checked first, then the global CParseItem
							// limit. If neither applies, an empty message is reported.
							if (lPtr >= _parseItem.MaxRepeatCountPref)
							{
								sError = String.Format(
									Properties.Resources.MAX_EXPLICIT_INDEX_EXCEEDED1,
									_parseItem.MaxRepeatCountPref);
								sError += Properties.Resources.MAX_EXPLICIT_INDEX_EXCEEDED2;
							}
							else if (lPtr >= CParseItem.MaxRepeatCountLimit)
								sError = String.Format(
									Properties.Resources.MAX_MANUAL_NDX_SETTING_EXCEEDED,
									CParseItem.MaxRepeatCountLimit);
							SetError(sError, GetTokenRange());
							pVal = null;
							return false;
						}
					}

					indexInfo.Push();
					indexInfo.SetTopRepeatPtr(lPtr);
				}

				pVal = null;
			} while (ContParsing() && _token == Token.commaTkn);

			if (_token != Token.rightSqrBrktTkn)
			{
				SetSyntaxError(Properties.Resources.EXPECTING_RIGHT_BRACKET);
				return false;
			}

			GetNextToken(true);

			if (ContParsing() && top_parse_context != null)
				top_parse_context.SetLastCompScanPosition(lastCompScanPos);

			return true;
		}
		#endregion Parse Index (i.e. []) Methods

		#region Var<->Text Conversion

		/// <summary>
		/// Turns a multiple-choice value into its text form when the variable's style allows only
		/// one selection, meaning it is not a checkbox, multi-select list or checkbox grid.
		/// Multi-select values, merge references and values whose variable is not found are
		/// returned unchanged.
		/// </summary>
		private Value MCValToTextVal(Value result, bool mergeRef)
		{
			if (!mergeRef && result != null && result.Type() == ValType.MultipleChoice)
			{
				MultipleChoiceValue mcResult = (MultipleChoiceValue)result;
				MultipleChoiceVariable mcvar =
					(MultipleChoiceVariable)GetComponent(
					mcResult.GetVarName(),
					CompMask.M_MULT_CHOICE_VAR);
				if (mcvar != null && mcvar.Style != MultipleChoiceStyle.Checkboxes
					&& mcvar.Style != MultipleChoiceStyle.MultipleSelList
					&& mcvar.Style != MultipleChoiceStyle.CheckboxGrid)
				{
					TextValue result_text = MultipleChoiceValue.MultipleChoiceToText(mcResult);
					if (result_text != null)
						result = result_text;
				}
			}

			return result;
		}
		#endregion Var<->Text Conversion

		#region Format Var/Value

		/// <summary>
		/// Builds one character per option of pMCVar: the option's mark when mcVal selects it, or
		/// szFmt[1] when it does not. szFmt must hold at least two characters, a default yes mark
		/// and the no mark.
		/// </summary>
		private bool ParseCheckBoxFmt(
			MultipleChoiceValue mcVal, string szFmt, string szMergeTxt,
			MultipleChoiceVariable pMCVar, LanguageCode lang, LangInfo langInfo,
			out string psResult)
		{
			psResult = string.Empty;
			if (szFmt == null || szFmt.Length < 2)
				return false;

			// The format component is looked up by the merge text, or by the variable's default
			// merge list when the merge text is empty.
			MultipleChoiceFormat mcFmt = (MultipleChoiceFormat)
				GetComponent(
					!String.IsNullOrEmpty(szMergeTxt) ? szMergeTxt : pMCVar.DefaultMergeList,
					CompMask.M_MULT_CHOICE_FORMAT);

			char yesMark = szFmt[0];
			char noMark = szFmt[1];

			// The yes mark is taken from the first character of the format's first choice, then
			// from the first character of the merge text, and otherwise stays szFmt[0].
			if (mcFmt != null && !String.IsNullOrEmpty(mcFmt.GetChoice(0)))
				yesMark = mcFmt.GetChoice(0)[0];
			else if (szMergeTxt.Length > 0)
				yesMark = szMergeTxt[0];

			HDStringTable psTxt = new HDStringTable(5);
			HDStringTable fmtTxt;

			// With no format component, the merge text is split on '/' and the first character of
			// each piece becomes the mark for the option at that position. An empty piece falls
			// back to the yes mark. For example, "X/Y" gives marks X and Y for the first two
			// options.
			if (mcFmt == null)
			{
				int first = 0, cur = 0;
				while (first < szMergeTxt.Length)
				{
					int last = first;
					while (last < szMergeTxt.Length && szMergeTxt[last] != '/')
						last++;
					if (first != last)
						psTxt.AppendString(szMergeTxt[first].ToString());
					else if (mcFmt != null && cur < mcFmt.GetNumChoices() && !String.IsNullOrEmpty(mcFmt.GetChoice(cur)))
						psTxt.AppendString(mcFmt.GetChoice(cur)[0].ToString());
					else
						psTxt.AppendString(yesMark.ToString());
					first = last < szMergeTxt.Length && szMergeTxt[last] == '/' ? last + 1 : last;
					cur++;
				}
				fmtTxt = psTxt;
			}
			else
				fmtTxt = new HDStringTable(mcFmt.Choices);

			StringBuilder ptr = new StringBuilder();
			// For example, with options A, B and C, the value {B}, format "X-" and empty merge
			// text, the result is "-X-".
			for (int i = 0; i < pMCVar.OptionsCount; i++)
			{
				string szOpt = ((Collection<Option>)pMCVar.Options)[i].Name;
				if (mcVal.HasChoice(szOpt))
				{
					if (i < fmtTxt.NumEntries() && fmtTxt[i].Length > 0)
						ptr.Append(fmtTxt[i][0]);
					else
						ptr.Append(yesMark);
				}
				else
					ptr.Append(noMark);
			}

			// Add any "extra" choices to the end.
			string szChoice = mcVal.GetChoice(0);
			// A first choice that is not one of the options, such as free "other" text, is
			// appended after the marks, prefixed by the yes mark.
			if (pMCVar.Options.IndexOf(szChoice) == -1)
			{
				ptr.Append(yesMark);
				ptr.Append(szChoice);
			}
			psResult = ptr.ToString();
			return true;
		}

		/// <summary>
		/// Recognizes the special checkbox format ~|hex|"marks"merge. For example, ~|0|"X-"A/B
		/// gives color 0, marks "X-" and merge text "A/B", which are then passed to
		/// ParseCheckBoxFmt. Any other shape returns false so the caller falls back to normal
		/// formatting.
		/// </summary>
		private bool ParseSpecialMCFmt(
			MultipleChoiceValue mcVal, string szFmt,
			MultipleChoiceVariable var, LanguageCode lang, LangInfo langInfo,
			out string psResult)
		{
			Logger.Log.ParseSpecialMCFmt(var?.Name);
			psResult = string.Empty;
			if (szFmt.Length < 4 || szFmt[0] != '~' || szFmt[1] != '|')
				return false;

			if (var == null)
				return false;

			// Get Color, given as hex digits
			uint color = 0;
			int n = 2;
			// Each hex digit shifts the color left by four bits. Any non-hex character before the
			// second '|' rejects the whole format.
			for (; n < szFmt.Length && szFmt[n] != '|'; n++)
			{
				color <<= 4;
				char c = szFmt[n];
				int hexDigit = (c >= '0' && c <= '9' ? c - '0' :
							   (c >= 'a' && c <= 'f' ? c - 'a' + 10 :
							   (c >= 'A' && c <= 'F' ? c - 'A' + 10 : -1)));
				if (hexDigit == -1)
					return false;
				color |= (uint)hexDigit;
			}

			// has to end in |
			if (n == szFmt.Length)
				return false;
			n++;

			// Next char has to be a "
			if (n >= szFmt.Length || szFmt[n] != '"')
				return false;
			n++;
			// get Formatting String
			string szTmp = szFmt.Substring(n);
			// The quoted part ends at the next quote. Everything after it is taken as merge text.
			int m = szTmp.IndexOf('\"');
			if (m < 0)
				return false;
			string szMerge = szTmp.Substring(m + 1, szTmp.Length - m - 1);
			szTmp = szTmp.Substring(0, m);
			// Only a color of zero goes on to checkbox formatting. Any other value returns false.
			if (color != 0)
				return false;
			return ParseCheckBoxFmt(mcVal, szTmp, szMerge, var, lang, langInfo, out psResult);
		}

		#endregion Format Var/Value

		#region Repeat Data Methods

		/// <summary>
		/// Returns the identity array 0..count-1 for the top repeat level, with a single 0 entry
		/// when the count is zero. Filter and sort use it as scratch space that is the same size as
		/// the current map.
		/// </summary>
		private int[] CreateRepeatMap()
		{
			var repeatData = this._pRptDataStack.GetTopLevelData();

			// Weird that non-repeats still appear to have repeat count
			// of one, but not sure if that's going to break anything.
			int[] repeatMap = new int[repeatData._repeatCnt > 0 ? repeatData._repeatCnt : 1];

			repeatMap[0] = 0;

			for (int i = 0; i < repeatData._repeatCnt; i++)
				repeatMap[i] = i;

			return repeatMap;
		}

		/// <summary>
		/// Keeps only the repeats for which the named true/false or computed variable evaluates to
		/// true. It rewrites the top level's _repeatMap and _repeatCnt. An empty name keeps
		/// everything.
		/// </summary>
		private bool FilterRepeatList(string filterName)
		{
			if (String.IsNullOrEmpty(filterName))
				return true;

			bool is_param;
			Variable filterComp;

			int loc_pos;
			// Inside a script, the filter must name a real component, not a parameter, local
			// variable or option-source column.
			if (_localVals != null && InScriptParseContext())
			{
				if (_localVals.IsLocalName(filterName, out is_param, out loc_pos))
				{
					SetError(is_param ? Properties.Resources.DA_NO_PARAMS_EXPECTED : Properties.Resources.DA_NO_LOCALVARS_EXPECTED, GetTokenRange());
					return false;
				}
			}

			if (_optSrcComp != null && InScriptParseContext())
			{
				if (_optSrcComp.IsLocalName(filterName, out loc_pos))
				{
					SetError(Properties.Resources.DA_NO_COLUMN_EXPECTED, GetTokenRange());
					return false;
				}
			}

			filterComp = (Variable)GetComponent(filterName,
											CompMask.M_TRUE_FALSE_VAR |
											CompMask.M_COMPUTED_VAR |
											CompMask.M_COMPUTED_VAR |
											CompMask.M_COMPUTED_VAR);

			if (filterComp == null)
			{
				SetError(Properties.Resources.DA_COMP_NOT_FOUND, GetTokenRange(), new Object[] { filterName });
				return false;
			}

			// A computed filter must take no parameters and yield a true/false value.
			if (filterComp.CompType == CompType.compVarType)
			{
				if (((ComputedVariable)filterComp).HasParameters()
					|| filterComp.ValType != ValType.TrueFalse)
				{
					SetError(Properties.Resources.DA_BAD_FILTER, GetTokenRange());
					return false;
				}
			}

			if (filterComp.CompType == CompType.compVarType
				&& filterComp.ValType != ValType.TrueFalse)
			{
				SetError(Properties.Resources.DA_BAD_FILTER_VAR, GetTokenRange());
				return false;
			}

			int[] repeatMap = CreateRepeatMap();

			if (repeatMap != null)
			{
				bool success = true;
				int repeats_kept = 0;
				REPEAT_DATA_STRUCT rd = this._pRptDataStack.GetTopLevelData();
				// _repeatInd is moved through each repeat so the filter is evaluated in that
				// repeat's context. It is reset to 0 afterwards whether or not the filter
				// succeeds.
				rd._repeatInd = 0;

				while (success && rd._repeatInd < rd._repeatCnt)
				{
					Value filterVal = null;
					if (filterComp.CompType == CompType.compVarType)
					{
						var cv = (ComputedVariable)filterComp;
						LocalValues saveVal = _localVals;
						// The computed filter script runs with its own local values, and the
						// caller's locals are restored after each evaluation.
						_localVals = cv.HasLocalVars() ? new LocalValues(cv) : null;
						filterVal = Script(cv, ParsePurposeType.FilterComputationScript);
						_localVals = saveVal;
					}
					else
						filterVal = GetValueCopy(filterComp, null, AnswerUsage.Tested);

					// Unanswered results drop the repeat. A non-true/false result fails the whole
					// filter and leaves the existing map untouched.
					if (filterVal != null && filterVal.Type() != ValType.Unanswered)
					{
						if (filterVal.Type() != ValType.TrueFalse)
							success = false;
						else if (((TrueFalseValue)filterVal).GetBool())
							repeatMap[repeats_kept++] = rd._repeatMap[rd._repeatInd];
					}

					filterVal = null;
					rd._repeatInd++;
				}

				rd._repeatInd = 0;

				if (success)
				{
					rd._repeatMap = repeatMap;
					rd._repeatCnt = repeats_kept;
					return true;
				}
				repeatMap = null;
				SetError(Properties.Resources.DA_BAD_FILTER, GetTokenRange());
			}
			return false;
		}

		/// <summary>
		/// Reorders the top level's _repeatMap by the answers to one or two fields of the repeat's
		/// variable list. Each key is a direction character followed by the field name, where
		/// '&gt;' means forward and any other character means backward.
		/// </summary>
		private bool SortRepeatList(string sortKey1, string sortKey2)
		{
			if (String.IsNullOrEmpty(sortKey1))
				return true;

			var repeatData = _pRptDataStack.GetTopLevelData();

			RepeatPtrStack pCurrRepeat = new RepeatPtrStack();
			Answer pPrimAns = null;
			string szFldName = sortKey1.Substring(1, sortKey1.Length - 1);
			Dialog pDlg = repeatData._repeatVarList;

			int max = pDlg.ItemsCount;
			for (int i = 0; i < max; i++)
			{
				Variable var = GetVar(pDlg, i) as Variable;
				if (var != null && szFldName == var.Name)
				{
					// Only the primary field sets the index stack layout that both keys use when
					// reading per-repeat values.
					GetRepeatIndices(var, pCurrRepeat);
					pPrimAns = GetAnswer(var, null, AnswerUsage.Tested);
					break;
				}
			}
			if (pPrimAns == null)
			{
				SetError(Properties.Resources.PRIM_SORT_KEY_BAD, GetTokenRange());
				return false;
			}

			SortOrder primSort = sortKey1[0] == '>' ? SortOrder.Forward : SortOrder.Backward;
			SortOrder subSort = SortOrder.None;
			Answer pSubAns = null;

			if (!String.IsNullOrEmpty(sortKey2))
			{
				szFldName = sortKey2.Substring(1, sortKey2.Length - 1);
				for (int i = 0; i < max; i++)
				{
					Variable var = GetVar(pDlg, i) as Variable;
					if (var != null && szFldName == var.Name)
					{
						pSubAns = GetAnswer(var, null, AnswerUsage.Tested);
						break;
					}
				}
				if (pSubAns == null)
				{
					SetError(Properties.Resources.SEC_SORT_KEY_BAD, GetTokenRange());
					return false;
				}
				subSort = sortKey2[0] == '>' ? SortOrder.Forward : SortOrder.Backward;
			}

			/* Now we will compute a SortVal for each repeat, and add it to an array */
			Value[] primVal = new Value[repeatData._repeatCnt];
			Value[] subVal = new Value[repeatData._repeatCnt];

			bool success = false;
			for (int i = 0; i < repeatData._repeatCnt; i++)
			{
				// Values are read through the current map, so position i holds the value of the
				// repeat now shown at position i.
				pCurrRepeat.SetTopRepeatPtr(repeatData._repeatMap[i]);
				if (pPrimAns != null)
					primVal[i] = pPrimAns.GetValuePtr(pCurrRepeat);
				if (pSubAns != null)
					subVal[i] = pSubAns.GetValuePtr(pCurrRepeat);

			}

			int[] repeatMap = CreateRepeatMap();
			if (repeatMap != null)
			{
				// SortValList orders positions 0..n-1 using the collected values. The next loop
				// turns positions back into repeat numbers. For example, map {4,7,9} with sorted
				// positions {2,0,1} becomes {9,4,7}.
				SortVal.SortValList(repeatData._repeatCnt, repeatMap, primVal, subVal, primSort, subSort);
				for (int i = 0; i < repeatData._repeatCnt; i++)
					repeatMap[i] = repeatData._repeatMap[repeatMap[i]];
				for (int i = 0; i < repeatData._repeatCnt; i++)
					repeatData._repeatMap[i] = repeatMap[i];
				repeatMap = null;
				success = true;
			}

			return success;
		}

		/// <summary>
		/// When format components are enabled and a group format component has this name, its text
		/// is used instead of the literal format string.
		/// </summary>
		private void ComputeGroupParts(string groupFormat, GroupFormatParts part)
		{
			if (!String.IsNullOrEmpty(groupFormat))
			{
				GroupFormat pGroupFmt = UseFormatComponents()
					? (GroupFormat)GetComponent(groupFormat, CompMask.M_GROUP_FORMAT)
					: null;

				if (pGroupFmt != null)
					groupFormat = pGroupFmt.Text;
			}

			part.ComputeGroupParts(groupFormat);
		}

		private string GetInterRepeatPunctuation()
		{
			var repeatData = _pRptDataStack.GetTopLevelData();
			// Passes the previous index, because _repeatInd has already moved past the repeat
			// whose separator is wanted, together with the total count, so the group parts can
			// choose between separators such as "between" and "last".
			return repeatData._repeatPart.GetPart(repeatData._repeatInd - 1, repeatData._repeatCnt);
		}

		/// <summary>
		/// Searches pParent's nested variable lists, at any depth, for one named like pChild. It
		/// only descends into lists that repeat and are not spreadsheets.
		/// </summary>
		private bool HasNextLevelRepeatDlg(Dialog pParent, Dialog pChild)
		{
			for (int i = 0; i < pParent.ItemsCount; i++)
			{
				Variable pVar = GetVar(pParent, i) as Variable;
				if (pVar != null && pVar.CompType == CompType.variableListType)
				{
					Dialog pRptVar = (Dialog)pVar;
					if (pRptVar.Name == pChild.Name)
						return true;

					if (pRptVar.RepeatType != RepeatType.None
						&& pRptVar.RepeatType != RepeatType.Spreadsheet
						&& HasNextLevelRepeatDlg(pRptVar, pChild))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Fills pIndex with the repeat pointers needed to count the answers of pVarList from the
		/// current repeat context. It returns false when that list is neither the current repeat's
		/// list nor nested inside it.
		/// </summary>
		private bool GetCountIndex(Dialog pVarList, RepeatPtrStack pIndex)
		{
			while (pIndex.Pop())
				;

			// Outside any repeat, one empty level is pushed so the count covers the whole
			// top-level list.
			if (_pRptDataStack.GetTopOfStack() < 0)
			{
				pIndex.Push();
				return true;
			}

			var repeatData = _pRptDataStack.GetTopLevelData();

			// The simple and common case - CountOf a repeats own variable list
			if (pVarList.Name == repeatData._repeatVarList.Name)
			{
				for (int i = 0; i <= _pRptDataStack.GetTopOfStack(); i++)
				{
					pIndex.Push();
					pIndex.SetRepeatPtr(i, _pRptDataStack.GetLevelNdx(i));
				}
				return true;
			}

			// A little more complex, the repeating group is NEXT in our REPEAT_PTR_STACK
			if (HasNextLevelRepeatDlg(repeatData._repeatVarList, pVarList))
			{
				for (int i = 0; i <= _pRptDataStack.GetTopOfStack(); i++)
				{
					pIndex.Push();
					pIndex.SetRepeatPtr(i, _pRptDataStack.GetLevelNdx(i));
				}
				// For a nested list, an extra level is pushed on top of the current pointers so
				// the count spans that inner level.
				pIndex.Push();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Like GetCountIndex, but for summing a number variable. The variable may be in the
		/// current repeat's list or in a list directly inside it, and only one level deep is
		/// searched here.
		/// </summary>
		private bool GetSumIndex(NumberVariable pNumVar, RepeatPtrStack pIndex)
		{
			while (pIndex.Pop())
				;

			if (_pRptDataStack.GetTopOfStack() < 0)
			{
				pIndex.Push();
				return true;
			}

			var repeatData = _pRptDataStack.GetTopLevelData();

			if (HasVar(repeatData._repeatVarList, pNumVar, false))
			{
				for (int i = 0; i <= _pRptDataStack.GetTopOfStack(); i++)
				{
					pIndex.Push();
					pIndex.SetRepeatPtr(i, _pRptDataStack.GetLevelNdx(i));
				}
				return true;
			}

			// A little more complex, the variable is in the var list NEXT to our REPEAT_PTR_STACK
			for (int i = 0; i < repeatData._repeatVarList.ItemsCount; i++)
			{
				Variable pVar = GetVar(repeatData._repeatVarList, i) as Variable;
				if (pVar != null && pVar.CompType == CompType.variableListType
					&& HasVar((Dialog)pVar, pNumVar, false))
				{
					for (int j = 0; j <= _pRptDataStack.GetTopOfStack(); j++)
					{
						pIndex.Push();
						pIndex.SetRepeatPtr(j, _pRptDataStack.GetLevelNdx(j));
					}
					pIndex.Push();
					return true;
				}
			}

			return false;
		}
		#endregion Repeat Data Methods

		#region REPEAT Field Handling - Doc Insert Repeats

		void InsertHiddenTableRepeatField()
		{
			// -repeat data elements that are in hidden
			// table rows need to be marked with a special
			// field.  This is so that the
			// Assembler repeating logic knows if a
			// repeat is dealing with repeating table rows - which reuslts
			// in clearner formatting.
			InsertHiddenFormField(_scanner.GetSourceText());
			_formProc.GetPos(_marker);

		}

		/// <summary>
		/// Advances field by field until the END REPEAT that matches the current REPEAT, counting
		/// nested REPEAT and END REPEAT fields. Insert mode is off during the scan and is set back
		/// from EvalOn afterwards.
		/// </summary>
		bool FindMatchingEndRepeatInText()
		{
			// Now we'll parse the whole repeating text.

			ITextFormProc pFmPrc = (ITextFormProc)_formProc;
			bool success = false;
			int nestLevel = 1;

			// First we need to parse the repeating text...

			pFmPrc.SetInsertMode(false);
			IScanner pScan = ScannerFactory.CreateTextScanner("");

			while (ContParsing() && (!success && pFmPrc.GetNextField(false)))
			{
				string szText;
				if (pFmPrc.GetFieldText(out szText, false) == false)
				{
					SetError(pFmPrc.GetErrorText(), NO_SCANNER_POS);
				}
				else
				{
					pScan.SetSourceText(szText);
					Token token = pScan.GetToken(true);
					// If we are in table - we do not want to stop until the
					// next END REPEAT, regarless of nested REPEAT HERE fields

					if (pFmPrc.InTable() == false)
					{
						if (token == Token.repeatTkn)
							nestLevel++;
						else if (token == Token.endRepeatTkn)
							nestLevel--;
					}

					if (nestLevel == 0)
						success = true;
					else if (nestLevel > MAX_REPEAT_NESTING)
						SetError(Properties.Resources.DA_NO_NESTED_REPEATS, NO_SCANNER_POS, MAX_REPEAT_NESTING);
				}
			}
			pFmPrc.SetInsertMode(EvalOn());

			return success;
		}


		/// <summary>
		/// Expands the text between _marker and the current position for the top repeat level. In
		/// markup mode it only emits block markup. With a count of zero it deletes the text. With a
		/// count above one it copies the text once and pastes it count-1 more times.
		/// </summary>
		void InsertRepeatedBodyText()
		{

			ITextFormProc pFmPrc = (ITextFormProc)_formProc;
			var repeatData = _pRptDataStack.GetTopLevelData();

			if (InMarkupInsertMode())
			{
				pFmPrc.SetPos(_marker);

				if (pFmPrc.InTable() && InHiddenFieldInsertMode())
					InsertHiddenTableRepeatField();

				InsertBlockMarkup(Token.endRepeatTkn);

				return;
			}


			// Inserting ("echoing") repeat here.
			// We always have at least one item: the original copy

			if (repeatData._repeatCnt == 0)
			{
				pFmPrc.Delete(_marker);
			}
			else
			{
				// The hidden table field is inserted at the start marker, and the current position
				// is saved in a temporary marker and restored afterwards so the copy range still
				// ends where it did.
				if (pFmPrc.InTable() && InHiddenFieldInsertMode())
				{
					IFormMarker tempMarker = pFmPrc.AllocMarker();
					pFmPrc.GetPos(tempMarker);

					pFmPrc.SetPos(_marker);
					InsertHiddenTableRepeatField();

					pFmPrc.SetPos(tempMarker);
					pFmPrc.FreeMarker(tempMarker);
				}



				if (repeatData._repeatCnt > 1)
				{
					try
					{
						pFmPrc.Copy(_marker);
					}
					catch
					{
						// It's out of bounds most likely!
						SetError(Properties.Resources.DA_REPEAT_COPY_OUT_OF_BOUNDS, NO_SCANNER_POS);
					}

					if (ContParsing())
					{
						IFormMarker curMarker = pFmPrc.AllocMarker();
						if (curMarker == null)
						{
							SetError(Properties.Resources.OUT_OF_MEMORY, NO_SCANNER_POS);
						}
						else
						{
							// Each extra copy is preceded by a NEXT field so that later repeat
							// passes can find the boundaries between copies.
							for (int i = 1; ContParsing() && i < repeatData._repeatCnt; i++)
							{
								pFmPrc.InsertTableSeekingField("NEXT");
								pFmPrc.GetPos(curMarker);
								if (!pFmPrc.Paste())
								{
									SetError(Properties.Resources.OUT_OF_MEMORY, NO_SCANNER_POS);
								}
							}
							pFmPrc.FreeMarker(curMarker);
						}
					}
				}
				// Returning to _marker makes parsing continue from the first copy, which is then
				// evaluated for repeat index 0.
				if (ContParsing())
					pFmPrc.SetPos(_marker);
			}
		}

		const int MAX_REPEAT_NESTING = 4;

		/// <summary>
		/// Table-row variant of the repeat expansion. The row that holds the marker is copied and
		/// pasted count-1 more times, and END REPEAT is inserted at the end. A count of one or
		/// less, or markup mode, only closes the row with an END REPEAT field.
		/// </summary>
		void InsertRepeatedTableRow()
		{
			// Mark the location where Repeat Here currently is.
			// Repeating text is inserted into this location,
			// which is inside of the repeating table row.

			// Repeat Table Rows cannot happen if there is another row
			// that is alread repeating.

			if (IsNestedRowRepeat())
				return;

			ITextFormProc pFmPrc = (ITextFormProc)_formProc;
			var repeatData = _pRptDataStack.GetTopLevelData();

			pFmPrc.SetPos(_marker);

			if (InMarkupInsertMode() || repeatData._repeatCnt <= 1)
			{
				if (InHiddenFieldInsertMode())
					InsertHiddenTableRepeatField();

				if (InMarkupInsertMode())
					InsertBlockMarkup(Token.endRepeatTkn);

				if (!pFmPrc.InsertFieldAtEndOfRow("END REPEAT"))
				{
					SetError(pFmPrc.GetErrorText(), NO_SCANNER_POS);
					return;
				}
			}
			else
			{
				if (!pFmPrc.CopyTableRow(true))
				{
					SetError(pFmPrc.GetErrorText(), NO_SCANNER_POS);
					return;
				}


				if (InHiddenFieldInsertMode())
				{
					IFormMarker tempMarker = pFmPrc.AllocMarker();
					pFmPrc.GetPos(tempMarker);

					pFmPrc.SetPos(_marker);
					InsertHiddenTableRepeatField();

					pFmPrc.SetPos(tempMarker);
					pFmPrc.FreeMarker(tempMarker);
				}

				for (int i = 1; ContParsing() && i < repeatData._repeatCnt; i++)
				{
					pFmPrc.InsertTableSeekingField("NEXT");

					if (!pFmPrc.PasteTableRow())
					{
						SetError(pFmPrc.GetErrorText(), NO_SCANNER_POS);
					}
				}

				if (ContParsing())
				{
					pFmPrc.InsertFieldAtCharPos("END REPEAT");
					pFmPrc.SetPos(_marker);
				}
			}
		}

		/// <summary>
		/// Checks every repeat level below the top one. A level in a table but not inside a single
		/// cell is a row repeat, so a second row repeat is refused, and the scan position is reset
		/// to 0 before the error is reported.
		/// </summary>
		bool IsNestedRowRepeat()
		{
			// You cannot have another repeated table row somewhere
			// in your repeating stack.

			for (int i = 0; i < _pRptDataStack.GetTopOfStack(); i++)
			{
				REPEAT_DATA_STRUCT repeatData = _pRptDataStack.GetLevelData(i);

				if (repeatData._repeatInTable)
				{
					if (!repeatData._repeatInTableCell)
					{
						GetTopParseContext().SetScanPosition(0);

						SetError(Properties.Resources.NO_NESTED_TABLE_ROW_REPEAT, GetTokenRange());
						return true;
					}
				}
			}

			return false;
		}
		#endregion REPEAT Field Handling - Doc Insert Repeats

		#region FormatMCValue

		/// <summary>
		/// Formats a multiple-choice value. format[0] names a choice format, or holds the special
		/// checkbox syntax, and format[1] is a group format name or literal. Choices that map to an
		/// option with non-empty format text use that text, except "NONE", which drops the choice.
		/// All other choices keep their own text.
		/// </summary>
		private string FormatMCValue(MultipleChoiceValue mcValOrig,
			HDStringTable format, Variable variable,
			LanguageCode lang, LangInfo langInfo)
		{
			Logger.Log.FormatMCValue(variable?.Name, format != null && format.Count() > 0 ? format[0] : null, variable?.Type.ToString());

			// We are doing this for backwards compatibility.  MCValue.Format() writes
			// the string by plugging in values stuffed into the the caller into
			// the format - which results in the components being looked up differently
			// as compared to the past when we called the format components directly in the
			// the assembler.

			string result;
			bool useComponents = UseFormatComponents();

			if (variable == null)
			{
				variable = (Variable)GetComponent(mcValOrig.GetVarName(),
					CompMask.M_MULT_CHOICE_VAR);
			}

			MultipleChoiceVariable mcVar = (MultipleChoiceVariable)variable;

			// Special Check for "Special Checkbox Formatting"
			if (ParseSpecialMCFmt(mcValOrig, format[0], mcVar, lang, langInfo, out result))
				return result;

			// OK, it's not special, so it's the Normal hung on the line

			MultipleChoiceFormat mcFmt = (MultipleChoiceFormat)GetComponent(format[0],
				CompMask.M_MULT_CHOICE_FORMAT);
			GroupFormat pGroupFmt = useComponents
				? (GroupFormat)GetComponent(format[1], CompMask.M_GROUP_FORMAT)
				: null;

			// Create the value format to use
			MCValueFormat valFmt = new MCValueFormat(
				pGroupFmt == null ? format[1] : pGroupFmt.Text,
				mcVar != null && mcVar.MultipleSelect);

			// Fill & format the value
			for (int i = 0;
				ContParsing() && i < mcValOrig.GetNumChoices();
				i++)
			{
				// The format choice is matched by the option's position in the variable, not by
				// the choice's position in the value.
				int x = mcVar != null ?
					mcVar.Options.IndexOf(mcValOrig.GetChoice(i)) : -1;
				if (x != -1 && mcFmt != null && x < mcFmt.GetNumChoices()
									  && mcFmt.GetChoice(x) != null && mcFmt.GetChoice(x).Length > 0)
				{
					if (mcFmt.GetChoice(x) != "NONE")
						valFmt.AppendChoice(ParseMCFormatChoiceText(mcFmt, x, mcFmt.GetChoice(x)));
				}
				else
					valFmt.AppendChoice(mcValOrig.GetChoice(i));
			}

			if (!ContParsing())
				return String.Empty;

			// Create the language info

			LangInfo pLang = lang != LanguageCode.noLanguage ? Lang.GetLangInfo(lang) : langInfo;

			if (pLang == null || !pLang.IsValid())
			{
				SetError(Properties.Resources.AD_NO_SUCH_LANG_DLL, GetTokenRange());
				return String.Empty;
			}

			// Write the String
			return mcValOrig.Format(valFmt, pLang, default(FORMPROC_SPECIFIC_TYPE), null);
		}
		#endregion FormatMCValue
	}
}
