using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Parser.Properties;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Parser
{
	/// <summary>
	/// All parse state lives in instance fields, and ParseItem resets it through InitParser at the
	/// start of each run, so one instance carries one parse at a time; nested text and script
	/// parses share these fields by saving and restoring them. The repeat-context cache and the
	/// dot-command helpers are static and shared by every instance.
	/// </summary>
	public abstract class CParser
	{
		#region Constants

		/// <summary>
		/// Component-type bit masks that are tested against the masks for component types; in this
		/// class M_VAR_OPERAND_COMPS decides which message ParseComponent reports, and
		/// M_SORT_KEY_COMPS and M_FILTER_COMPS limit which components a multiple-choice format may
		/// name.
		/// </summary>
		public const CompMask M_LIMIT_COMPS = (CompMask)18;

		public const CompMask M_VAR_MODIFIER_COMPS = (CompMask)4201887;

		public const CompMask M_ASK_COMPS = (CompMask)71310623;

		public const CompMask M_REPEAT_COMPS = (CompMask)71303168;

		public const CompMask M_VAR_OPERAND_COMPS = (CompMask)4202303;

		public const CompMask M_SET_COMPS = (CompMask)4202271;

		public const CompMask M_MERGE_COMPS = (CompMask)536878911;

		public const CompMask M_FILTER_COMPS = (CompMask)2088;

		public const CompMask M_SORT_KEY_COMPS = (CompMask)2335;

		public const CompMask M_DB_COL_COND_COMPS = (CompMask)287;

		public const CompMask M_TEST_COMPS = (CompMask)541072703;

		public const CompMask M_SCRIPT_COMPS = (CompMask)71311295;

		public const CompMask M_EMITTABLE_COMPS = (CompMask)812122047;

		/// <summary>
		/// Bit values for the flag byte kept in each condition stack entry; PreParseElse stores
		/// PARSE_ELSE_PROCESSED there, and PreParseElseIf and PreParseElse test it to reject an
		/// ELSE IF or a second ELSE that follows an ELSE.
		/// </summary>
		public const byte PARSE_IF_PROCESSED = 0x01;
		public const byte PARSE_ELSE_PROCESSED = 0x02;
		public const byte PARSE_ALL_BRANCHES = 0x04;
		public const byte PARSE_UNANS_IF = 0x08;

		/// <summary>
		/// Belongs to the separate flag byte of repeat stack entries, so sharing the value 0x01
		/// with PARSE_IF_PROCESSED causes no clash.
		/// </summary>
		public const byte PARSE_UNANS_REPEAT = 0x01;

		/// <summary>
		/// Cap on nested template inserts: PushInsert refuses a push once the insert stack holds
		/// this many entries, and the stack is created with this capacity.
		/// </summary>
		public const int PARSE_MAX_INSERT_LEVELS = 20;

		// Number of language code tokens that directly follow the LANGUAGE keyword token.
		private const int LANGUAGE_CODE_COUNT = 25;

		/// <summary>
		/// Types listed here come first in the expected-component messages; the repeated entries do
		/// no harm because s_sortedCompTypes applies Distinct.
		/// </summary>
		private static readonly CompType[] s_startingCompTypes = new CompType[] {
			CompType.textVarType, CompType.textVarType, CompType.numberVarType, CompType.dateVarType,
			CompType.trueFalseVarType, CompType.recordVarType, CompType.multChoiceVarType,
			CompType.singleSelectVarType, CompType.multiSelectVarType, CompType.variableListType, CompType.tableVarType,
			CompType.fixedTableType, CompType.compVarType, CompType.dataBaseType, CompType.dataBaseType
		};
		/// <summary>
		/// Order used by GetCompExpectedText: the starting types first, then every other enum value
		/// from 0 up to lastType minus one, with Distinct keeping each type at its first position.
		/// For example textVarType stays first and appears once, although it is listed twice and
		/// occurs again in the range.
		/// </summary>
		private static readonly CompType[] s_sortedCompTypes = s_startingCompTypes.Concat(Enumerable.Range(0, (int)CompType.lastType).Cast<CompType>()).Distinct().ToArray();

		#endregion Constants

		#region Private classes

		/// <summary>
		/// Cached fields from an inserted template's configuration file, with the file timestamp
		/// used to tell when the entry is stale; CheckInsertionRepeatContext creates and refreshes
		/// entries.
		/// </summary>
		private class RepeatContextInfo
		{
			public RepeatContextInfo()
			{
				TimeStamp = null;
				PointedToCmp = String.Empty;
				AuxiliaryTemplateOnly = false;
				RepeatContext = String.Empty;
			}

			public DateTime? TimeStamp { get; set; }
			public string PointedToCmp { get; set; }
			public bool AuxiliaryTemplateOnly { get; set; }
			public string RepeatContext { get; set; }
		}

		#endregion Private classes

		#region Fields

		/// <summary>
		/// Set by ParseItem to the item being parsed and left unchanged for the run; PushInsert
		/// uses it as the reference file type for nested inserts, and ParsingTemplate and
		/// ParsingCompLib go by its item type.
		/// </summary>
		protected CParseItem _baseParseItem;
		/// <summary>
		/// Created lazily by ParseText and reused for later text parses until CleanupParser frees
		/// it.
		/// </summary>
		protected IFormProcFactory _formProcFactory;
		/// <summary>
		/// Current form processor: ParseTemplate sets it to the template's processor, and ParseText
		/// swaps in a string-based one and puts the previous one back afterward.
		/// </summary>
		protected IFormProc _formProc;
		/// <summary>
		/// Holds the text of the current field or script; ParseText and Script create their own
		/// scanner and restore this one when they finish.
		/// </summary>
		protected IScanner _scanner;

		/// <summary>
		/// The item that component lookups run against; PushInsert switches it to the inserted
		/// template, and PopInsert sets it back to the enclosing insert's item, or to null after
		/// the outermost one.
		/// </summary>
		protected CParseItem _parseItem;
		/// <summary>
		/// Script component currently being parsed, or null; ParsingCompVarScript and
		/// ParsingDialogScript decide keyword legality from its type, and Script and ParseCompLib
		/// save and clear it together with the three option-source fields.
		/// </summary>
		protected IScriptComponent _scriptComp;
		protected IOptionSourceComponent _optSrcComp;
		protected Component[] _optSrcCompLocation;
		protected HashSet<Int32> _optSrcCompColumns;

		/// <summary>
		/// Current lookahead token; only GetNextToken changes it, and only while no error is set.
		/// </summary>
		protected Token _token;

		/// <summary>
		/// Result slot for a computed-variable script: Script seeds it with a NoneValue or
		/// UnansweredValue and returns whatever CompVarScript leaves in it.
		/// </summary>
		protected Value _compVarResult;
		protected ValType _compVarType = ValType.Unanswered;
		/// <summary>
		/// Script holds an UnansweredValue here only while a dialog script is parsed, and null
		/// otherwise.
		/// </summary>
		protected Value _variableListErrorText;

		/// <summary>
		/// Contexts describing where parsing currently is (template, clause, component text,
		/// script); SetError moves its contents into _errContextStack and empties it.
		/// </summary>
		protected Stack<ParseContext> _parseContextStack = new Stack<ParseContext>();
		/// <summary>
		/// Block stacks for IF, REPEAT, WHILE, INSERT and SPAN; each entry records the depths of
		/// the other stacks when it was pushed, so the closing pre-parsers can detect blocks that
		/// overlap instead of nesting.
		/// </summary>
		private Stack<ParseCondStackEntry> _condStack = new Stack<ParseCondStackEntry>();
		private Stack<ParseRepeatStackEntry> _repeatStack = new Stack<ParseRepeatStackEntry>(Util.MAX_REPEAT_LEVELS);
		private Stack<ParseWhileStackEntry> _whileStack = new Stack<ParseWhileStackEntry>();
		private Stack<ParseInsertStackEntry> _insertStack = new Stack<ParseInsertStackEntry>(PARSE_MAX_INSERT_LEVELS);
		private Stack<ParseSpanStackEntry> _spanStack = new Stack<ParseSpanStackEntry>();

		/// <summary>
		/// Shared by all parser instances and accessed only under a lock in
		/// CheckInsertionRepeatContext; keys are configuration file paths compared without regard
		/// to case.
		/// </summary>
		private static readonly Dictionary<String, RepeatContextInfo> s_repeatContextInfoDict = new Dictionary<String, RepeatContextInfo>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Text that contains neither character has no fields or escapes, so each Parse*Text method
		/// returns it unchanged without pushing a context.
		/// </summary>
		public static readonly char[] TextTriggerChars = new char[] { '«', '\\' };

		/// <summary>
		/// Empty range passed to SetError for errors that have no position in the script.
		/// </summary>
		protected readonly ScriptRange NO_SCANNER_POS = ScriptRange.Empty;

		/// <summary>
		/// Text of the first error in the run; ErrorSet and ContParsing test whether it is
		/// non-empty, and SetError writes it only while none is set, so any later error is dropped.
		/// </summary>
		string _parserError;
		int _parseErrorStart;
		int _parseErrorEnd;
		/// <summary>
		/// Copy of the context stack taken when the error was set, in the reverse order of the live
		/// stack.
		/// </summary>
		Stack<ParseContext> _errContextStack = new Stack<ParseContext>();

		/// <summary>
		/// May be null; every use goes through a null-conditional call.
		/// </summary>
		protected ParserStatistics _stats;

		#endregion Fields

		#region Constructors

		public CParser()
		{
		}

		#endregion Constructors

		#region Methods

		#region Abstract Methods

		#region Pseudo-Abstract Methods - To Be Replaced With :=0

		protected abstract FormProcMode GetFormProcMode();

		#endregion Pseudo-Abstract Methods - To Be Replaced With :=0

		#region Template Fields

		/// <summary>
		/// Called from TemplateField and TextField after any pre-parser for the keyword has
		/// accepted it; each handler must consume its tokens up to the end of the field, or the
		/// dispatcher reports DA_EXPECT_FIELD_END.
		/// </summary>
		protected abstract void AskField();
		protected abstract void AssembleField();
		protected abstract void DecrementField();
		protected abstract void IfField();
		protected abstract void ElseIfField();
		protected abstract void ElseField();
		protected abstract void EndIfField();
		protected abstract void IncrementField();
		protected abstract void InsertField();
		protected abstract void EndInsertField();
		protected abstract void PlayField();
		protected abstract void SetField();
		protected abstract void LanguageField();
		/// <summary>
		/// Its return value decides whether the dispatcher also opens a repeat level in the top
		/// parse context.
		/// </summary>
		protected abstract bool RepeatField();
		protected abstract void NextField();
		protected abstract void EndRepeatField();
		protected abstract void ParaNumField();
		protected abstract void SpanField();
		protected abstract void EndSpanField();
		protected abstract void DebugField();
		protected abstract void MergeField();

		#endregion Template Fields

		#region Scripts

		/// <summary>
		/// Called by Script with _scriptComp set and the scanner on the script's first token;
		/// CompVarScript leaves its result in _compVarResult.
		/// </summary>
		protected abstract void CompVarScript(ComputedVariable compVar);
		protected abstract void DialogScript(Dialog varList);

		#endregion Scripts

		#region Statements

		/// <summary>
		/// Called from Statements when the current token starts the matching statement; any token
		/// not handled there goes to ExpressionStatement.
		/// </summary>
		protected abstract void AddStatement();
		protected abstract void AskStatement();
		protected abstract void AssembleStatement();
		protected abstract void ClearStatement();
		protected abstract void DecrementStatement();
		protected abstract void EraseStatement();
		protected abstract void ExpressionStatement();
		protected abstract void IfStatement();
		protected abstract void IncrementStatement();
		protected abstract void InsertStatement();
		protected abstract void LimitStatement();
		protected abstract void RepeatStatement();
		protected abstract void SetStatement();
		protected abstract void StepStatement();
		protected abstract void DebugStatement();
		protected abstract void VariableModifierStatement();
		protected abstract void WhileStatement();

		#endregion Statements

		#region Expressions

		/// <summary>
		/// Expression levels called by Operand and the literal parsers; the argument is the type
		/// the caller expects, ValType.Unanswered meaning any type, and a null result means the
		/// parse failed.
		/// </summary>
		protected abstract Value Expression(ValType expectedValType);
		protected abstract Value OrExpression(ValType expectedValType);
		protected abstract Value AndExpression(ValType expectedValType);
		protected abstract Value ComparisonExpression(ValType expectedValType);
		protected abstract Value TermExpression(ValType expectedValType);
		protected abstract Value FactorExpression(ValType expectedValType);
		protected abstract Value UnaryExpression(ValType expectedValType);
		protected abstract Value PrefixExpression();
		protected abstract Value PostfixExpression(Value result);

		#endregion Expressions

		#region Operands

		/// <summary>
		/// Reached from the switch in Operand on the current token.
		/// </summary>
		protected abstract Value TextLitOperand();
		protected abstract Value DecimalLitOperand();
		protected abstract Value IntegerLitOperand();
		protected abstract Value BooleanLitOperand();
		protected abstract Value VariableOperand();
		protected abstract Value ResultOperand();
		protected abstract Value ErrorTextOperand();
		protected abstract Value UnansweredOperand();
		protected abstract Value CounterOperand();
		protected abstract Value PiOperand();
		protected abstract Value TauOperand();
		protected abstract Value ParaNumOperand();
		protected abstract Value MyOperand();
		protected abstract Value AnswerFileOperand();
		protected abstract Value LanguageOperand();
		protected abstract Value LanguageCodeOperand();

		#endregion Operands

		#region Functions

		/// <summary>
		/// Reached from the switch in Operand; COUNT and SUM are refused there in dialog scripts
		/// before these run.
		/// </summary>
		protected abstract Value AbsoluteValueFunction();
		protected abstract Value AgeFunction();
		protected abstract Value AnsweredFunction();
		protected abstract Value CountFunction();
		protected abstract Value DateOfFunction();
		protected abstract Value DayOfFunction();
		protected abstract Value DayOfWeekFunction();
		protected abstract Value DaysFromFunction();
		protected abstract Value FirstFunction();
		protected abstract Value FormatFunction();
		protected abstract Value IntegerFunction();
		protected abstract Value LastFunction();
		protected abstract Value LengthFunction();
		protected abstract Value MaxFunction();
		protected abstract Value MidFunction();
		protected abstract Value MinFunction();
		protected abstract Value MonthOfFunction();
		protected abstract Value MonthsFromFunction();
		protected abstract Value OtherFunction();
		protected abstract Value PositionFunction();
		protected abstract Value PowerFunction();
		protected abstract Value ExpFunction();
		protected abstract Value LnFunction();
		protected abstract Value LogFunction();
		protected abstract Value SqrtFunction();
		protected abstract Value FloorFunction();
		protected abstract Value CeilingFunction();
		protected abstract Value FutureValueFunction();
		protected abstract Value PresentValueFunction();
		protected abstract Value RateFunction();
		protected abstract Value TermFunction();
		protected abstract Value PaymentFunction();
		protected abstract Value RemainderFunction();
		protected abstract Value ReplaceFunction();
		protected abstract Value RoundFunction();
		protected abstract Value SelectionFunction();
		protected abstract Value SpaceFunction();
		protected abstract Value StripFunction();
		protected abstract Value TrimFunction();
		protected abstract Value SumNumFunction();
		protected abstract Value TodayFunction();
		protected abstract Value TruncateFunction();
		protected abstract Value UnionFunction();
		protected abstract Value ValueFunction();
		protected abstract Value YearOfFunction();
		protected abstract Value YearsFromFunction();
		protected abstract Value ZeroFunction();

		#endregion Functions

		#endregion Abstract Methods

		/////////////////////////////////////////////////////////////////////////////
		///////////////////////  Parser Methods  ////////////////////////////////////
		/////////////////////////////////////////////////////////////////////////////

		public string GetParseErrorText() { return _parserError; }
		protected void SetParseErrorText(string errorText) { _parserError = errorText; }
		/// <summary>
		/// Character positions of the first error in the source text; ClearError sets both to -1.
		/// </summary>
		public int ParseErrorStart { get { return _parseErrorStart; } }
		public int ParseErrorEnd { get { return _parseErrorEnd; } }
		/// <summary>
		/// Context stack captured at the first error; see SetError for its order.
		/// </summary>
		public Stack<ParseContext> GetParseErrorContext() { return _errContextStack; }

		public static string TrimForUseAsTitle(string str)
		{
			if (str.Length == 0)
				return str;

			Util.NotImplemented();
			return str;
		}

		////////////////////////////////////////////////////////////////////////////
		// Parser methods
		////////////////////////////////////////////////////////////////////////////

		protected virtual void InitParser()
		{
			// Runs first in every ParseItem call; it also clears the error, so an error from a
			// previous run does not stop the new one.
			_baseParseItem = null;
			_parseItem = null;
			_formProcFactory = null;
			_formProc = null;
			_scanner = null;
			_token = Token.unknownTkn;

			_condStack.Clear();
			_repeatStack.Clear();
			_whileStack.Clear();
			_insertStack.Clear();
			_spanStack.Clear();

			_scriptComp = null;
			_optSrcComp = null;
			_optSrcCompLocation = null;
			_optSrcCompColumns = null;

			_compVarResult = null;
			_compVarType = ValType.Unanswered;

			_variableListErrorText = null;

			_parseContextStack.Clear();
			ClearError();
		}

		protected virtual void CleanupParser()
		{
			// Frees the factory ParseText created. The error text, error context and
			// _baseParseItem are kept, so callers can still read the error after ParseItem
			// returns.
			if (_formProcFactory != null)
			{
				CFormProcFactory.FreeFormProcFactory(_formProcFactory);
				_formProcFactory = null;
			}
			_condStack.Clear();
			_repeatStack.Clear();
			_whileStack.Clear();
			_spanStack.Clear();
			_insertStack.Clear();

			_parseContextStack.Clear();

			_compVarResult = null;
			_variableListErrorText = null;
		}

		protected virtual void OnBeginParseItem()
		{
		}

		protected virtual void OnEndParseItem()
		{
		}

		protected virtual IFormProc GetFormProc(TmplParseItem tmplParseItem)
		{
			// Asks the template item for a processor in the mode the derived parser reports; a
			// null result records the item's own last error.
			IFormProc formProc = tmplParseItem.GetTmplFormProc(GetFormProcMode());
			if (formProc == null)
			{
				SetError(tmplParseItem.GetLastError(), NO_SCANNER_POS);
			}
			return formProc;
		}

		protected virtual Component GetComponent(String compName, CompMask compMask)
		{
			// Component lookups in this class go through here against _parseItem, so inside an
			// insert they resolve in the inserted template's component context.
			return _parseItem.GetComponent(compName, compMask);
		}

		protected virtual ValType KeysValType(IOptionSourceComponent optSrcComp)
		{
			// Record components answer directly, a Dialog needs GetComponent to resolve its items,
			// and any other source yields ValType.Unanswered; the next three helpers dispatch the
			// same way.
			IRecordComponent recordComp = optSrcComp as IRecordComponent;
			if (recordComp != null)
				return recordComp.KeysValType;
			Dialog dialog = optSrcComp as Dialog;
			if (dialog != null)
				return dialog.KeysValType(GetComponent);
			return ValType.Unanswered;
		}

		protected virtual RecordValue KeysDummyRecordValue(IOptionSourceComponent optSrcComp)
		{
			IRecordComponent recordComp = optSrcComp as IRecordComponent;
			if (recordComp != null)
				return recordComp.KeysDummyRecordValue();
			Dialog dialog = optSrcComp as Dialog;
			if (dialog != null)
				return dialog.KeysDummyRecordValue(GetComponent);
			// A source that is neither kind yields an empty record.
			return new RecordValue();
		}

		protected virtual ValType GetLocalType(IOptionSourceComponent optSrcComp, int index)
		{
			IRecordComponent recordComp = optSrcComp as IRecordComponent;
			if (recordComp != null)
				return recordComp.GetLocalType(index);
			Dialog dialog = optSrcComp as Dialog;
			if (dialog != null)
				return dialog.GetLocalType(index, GetComponent);
			return ValType.Unanswered;
		}

		protected virtual bool GetLocalIsOptional(IOptionSourceComponent optSrcComp, int index)
		{
			IRecordComponent recordComp = optSrcComp as IRecordComponent;
			if (recordComp != null)
				return recordComp.GetLocalIsOptional(index);
			Dialog dialog = optSrcComp as Dialog;
			// A source that is neither kind counts as not optional.
			return dialog != null && dialog.GetLocalIsOptional(index, GetComponent);
		}

		protected virtual Value DummyValue(Variable variable)
		{
			// Record and table variables build their own dummy values; selection variables that
			// hold records get a record shaped by their option source's key fields; every other
			// variable gets the generic dummy for its value type.
			if (variable.CompType == CompType.recordVarType)
				return ((RecordVariable)variable).DummyValue();
			else if (variable.CompType == CompType.tableVarType)
				return ((TableVariable)variable).DummyValue();
			else if (variable.CompType == CompType.multChoiceVarType && variable.ValType == ValType.RecordList ||
					 variable.CompType == CompType.singleSelectVarType && variable.ValType == ValType.Record)
			{
				SelectionVariable selVar = (SelectionVariable)variable;
				RecordValue dummyRecordVal = null;
				if (!String.IsNullOrEmpty(selVar.OptionSource))
				{
					// The option source is looked up first among the variable's own child variable
					// lists, then in the whole component context as a variable list or database;
					// when the name is empty or nothing is found, an empty record is used.
					IOptionSourceComponent optSrcComp = selVar.FindChildComponent(selVar.OptionSource, CompMask.M_VARIABLE_LIST) as IOptionSourceComponent;
					if (optSrcComp == null)
						optSrcComp = GetComponent(selVar.OptionSource, CompMask.M_VARIABLE_LIST | CompMask.M_DATABASE) as IOptionSourceComponent;
					if (optSrcComp != null)
						dummyRecordVal = KeysDummyRecordValue(optSrcComp);
				}
				if (dummyRecordVal == null)
					dummyRecordVal = new RecordValue();
				// A multiple-choice variable holds a record list, so the dummy record is wrapped
				// in a one-element list.
				if (variable.CompType == CompType.multChoiceVarType)
					return new RecordListValue(new[] { dummyRecordVal });
				else
					return dummyRecordVal;
			}
			return Value.DummyValue(variable.ValType);
		}

		protected virtual Component GetVar(Dialog dialog, int index)
		{
			// Items without a name map to null; otherwise any component type except the null mask
			// may match.
			DialogItemInfo item = dialog.Items[index];
			if (String.IsNullOrEmpty(item.Name))
			{
				return null;
			}
			else
			{
				return GetComponent(item.Name, CompMask.M_ALL_COMPONENTS & ~(CompMask.M_NULL_MASK));
			}
		}

		protected virtual bool HasVar(Dialog dialog, Component var, bool recurse = true)
		{
			// Matches each item by name, and with recurse set also descends into items naming a
			// variable list; the nested calls use the default, so the search continues at every
			// level.
			Int32 cItems = dialog.ItemsCount;
			for (int i = 0; i < cItems; i++)
			{
				DialogItemInfo item = dialog.Items[i];
				if (var.Name == item.Name)
					return true;
				if (recurse)
				{
					Component comp = GetComponent(item.Name, CompMask.M_VARIABLE_LIST);
					if (comp != null && comp.CompType == CompType.variableListType &&
						HasVar((Dialog)comp, var))
					{
						return true;
					}
				}
			}
			return false;
		}

		protected virtual Int32 GetVarIndex(Dialog dialog, Component var, Int32 nOccurrence = 1)
		{
			// nOccurrence counts from 1: with items [A, B, A], nOccurrence 2 returns index 2 and
			// nOccurrence 3 returns -1; any value below 2 returns the first match. Items are
			// compared by reference with the components GetVar resolves.
			Int32 foundCount = 0;
			Int32 cItems = dialog.ItemsCount;
			for (int i = 0; i < cItems; i++)
			{
				Component iVar = GetVar(dialog, i);
				if (var == iVar)
				{
					foundCount++;
					if (foundCount >= nOccurrence)
						return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Same occurrence counting, but an item matches by component type and name, and unnamed
		/// items are skipped.
		/// </summary>
		protected virtual Int32 GetVarIndex(Dialog dialog, String szVarName, CompType varType,
																									Int32 nOccurrence = 1)
		{
			Int32 foundCount = 0;
			Int32 cItems = dialog.ItemsCount;
			for (int i = 0; i < cItems; i++)
			{
				Component iVar = GetVar(dialog, i);
				if (iVar != null)
				{
					if (iVar.CompType == varType && szVarName == iVar.Name)
					{
						foundCount++;
						if (foundCount >= nOccurrence)
							return i;
					}
				}
			}
			return -1;
		}

		/// <summary>
		/// Like HasVar, but descends only into nested variable lists that repeat, so a target
		/// reachable only through a non-repeating list is not found.
		/// </summary>
		protected virtual bool HasAsNestedRepeatDlg(Dialog dialog, Component var)
		{
			Int32 cItems = dialog.ItemsCount;
			for (int i = 0; i < cItems; i++)
			{
				DialogItemInfo item = dialog.Items[i];
				if (var.Name == item.Name)
					return true;
				Dialog nestVarList = GetComponent(item.Name, CompMask.M_VARIABLE_LIST) as Dialog;
				if (nestVarList != null && nestVarList.CompType == CompType.variableListType &&
						nestVarList.RepeatType != RepeatType.None)
				{
					if (HasAsNestedRepeatDlg(nestVarList, var))
					{
						return true;
					}
				}
			}
			return false;
		}

		protected virtual Dialog GetVarList(Component comp)
		{
			return _parseItem.GetLinkedDialog(comp);
		}

		/// <summary>
		/// Depth-first search in which dlgSet holds exactly the dialogs on the current path: a
		/// dialog reached again in a separate branch is shared, not circular, and only one that
		/// reappears below itself counts.
		/// </summary>
		private bool FindChildDialogCircle(HashSet<Dialog> dlgSet, Dialog dialog)
		{
			// Does 'dialog' already exist in 'dlgSet'?
			// If so, there is a circle chain.
			if (dlgSet.Contains(dialog))
				return true;
			// Add it, search the children, remove it.
			dlgSet.Add(dialog);
			for (int i = 0; i < dialog.ItemsCount; i++)
			{
				Component cmp = GetVar(dialog, i);
				if (cmp != null &&
						cmp.CompType == CompType.variableListType &&
						FindChildDialogCircle(dlgSet, (Dialog)cmp))
				{
					return true;
				}
			}
			// Removing the dialog on the way out keeps the set equal to the current path.
			dlgSet.Remove(dialog);
			return false;
		}

		/// <summary>
		/// Seeding the set with the parent makes any path from childDialog back to dialog a circle:
		/// if B lists A, HasChildDialogCircle(A, B) is true.
		/// </summary>
		protected bool HasChildDialogCircle(Dialog dialog, Dialog childDialog)
		{
			// So, 'childDialog' must be a child of dialog.
			HashSet<Dialog> dlgSet = new HashSet<Dialog> { dialog };
			return FindChildDialogCircle(dlgSet, childDialog);
		}

		protected DataBase GetDataBase(Component variable)
		{
			return _parseItem.GetDataBase(variable);
		}

		protected string GetVarFromName(Dialog varList, int i, out ValType fromType, out BackfillType backFillType)
		{
			// With no mapping the defaults stand: an empty name, Text, and always backfill.
			string ret = string.Empty;
			DialogItemInfo item = varList.Items[i];
			fromType = ValType.Text;
			backFillType = BackfillType.BackfillAlways;
			if (item != null && item.HasMapping())
			{
				backFillType = item.Mapping.BackfillType;
				fromType = item.Mapping.ExpectedType;
				// Only these five types are taken from the mapping as they are; any other expected
				// type is replaced by the linked variable's own type, or by Text when the item has
				// no name or names a component that is not a variable.
				if (fromType != ValType.Text && fromType != ValType.Number && fromType != ValType.Date &&
						fromType != ValType.TrueFalse && fromType != ValType.MultipleChoice)
				{
					Component comp = !String.IsNullOrEmpty(item.Name) ? GetComponent(item.Name, CompMask.M_ALL_COMPONENTS & ~(CompMask.M_NULL_MASK)) : null;
					fromType = comp != null && comp is Variable ? comp.ValType : ValType.Text;
				}
				ret = item.Mapping.FromName;
			}
			return ret;
		}

		protected Component GetColLinkedVar(DataBase database, int colNum)
		{
			// colNum is 1-based: column 1 reads Columns[0].
			DataBaseColumn col = database.Columns[colNum - 1];
			return GetComponent(col.LinkedVariable, CompMask.M_ALL_VARIABLES);
		}

		protected virtual bool ParseItem(CParseItem parseItem,
			ParsePurposeType parsePurpose = ParsePurposeType.UndefinedPurpose)
		{
			// InitParser must run before anything else and CleanupParser after; both hooks run
			// even when the parse fails, and the result is true only if no error was recorded.
			InitParser();
			_baseParseItem = _parseItem = parseItem;
			Logger.Log.ParseItem(parseItem?.GetName());
			OnBeginParseItem();
			if (ParsingCompLib())
			{
				ParseCompLib((CompLibParseItem)parseItem, parsePurpose);
			}
			else
			{
				ParseTemplate((TmplParseItem)parseItem, parsePurpose);
			}
			OnEndParseItem();
			CleanupParser();
			return !ErrorSet();
		}

		protected virtual bool ParseTemplate(TmplParseItem tmplParseItem,
			ParsePurposeType parsePurpose = ParsePurposeType.UndefinedPurpose)
		{
			string scriptText;

			Logger.Log.ParseTemplate(tmplParseItem?.GetName(), parsePurpose.ToString());

			// A null processor means GetFormProc has already recorded the error.
			_formProc = GetFormProc(tmplParseItem);
			if (_formProc == null)
				return !ErrorSet();
			// PushInsert pushes the template's context and insert entry; on failure the processor
			// is released here because the release at the end is skipped.
			if (!PushInsert(tmplParseItem, parsePurpose))
			{
				tmplParseItem.ReleaseFormProc(_formProc);
				return !ErrorSet();
			}
			if (OnBeginParseTemplate())
			{
				ParseContext parseContext;
				// One scanner serves every field; SetScanSourceText reloads it for each field.
				_scanner = ScannerFactory.CreateTextScanner("");
				IFormMarker nextFieldMarker = null;
				IFormMarker curFieldMarker = null;
				bool firstField = true;
				// The marker check applies only when the processor's runtime class has exactly
				// this name.
				bool needMarkerLogic = _formProc.GetType().Name == "DocxAsmFormProc";
				if (needMarkerLogic)
				{
					// This is needed for the error condition between page break fields due to re-parse of existing document
					nextFieldMarker = _formProc.AllocMarker();
					curFieldMarker = _formProc.AllocMarker();
				}
				// Each pass handles one field: notify the top context, record the field location
				// for form templates, fetch the text, scan the first token, dispatch through
				// TemplateField, then notify the end. The loop stops at the first error or when no
				// fields remain.
				while (ContParsing() && _formProc.GetNextField())
				{
					parseContext = GetTopParseContext();
					if (parseContext != null)
						parseContext.OnBeginScript();
					if (_parseItem.IsFormTemplateItem())
					{
						String fieldLocation;
						((IGraphicFormProc)_formProc).GetFieldLocation(out fieldLocation);
						if (parseContext != null)
							((GraphicTmplParseContext)parseContext).SetFieldLocation(fieldLocation);
					}
					if (!_formProc.GetFieldText(out scriptText))
					{
						SetError(_formProc.GetErrorText(), NO_SCANNER_POS);
					}
					else
					{
						if (needMarkerLogic)
						{
							_formProc.GetPos(curFieldMarker);

							// After the first field, a current position equal to the one recorded
							// after the previous field means the processor did not move on; that
							// throws an exception instead of setting a parse error, except for an
							// END INSERT field.
							if (!firstField && curFieldMarker.Equals(nextFieldMarker)
								&& scriptText != "END INSERT")
							{
								throw new FormProcException("Document assembly encountered a corrupted field \"" + scriptText + "\". Please check the variable references.");
							}
						}

						SetScanSourceText(scriptText);
						GetNextToken();
						// Kept so OnEndParseTemplateField learns the opening keyword even though
						// TemplateField has moved the token on.
						Token scriptType = _token;
						OnBeginParseTemplateField();
						try
						{
							TemplateField(scriptText);
						}
						catch (EVMEDEX_DIVZERO)
						{
							// A division by zero during evaluation becomes an ordinary parse error
							// at the current token.
							SetError(Resources.FP_ZERO_DIVIDE, GetTokenRange());
						}
						OnEndParseTemplateField(scriptType);
					}
					// Read again because the field may have pushed or popped contexts, as an
					// INSERT or a repeat does.
					parseContext = GetTopParseContext();
					if (ContParsing() && parseContext != null)
						parseContext.OnEndScript();

					if (needMarkerLogic)
						_formProc.GetPos(nextFieldMarker);
					firstField = false;
				}
				_scanner = null;
				OnEndParseTemplate();
			}
			// PopInsert checks that blocks opened in this template were closed before removing its
			// entry; if it succeeded, the checks below catch anything still open, reporting the
			// first of IF, INSERT, REPEAT and SPAN in that order.
			PopInsert();
			if (ContParsing())
			{
				if (GetCondStackDepth() > 0)
				{
					SetError(Resources.DA_EOF_EXPECT_ENDIF, NO_SCANNER_POS);
				}
				else if (GetInsertStackDepth() > 0)
				{
					SetError(Resources.DA_EOF_EXPECT_ENDINSERT, NO_SCANNER_POS);
				}
				else if (GetRepeatStackDepth() > 0)
				{
					SetError(Resources.DA_EOF_EXPECT_ENDREPEAT, NO_SCANNER_POS);
				}
				else if (GetSpanStackDepth() > 0)
				{
					SetError(Resources.DA_EOF_EXPECT_ENDSPAN, NO_SCANNER_POS);
				}
			}
			// Released on both the success and error paths once the insert was pushed.
			tmplParseItem.ReleaseFormProc(_formProc);
			return !ErrorSet();
		}

		protected virtual bool OnBeginParseTemplate()
		{
			return true;
		}

		protected virtual void OnEndParseTemplate()
		{
		}

		protected virtual void OnBeginParseTemplateField()
		{
		}

		protected virtual void OnEndParseTemplateField(Token fieldToken)
		{
		}

		protected virtual bool ParseCompLib(CompLibParseItem compLibParseItem,
			ParsePurposeType parsePurpose = ParsePurposeType.UndefinedPurpose)
		{
			Logger.Log.ParseCompLib(compLibParseItem?.GetName());
			if (OnBeginParseCompLib())
			{
				// Each case fixes the parse context for its kind of item; text, expression and
				// script items are parsed only if their context could be pushed.
				switch (compLibParseItem.ParseItemType)
				{
					case ParseItemType.FirstParseItem:
						OnParseCompLibItem(parsePurpose);
						break;

					case ParseItemType.InterviewItem:
					case ParseItemType.CompItem:
						{
							// An override component, when present, is parsed in place of the
							// item's own component.
							Component component = ((CompParseItem)compLibParseItem).GetOverrideComponent();
							if (component == null)
								component = ((CompParseItem)compLibParseItem).GetItemComponent();
							if (component != null)
							{
								// Interview items reject a computed variable that takes
								// parameters.
								if (compLibParseItem.ParseItemType == ParseItemType.InterviewItem &&
									component.CompType == CompType.compVarType && ((ComputedVariable)component).HasParameters())
								{
									SetError(Resources.DA_COMP_NO_PARAMS_EXPECTED, NO_SCANNER_POS, component.Name);
								}
								else
								{
									OnParseCompItem(component, parsePurpose);
								}
							}
							else
							{
								SetError(Resources.COMP_NOT_FOUND, NO_SCANNER_POS, ((CompParseItem)compLibParseItem).GetCompName());
							}
						}
						break;

					case ParseItemType.CompTextItem:
						{
							CompTextParseItem item = (CompTextParseItem)compLibParseItem;
							// The file path comes from the named component when it exists, and
							// from the item's effective component file path otherwise.
							Component itemComponent = compLibParseItem.ComponentContext.FindComponent(item.GetCompName());
							String compFilePath = itemComponent != null ? compLibParseItem.ComponentContext.GetFilePath(itemComponent) :
								compLibParseItem.EffectiveCmpFilePath;
							ParseContext pc = new CompTextParseContext(compLibParseItem.ItemFilePath, compFilePath,
								item.GetCompName(), item.GetCompType(), item.GetCompPropID(),
																			item.GetPropIndex(), item.GetPropIndex2(), parsePurpose);
							if (PushParseContext(pc))
							{
								OnParseTextItem(item.GetText());
								PopParseContext();
							}
						}
						break;

					case ParseItemType.TextItem:
						{
							ParseContext pc = new TextParseContext(compLibParseItem.ItemFilePath, compLibParseItem.EffectiveCmpFilePath, parsePurpose);
							if (PushParseContext(pc))
							{
								OnParseTextItem(((TextParseItem)compLibParseItem).GetText());
								PopParseContext();
							}
						}
						break;

					case ParseItemType.ExpressionItem:
						{
							ParseContext pc = new ScriptParseContext(compLibParseItem.ItemFilePath, compLibParseItem.EffectiveCmpFilePath, parsePurpose);
							if (PushParseContext(pc))
							{
								OnParseExpressionItem(((ExpressionParseItem)compLibParseItem).GetExpression(),
									((ExpressionParseItem)compLibParseItem).GetExpectedType());
								PopParseContext();
							}
						}
						break;

					case ParseItemType.ScriptItem:
						{
							ParseContext pc = new ScriptParseContext(compLibParseItem.ItemFilePath, compLibParseItem.EffectiveCmpFilePath, parsePurpose);
							// Script items save the script and option-source fields, set the
							// script component and clear the rest, parse, and then restore all
							// four, so the outer parse state is unchanged afterward.
							if (PushParseContext(pc))
							{
								// Store last
								IScriptComponent lastScriptComp = _scriptComp;
								IOptionSourceComponent lastSrcOptComp = _optSrcComp;
								Component[] lastSrcOptCompLocation = _optSrcCompLocation;
								HashSet<Int32> lastSrcOptCompColumns = _optSrcCompColumns;
								// Set up current
								_scriptComp = ((ScriptParseItem)compLibParseItem).GetScriptComponent();
								_optSrcComp = null;
								_optSrcCompLocation = null;
								_optSrcCompColumns = null;
								// Do the parse
								OnParseScriptItem(((ScriptParseItem)compLibParseItem).GetScript(),
									((ScriptParseItem)compLibParseItem).GetCompType());
								// Restore last
								_scriptComp = lastScriptComp;
								_optSrcComp = lastSrcOptComp;
								_optSrcCompLocation = lastSrcOptCompLocation;
								_optSrcCompColumns = lastSrcOptCompColumns;
								PopParseContext();
							}
						}
						break;
				}
				OnEndParseCompLib();
			}
			return !ErrorSet();
		}

		protected virtual bool OnBeginParseCompLib()
		{
			return true;
		}

		protected virtual void OnEndParseCompLib()
		{
		}

		protected virtual void OnParseCompLibItem(
			ParsePurposeType parsePurpose = ParsePurposeType.UndefinedPurpose)
		{
		}

		protected virtual void OnParseCompItem(Component comp,
			ParsePurposeType parsePurpose = ParsePurposeType.UndefinedPurpose)
		{
		}

		protected virtual void OnParseTextItem(String text)
		{
		}

		protected virtual void OnParseExpressionItem(String expression, ValType expectedType)
		{
		}

		protected virtual void OnParseScriptItem(String script, CompType compType)
		{
		}

		protected virtual String ParseTitleText(Component pCmp, String text, BoolRef dotCmdParsed = null,
			ParsePurposeType parsePurpose = ParsePurposeType.UndefinedPurpose)
		{
			// Text with no field marker or backslash needs no parsing and comes back unchanged.
			if (text.IndexOfAny(TextTriggerChars) < 0)
				return text;
			String retText = String.Empty;
			// Once any context beyond a lone plain text context is on the stack, the purpose is
			// fixed to VariableTitle; otherwise the caller's purpose is used. An empty string is
			// returned when the push fails, and the other Parse*Text methods follow the same
			// pattern with their own property and purpose.
			ParseContext pc = new CompTextParseContext(_parseItem.ItemFilePath,
				_parseItem.ComponentContext.GetFilePath(pCmp), pCmp.Name, pCmp.CompType,
				CompPropID.TitleText, -1, -1,
				BasePurposePushed() ? ParsePurposeType.VariableTitle : parsePurpose);
			if (PushParseContext(pc))
			{
				retText = ParseText(text, dotCmdParsed);
				PopParseContext();
			}
			return retText;
		}

		protected virtual String ParsePromptText(Component pCmp, String text, BoolRef dotCmdParsed = null,
			ParsePurposeType parsePurpose = ParsePurposeType.UndefinedPurpose)
		{
			if (text.IndexOfAny(TextTriggerChars) < 0)
				return text;
			String retText = String.Empty;
			ParseContext pc = new CompTextParseContext(_parseItem.ItemFilePath,
				_parseItem.ComponentContext.GetFilePath(pCmp), pCmp.Name, pCmp.CompType,
				CompPropID.PromptText, -1, -1,
				BasePurposePushed() ? ParsePurposeType.VariablePrompt : parsePurpose);
			if (PushParseContext(pc))
			{
				retText = ParseText(text, dotCmdParsed);
				PopParseContext();
			}
			return retText;
		}

		protected virtual String ParseResourceText(Component pCmp, String text, BoolRef dotCmdParsed = null,
			ParsePurposeType parsePurpose = ParsePurposeType.UndefinedPurpose)
		{
			if (text.IndexOfAny(TextTriggerChars) < 0)
				return text;
			String retText = String.Empty;
			ParseContext pc = new CompTextParseContext(_parseItem.ItemFilePath,
				_parseItem.ComponentContext.GetFilePath(pCmp), pCmp.Name, pCmp.CompType,
				CompPropID.ResourceText, -1, -1,
				BasePurposePushed() ? ParsePurposeType.VariableResource : parsePurpose);
			if (PushParseContext(pc))
			{
				retText = ParseText(text, dotCmdParsed);
				PopParseContext();
			}
			return retText;
		}

		protected virtual String ParseMCOptionPromptText(MultipleChoiceVariable mcVar, Int32 index,
			String text, BoolRef dotCmdParsed = null,
			ParsePurposeType parsePurpose = ParsePurposeType.UndefinedPurpose)
		{
			if (text.IndexOfAny(TextTriggerChars) < 0)
				return text;
			String retText = String.Empty;
			ParseContext pc = new CompTextParseContext(_parseItem.ItemFilePath,
				_parseItem.ComponentContext.GetFilePath(mcVar), mcVar.Name, mcVar.CompType,
				CompPropID.MCOptionPromptText, index, -1,
				BasePurposePushed() ? ParsePurposeType.MultipleChoiceOptionPrompt : parsePurpose);
			if (PushParseContext(pc))
			{
				retText = ParseText(text, dotCmdParsed);
				PopParseContext();
			}
			return retText;
		}

		protected virtual String ParseMCOptionResourceText(MultipleChoiceVariable mcVar, Int32 index,
			String text, BoolRef dotCmdParsed = null,
			ParsePurposeType parsePurpose = ParsePurposeType.UndefinedPurpose)
		{
			if (text.IndexOfAny(TextTriggerChars) < 0)
				return text;
			String retText = String.Empty;
			ParseContext pc = new CompTextParseContext(_parseItem.ItemFilePath,
				_parseItem.ComponentContext.GetFilePath(mcVar), mcVar.Name, mcVar.CompType,
				CompPropID.MCOptionResourceText, index, -1,
				BasePurposePushed() ? ParsePurposeType.MultipleChoiceOptionResource : parsePurpose);
			if (PushParseContext(pc))
			{
				retText = ParseText(text, dotCmdParsed);
				PopParseContext();
			}
			return retText;
		}

		protected virtual String ParseMCFormatChoiceText(MultipleChoiceFormat mcFormat, Int32 index,
			String text, BoolRef dotCmdParsed = null,
			ParsePurposeType parsePurpose = ParsePurposeType.UndefinedPurpose)
		{
			if (text.IndexOfAny(TextTriggerChars) < 0)
				return text;
			String retText = String.Empty;
			ParseContext pc = new CompTextParseContext(_parseItem.ItemFilePath,
				_parseItem.ComponentContext.GetFilePath(mcFormat), mcFormat.Name, mcFormat.CompType,
				CompPropID.MCFormatChoiceText, index, -1,
				BasePurposePushed() ? ParsePurposeType.MultipleChoiceFormat : parsePurpose);
			if (PushParseContext(pc))
			{
				retText = ParseText(text, dotCmdParsed);
				PopParseContext();
			}
			return retText;
		}

		/// <param name="unansMergeCount">Count of unanswered conditional merge fields, or null if this information is not needed.</param>
		protected virtual String ParseDBCommandText(DataBase database, String text,
			IntRef unansMergeCount = null, BoolRef dotCmdParsed = null,
			ParsePurposeType parsePurpose = ParsePurposeType.UndefinedPurpose)
		{
			if (text.IndexOfAny(TextTriggerChars) < 0)
				return text;
			String retText = String.Empty;
			ParseContext pc = new CompTextParseContext(_parseItem.ItemFilePath,
				_parseItem.ComponentContext.GetFilePath(database),
				database.Name, database.CompType, CompPropID.DBCommandText, -1, -1,
				BasePurposePushed() ? ParsePurposeType.DatabaseCommand : parsePurpose);
			if (PushParseContext(pc))
			{
				retText = ParseText(text, dotCmdParsed);
				// The count is read before the pop, while the top context is still this one; if an
				// error has emptied the stack, ContParsing is false and the count is not touched.
				if (ContParsing() && unansMergeCount != null)
				{
					pc = GetTopParseContext();
					if (pc != null)
						unansMergeCount.Value = ((CompTextParseContext)pc).GetUnansMergeCount();
					else
						unansMergeCount.Value = 0;
				}
				PopParseContext();
			}
			return retText;
		}

		protected virtual String ParseRepeatTitleText(Dialog varList, String text, BoolRef dotCmdParsed = null,
			ParsePurposeType parsePurpose = ParsePurposeType.UndefinedPurpose)
		{
			if (text.IndexOfAny(TextTriggerChars) < 0)
				return text;
			String retText = String.Empty;
			ParseContext pc = new CompTextParseContext(_parseItem.ItemFilePath,
				_parseItem.ComponentContext.GetFilePath(varList), varList.Name, varList.CompType,
				CompPropID.DIRepeatTitleText, -1, -1,
				BasePurposePushed() ? ParsePurposeType.DialogRepeatTitle : parsePurpose);
			if (PushParseContext(pc))
			{
				retText = ParseText(text, dotCmdParsed);
				PopParseContext();
			}
			return retText;
		}

		protected virtual String ParseAddIterationButtonText(Dialog varList, String text, BoolRef dotCmdParsed = null,
			ParsePurposeType parsePurpose = ParsePurposeType.UndefinedPurpose)
		{
			if (text.IndexOfAny(TextTriggerChars) < 0)
				return text;
			String retText = String.Empty;
			ParseContext pc = new CompTextParseContext(_parseItem.ItemFilePath,
				_parseItem.ComponentContext.GetFilePath(varList), varList.Name, varList.CompType,
				CompPropID.DIAddIterationButtonText, -1, -1,
				BasePurposePushed() ? ParsePurposeType.DialogAddIterationButtonText : parsePurpose);
			if (PushParseContext(pc))
			{
				retText = ParseText(text, dotCmdParsed);
				PopParseContext();
			}
			return retText;
		}

		protected virtual String ParseLiteralText(String text)
		{
			if (text.IndexOfAny(TextTriggerChars) < 0)
				return text;
			// No new context is pushed: the top context is only told that a literal text starts
			// and ends, and paragraph marks are left unconverted.
			ParseContext parseContext = GetTopParseContext();
			if (parseContext != null)
				parseContext.OnBeginText();
			String returnText = ParseText(text, null, false);
			parseContext = GetTopParseContext();
			// OnEndText is skipped after an error, since SetError has emptied the context stack.
			if (ContParsing() && parseContext != null)
				parseContext.OnEndText();
			return returnText;
		}

		protected virtual String ParseText(String text, BoolRef dotCmdParsed = null,
			bool convertParaMarks = true)
		{
			String ret = String.Empty;
			// The enclosing parse's processor, scanner and token are saved so the nested text
			// parse can reuse the same fields; they are put back at the end.
			IFormProc lastFormProc = _formProc;
			IScanner lastScanner = _scanner;
			Token lastToken = _token;
			// Depths taken before parsing, to check afterward that the text closed every IF and
			// REPEAT it opened.
			Int32 condDepth = GetCondStackDepth();
			Int32 repeatDepth = GetRepeatStackDepth();
			if (_formProcFactory == null)
			{
				_formProcFactory = CFormProcFactory.CreateFormProcFactory();
				if (_formProcFactory == null)
				{
					SetError(Resources.OUT_OF_MEMORY, NO_SCANNER_POS);
					return ret;
				}
			}
			try
			{
				// Any exception while building the processor becomes the parse error, using its
				// message.
				_formProc = _formProcFactory.CreateFormProcFromString(text, convertParaMarks);
			}
			catch (Exception e)
			{
				SetError(e.Message, NO_SCANNER_POS);
				return ret;
			}
			if (OnBeginParseText())
			{
				_scanner = ScannerFactory.CreateTextScanner("");
				// Reset before the field pass and again before stripping, because the field pass
				// reads through to the end.
				_formProc.Reset();
				ParseTextFields(dotCmdParsed);
				if (ContParsing())
				{
					StringBuilder strBuilder = new StringBuilder();
					String newText;

					_formProc.Reset();
					// StripFile hands back the text in pieces until it reports EOF; the joined
					// pieces are the result, which stays empty when an error occurred.
					while (((ITextFormProc)_formProc).StripFile(out newText) != FilePosFlags.EOF)
						strBuilder.Append(newText);
					ret = strBuilder.ToString();
				}
				OnEndParseText();
			}
			_formProcFactory.FreeFormProc(_formProc);
			// If the text changed the IF depth, a positive depth reports the innermost open IF at
			// its opening position, and a depth of zero reports a missing END IF without a
			// position. For example entering at depth 0 with text holding only an IF field leaves
			// depth 1, so the error points at that IF.
			if (condDepth != GetCondStackDepth())
			{
				if (GetCondStackDepth() > 0)
				{
					SetError(Resources.DA_NO_MATCHING_ENDIF, GetTopCondOrigin());
				}
				else
				{
					SetError(Resources.DA_EXPECT_ENDIF, NO_SCANNER_POS);
				}
			}
			else if (repeatDepth != GetRepeatStackDepth())
			{
				if (GetRepeatStackDepth() > 0)
				{
					SetError(Resources.DA_NO_MATCHING_ENDREPEAT, GetTopRepeatOrigin());
				}
				else
				{
					SetError(Resources.DA_EXPECT_ENDREPEAT, NO_SCANNER_POS);
				}
			}
			// Restored even after an error so the caller continues with its own scanner, token and
			// processor.
			_scanner = lastScanner;
			_token = lastToken;
			_formProc = lastFormProc;
			return ret;
		}

		protected virtual void ParseTextFields(BoolRef escapedFieldMarkerParsed = null)
		{
			ITextFormProc txtForm = (ITextFormProc)_formProc;
			TEXT_CODE code;
			Char ch;
			code = txtForm.ReadNextCode(out ch);
			while (ContParsing() && code != TEXT_CODE._EOF)
			{
				if (code == TEXT_CODE._BF)
				{
					// Two field-begin codes in a row escape the field: the second is consumed, the
					// field stays literal text, and the caller is told through
					// escapedFieldMarkerParsed.
					if (txtForm.PeekAtNextCode() == TEXT_CODE._BF)
					{
						// HDPL209
						// Found two chevrons in a row. This means that we are deliberately escaping the script contained within.
						// We will stop processing script and treat the whole script as literal text.
						if (escapedFieldMarkerParsed != null)
							escapedFieldMarkerParsed.Value = true;
						// HDPL209
						txtForm.ReadNextCode();
					}
					else
					{
						// Back up before the field's opening marker
						txtForm.ReadPrevCode();

						// Get the field text
						String fieldText;
						// A field whose text cannot be read stops the loop, with the error placed
						// at the current token range.
						if (!txtForm.GetFieldText(out fieldText))
						{
							SetError(txtForm.GetErrorText(), GetTokenRange());
							break;
						}
						// If parsing a literal text string, signal OnBeginScript
						ParseContext parseContext = GetTopParseContext();
						if (parseContext != null)
							parseContext.OnBeginScript();

						// Set the scanner to the field text
						SetScanSourceText(fieldText);

						// Get the first token in the script
						GetNextToken();

						// Parse the field
						OnBeginParseTextField();
						try
						{
							TextField();
						}
						catch (EVMEDEX_DIVZERO)
						{
							SetError(Resources.FP_ZERO_DIVIDE, GetTokenRange());
						}
						OnEndParseTextField();
						// If parsing a literal text string, signal OnEndScript
						parseContext = GetTopParseContext();
						if (ContParsing() && parseContext != null)
							parseContext.OnEndScript();
					}
				}
				else if (code == TEXT_CODE._ASC && ch == '\\' && txtForm.PeekAtNextCode(out ch) == TEXT_CODE._ASC)
				{
					// A backslash followed by r or t is replaced in place: markers bracket the two
					// characters, they are deleted, and a hard return or tab is inserted, so a\tb
					// becomes a, tab, b. Any other character after a backslash is left as written.
					if (ch == 'r' || ch == 't')
					{
						IFormMarker pMarkBegin = txtForm.AllocMarker();
						if (pMarkBegin != null)
						{
							txtForm.ReadPrevCode();
							txtForm.GetPos(pMarkBegin);
							txtForm.ReadNextCode();
							txtForm.ReadNextCode();
							IFormMarker pMarkEnd = txtForm.AllocMarker();
							if (pMarkEnd != null)
							{
								txtForm.GetPos(pMarkEnd);
								txtForm.Delete(pMarkBegin, pMarkEnd);
								if (ch == 'r')
								{
									txtForm.Insert(TEXT_CODE._HRT);
								}
								else
								{
									txtForm.Insert(TEXT_CODE._TAB);
								}
								txtForm.FreeMarker(pMarkEnd);
							}
							else
							{
								SetError(Resources.OUT_OF_MEMORY, NO_SCANNER_POS);
							}
							txtForm.FreeMarker(pMarkBegin);
						}
						else
						{
							SetError(Resources.OUT_OF_MEMORY, NO_SCANNER_POS);
						}
					}
				}
				// The next code is read after every branch, including after an inserted code.
				code = txtForm.ReadNextCode(out ch);
			}
		}

		protected virtual bool OnBeginParseText()
		{
			return true;
		}

		protected virtual void OnEndParseText()
		{
		}

		protected virtual void OnBeginParseTextField()
		{
		}

		protected virtual void OnEndParseTextField()
		{
		}

		protected virtual void TemplateField(String fieldText)
		{
			Logger.Log.BaseTemplateField(fieldText);
			// Leave _stats undefined in the base method because we don't know which base method we're running;
			// a derived class will set up the metadata and then call the base method to do the parsing.
			_stats?.TemplateField();
			// Dispatches on the field's first token. IF-family keywords and NEXT or END REPEAT
			// pass through a pre-parser first, which checks nesting against the block stacks and
			// updates them; the field handler runs only when that succeeds.
			switch (_token)
			{
				case Token.askTkn:
					AskField();
					break;

				case Token.assembleTkn:
					AssembleField();
					break;

				case Token.decrementTkn:
					DecrementField();
					break;

				case Token.ifTkn:
					if (PreParseIf())
					{
						IfField();
					}
					break;

				case Token.elseIfTkn:
					if (PreParseElseIf())
					{
						ElseIfField();
					}
					break;

				case Token.elseTkn:
					if (PreParseElse())
					{
						ElseField();
					}
					break;

				case Token.endIfTkn:
					if (PreParseEndIf())
					{
						EndIfField();
					}
					break;

				case Token.incrementTkn:
					IncrementField();
					break;

				case Token.insertTkn:
					InsertField();
					break;

				case Token.endInsertTkn:
					EndInsertField();
					break;

				case Token.playTkn:
					PlayField();
					break;

				case Token.setTkn:
					SetField();
					break;

				case Token.languageTkn:
					LanguageField();
					break;

				case Token.repeatTkn:
					// A REPEAT that RepeatField accepts also opens a repeat level in the top parse
					// context; NEXT resets that level and END REPEAT closes it.
					if (RepeatField())
						PushRepeatParseContext();
					break;

				case Token.nextTkn:
					if (PreParseNextRepeat())
					{
						NextField();
						ResetTopRepeatParseContext();
					}
					break;

				case Token.endRepeatTkn:
					if (PreParseNextRepeat())
					{
						EndRepeatField();
						PopRepeatParseContext();
					}
					break;

				case Token.paraNum2Tkn:
				case Token.paraNum1Tkn:
				case Token.paraNum3Tkn:
				case Token.paraNum4Tkn:
				case Token.paraNum5Tkn:
				case Token.paraNum6Tkn:
				case Token.paraNum7Tkn:
				case Token.paraNum8Tkn:
				case Token.paraNum9Tkn:
					ParaNumField();
					break;

				case Token.debugTkn:
					DebugField();
					break;

				// In a non-text document a SPAN field is handled as a merge field; in text it is a
				// dot command if the token is one, or a span if PreParseSpan allows it.
				case Token.spanTkn:
					// This case logic is exactly the same as the script code in the default case.
					// It will remain here to make the distinction of what happens in each case easier.
					if (_formProc.GetClass() != FORMPROC_CLASS.FC_TEXT)
						MergeField();
					else if (IsTokenDotCmd())
						DotCommandField();
					else if (PreParseSpan())
						SpanField();
					break;

				case Token.endSpanTkn:
					// This case logic is exactly the same as the script code in the default case.
					// It will remain here to make the distinction of what happens in each case easier.
					if (_formProc.GetClass() != FORMPROC_CLASS.FC_TEXT)
						MergeField();
					else if (IsTokenDotCmd())
						DotCommandField();
					else if (PreParseEndSpan())
						EndSpanField();
					break;

				case Token.headerTkn:
				case Token.footerTkn:
					// Nothing is done with these fields.
					break;

				default:
					// Only text-class processors recognize dot commands here; every other
					// unhandled field is a merge field.
					if (_formProc.GetClass() == FORMPROC_CLASS.FC_TEXT && IsTokenDotCmd())
						DotCommandField();
					else
						MergeField();
					break;
			}
			// After the handler only end of source or a trailing comment may remain; anything else
			// is reported as an unexpected token where the field end was expected.
			if (ContParsing() && _token != Token.endOfSrcTkn && _token != Token.commentTkn)
			{
				SetSyntaxError(Resources.DA_EXPECT_FIELD_END);
			}
		}

		protected virtual void TextField()
		{
			// Dot commands are tested before the keyword switch, and INSERT, END INSERT, PLAY,
			// SPAN, END SPAN and header or footer keywords have no case here, so when they are not
			// dot commands they go to MergeField.
			if (IsTokenDotCmd())
			{
				DotCommandField();
			}
			else
			{
				// Default token processing
				switch (_token)
				{
					case Token.askTkn:
						AskField();
						break;

					case Token.assembleTkn:
						AssembleField();
						break;

					case Token.decrementTkn:
						DecrementField();
						break;

					case Token.ifTkn:
						if (PreParseIf())
						{
							IfField();
						}
						break;

					case Token.elseIfTkn:
						if (PreParseElseIf())
						{
							ElseIfField();
						}
						break;

					case Token.elseTkn:
						if (PreParseElse())
						{
							ElseField();
						}
						break;

					case Token.endIfTkn:
						if (PreParseEndIf())
						{
							EndIfField();
						}
						break;

					case Token.incrementTkn:
						IncrementField();
						break;

					case Token.setTkn:
						SetField();
						break;

					case Token.languageTkn:
						LanguageField();
						break;

					case Token.repeatTkn:
						if (RepeatField())
							PushRepeatParseContext();
						break;

					case Token.nextTkn:
						if (PreParseNextRepeat())
						{
							NextField();
							ResetTopRepeatParseContext();
						}
						break;

					case Token.endRepeatTkn:
						if (PreParseNextRepeat())
						{
							EndRepeatField();
							PopRepeatParseContext();
						}
						break;

					case Token.paraNum2Tkn:
					case Token.paraNum1Tkn:
					case Token.paraNum3Tkn:
					case Token.paraNum4Tkn:
					case Token.paraNum5Tkn:
					case Token.paraNum6Tkn:
					case Token.paraNum7Tkn:
					case Token.paraNum8Tkn:
					case Token.paraNum9Tkn:
						ParaNumField();
						break;

					case Token.debugTkn:
						DebugField();
						break;

					default:
						MergeField();
						break;
				}
			}
			if (ContParsing() && _token != Token.endOfSrcTkn && _token != Token.commentTkn)
			{
				SetSyntaxError(Resources.DA_EXPECT_FIELD_END);
			}
		}

		protected virtual void DotCommandField()
		{
			String syntaxErrorText;
			// ParseDotCommand consumes the command and its argument; only its error text becomes a
			// syntax error here.
			if (!ParseDotCommand(out syntaxErrorText))
			{
				SetSyntaxError(syntaxErrorText);
			}
		}

		protected virtual Component ParseComponent(CompMask compMask, String compName = null)
		{
			Component comp = null;
			// A component reference must be an identifier token; compName, when given, is looked
			// up in place of the token text, which ParseFormat uses for names with a prefix
			// removed.
			if (_token != Token.identTkn)
			{
				SetSyntaxError(GetCompExpectedText(compMask));
			}
			else
			{
				String compText = String.IsNullOrEmpty(compName) ? GetTokenText() : compName;
				comp = GetComponent(compText, compMask);
				if (comp == null)
				{
					// Three outcomes: a name unknown everywhere with a mask inside
					// M_VAR_OPERAND_COMPS gives component-not-found; unknown with a wider mask
					// gives an expected-kind syntax error; a name of the wrong kind gives a
					// message built as if a variable token were found, followed by the expected
					// kinds.
					if (GetComponent(compText, CompMask.M_ALL_COMPONENTS) == null)
					{
						if ((compMask & ~M_VAR_OPERAND_COMPS) == 0)
							SetError(Resources.DA_COMP_NOT_FOUND, GetTokenRange(), compText);
						else
							SetSyntaxError(GetCompExpectedText(compMask));
					}
					else
					{
						String s = BuildSyntaxErrorMsg(Token.varTkn);
						s += GetCompExpectedText(compMask);
						SetError(s, GetTokenRange());
					}
				}
			}
			return comp;
		}

		protected virtual String GetCompExpectedText(CompMask compMask)
		{
			// Creates a string of the form:
			//     expecting variable list, expecting numeric variable, or expecting text variable
			//
			CompMask compMaskOriginal = compMask;
			String s = Resources.WHEN_EXPECTING;

			// remove undefined comp from error message
			int cAdded = 0;
			int cNonDerived = 0;
			// Record and multiple-choice variable bits are left out of the list; if that leaves
			// nothing, the incoming mask without the null bit is used instead.
			compMask &= ~(CompMask.M_RECORD_VAR | CompMask.M_MULT_CHOICE_VAR | CompMask.M_NULL_MASK);
			if (compMask == CompMask.M_NULL_MASK)
				compMask = compMaskOriginal & ~((CompMask.M_NULL_MASK));

			// Types are added in s_sortedCompTypes order, each preceded by a space and all but the
			// first also by a comma.
			foreach (CompType compType in s_sortedCompTypes)
			{
				if (compType != CompType.lastType &&
						(Component.CompTypeToMask(compType) & compMask) != 0)
				{
					if (cAdded > 0)
						s += ",";
					s += " ";
					s += Component.CompTypeName(compType);
					cAdded++;
					if ((int)compType < (int)CompType.compVarType)
						cNonDerived++;
				}
			}
			// With two or more names the last comma is joined with WHEN_EXPECTING2: for two names
			// the comma is dropped (" A" + WHEN_EXPECTING2 + " B"), for three or more it is kept
			// (" A, B," + WHEN_EXPECTING2 + " C").
			if (cAdded > 1)
			{
				int ich = s.LastIndexOf(',');
				if (ich >= 0)
					s = s.Substring(0, cAdded > 2 ? ich + 1 : ich) + Resources.WHEN_EXPECTING2 + s.Substring(ich + 1);
			}

			// WHEN_EXPECTING4 ends the message only when every listed type has an enum value below
			// compVarType; otherwise, and when nothing was listed, WHEN_EXPECTING3 is used.
			if (cNonDerived > 0 && cNonDerived == cAdded) // expecting one or more specific variable types (or expecting a variable component type)
				s += Resources.WHEN_EXPECTING4;
			else
				s += Resources.WHEN_EXPECTING3; // expecting a component

			return s;
		}

		protected virtual Value Script(IScriptComponent scriptComp,
			ParsePurposeType parsePurpose = ParsePurposeType.UndefinedPurpose)
		{
			Value returnValue = null;
			ParseContext pc = new CompScriptParseContext(_parseItem.ItemFilePath,
				_parseItem.ComponentContext.GetFilePath((Component)scriptComp), scriptComp.Name,
				scriptComp.CompType, -1, -1, parsePurpose);
			// A failed push has already recorded an error; the result is then a NoneValue for a
			// computed variable with no result type and an UnansweredValue for anything else.
			if (!PushParseContext(pc))
			{
				if (scriptComp.CompType == CompType.compVarType &&
						scriptComp.ValType == ValType.None)
				{
					returnValue = new NoneValue();
				}
				else
				{
					returnValue = new UnansweredValue();
				}
			}
			else
			{
				// Store the last globals.
				IScanner lastScanner = _scanner;
				Token lastToken = _token;
				// The scanner is built from the component's own script, which is why the caller's
				// scanner and token are put back at the end.
				_scanner = CreateScriptScanner(scriptComp);
				IScriptComponent lastScriptComp = _scriptComp;
				IOptionSourceComponent lastOptSrcComp = _optSrcComp;
				Component[] lastOptSrcCompLocation = _optSrcCompLocation;
				HashSet<Int32> lastOptSrcCompColumns = _optSrcCompColumns;
				Value lastCompVarResult = _compVarResult;
				ValType lastCompVarType = _compVarType;
				Value lastVariableListErrorText = _variableListErrorText;
				// Depths recorded to check that the script closes every IF, REPEAT and WHILE it
				// opens; only the first mismatch, in that order, is reported.
				Int32 condDepth = GetCondStackDepth();
				Int32 repeatDepth = GetRepeatStackDepth();
				Int32 whileDepth = GetWhileStackDepth();

				_scriptComp = scriptComp;
				_optSrcComp = null;
				_optSrcCompLocation = null;
				_optSrcCompColumns = null;
				_compVarType = ValType.Unanswered;
				// Reads the script's first token before the handler runs.
				GetNextToken();
				if (scriptComp.CompType == CompType.compVarType)
				{
					// This seed is what the script returns if it never assigns a result.
					if (scriptComp.ValType == ValType.None)
						_compVarResult = new NoneValue();
					else
						_compVarResult = new UnansweredValue();
					_variableListErrorText = null;
					CompVarScript((ComputedVariable)scriptComp);
					returnValue = _compVarResult;
				}
				else
				{
					_compVarResult = null;
					_variableListErrorText = new UnansweredValue();
					// Dialog scripts produce no value, so returnValue stays null for them.
					DialogScript((Dialog)scriptComp);
					_variableListErrorText = null;
				}

				// Check if the conditional, repeat, or while statements in the script are closed.
				if (condDepth != GetCondStackDepth())
				{
					SetSyntaxError(Resources.DA_EXPECT_ENDIF);
				}
				else if (repeatDepth != GetRepeatStackDepth())
				{
					SetSyntaxError(Resources.DA_EXPECT_ENDREPEAT);
				}
				else if (whileDepth != GetWhileStackDepth())
				{
					SetSyntaxError(Resources.DA_EXPECT_ENDWHILE);
				}

				// Restore the last globals.
				_variableListErrorText = lastVariableListErrorText;
				_compVarType = lastCompVarType;
				_compVarResult = lastCompVarResult;
				_scriptComp = lastScriptComp;
				_optSrcComp = lastOptSrcComp;
				_optSrcCompLocation = lastOptSrcCompLocation;
				_optSrcCompColumns = lastOptSrcCompColumns;
				_scanner = lastScanner;
				_token = lastToken;

				// Popped last, after the fields are restored; if an error emptied the context
				// stack, PopParseContext does nothing.
				PopParseContext();
			}
			return returnValue;
		}

		protected virtual IScanner CreateScriptScanner(IScriptComponent scriptComp)
		{ // Allow derived classes to create something else
			return ScannerFactory.CreateTextScanner(scriptComp.Script);
		}

		protected virtual void Statements()
		{
			bool exitLoop = false;
			// Runs statements until end of source, an error, or a closing keyword. ELSE IF, ELSE,
			// END IF, END REPEAT and END WHILE end the loop after their pre-parser, leaving the
			// token unconsumed for the caller.
			while (ContParsing() && !exitLoop && _token != Token.endOfSrcTkn)
			{
				switch (_token)
				{
					case Token.addTkn:
						AddStatement();
						break;

					case Token.askTkn:
						AskStatement();
						break;

					case Token.assembleTkn:
						// ASSEMBLE and INSERT are allowed only in computed-variable scripts, LIMIT
						// and the visibility modifiers only in dialog scripts, and REPEAT is
						// refused in dialog scripts.
						if (ParsingCompVarScript())
						{
							AssembleStatement();
						}
						else
						{
							SetError(Resources.KEYWORD_IN_COMPVAR_ONLY, GetTokenRange(), GetTokenText());
						}
						break;

					case Token.clearTkn:
						ClearStatement();
						break;

					case Token.commentTkn:
						CommentStatement();
						break;

					case Token.decrementTkn:
						DecrementStatement();
						break;

					case Token.eraseTkn:
						EraseStatement();
						break;

					case Token.expressionPHolderTkn:
						SetSyntaxError(Resources.EXPECTING_EXPRESSION);
						break;

					case Token.ifTkn:
						if (PreParseIf())
						{
							IfStatement();
						}
						break;

					case Token.elseIfTkn:
						PreParseElseIf();
						exitLoop = true;
						break;

					case Token.elseTkn:
						PreParseElse();
						exitLoop = true;
						break;

					case Token.endIfTkn:
						// Only END IF pops the condition entry here; ELSE IF and ELSE leave it in
						// place.
						PreParseEndIf();
						exitLoop = true;
						break;

					case Token.incrementTkn:
						IncrementStatement();
						break;

					case Token.insertTkn:
						if (ParsingCompVarScript())
						{
							InsertStatement();
						}
						else
						{
							SetError(Resources.KEYWORD_IN_COMPVAR_ONLY, GetTokenRange(), GetTokenText());
						}
						break;

					case Token.limitTkn:
						if (ParsingDialogScript())
						{
							LimitStatement();
						}
						else
						{
							SetError(Resources.KEYWORD_IN_DIALOG_ONLY, GetTokenRange(), GetTokenText());
						}
						break;

					case Token.repeatTkn:
						if (ParsingDialogScript())
						{
							SetError(Resources.DA_NO_NESTED_REPEATS_IN_DLG, GetTokenRange());
						}
						else
						{
							RepeatStatement();
						}
						break;

					case Token.endRepeatTkn:
						if (PreParseNextRepeat())
						{
							exitLoop = true;
						}
						break;

					case Token.endWhileTkn:
						if (PreParseNextWhile())
						{
							exitLoop = true;
						}
						break;

					case Token.setTkn:
						SetStatement();
						break;

					case Token.stepTkn:
						StepStatement();
						break;

					case Token.whileTkn:
						WhileStatement();
						break;

					case Token.debugTkn:
						DebugStatement();
						break;

					case Token.answeredTkn:
					case Token.grayTkn:
					case Token.ungrayTkn:
					case Token.hideTkn:
					case Token.requireTkn:
					case Token.concealTkn:
					case Token.exposeTkn:
					case Token.showTkn:
						if (ParsingDialogScript())
						{
							VariableModifierStatement();
						}
						else
						{
							SetError(Resources.KEYWORD_IN_DIALOG_ONLY, GetTokenRange(), GetTokenText());
						}
						break;

					default:
						ExpressionStatement();
						break;
				}
			}
		}

		protected virtual void CommentStatement()
		{
			// Skip over it
			GetNextToken();
		}

		protected virtual Value Operand(ValType expectedValType)
		{
			Value operand = null;
			switch (_token)
			{
				case Token.textTkn:
					operand = TextLitOperand();
					break;

				case Token.decimalTkn:
					operand = DecimalLitOperand();
					break;

				case Token.integerTkn:
					operand = IntegerLitOperand();
					break;

				case Token.trueTkn:
				case Token.falseTkn:
					operand = BooleanLitOperand();
					break;

				case Token.varTkn:
				case Token.identTkn:
					operand = VariableOperand();
					break;

				case Token.leftParenTkn: //Parens
					operand = ParensOperand(expectedValType);
					break;

				case Token.leftBraceTkn: //Record literal
					operand = RecordLiteralOperand();
					break;

				case Token.leftSqrBrktTkn: //List literal
					operand = ListLiteralOperand();
					break;

				case Token.resultTkn:
					// RESULT is accepted only inside a computed-variable script whose result type
					// is not None.
					if (!ParsingCompVarScript())
						SetError(Resources.KEYWORD_IN_COMPVAR_ONLY, GetTokenRange(), GetTokenText());
					else if (_scriptComp != null && _scriptComp.CompType == CompType.compVarType &&
										_scriptComp.ValType == ValType.None)
					{
						SetError(Resources.KEYWORD_IN_COMPVAR_WITH_RESULTTYPE_ONLY, GetTokenRange(), GetTokenText());
					}
					else
					{
						operand = ResultOperand();
					}
					break;

				case Token.errorTextTkn:
					if (ParsingDialogScript())
					{
						operand = ErrorTextOperand();
					}
					else
					{
						SetError(Resources.KEYWORD_IN_DIALOG_ONLY, GetTokenRange(), GetTokenText());
					}
					break;

				case Token.unansweredTkn:
					operand = UnansweredOperand();
					break;

				case Token.counterTkn:
					operand = CounterOperand();
					break;

				case Token.piTkn:
					operand = PiOperand();
					break;

				case Token.tauTkn:
					operand = TauOperand();
					break;

				case Token.paraNum2Tkn:
				case Token.paraNum1Tkn:
				case Token.paraNum3Tkn:
				case Token.paraNum4Tkn:
				case Token.paraNum5Tkn:
				case Token.paraNum6Tkn:
				case Token.paraNum7Tkn:
				case Token.paraNum8Tkn:
				case Token.paraNum9Tkn:
					operand = ParaNumOperand();
					break;

				case Token.myTkn:
					operand = MyOperand();
					break;

				case Token.answerFileTkn:
				case Token.answerFileNameTkn:
					operand = AnswerFileOperand();
					break;

				case Token.languageTkn:
					operand = LanguageOperand();
					break;

				case Token.absValueTkn:
					operand = AbsoluteValueFunction();
					break;
				case Token.ageTkn:
					operand = AgeFunction();
					break;
				case Token.answeredTkn:
					operand = AnsweredFunction();
					break;
				case Token.countTkn:
					// COUNT and SUM are refused in dialog scripts with the function name in the
					// message.
					if (ParsingDialogScript())
					{
						SetError(Resources.NOT_ALLOWED_IN_DLG_SCRIPT, GetTokenRange(), "COUNT");
						operand = null;
					}
					else
					{
						operand = CountFunction();
					}
					break;
				case Token.dateOfTkn:
					operand = DateOfFunction();
					break;
				case Token.dayOfTkn:
					operand = DayOfFunction();
					break;
				case Token.dayOfWeekTkn:
					operand = DayOfWeekFunction();
					break;
				case Token.daysFromTkn:
					operand = DaysFromFunction();
					break;
				case Token.expressionPHolderTkn:
					// Mark all text up through here as part of the error range so the user
					// knows that the item is invalid. Otherwise the content will be
					// included in the literal text of the generated item.
					SetSyntaxError(Resources.EXPECTING_EXPRESSION);
					operand = null;
					break;
				case Token.firstTkn:
					operand = FirstFunction();
					break;
				case Token.formatTkn:
					operand = FormatFunction();
					break;
				case Token.literalPHolderTkn:
					// Mark all text up through here as part of the error range so the user
					// knows that the item is invalid. Otherwise the content will be
					// included in the literal text of the generated item.
					SetSyntaxError(Resources.EXPECTING_EXPRESSION);
					operand = null;
					break;
				case Token.integerFuncTkn:
					operand = IntegerFunction();
					break;
				case Token.lastTkn:
					operand = LastFunction();
					break;
				case Token.lengthTkn:
					operand = LengthFunction();
					break;
				case Token.maxTkn:
					operand = MaxFunction();
					break;
				case Token.midTkn:
					operand = MidFunction();
					break;
				case Token.minTkn:
					operand = MinFunction();
					break;
				case Token.monthOfTkn:
					operand = MonthOfFunction();
					break;
				case Token.monthsFromTkn:
					operand = MonthsFromFunction();
					break;
				case Token.otherTkn:
					operand = OtherFunction();
					break;
				case Token.powerTkn:
					operand = PowerFunction();
					break;
				case Token.expTkn:
					operand = ExpFunction();
					break;
				case Token.lnTkn:
					operand = LnFunction();
					break;
				case Token.logTkn:
					operand = LogFunction();
					break;
				case Token.sqrtTkn:
					operand = SqrtFunction();
					break;
				case Token.floorTkn:
					operand = FloorFunction();
					break;
				case Token.ceilingTkn:
					operand = CeilingFunction();
					break;
				case Token.futureValueTkn:
					operand = FutureValueFunction();
					break;
				case Token.presentValueTkn:
					operand = PresentValueFunction();
					break;
				case Token.rateTkn:
					operand = RateFunction();
					break;
				case Token.termTkn:
					operand = TermFunction();
					break;
				case Token.paymentTkn:
					operand = PaymentFunction();
					break;
				case Token.replaceTkn:
					operand = ReplaceFunction();
					break;
				case Token.roundTkn:
					operand = RoundFunction();
					break;
				case Token.selectionTkn:
					operand = SelectionFunction();
					break;
				case Token.spaceTkn:
					operand = SpaceFunction();
					break;
				case Token.stripTkn:
					operand = StripFunction();
					break;
				case Token.trimTkn:
					operand = TrimFunction();
					break;
				case Token.sumTkn:
					if (ParsingDialogScript())
					{
						SetError(Resources.NOT_ALLOWED_IN_DLG_SCRIPT, GetTokenRange(), "SUM");
						operand = null;
					}
					else
					{
						operand = SumNumFunction();
					}
					break;
				case Token.todayTkn:
					operand = TodayFunction();
					break;
				case Token.truncateTkn:
					operand = TruncateFunction();
					break;
				case Token.unionTkn:
					operand = UnionFunction();
					break;
				case Token.valueTkn:
					operand = ValueFunction();
					break;
				case Token.yearOfTkn:
					operand = YearOfFunction();
					break;
				case Token.yearsFromTkn:
					operand = YearsFromFunction();
					break;
				case Token.remainderTkn:
					operand = RemainderFunction();
					break;
				case Token.positionTkn:
					operand = PositionFunction();
					break;
				case Token.zeroTkn:
					operand = ZeroFunction();
					break;

				default:
					// Language codes are operands.
					if (IsLanguageCodeToken(_token))
						operand = LanguageCodeOperand();
					break;
			} // case switch end

			// Error check result
			if (ContParsing() && operand == null)
			{
				// A null operand with no error yet gets a message chosen by context: callers
				// accepting any type get expecting-expression, an identifier gets
				// component-not-found, and otherwise the message names the expected type. If a
				// handler already set an error, nothing is added.
				if (expectedValType == ValType.Unanswered)
				{
					SetSyntaxError(Resources.EXPECTING_EXPRESSION);
				}
				else if (_token == Token.varTkn || _token == Token.identTkn)
				{
					SetError(Resources.DA_COMP_NOT_FOUND, GetTokenRange(), GetTokenText());
				}
				else
				{
					SetSyntaxError(String.Format(Resources.EXPECTING_VALUE, Value.ValueName(expectedValType)));
				}
			}
			return operand;
		}

		private static bool IsLanguageCodeToken(Token token)
		{
			// The 25 tokens after languageTkn qualify; languageTkn itself does not.
			return token > Token.languageTkn && token <= Token.languageTkn + LANGUAGE_CODE_COUNT;
		}

		protected virtual Value ParensOperand(ValType expectedValType)
		{
			// Skip over the '('
			GetNextToken();
			// Evaluate the parenthesized expression
			Value operand = OrExpression(expectedValType);
			// The inner expression is parsed at the OR level with the caller's expected type; a
			// missing ')' reports an error and turns the result into null.
			if (operand != null)
			{
				// Need closing ')'
				if (_token != Token.rightParenTkn)
				{
					SetSyntaxError(Resources.R_PAREN_EXPECTED);
					operand = null;
				}
				else
				{
					// Skip over the ')'
					GetNextToken();
				}
			}
			return operand;
		}

		/// <summary>
		/// Hooks called by RecordLiteralOperand around the literal and each field expression; the
		/// base versions do nothing.
		/// </summary>
		protected virtual void BeginRecordLiteral() { }
		protected virtual void BeginRecordLiteralExpression(String fieldName) { }
		protected virtual void EndRecordLiteralExpression() { }
		protected virtual void EndRecordLiteral(Int32 fieldCount) { }

		protected Value RecordLiteralOperand()
		{
			HashSet<String> fieldNames = new HashSet<String>();
			List<Tuple<String, Value>> fieldValues = new List<Tuple<String, Value>>();

			// Skip over the '{'
			GetNextNonCommentToken();
			BeginRecordLiteral();
			// Parses { name: expr, ... } into a RecordValue in source order: { a: 1, b: "x" }
			// gives two fields and {} an empty record. Any error returns null at once, leaving the
			// literal partly consumed.
			while (_token != Token.rightBraceTkn)
			{
				// Characters come through as expression tokens, so just require a name token
				if (_token != Token.identTkn)
				{
					SetSyntaxError(Resources.EXPECTING_RECORD_FIELD_NAME);
					return null;
				}

				String fieldName = GetTokenText();
				// Duplicate names are refused: { a: 1, a: 2 } fails at the second a.
				if (fieldNames.Contains(fieldName))
				{
					SetError(Resources.DUPLICATE_RECORD_FIELD_NAME, GetTokenRange());
					return null;
				}
				fieldNames.Add(fieldName);
				// Skip over the field name
				GetNextToken();
				if (_token != Token.colonTkn)
				{
					SetSyntaxError(Resources.EXPECTING_COLON);
					return null;
				}
				BeginRecordLiteralExpression(fieldName);
				// Skip over the ':'
				GetNextNonCommentToken();
				Int32 exprStart = GetTokenStart();
				// Values can be of any type because they're converted to strings if needed
				Value fieldValue = OrExpression(ValType.Unanswered);
				if (fieldValue == null || !ContParsing())
					return null;
				// Values are parsed with no expected type and then must be a column-compatible
				// type or Unanswered; the error range runs from the expression start to the end of
				// the previous token.
				if (!Value.IsValidColumnType(fieldValue.Type()) && fieldValue.Type() != ValType.Unanswered)
				{
					SetError(Resources.WRONG_RECORD_FIELD_TYPE, ScriptRange.Create(exprStart, GetPrevTokenEnd()));
					return null;
				}

				fieldValues.Add(Tuple.Create(fieldName, fieldValue));

				EndRecordLiteralExpression();
				SkipComments();
				// After a comma the loop test meets the closing brace first, so a trailing comma
				// such as { a: 1, } is accepted.
				if (_token != Token.commaTkn && _token != Token.rightBraceTkn)
				{
					SetSyntaxError(Resources.EXPECTING_COMMA_OR_RIGHT_BRACE);
					return null;
				}
				if (_token == Token.commaTkn)
					GetNextNonCommentToken();
			}
			EndRecordLiteral(fieldValues.Count);
			// Skip over the closing '}'
			GetNextToken();

			return new RecordValue(fieldValues);
		}

		protected virtual void BeginListLiteral() { }
		protected virtual void BeginListLiteralExpression() { }
		protected virtual void EndListLiteralExpression() { }
		protected virtual void EndListLiteral(Int32 itemCount) { }

		protected Value ListLiteralOperand()
		{
			List<Value> vals = new List<Value>();
			Value tmplVal = null;
			Value val;
			Int32 exprStart;
			Int32 valueCount = 0;

			GetNextNonCommentToken();
			BeginListLiteral();
			// A trailing comma before ']' is accepted here too.
			while (_token != Token.rightSqrBrktTkn)
			{
				BeginListLiteralExpression();
				exprStart = GetTokenStart();
				if (!ContParsing())
					return null;
				// Note that we pass in the type of the first value as the expected type for the
				// rest of the values. This way, we can not get all the way through parsing only
				// to find an error in the type.
				val = Expression(tmplVal != null ? tmplVal.Type() : ValType.Unanswered);
				if (val == null || !ContParsing())
					return null;
				EndListLiteralExpression();
				valueCount++;
				// Unanswered items are kept but neither set nor check the item type; the first
				// answered item fixes it and each later answered item must match. For example [1,
				// unanswered, 2] becomes a three-item number list, while [1, "a"] fails.
				if (val.Type() != ValType.Unanswered)
				{
					if (!Value.IsListItemType(val.Type()))
					{
						SetError(Resources.WRONG_LIST_LITERAL_ITEM_TYPE, ScriptRange.Create(exprStart, GetPrevTokenEnd()));
						return null;
					}
					if (tmplVal != null)
					{
						if (tmplVal.Type() != val.Type())
						{
							SetError(Resources.WRONG_EXPR_TYPE1, ScriptRange.Create(exprStart, GetPrevTokenEnd()), Value.ValueName(val.Type()), Value.ValueName(tmplVal.Type()));
							return null;
						}
					}
					else
					{
						tmplVal = val;
					}
					vals.Add(val);
				}
				else
				{
					vals.Add(val);
				}
				SkipComments();
				if (_token != Token.commaTkn && _token != Token.rightSqrBrktTkn)
				{
					SetSyntaxError(Resources.EXPECTING_COMMA_OR_RIGHT_BRACKET);
					return null;
				}
				if (_token == Token.commaTkn)
					GetNextNonCommentToken();
			}
			EndListLiteral(valueCount);
			// Skip over the closing ']'
			GetNextToken();

			// No items gives an empty untyped list, only unanswered items an untyped list holding
			// them, and otherwise a list typed by the first answered item; an item type outside
			// these five cases gives an UnansweredValue.
			if (vals.Count == 0)
			{
				return new UntypedListValue();
			}
			else if (tmplVal == null)
			{
				return new UntypedListValue(vals);
			}
			else
			{
				switch (tmplVal.Type())
				{
					case ValType.Text:
						return new TextListValue(vals);

					case ValType.Number:
						return new NumberListValue(vals);

					case ValType.Date:
						return new DateListValue(vals);

					case ValType.TrueFalse:
						return new TrueFalseListValue(vals);

					case ValType.Record:
						return new RecordListValue(vals);

					default:
						return new UnansweredValue();
				}
			}
		}

		protected virtual bool PushCondition()
		{
			// Records the current REPEAT, WHILE, INSERT and SPAN depths and the opening position;
			// the pre-parsers compare these with the live depths at ELSE IF, ELSE and END IF, and
			// errors about an unclosed IF point at the stored origin.
			ParseCondStackEntry entry = new ParseCondStackEntry(GetRepeatStackDepth(),
				GetWhileStackDepth(), GetInsertStackDepth(), GetSpanStackDepth(), GetParseOrigin());
			_condStack.Push(entry);
			return true;
		}

		protected virtual void PopCondition()
		{
			_condStack.Pop();
		}

		protected Int32 GetCondStackDepth()
		{
			return _condStack.Count;
		}

		protected Int32 GetTopCondRepeatDepth()
		{
			// These accessors Peek the top entry, which throws on an empty stack; callers test the
			// depth first, as the pre-parsers do with depth < 1.
			return _condStack.Peek().GetRepeatDepth();
		}

		protected Int32 GetTopCondWhileDepth()
		{
			return _condStack.Peek().GetWhileDepth();
		}

		protected Int32 GetTopCondInsertDepth()
		{
			return _condStack.Peek().GetInsertDepth();
		}

		protected Int32 GetTopCondSpanDepth()
		{
			return _condStack.Peek().GetSpanDepth();
		}

		protected byte GetTopCondFlags()
		{
			return _condStack.Peek().GetCondFlags();
		}

		protected void SetTopCondFlags(byte flags)
		{
			_condStack.Peek().SetCondFlags(flags);
		}

		protected ParseOrigin GetTopCondOrigin()
		{
			return _condStack.Peek().Origin;
		}

		protected virtual bool PushRepeat()
		{
			// A new level is refused once MAX_REPEAT_LEVELS are open, with the limit in the
			// message.
			if (GetRepeatStackDepth() >= Util.MAX_REPEAT_LEVELS)
			{
				SetError(Resources.DA_NO_NESTED_REPEATS, GetTokenRange(), Util.MAX_REPEAT_LEVELS);
				return false;
			}
			ParseRepeatStackEntry pre = new ParseRepeatStackEntry(GetCondStackDepth(),
				GetWhileStackDepth(), GetInsertStackDepth(), GetSpanStackDepth(), GetParseOrigin());
			_repeatStack.Push(pre);
			return true;
		}

		protected virtual void PopRepeat()
		{
			_repeatStack.Pop();
		}

		protected Int32 GetRepeatStackDepth()
		{
			return _repeatStack.Count;
		}

		protected Int32 GetTopRepeatCondDepth()
		{
			return _repeatStack.Peek().GetCondDepth();
		}

		protected Int32 GetTopRepeatWhileDepth()
		{
			return _repeatStack.Peek().GetWhileDepth();
		}

		protected Int32 GetTopRepeatInsertDepth()
		{
			return _repeatStack.Peek().GetInsertDepth();
		}

		protected Int32 GetTopRepeatSpanDepth()
		{
			return _repeatStack.Peek().GetSpanDepth();
		}

		protected byte GetTopRepeatFlags()
		{
			return _repeatStack.Peek().GetRepeatFlags();
		}

		protected void SetTopRepeatFlags(byte flags)
		{
			_repeatStack.Peek().SetRepeatFlags(flags);
		}

		protected Component GetTopRepeatComponent()
		{
			return _repeatStack.Peek().RepeatedComponent;
		}

		protected void SetTopRepeatComponent(Component comp)
		{
			_repeatStack.Peek().RepeatedComponent = comp;
		}

		protected ParseOrigin GetTopRepeatOrigin()
		{
			return _repeatStack.Peek().Origin;
		}

		protected bool RepeatStackContains(Component comp)
		{
			// Compares by reference across every open repeat level, not only the innermost.
			return _repeatStack.Any((e) => e.RepeatedComponent == comp);
		}

		protected virtual bool PushWhile()
		{
			// Unlike PushRepeat there is no depth limit.
			ParseWhileStackEntry pre = new ParseWhileStackEntry(GetCondStackDepth(),
				GetRepeatStackDepth(), GetInsertStackDepth(), GetSpanStackDepth(), GetParseOrigin());
			_whileStack.Push(pre);
			return true;
		}

		protected virtual void PopWhile()
		{
			_whileStack.Pop();
		}

		protected Int32 GetWhileStackDepth()
		{
			return _whileStack.Count;
		}

		protected Int32 GetTopWhileCondDepth()
		{
			return _whileStack.Peek().GetCondDepth();
		}

		protected Int32 GetTopWhileRepeatDepth()
		{
			return _whileStack.Peek().GetRepeatDepth();
		}

		protected Int32 GetTopWhileInsertDepth()
		{
			return _whileStack.Peek().GetInsertDepth();
		}

		protected Int32 GetTopWhileSpanDepth()
		{
			return _whileStack.Peek().GetSpanDepth();
		}

		protected ParseOrigin GetTopWhileOrigin()
		{
			return _whileStack.Peek().Origin;
		}

		protected virtual bool PushInsert(TmplParseItem tmplParseItem,
			ParsePurposeType parsePurpose = ParsePurposeType.UndefinedPurpose)
		{
			// The limit is checked before anything is pushed, so a refused insert leaves both the
			// stack and _parseItem unchanged.
			if (GetInsertStackDepth() >= PARSE_MAX_INSERT_LEVELS)
			{
				SetError(Resources.DA_TOO_MANY_INSERT_LEVS, NO_SCANNER_POS);
				return false;
			}
			// Make sure the file being inserted is compatible with the current file
			if (_baseParseItem != null && _baseParseItem != tmplParseItem)
			{
				// Nested inserts must match the base file type: clause and text-answer files
				// accept each other, and any other type accepts only itself. The first push, for
				// the base item itself, skips this check.
				FileType baseFileType = ((TmplParseItem)_baseParseItem).GetTmplFileType();
				FileType fileType = tmplParseItem.GetTmplFileType();
				bool compatible = baseFileType == FileType.ClauseFile || baseFileType == FileType.TextAnswerFile ?
					fileType == FileType.ClauseFile || fileType == FileType.TextAnswerFile : baseFileType == fileType;
				if (!compatible)
				{
					SetError(Resources.CANNOT_INSERT_INTO, GetTokenRange(), Util.GetFileTypeName(fileType), Util.GetFileTypeName(baseFileType));
					return false;
				}
			}
			ParseInsertStackEntry pre = new ParseInsertStackEntry(GetCondStackDepth(),
				GetRepeatStackDepth(), GetWhileStackDepth(), GetSpanStackDepth(), tmplParseItem);
			CParseItem lastParseItem = _parseItem;
			// Switched before the context push so PushParseContext checks the inserted item's
			// recursion limit; it is set back if the push fails.
			_parseItem = tmplParseItem;
			// Add the appropriate parse context.
			if (!PushInsertParseContext(tmplParseItem, parsePurpose))
			{
				_parseItem = lastParseItem;
				return false;
			}
			// Count insertion in statistics
			if (_insertStack.Count > 0) // only count nested insert actions
				_stats?.BeginInsert(Path.GetFileName(tmplParseItem.ItemFilePath));

			// Push the parse item
			_insertStack.Push(pre);
			_parseItem = tmplParseItem;
			return true;
		}

		protected virtual void PopInsert()
		{
			// Does nothing once an error is set, leaving the insert stack as it is.
			if (ContParsing())
			{
				// Every block opened inside the insert must be closed before it ends; the first
				// unmatched kind is reported, at the open block's origin when one is still open,
				// and as an end-of-file error otherwise.
				if (GetInsertStackDepth() < 1)
				{
					SetError(Resources.DA_ENDINSERT_WO_INSERT, NO_SCANNER_POS);
				}
				else if (GetTopInsertCondDepth() != GetCondStackDepth())
				{
					if (GetCondStackDepth() > 0)
					{
						SetError(Resources.DA_NO_MATCHING_ENDIF, GetTopCondOrigin());
					}
					else
					{
						SetError(Resources.DA_EOF_EXPECT_ENDIF, NO_SCANNER_POS);
					}
				}
				else if (GetTopInsertRepeatDepth() != GetRepeatStackDepth())
				{
					if (GetRepeatStackDepth() > 0)
					{
						SetError(Resources.DA_NO_MATCHING_ENDREPEAT, GetTopRepeatOrigin());
					}
					else
					{
						SetError(Resources.DA_EOF_EXPECT_ENDREPEAT, NO_SCANNER_POS);
					}
				}
				else if (GetTopInsertWhileDepth() != GetWhileStackDepth())
				{
					if (GetWhileStackDepth() > 0)
					{
						SetError(Resources.DA_NO_MATCHING_ENDWHILE, GetTopWhileOrigin());
					}
					else
					{
						SetError(Resources.DA_EOF_EXPECT_ENDWHILE, NO_SCANNER_POS);
					}
				}
				else if (GetTopInsertSpanDepth() != GetSpanStackDepth())
				{
					SetError(Resources.DA_EOF_EXPECT_ENDSPAN, NO_SCANNER_POS);
				}
				if (!ContParsing())
					return;

				// Get rid of it
				ParseInsertStackEntry pis = _insertStack.Pop();
				// Remove the parse context
				PopInsertParseContext();

				// Restore _parseItem
				if (_insertStack.Count == 0)
				{
					// With the outermost insert gone no item remains; otherwise the enclosing
					// insert's item takes over and the statistics close the nested insert.
					_parseItem = null;
				}
				else
				{
					pis = _insertStack.Peek();
					_parseItem = pis.GetParseItem();
					_stats?.EndInsert();
				}
			}
		}

		protected Int32 GetInsertStackDepth()
		{
			return _insertStack.Count;
		}

		protected Int32 GetTopInsertCondDepth()
		{
			return _insertStack.Peek().GetCondDepth();
		}

		protected Int32 GetTopInsertRepeatDepth()
		{
			return _insertStack.Peek().GetRepeatDepth();
		}

		protected Int32 GetTopInsertWhileDepth()
		{
			return _insertStack.Peek().GetWhileDepth();
		}

		protected Int32 GetTopInsertSpanDepth()
		{
			return _insertStack.Peek().GetSpanDepth();
		}

		protected bool PushSpan()
		{
			// No origin is recorded, so span errors carry no opening position.
			ParseSpanStackEntry pre = new ParseSpanStackEntry(GetCondStackDepth(),
				GetRepeatStackDepth(), GetWhileStackDepth(), GetInsertStackDepth());
			_spanStack.Push(pre);
			return true;
		}

		protected void PopSpan()
		{
			_spanStack.Pop();
		}

		protected Int32 GetSpanStackDepth()
		{
			return _spanStack.Count;
		}

		protected Int32 GetTopSpanCondDepth()
		{
			return _spanStack.Peek().GetCondDepth();
		}

		protected Int32 GetTopSpanRepeatDepth()
		{
			return _spanStack.Peek().GetRepeatDepth();
		}

		protected Int32 GetTopSpanWhileDepth()
		{
			return _spanStack.Peek().GetWhileDepth();
		}

		protected Int32 GetTopSpanInsertDepth()
		{
			return _spanStack.Peek().GetInsertDepth();
		}

		////////////////////////////////////////////////////////////////////////////
		// Pre-parsers
		////////////////////////////////////////////////////////////////////////////

		protected bool PreParseIf()
		{
			return PushCondition();
		}

		protected virtual bool PreParseElseIf()
		{
			bool bRet = false;
			// An IF opened outside the current insert does not count, so an ELSE IF in an inserted
			// template cannot pair with an IF of the including one. Any REPEAT, WHILE or SPAN
			// opened since the IF must be closed first: IF, REPEAT, ELSE IF reports the missing
			// END REPEAT.
			if (GetCondStackDepth() < 1 ||
					GetTopCondInsertDepth() != GetInsertStackDepth())
			{
				SetError(Resources.DA_ELSIF_WO_IF, GetTokenRange());
			}
			else if (GetTopCondRepeatDepth() != GetRepeatStackDepth())
			{
				SetSyntaxError(Resources.DA_EXPECT_ENDREPEAT);
			}
			else if (GetTopCondWhileDepth() != GetWhileStackDepth())
			{
				SetSyntaxError(Resources.DA_EXPECT_ENDWHILE);
			}
			else if (GetTopCondSpanDepth() != GetSpanStackDepth())
			{
				SetSyntaxError(Resources.DA_EXPECT_ENDSPAN);
			}
			else if ((GetTopCondFlags() & PARSE_ELSE_PROCESSED) != 0) // ELSE IF after ELSE
			{
				SetError(Resources.DA_ELSIF_AFTER_ELSE, GetTokenRange());
			}
			else
			{
				bRet = true;
			}
			return bRet;
		}

		protected virtual bool PreParseElse()
		{
			bool bRet = false;
			if (GetCondStackDepth() < 1 ||
					GetTopCondInsertDepth() != GetInsertStackDepth())
			{
				SetError(Resources.DA_ELSE_WO_IF, GetTokenRange());
			}
			else if (GetTopCondRepeatDepth() != GetRepeatStackDepth())
			{
				SetSyntaxError(Resources.DA_EXPECT_ENDREPEAT);
			}
			else if (GetTopCondWhileDepth() != GetWhileStackDepth())
			{
				SetSyntaxError(Resources.DA_EXPECT_ENDWHILE);
			}
			else if (GetTopCondSpanDepth() != GetSpanStackDepth())
			{
				SetSyntaxError(Resources.DA_EXPECT_ENDSPAN);
			}
			else if ((GetTopCondFlags() & PARSE_ELSE_PROCESSED) != 0) // another ELSE after ELSE
			{
				SetError(Resources.DA_ELSE_AFTER_ELSE, GetTokenRange());
			}
			else
			{
				// Marks that this IF has seen its ELSE, so a later ELSE IF or ELSE is refused.
				SetTopCondFlags(PARSE_ELSE_PROCESSED);
				bRet = true;
			}
			return bRet;
		}

		protected virtual bool PreParseEndIf()
		{
			bool bRet = false;
			if (GetCondStackDepth() < 1 ||
					GetTopCondInsertDepth() != GetInsertStackDepth())
			{
				SetError(Resources.DA_ENDIF_WO_IF, GetTokenRange());
			}
			else if (GetTopCondRepeatDepth() != GetRepeatStackDepth())
			{
				SetSyntaxError(Resources.DA_EXPECT_ENDREPEAT);
			}
			else if (GetTopCondWhileDepth() != GetWhileStackDepth())
			{
				SetSyntaxError(Resources.DA_EXPECT_ENDWHILE);
			}
			else if (GetTopCondSpanDepth() != GetSpanStackDepth())
			{
				SetSyntaxError(Resources.DA_EXPECT_ENDSPAN);
			}
			else
			{
				// Only END IF removes the condition entry.
				PopCondition();
				bRet = true;
			}
			return bRet;
		}

		protected virtual bool PreParseNextRepeat()
		{
			// Serves both NEXT and END REPEAT and only validates nesting; the repeat entry is not
			// popped here.
			bool bRet = false;
			if (GetRepeatStackDepth() < 1 ||
					GetTopRepeatInsertDepth() != GetInsertStackDepth())
			{
				SetError(Resources.DA_ENDREPEAT_WO_REPEAT, GetTokenRange());
			}
			else if (GetTopRepeatCondDepth() != GetCondStackDepth())
			{
				SetSyntaxError(Resources.DA_EXPECT_ENDIF);
			}
			else if (GetTopRepeatWhileDepth() != GetWhileStackDepth())
			{
				SetSyntaxError(Resources.DA_EXPECT_ENDWHILE);
			}
			else if (GetTopRepeatSpanDepth() != GetSpanStackDepth())
			{
				SetSyntaxError(Resources.DA_EXPECT_ENDSPAN);
			}
			else
			{
				bRet = true;
			}
			return bRet;
		}

		protected bool PreParseNextWhile()
		{
			// Only validates nesting for END WHILE; the while entry is not popped here.
			bool bRet = false;
			if (GetWhileStackDepth() < 1 ||
					GetTopWhileInsertDepth() != GetInsertStackDepth())
			{
				SetError(Resources.DA_ENDWHILE_WO_WHILE, GetTokenRange());
			}
			else if (GetTopWhileCondDepth() != GetCondStackDepth())
			{
				SetSyntaxError(Resources.DA_EXPECT_ENDIF);
			}
			else if (GetTopWhileRepeatDepth() != GetRepeatStackDepth())
			{
				SetSyntaxError(Resources.DA_EXPECT_ENDREPEAT);
			}
			else if (GetTopWhileSpanDepth() != GetSpanStackDepth())
			{
				SetSyntaxError(Resources.DA_EXPECT_ENDSPAN);
			}
			else
			{
				bRet = true;
			}
			return bRet;
		}

		protected bool PreParseSpan()
		{
			bool bRet = false;
			// Spans cannot nest. Otherwise a span is allowed with a DOCX or EXT processor, with a
			// TXT processor when the base item is a text template of the auto-assemble type, or
			// with any processor when the base item's template file type is clause or text answer.
			if (GetSpanStackDepth() > 0)
			{
				SetError(Resources.DA_SPAN_NESTED_IN_SPAN, GetTokenRange());
			}
			else if (_formProc != null && (
					_formProc.GetSpecificType() == FORMPROC_SPECIFIC_TYPE.FST_DOCX ||
					_formProc.GetSpecificType() == FORMPROC_SPECIFIC_TYPE.FST_EXT ||
					(_formProc.GetSpecificType() == FORMPROC_SPECIFIC_TYPE.FST_TXT &&
					(_baseParseItem.IsTextTemplateItem() &&
					((TmplParseItem)_baseParseItem).GetTmplFileType() == FileType.AutoAssembleFile) ||
					((TmplParseItem)_baseParseItem).GetTmplFileType() == FileType.ClauseFile ||
					((TmplParseItem)_baseParseItem).GetTmplFileType() == FileType.TextAnswerFile))
					)
			{
				bRet = PushSpan();
			}
			else
			{
				SetError(Resources.DA_SPAN_NOT_SUPPORTED, GetTokenRange());
			}
			return bRet;
		}

		protected virtual bool PreParseEndSpan()
		{
			bool bRet = false;
			if (GetSpanStackDepth() < 1 ||
					GetTopSpanInsertDepth() != GetInsertStackDepth())
			{
				SetError(Resources.DA_ENDSPAN_WO_SPAN, GetTokenRange());
			}
			else if (GetTopSpanCondDepth() != GetCondStackDepth())
			{
				SetSyntaxError(Resources.DA_EXPECT_ENDIF);
			}
			else if (GetTopSpanRepeatDepth() != GetRepeatStackDepth())
			{
				SetSyntaxError(Resources.DA_EXPECT_ENDREPEAT);
			}
			else if (GetTopSpanWhileDepth() != GetWhileStackDepth())
			{
				SetSyntaxError(Resources.DA_EXPECT_ENDWHILE);
			}
			else
			{
				// Only a matched END SPAN pops the span entry.
				PopSpan();
				bRet = true;
			}
			return bRet;
		}

		protected virtual void SetScanSourceText(String sourceText)
		{
			if (_formProc.GetClass() == FORMPROC_CLASS.FC_TEXT)
			{
				// For text-class processors a trailing '|' is dropped before scanning, so "IF x|"
				// is scanned as "IF x"; an empty string is left alone.
				if (sourceText.Length > 0 && sourceText[sourceText.Length - 1] == '|')
					sourceText = sourceText.Substring(0, sourceText.Length - 1);
			}
			_scanner.SetSourceText(sourceText);
		}

		protected void GetNextToken(bool allowEscSeq = true)
		{
			// After an error the token stops changing, so loops that wait for end of source also
			// test ContParsing. The top context's scan position follows each token start, which
			// lets a later error report where parsing was.
			if (ContParsing())
			{
				_token = _scanner.GetToken(allowEscSeq);
				ParseContext pc = GetTopParseContext();
				if (pc != null)
				{
					pc.SetScanPosition(_scanner.GetTokenStart());
				}
			}
		}

		protected void GetNextToken(String breakSymbols, Token[] tknArray)
		{
			if (ContParsing())
			{
				_token = _scanner.GetToken(breakSymbols, tknArray);
				ParseContext pc = GetTopParseContext();
				if (pc != null)
				{
					pc.SetScanPosition(_scanner.GetTokenStart());
				}
			}
		}

		////////////////////////////////////////////////////////////////////////////
		// Format scanning mode - GetNextFormatToken is used in contexts where
		// spaces and all other characters (except :, «, and ») are treated as
		// pure text.
		////////////////////////////////////////////////////////////////////////////

		protected void GetNextFormatToken()
		{
			// Only ':' is a separator, so spaces and other symbols stay inside the returned text
			// token.
			Token[] tknArray = new Token[] { Token.colonTkn };
			GetNextToken(":", tknArray);
		}

		////////////////////////////////////////////////////////////////////////////
		// Comment processing
		////////////////////////////////////////////////////////////////////////////

		protected void SkipComments(bool allowEscSeq = true)
		{
			while (_token == Token.commentTkn && ContParsing())
			{
				GetNextToken(allowEscSeq);
			}
		}

		////////////////////////////////////////////////////////////////////////////
		// Note: These functions return a composite of previous activity as well
		//       as current activity.  For example, GetNextToken needs to return
		//       tokens, that have indexed ranges that are continuous.  If no
		//       tokens are skipped, no spaces skipped and no comments skipped, the
		//       starting position and ending position will be that of the given
		//       token.  If token was at index 0 and was 10 chars long, the start
		//       would be 0, and the end would be 10.
		////////////////////////////////////////////////////////////////////////////
		protected void GetNextNonCommentToken(bool allowEscSeq = true)
		{
			GetNextToken(allowEscSeq);
			SkipComments(allowEscSeq);
		}

		protected Int32 GetTokenStart()
		{
			// Returns 0 with no scanner or before the first token, the source length at end of
			// source, and otherwise the token start clamped into the source.
			if (_scanner == null || _token == Token.unknownTkn)
				return 0;
			int sourceLength = _scanner.GetSourceText().Length;
			if (_token == Token.endOfSrcTkn)
				return sourceLength;
			return Math.Max(0, Math.Min(_scanner.GetTokenStart(), sourceLength));
		}

		protected Int32 GetTokenEnd()
		{
			if (_scanner == null || _token == Token.unknownTkn)
				return 0;
			int sourceLength = _scanner.GetSourceText().Length;
			if (_token == Token.endOfSrcTkn)
				return sourceLength;
			// Clamped the same way, and never less than the clamped start.
			return Math.Max(Math.Max(0, Math.Min(_scanner.GetTokenStart(), sourceLength)),
											Math.Min(_scanner.GetTokenEnd(), sourceLength));
		}

		protected Int32 GetPrevTokenEnd()
		{
			// Steps back from the current token start over any character at or below a space: for
			// "a + b" with the token at b (start 4) the result is 3, just after '+'.
			int i = GetTokenStart();
			if (i > 0)
			{
				String srcText = _scanner.GetSourceText();
				while (i > 0 && srcText[i - 1] <= ' ')
					i--;
			}
			return i;
		}

		protected ScriptRange GetTokenRange()
		{
			if (_scanner == null || _token == Token.unknownTkn)
				return ScriptRange.Empty;

			int sourceLength = _scanner.GetSourceText().Length;

			if (_token == Token.endOfSrcTkn)
				return ScriptRange.Create(sourceLength);

			// Positions are clamped to the source: with a 10-character source and a token reported
			// at 12 to 15 the range becomes 10 to 10.
			int tokenStart = Math.Max(0, Math.Min(_scanner.GetTokenStart(), sourceLength));
			int tokenEnd = Math.Max(tokenStart, Math.Min(_scanner.GetTokenEnd(), sourceLength));
			return ScriptRange.Create(tokenStart, tokenEnd);
		}

		protected String GetTokenText()
		{
			return _scanner.GetTokenText();
		}

		protected bool IsOnSameTextLine(int startPos, int endPos)
		{
			// An empty or reversed span, or no scanner, counts as one line; positions are clamped
			// to the source before the search for CR or LF.
			if (startPos >= endPos || _scanner == null)
				return true;
			String scriptText = _scanner.GetSourceText();
			int sourceLength = scriptText.Length;
			startPos = Math.Max(0, Math.Min(startPos, sourceLength));
			endPos = Math.Max(0, Math.Min(endPos, sourceLength));
			return scriptText.Substring(startPos, endPos - startPos).IndexOfAny(new char[] { '\r', '\n' }) < 0;
		}

		protected bool UseFormatComponents()
		{
			return _parseItem.UseFormatComponents();
		}

		protected String GetFormatTokenText()
		{
			// Format text is unescaped only when the item does not use format components.
			if (!UseFormatComponents())
				return FormatUtil.UnescapeFormatString(GetTokenText());
			return GetTokenText();
		}

		protected ParseOrigin GetParseOrigin()
		{
			// Deep copies are taken so later changes to the live contexts, such as scan positions,
			// leave the recorded origin as it was; SetError(string, ParseOrigin) rebuilds the
			// context stack from them.
			return new ParseOrigin(GetTokenRange(), _parseContextStack.Select(pc => pc.DeepCopy()));
		}

		////////////////////////////////////////////////////////////////////////////

		protected void ScanToFieldEnd()
		{
			// Stops early after an error, because GetNextToken no longer advances then.
			while (ContParsing() && _token != Token.endOfSrcTkn)
			{
				GetNextToken();
			}
		}

		protected Int32 GetScanPosition()
		{
			return _scanner.GetScanPosition();
		}

		protected void SetScanPosition(Int32 scanPosition)
		{
			// Keeps the top context's recorded position in step with the scanner.
			_scanner.SetScanPosition(scanPosition);
			ParseContext pc = GetTopParseContext();
			if (pc != null)
			{
				pc.SetScanPosition(scanPosition);
			}
		}

		////////////////////////////////////////////////////////////////////////////

		protected virtual bool PushParseContext(ParseContext parseContext)
		{
			if (parseContext == null)
				return false;

			// The recursion limit matters only once the stack is at least MaxRecursionDepth deep,
			// and then only template, clause and component script or text contexts count: with a
			// limit of 10 and 12 contexts of which 4 count, the push goes ahead. StackOverflow
			// adds a fixed cap of 200.
			if (_parseContextStack.Count >= _parseItem.MaxRecursionDepth)
			{
				int nTmplRefs = 0;
				foreach (ParseContext apc in _parseContextStack)
				{
					ParseContextType pct = apc.ContextType;
					if (pct == ParseContextType.Clause || pct == ParseContextType.ComponentScript ||
						pct == ParseContextType.ComponentText || pct == ParseContextType.TextTmpl || pct == ParseContextType.GraphicTmpl)
					{
						nTmplRefs++;
					}
				}
				if (nTmplRefs >= _parseItem.MaxRecursionDepth)
				{
					SetError(Resources.MAX_RECURSION_DEPTH_EXCEEDED, NO_SCANNER_POS, _parseItem.MaxRecursionDepth);
					return false;
				}
			}
			if (StackOverflow())
				return false;

			_parseContextStack.Push(parseContext);
			return true;
		}

		protected virtual void PopParseContext()
		{
			// Does nothing on an empty stack, which is its state after SetError.
			if (_parseContextStack.Count > 0)
			{
				_parseContextStack.Pop();
			}
		}

		protected Int32 GetParseContextStackDepth()
		{
			return _parseContextStack.Count;
		}

		protected ParseContext GetTopParseContext()
		{
			// Null when empty, which is the case after an error.
			if (_parseContextStack.Count > 0)
			{
				return _parseContextStack.Peek();
			}
			return null;
		}

		protected ParseContext GetTopLocationParseContext()
		{
			// Stack enumeration runs from top to bottom, so this is the innermost context with a
			// location; plain text and script contexts are passed over.
			return _parseContextStack.FirstOrDefault((pc) => pc.ContextType == ParseContextType.GraphicTmpl ||
													pc.ContextType == ParseContextType.TextTmpl ||
													pc.ContextType == ParseContextType.Clause ||
													pc.ContextType == ParseContextType.ComponentScript ||
													pc.ContextType == ParseContextType.ComponentText);
		}

		protected bool IsParsingComponentText()
		{
			ParseContext parseContext = GetTopParseContext();
			// True only with an EXT processor when the top context is component text, or a
			// component script currently inside text.
			return parseContext != null && _formProc != null && _formProc.GetSpecificType() == FORMPROC_SPECIFIC_TYPE.FST_EXT &&
					(parseContext.ContextType == ParseContextType.ComponentText ||
					(parseContext.ContextType == ParseContextType.ComponentScript &&
					((CompScriptParseContext)parseContext).InText()));
		}

		protected virtual bool PushInsertParseContext(TmplParseItem tmplParseItem,
			ParsePurposeType parsePurpose = ParsePurposeType.UndefinedPurpose)
		{
			ParseContext parseContext = null;
			if (tmplParseItem.ParseItemType == ParseItemType.GraphicTmplItem)
			{
				parseContext = new GraphicTmplParseContext((GraphicTmplParseItem)tmplParseItem, parsePurpose);
			}
			else if (tmplParseItem.ParseItemType == ParseItemType.FirstTmplItem)
			{
				parseContext = new TextTmplParseContext((TextTmplParseItem)tmplParseItem, parsePurpose);
			}
			else if (tmplParseItem.ParseItemType == ParseItemType.ClauseItem)
			{
				parseContext = new ClauseParseContext((ClauseParseItem)tmplParseItem, parsePurpose);
			}
			// Template item types other than graphic, first template and clause get no context and
			// report OUT_OF_MEMORY.
			if (parseContext == null)
			{
				SetError(Resources.OUT_OF_MEMORY, NO_SCANNER_POS);
				return false;
			}
			return PushParseContext(parseContext);
		}

		protected virtual void PopInsertParseContext()
		{
			PopParseContext();
		}

		protected void PushRepeatParseContext()
		{
			// These repeat helpers do nothing after an error or when no context exists.
			if (ContParsing())
			{
				ParseContext parseContext = GetTopParseContext();
				if (parseContext != null)
				{
					parseContext.PushRepeat();
				}
			}
		}

		protected void ResetTopRepeatParseContext()
		{
			if (ContParsing())
			{
				ParseContext parseContext = GetTopParseContext();
				if (parseContext != null)
				{
					parseContext.ResetTopRepeat();
				}
			}
		}

		protected void PopRepeatParseContext()
		{
			if (ContParsing())
			{
				ParseContext parseContext = GetTopParseContext();
				if (parseContext != null)
				{
					parseContext.PopRepeat();
				}
			}
		}

		protected bool BasePurposePushed()
		{
			int cContexts = GetParseContextStackDepth();
			// True when anything beyond a lone plain text context is on the stack; the Parse*Text
			// methods then use their own specific purpose instead of the caller's.
			return ((cContexts > 1) ||
					((cContexts == 1) &&
					GetTopParseContext().ContextType != ParseContextType.Text));
		}

		protected bool IsOnParseContextStack(ParseContext parseContext)
		{
			if (parseContext == null)
				return false;
			foreach (ParseContext pc in _parseContextStack)
			{
				if (pc == parseContext)
					return true;
			}
			return false;
		}

		protected LangDesc GetDfltLang()
		{
			ParseContext parseContext = GetTopParseContext();
			// Without a context a new LangDesc is returned, and the setters below do nothing.
			return parseContext != null ? parseContext.GetDfltLang() : new LangDesc();
		}

		protected LangDesc GetCurLang()
		{
			ParseContext parseContext = GetTopParseContext();
			return parseContext != null ? parseContext.GetCurLang() : new LangDesc();
		}

		protected void SetCurLang(LangDesc langDesc)
		{
			ParseContext parseContext = GetTopParseContext();
			if (parseContext != null)
				parseContext.SetCurLang(langDesc);
		}

		protected void SetCurLang(LanguageCode languageCode, LangInfo langInfo = null,
			char chCustomThousandsSeparator = '\0', char chCustomDecimalSeparator = '\0')
		{
			ParseContext parseContext = GetTopParseContext();
			if (parseContext != null)
				parseContext.SetCurLang(languageCode, langInfo, chCustomThousandsSeparator, chCustomDecimalSeparator);
		}

		protected bool ParseFormat(ValType valType, HDStringTable format, out bool formatParsed)
		{
			// Reads the colon-separated parts after a merge expression into format, one entry per
			// part, and returns false after recording an error; formatParsed is true only when a
			// non-empty part was read.
			Logger.Log.ParseFormat(valType.ToString(), format.Count() > 0 ? format[0] : null);
			String compName;
			bool listType = Value.IsListType(valType);
			formatParsed = false;
			// For text, document text and list values the first part is the text entry; an empty
			// part, that is two colons in a row, adds an empty entry.
			if (_token == Token.colonTkn)
			{
				// Move to format text.  If there is just one entry that is the format.
				// If we get a non-empty format, start with it.
				if ((valType == ValType.Text || valType == ValType.DocText) || listType)
				{
					GetNextFormatToken();
					if (_token == Token.identTkn)
					{
						format.AppendString(GetFormatTokenText());
						formatParsed = true;
						GetNextToken();
					}
					else if (_token == Token.colonTkn)
					{
						format.AppendString(String.Empty);
					}
					else
					{
						if (valType == ValType.Text || listType)
						{
							SetSyntaxError(Resources.DA_EXPECT_MERGE_TEXT);
						}
						else
						{
							SetSyntaxError(Resources.DA_EXPECT_LIST_ENTRY_FORMAT);
						}
						return false;
					}
				}
			}
			// The next part is the format example; multiple-choice values may leave it empty.
			if (_token == Token.colonTkn)
			{
				GetNextFormatToken();
				if (_token == Token.identTkn)
				{
					format.AppendString(GetFormatTokenText());
					formatParsed = true;
					GetNextToken();
				}
				else if (valType == ValType.MultipleChoice || valType == ValType.MultipleChoice)
				{
					if (_token == Token.colonTkn)
					{
						format.AppendString(String.Empty);
					}
					else
					{
						SetSyntaxError(Resources.DA_EXPECT_LIST_FORMAT);
						return false;
					}
				}
				else
				{
					SetSyntaxError(listType ? Resources.DA_EXPECT_LIST_ENTRY_FORMAT : Resources.DA_EXPECT_FORMAT_EXAMPLE);
					return false;
				}
			}
			if (listType) // note that we don't look for the conditional parameter(s) for the number list type since our syntax doesn't allow that
			{
				// For lists the first two entries are swapped, so entry 0 holds the part read
				// second and entry 1 the part read first.
				if (format.NumEntries() > 0) // swap them to be consistent with the display layers and components
				{
					string first = format[0];
					string second = format[1];
					format[0] = second;
					format[1] = first;
				}
			}
			// Up to two sort-key parts follow. Each names a component after its first character,
			// which is dropped before lookup; local variables, parameters and option-source
			// columns are refused, the name must fit M_SORT_KEY_COMPS, and the full text including
			// the first character is stored.
			if (valType == ValType.MultipleChoice || valType == ValType.MultipleChoice)
			{
				// Looking for the keysvar file and keys
				for (int i = 1; i <= 2 && _token == Token.colonTkn; ++i)
				{
					// If we have entries after the empty entry we need the
					// \codeOptions subform as well as the one for the keys
					// file and sort keys
					GetNextFormatToken();
					if (_token == Token.identTkn)
					{
						String fmtKeys = GetFormatTokenText();
						String fmtKeyTxt = fmtKeys.Substring(1, fmtKeys.Length-1);
						Component comp;
						Int32 localIndex;
						bool isParam;
						if (_scriptComp != null && InScriptParseContext() &&
								_scriptComp.IsLocalName(fmtKeyTxt, out isParam, out localIndex))
						{
							SetError(isParam ? Resources.DA_NO_PARAMS_EXPECTED : Resources.DA_NO_LOCALVARS_EXPECTED, GetTokenRange());
							return false;
						}
						if (_optSrcComp != null && InScriptParseContext() &&
								_optSrcComp.IsLocalName(fmtKeyTxt, out localIndex))
						{
							SetError(Resources.DA_NO_COLUMN_EXPECTED, GetTokenRange());
							return false;
						}
						comp = ParseComponent(M_SORT_KEY_COMPS, fmtKeyTxt);
						if (comp != null)
						{
							format.AppendString(GetFormatTokenText());
							GetNextFormatToken();
						}
						else
							return false;
					}
					else if (_token == Token.colonTkn)
					{
						format.AppendString(String.Empty);
					}
					else
					{
						SetSyntaxError(Resources.DA_EXPECT_LIST_SORT_KEY);
						return false;
					}
				}
				// The filter part must name a computed variable with no parameters and a
				// true/false result, or a true/false variable.
				if (valType == ValType.MultipleChoice && _token == Token.colonTkn)
				{
					GetNextFormatToken();
					if (_token == Token.identTkn)
					{
						compName = GetFormatTokenText();
						Int32 localIndex;
						bool isParam;
						if (_scriptComp != null && InScriptParseContext() &&
								_scriptComp.IsLocalName(compName, out isParam, out localIndex))
						{
							SetError(isParam ? Resources.DA_NO_PARAMS_EXPECTED : Resources.DA_NO_LOCALVARS_EXPECTED, GetTokenRange());
							return false;
						}
						if (_optSrcComp != null && InScriptParseContext() &&
								_optSrcComp.IsLocalName(compName, out localIndex))
						{
							SetError(Resources.DA_NO_COLUMN_EXPECTED, GetTokenRange());
							return false;
						}
						Component filterComp = ParseComponent(M_FILTER_COMPS, compName);
						if (filterComp != null)
						{
							if (filterComp.CompType == CompType.compVarType)
							{
								if (((ComputedVariable)filterComp).HasParameters() ||
									filterComp.ValType != ValType.TrueFalse)
								{
									SetError(Resources.DA_BAD_FILTER, GetTokenRange());
									return false;
								}
							}
							else if (filterComp.CompType == CompType.trueFalseVarType &&
									 filterComp.ValType != ValType.TrueFalse)
							{
								SetError(Resources.DA_BAD_FILTER_VAR, GetTokenRange());
								return false;
							}
							format.AppendString(GetFormatTokenText());
							GetNextToken();
						}
						else
							return false;
					}
					else if (_token == Token.colonTkn)
					{
						format.AppendString(String.Empty);
					}
					else
					{
						SetSyntaxError(Resources.DA_EXPECT_FILTER);
						return false;
					}
				}
				// The last part may only be the letter S or empty.
				if (valType == ValType.MultipleChoice && _token == Token.colonTkn)
				{
					GetNextFormatToken();
					if (_token == Token.identTkn)
					{
						compName = GetFormatTokenText();
						if (compName == "S")
						{
							format.AppendString(compName);
							GetNextToken();
						}
						else
						{
							SetSyntaxError(Resources.DA_EXPECT_SORT_FIRST);
							return false;
						}
					}
					else if (_token == Token.colonTkn)
					{
						format.AppendString(String.Empty);
					}
					else
					{
						SetSyntaxError(Resources.DA_EXPECT_SORT_FIRST);
						return false;
					}
				}
			}

			return true;
		}

		protected bool ErrorSet()
		{
			// Check for error.  _parserError will be set
			// if there is an error, or it will be empty.
			return !String.IsNullOrEmpty(_parserError);
		}

		protected void ClearError()
		{
			// Resets the error so ErrorSet is false and parsing may continue.
			_parserError = String.Empty;
			_parseErrorStart = -1;
			_parseErrorEnd = -1;
			_errContextStack.Clear();
		}

		protected void UnaryOpError(Token opToken, ValType valType, ScriptRange opRange)
		{
			// The dollar operator gets a message saying it must be followed by a number; other
			// operators pick the negate, positive or NOT message naming the operand type.
			if (opToken == Token.dollarTkn)
			{
				String operatorStr = ScannerFactory.GetReservedSymbol(opToken).ToString();
				SetError(Resources.SYMBOL_FOLLOWED_BY, opRange, operatorStr, Value.ValueName(ValType.Number));
			}
			else
			{
				String sFormatString = Resources.VAL_BAD_NEGATE;
				if (opToken == Token.plusTkn)
				{
					sFormatString = Resources.VAL_BAD_POSITIVE;
				}
				else if (opToken == Token.notTkn)
				{
					sFormatString = Resources.VAL_BAD_NOT;
				}
				SetError(sFormatString, opRange, Value.ValueName(valType));
			}
		}

		protected void BinaryOpError(ValType leftValType, Token opToken, ValType rightValType, ScriptRange opRange)
		{
			String sFormatString;
			// Equality on a list uses the list message, and every comparison operator besides '='
			// falls to the general compare message.
			switch (opToken)
			{
				case Token.plusTkn:
					sFormatString = Resources.VAL_BAD_ADD;
					break;

				case Token.minusTkn:
					sFormatString = Resources.VAL_BAD_SUBTRACT;
					break;

				case Token.multiplyTkn:
					sFormatString = Resources.VAL_BAD_MULTIPLY;
					break;

				case Token.divideTkn:
					sFormatString = Resources.VAL_BAD_DIVIDE;
					break;

				case Token.andTkn:
					sFormatString = Resources.VAL_BAD_AND;
					break;

				case Token.orTkn:
					sFormatString = Resources.VAL_BAD_OR;
					break;

				case Token.equalTkn:
					sFormatString = Value.IsListType(leftValType) ? Resources.VAL_BAD_LIST_COMPARE : Resources.VAL_BAD_COMPARE;
					break;

				default:
					sFormatString = Resources.VAL_BAD_COMPARE;
					break;
			}
			SetError(sFormatString, opRange, Value.ValueName(leftValType), Value.ValueName(rightValType));
		}

		protected string BuildSyntaxErrorMsg(Token token, string tokenStr = null)
		{
			return BuildSyntaxErrorMsg(token, tokenStr, Resources.SC_FOUND_THE);
		}

		protected string BuildSyntaxErrorMsg(Token token, string tokenStr, string resId)
		{
			String name = tokenStr ?? GetTokenText();
			// Long token text is cut to 50 characters: a 60-character name keeps its first 47 and
			// gains "...".
			if (name.Length > 50)
				name = name.Substring(0, 47) + "...";
			String typeName = String.Empty;

			// A dot-command token is described as such whatever its kind; otherwise the token kind
			// picks the description template.
			if (IsTokenDotCmd())
			{
				typeName = Resources.SC_DOT_COMMAND;
			}
			else
			{
				switch (token)
				{
					case Token.endOfSrcTkn:
						typeName = Resources.SC_END_OF_SCRIPT;
						break;

					case Token.commentTkn:
						typeName = Resources.SC_COMMENT;
						break;

					case Token.varTkn:
						typeName = Resources.SC_VARIABLE_1;
						break;

					case Token.textTkn:
						typeName = Resources.SC_TEXT_VALUE;
						break;

					case Token.integerTkn:
					case Token.decimalTkn:
						typeName = Resources.SC_NUMBER;
						break;

					case Token.falseTkn:
					case Token.trueTkn:
						typeName = Resources.SC_LOGICAL_VALUE;
						break;

					// Bookmarks.
					case Token.varPHolderTkn:
					case Token.datePHolderTkn:
					case Token.numberPHolderTkn:
					case Token.textPHolderTkn:
					case Token.multChoicePHolderTkn:
					case Token.trueFalsePHolderTkn:
					case Token.dateVarPHolderTkn:
					case Token.numberVarPHolderTkn:
					case Token.textVarPHolderTkn:
					case Token.multChoiceVarPHolderTkn:
						typeName = Resources.SC_PLACEHOLDER;
						break;

					// Operators
					case Token.plusTkn:
					case Token.minusTkn:
					case Token.multiplyTkn:
					case Token.divideTkn:
					case Token.andTkn:
					case Token.orTkn:
					case Token.equalTkn:
					case Token.lessThanTkn:
					case Token.lessThanEquTkn:
					case Token.notEqualTkn:
					case Token.greaterThanTkn:
					case Token.greaterThanEquTkn:
						typeName = Resources.SC_OPERATOR;
						break;

					// Symbols
					case Token.dollarTkn: // /L/
					case Token.leftParenTkn: // (
					case Token.rightParenTkn: // )
					case Token.commaTkn: // ,
					case Token.colonTkn: // :
					case Token.semiColonTkn: // ;
					case Token.leftSqrBrktTkn: // [
					case Token.rightSqrBrktTkn: // ]
					case Token.questionMarkTkn: // ^
					case Token.periodTkn: // .
					case Token.leftBraceTkn: // {
					case Token.rightBraceTkn: // }
						typeName = Resources.SC_SYMBOL;
						break;

					// Keywords
					case Token.notTkn:
					case Token.ifTkn:
					case Token.elseIfTkn:
					case Token.elseTkn:
					case Token.endIfTkn:
					case Token.repeatTkn:
					case Token.limitTkn:
					case Token.alwaysTkn:
					case Token.keepTkn:
					case Token.listTkn:
					case Token.nextTkn:
					case Token.endRepeatTkn:
					case Token.insertTkn:
					case Token.endInsertTkn:
					case Token.askTkn:
					case Token.headerTkn:
					case Token.footerTkn:
					case Token.ascendTkn:
					case Token.filterTkn:
					case Token.playTkn:
					case Token.stepTkn:
					case Token.addTkn:
					case Token.answeredTkn:
					case Token.grayTkn:
					case Token.ungrayTkn:
					case Token.hideTkn:
					case Token.requireTkn:
					case Token.concealTkn:
					case Token.exposeTkn:
					case Token.showTkn:
					case Token.whileTkn:
					case Token.endWhileTkn:
					case Token.incrementTkn:
					case Token.decrementTkn:
					case Token.spanTkn:
					case Token.endSpanTkn:
					case Token.descendTkn:
					case Token.unansweredTkn:
					case Token.tableTkn:
					case Token.setTkn:
					case Token.allTkn:
					case Token.debugTkn:
					case Token.selectTkn:
					case Token.fromTkn:
					case Token.languageTkn:
					case Token.clearTkn:
						typeName = Resources.SC_KEYWORD;
						break;

					// Months
					case Token.janTkn:
					case Token.febTkn:
					case Token.marTkn:
					case Token.aprTkn:
					case Token.mayTkn:
					case Token.junTkn:
					case Token.julTkn:
					case Token.augTkn:
					case Token.octTkn:
					case Token.sepTkn:
					case Token.novTkn:
					case Token.decTkn:
						typeName = Resources.SC_MONTH;
						break;

					// Functions
					case Token.ageTkn:
					case Token.countTkn:
					case Token.daysFromTkn:
					case Token.firstTkn:
					case Token.lastTkn:
					case Token.maxTkn:
					case Token.midTkn:
					case Token.minTkn:
					case Token.monthsFromTkn:
					case Token.roundTkn:
					case Token.yearsFromTkn:
					case Token.zeroTkn:
					case Token.sumTkn:
					case Token.remainderTkn:
					case Token.positionTkn:
					case Token.integerFuncTkn:
					case Token.replaceTkn:
					case Token.spaceTkn:
					case Token.stripTkn:
					case Token.valueTkn:
					case Token.trimTkn:
						typeName = Resources.SC_FUNCTION;
						break;

					// System variables
					case Token.answerFileTkn:
					case Token.counterTkn:
					case Token.todayTkn:
					case Token.resultTkn:
					case Token.errorTextTkn:
					case Token.answerFileNameTkn:
					case Token.piTkn:
					case Token.tauTkn:
						typeName = Resources.SC_SYS_VAR;
						break;

					default:
						// Language codes are keywords.
						typeName = IsLanguageCodeToken(token) ? Resources.SC_KEYWORD : Resources.SC_UNRECOGNIZED_TEXT;
						break;
				}
			}

			// The kind template is filled with the token text and that result with resId; a token
			// whose text is NEXT, in any case, is named END REPEAT in the message.
			return String.Format(resId, String.Format(typeName, String.Equals(name, "NEXT", StringComparison.OrdinalIgnoreCase) ? "END REPEAT" : name));
		}

		protected void SetSyntaxError(String expectedText)
		{
			// The message is what was found followed by what was expected, placed at the current
			// token.
			String s = BuildSyntaxErrorMsg(_token);
			s += expectedText;
			SetError(s, GetTokenRange());
		}

		protected void SetSyntaxError(Token expectTkn, String expectedText)
		{
			String s = BuildSyntaxErrorMsg(_token);
			// Appends a description of the expected token built with DA_EXPECT_TO.
			s += BuildSyntaxErrorMsg(expectTkn, expectedText, Resources.DA_EXPECT_TO);
			SetError(s, GetTokenRange());
		}


		protected void SetError(String errorText, ScriptRange range, params object[] args)
		{
			if (ContParsing())
			{
				// Only the first error is kept. args are formatted into the text, and a bad format
				// string keeps the raw text with the exception message appended instead of
				// throwing.
				try
				{
					_parserError = args.Length > 0 ? String.Format(errorText, args) : errorText;
				}
				catch (FormatException x)
				{
					_parserError = errorText + " (Parser.SetError exception: " + x.Message + ")";
				}
				_parseErrorStart = range.StartPos;
				_parseErrorEnd = range.EndPos;
				// In a script context the top context's scan position moves to the error start, so
				// the context reports that position.
				if (InScriptParseContext())
				{
					ParseContext pc = GetTopParseContext();
					if (pc != null)
					{
						pc.SetScanPosition(_parseErrorStart);
					}
				}
				// Enumerating a Stack runs from top to bottom, so pushing each into
				// _errContextStack leaves the outermost context on top. Emptying the live stack
				// turns later pops into no-ops.
				foreach (ParseContext apc in _parseContextStack)
				{
					_errContextStack.Push(apc);
				}
				_parseContextStack.Clear();
			}
		}

		protected void SetError(String errorText, ParseOrigin origin)
		{
			if (ContParsing())
			{
				// ParserStack lists contexts top first, so reversing before pushing rebuilds the
				// stack as it was at the origin; the error is then recorded at the origin range.
				_parseContextStack.Clear();
				foreach (ParseContext pc in origin.ParserStack.Reverse())
					_parseContextStack.Push(pc);
				SetError(errorText, origin.Range);
			}
		}

		protected bool PushTemplatePropertyParseContext(String propName, Int32 propIndex = -1)
		{
			// Context for errors in template properties; lastType is used as the component type.
			CompTextParseContext pc = new CompTextParseContext(_parseItem.ItemFilePath,
				_parseItem.ComponentContext.FilePath, propName, CompType.lastType,
				CompPropID.PRTmplProp, propIndex, -1, ParsePurposeType.UndefinedPurpose);
			return PushParseContext(pc);
		}

		public static ErrorInfo CreateTemplatePropertyError(ITemplateContext templateContext,
			String errorText, String propName, Int32 propIndex = -1)
		{
			// Builds an ErrorInfo with a one-entry context stack, for errors found outside a
			// parse.
			CompTextParseContext pc = new CompTextParseContext(templateContext.FilePath,
				templateContext.ComponentContext.FilePath, propName, CompType.lastType,
				CompPropID.PRTmplProp, propIndex, -1, ParsePurposeType.UndefinedPurpose);
			Stack<ParseContext> parseContextStack = new Stack<ParseContext>();
			parseContextStack.Push(pc);
			return new ErrorInfo(errorText, parseContextStack);
		}

		public static CompPropID NameKindToCompPropID(NameKind nameKind)
		{
			switch (nameKind)
			{
				case NameKind.Component: return CompPropID.CompName;
				case NameKind.Parameter: return CompPropID.ParamName;
				case NameKind.LocalVariable: return CompPropID.LocalVarName;
				case NameKind.RecordField: return CompPropID.RecFldName;
				case NameKind.TableColumn: return CompPropID.ColumnName;
			}
			// Any kind not listed maps to CompName.
			return CompPropID.CompName;
		}

		public static ErrorInfo CreateComponentNameError(CParseItem parseItem, String errorText,
			Component component, Component[] location, NameKind nameKind = NameKind.Component, Int32 propIndex = -1)
		{
			// The top-level component supplies the file path, and the full name is built from the
			// component and its location.
			Component topComp = Component.GetTopLevelComponent(component, location);
			String compName = Component.GetFullName(component, location);
			CompTextParseContext pc = new CompTextParseContext(parseItem.ItemFilePath,
				parseItem.ComponentContext.GetFilePath(topComp), compName, component.CompType,
				NameKindToCompPropID(nameKind), propIndex, -1, ParsePurposeType.UndefinedPurpose);
			Stack<ParseContext> parseContextStack = new Stack<ParseContext>();
			parseContextStack.Push(pc);
			return new ErrorInfo(errorText, parseContextStack);
		}

		protected bool PushFixedTableColumnsParseContext(FixedTable fixedTable, Component[] location)
		{
			Component topComp = Component.GetTopLevelComponent(fixedTable, location);
			String compName = Component.GetFullName(fixedTable, location);
			CompTextParseContext pc = new CompTextParseContext(_parseItem.ItemFilePath,
				_parseItem.ComponentContext.GetFilePath(topComp), compName, fixedTable.CompType,
				CompPropID.FixTblColumns, -1, -1, ParsePurposeType.UndefinedPurpose);
			return PushParseContext(pc);
		}

		protected bool PushFixedTableDataParseContext(FixedTable fixedTable, Component[] location)
		{
			Component topComp = Component.GetTopLevelComponent(fixedTable, location);
			String compName = Component.GetFullName(fixedTable, location);
			CompTextParseContext pc = new CompTextParseContext(_parseItem.ItemFilePath,
				_parseItem.ComponentContext.GetFilePath(topComp), compName, fixedTable.CompType,
				CompPropID.FixTblData, -1, -1, ParsePurposeType.UndefinedPurpose);
			return PushParseContext(pc);
		}

		protected bool PushFixedTableDataCellTextParseContext(FixedTable fixedTable, Component[] location, Int32 row, Int32 col)
		{
			Component topComp = Component.GetTopLevelComponent(fixedTable, location);
			String compName = Component.GetFullName(fixedTable, location);
			CompTextParseContext pc = new CompTextParseContext(_parseItem.ItemFilePath,
				_parseItem.ComponentContext.GetFilePath(topComp), compName, fixedTable.CompType,
				CompPropID.FixTblDataCell, row, col, ParsePurposeType.UndefinedPurpose);
			return PushParseContext(pc);
		}

		protected bool PushFixedTableDataCellScriptParseContext(FixedTable fixedTable, Component[] location, Int32 row, Int32 col)
		{
			Component topComp = Component.GetTopLevelComponent(fixedTable, location);
			String compName = Component.GetFullName(fixedTable, location);
			CompScriptParseContext pc = new CompScriptParseContext(_parseItem.ItemFilePath,
				_parseItem.ComponentContext.GetFilePath(topComp), compName, fixedTable.CompType,
				row, col, ParsePurposeType.UndefinedPurpose);
			return PushParseContext(pc);
		}

		protected bool PushFixedTableDataCellParseContext(FixedTable fixedTable, Component[] location, Int32 row, Int32 col)
		{
			// Text columns are reported through a text context, every other column type through a
			// script context.
			if (fixedTable.Fields[col].Type == ValType.Text)
				return PushFixedTableDataCellTextParseContext(fixedTable, location, row, col);
			else
				return PushFixedTableDataCellScriptParseContext(fixedTable, location, row, col);
		}

		public static Int32 DetermineScriptPosition(Int32 scriptPosition, Int32 fieldNumber, Int32 fieldPosition, String script)
		{
			// Maps a position inside a field to one in the whole script. fieldNumber 0 returns
			// scriptPosition; a positive one finds that many '«' markers after scriptPosition and
			// adds fieldPosition + 1 to the last. For "ab«cd«ef" with 0, 2, 1 the markers are at 2
			// and 5, giving 7. Any failure or negative fieldNumber gives 0.
			int col = 0;
			if (fieldNumber == 0)
			{
				col = scriptPosition;
			}
			else if (fieldNumber > 0)
			{
				int beg = scriptPosition;
				int end = script.Length;
				if (beg < end)
				{
					int nOccur = 1;
					int i = script.IndexOf("«", beg + 1);
					while (nOccur < fieldNumber && i > beg && i < end)
					{
						i = script.IndexOf("«", i + 1);
						nOccur++;
					}
					if (i > beg && i < end && (i + fieldPosition + 1 < end))
					{
						col = i + fieldPosition + 1;
					}
				}
			}
			return col;
		}

		public static IEnumerable<ParserStackEntry> ToParserStackEntries(IEnumerable<ParseContext> parserContextStack)
		{
			if (parserContextStack == null)
				throw new ArgumentNullException("parserContextStack");

			// Keeps only the context types ToParserStackEntry can convert, so the conversion never
			// throws for the rest.
			return parserContextStack.Where((pc) => pc.ContextType == ParseContextType.GraphicTmpl || pc.ContextType == ParseContextType.TextTmpl ||
													pc.ContextType == ParseContextType.Clause || pc.ContextType == ParseContextType.VariableList ||
													pc.ContextType == ParseContextType.ComponentScript || pc.ContextType == ParseContextType.ComponentText)
													.Select((pc) => ToParserStackEntry(pc));
		}

		public static ParserStackEntry ToParserStackEntry(ParseContext parseContext)
		{
			if (parseContext == null)
				throw new ArgumentNullException("parseContext");

			// Each case copies the shared purpose, description and location text plus its
			// type-specific fields; text contexts supply two context numbers and script contexts
			// three.
			var purposeType = parseContext.GetParsePurposeType();
			var description = parseContext.GetDescription();
			var locationText = parseContext.GetLocationText(ParseLocationType.FileLocInfo |
				ParseLocationType.ComponentLocInfo | ParseLocationType.PropertyLocInfo |
				ParseLocationType.FieldLocInfo, false);

			switch (parseContext.ContextType)
			{
				case ParseContextType.GraphicTmpl:
					{
						var c = (GraphicTmplParseContext)parseContext;
						var contextArray = new Int32[2];
						c.GetTextContextArray(contextArray, 2);
						return new GraphicalTemplateParserStackEntry(c.TmplFilePath, purposeType, description, locationText,
							c.GetFieldLocation(), contextArray[1]);
					}
				case ParseContextType.TextTmpl:
					{
						var c = (TextTmplParseContext)parseContext;
						var contextArray = new Int32[2];
						c.GetTextContextArray(contextArray, 2);
						return new TextTemplateParserStackEntry(c.TmplFilePath, purposeType, description, locationText,
							contextArray[0], contextArray[1]);
					}
				case ParseContextType.Clause:
					{
						var c = (ClauseParseContext)parseContext;
						// A clause is identified by its item file path with a /cl= switch naming
						// the clause.
						var cmdLine = new HDCmdLine(new HDFileName(c.ItemFilePath));
						cmdLine.SetSwitches(String.Format("/cl={0}", c.GetClauseIdentifier()));
						var contextArray = new Int32[2];
						c.GetTextContextArray(contextArray, 2);
						return new TextTemplateParserStackEntry(cmdLine.GetCmdLine(), purposeType, description, locationText,
							contextArray[0], contextArray[1]);
					}
				case ParseContextType.VariableList:
					{
						var c = (VariableListParseContext)parseContext;
						return new VariableListParserStackEntry(c.ItemFilePath, purposeType, description, locationText,
							c.GetCompName(), c.GetListIndex());
					}
				case ParseContextType.ComponentScript:
					{
						var c = (CompScriptParseContext)parseContext;
						var contextArray = new Int32[3];
						c.GetScriptContextArray(contextArray, 3);
						return new ComponentScriptParserStackEntry(c.ItemFilePath, purposeType, description, locationText,
							c.GetCompName(), c.GetCompType(), c.GetPropIndex(), c.GetPropIndex2(),
							contextArray[0], contextArray[1], contextArray[2]);
					}
				case ParseContextType.ComponentText:
					{
						var c = (CompTextParseContext)parseContext;
						var contextArray = new Int32[2];
						c.GetTextContextArray(contextArray, 2);
						return new ComponentTextParserStackEntry(c.ItemFilePath, purposeType, description, locationText,
							c.GetCompName(), c.GetCompType(), c.GetCompPropID(), c.GetPropIndex(), c.GetPropIndex2(),
							contextArray[0], contextArray[1]);
					}
				default:
					throw new InvalidOperationException(String.Format("The parse context type '{0}' cannot be serialized.",
						parseContext.ContextType.ToString()));
			}
		}

		protected virtual bool ParsingCompVarScript()
		{
			// Both script checks depend only on _scriptComp, which Script and ParseCompLib set for
			// the script being parsed.
			return _scriptComp != null && _scriptComp.CompType == CompType.compVarType;
		}

		protected virtual bool ParsingDialogScript()
		{
			return _scriptComp != null && _scriptComp.CompType == CompType.variableListType;
		}

		protected bool InScriptParseContext()
		{
			ParseContext parseContext = GetTopParseContext();
			// Plain script and component script contexts both count.
			return parseContext != null && (parseContext.ContextType == ParseContextType.Script ||
												parseContext.ContextType == ParseContextType.ComponentScript);
		}

		protected bool ParsingTemplate()
		{
			// Relies on the ParseItemType ordering, with template items lying from FirstTmplItem
			// to TextItem.
			return _baseParseItem.ParseItemType >= ParseItemType.FirstTmplItem &&
				_baseParseItem.ParseItemType <= ParseItemType.TextItem;
		}

		protected bool IsTokenDotCmd()
		{
			// Dot commands are the token range punctBeginDotCmdTkn to mergeParagraphReverseDotCmdTkn, plus a few
			// punctuation tokens.
			return _token >= Token.punctBeginDotCmdTkn && _token <= Token.mergeParagraphReverseDotCmdTkn ||
				_token == Token.semiColonTkn || _token == Token.commaTkn || _token == Token.questionMarkTkn ||
				_token == Token.colonTkn || _token == Token.notTkn || _token == Token.periodTkn;
		}

		protected bool ParseDotCommand(out String syntaxErrorText)
		{
			syntaxErrorText = String.Empty;
			// Consumes the command token and any argument: a font command may take a text value,
			// font size and web link require one, and an image command requires a number with an
			// optional sign. Other dot commands take no argument here.
			Token firstToken = _token;
			GetNextToken();
			if (firstToken == Token.fontBeginDotCmdTkn)
			{
				if (_token == Token.textTkn)
					GetNextToken();
			}
			else if (firstToken == Token.fontSizeBeginDotCmdTkn || firstToken == Token.webLinkBeginDotCmdTkn)
			{
				if (_token == Token.textTkn)
					GetNextToken();
				else
					syntaxErrorText = Resources.DA_EXPECT_TEXT_VALUE;
			}
			else if (firstToken == Token.imageDotCmdTkn)
			{
				if (_token == Token.integerTkn || _token == Token.decimalTkn)
				{
					GetNextToken();
				}
				else if (_token == Token.minusTkn || _token == Token.plusTkn)
				{
					GetNextToken();
					if (_token == Token.integerTkn || _token == Token.decimalTkn)
					{
						GetNextToken();
					}
					else
					{
						syntaxErrorText = Resources.DA_EXPECT_NUMBER;
					}
				}
				else
				{
					syntaxErrorText = Resources.DA_EXPECT_NUMBERPLUSMINUS;
				}
			}
			return String.IsNullOrEmpty(syntaxErrorText);
		}

		protected bool FindMatchingEndRepeatInTableCell()
		{
			// Looks ahead through the rest of the table cell for the END REPEAT matching an
			// already open REPEAT, counting only each field's first token. Depth starts at 1:
			// REPEAT, END REPEAT, END REPEAT gives 2, 1, 0 and stops there.
			ITextFormProc textFormProc = (ITextFormProc)_formProc;
			bool found = false;
			int depth = 1;
			bool oldInsertMode = textFormProc.GetInsertMode();
			// Insert mode is off during the scan and restored afterward, and a separate scanner
			// keeps _scanner and _token untouched.
			textFormProc.SetInsertMode(false);
			IScanner scanner = ScannerFactory.CreateTextScanner("");
			while (ContParsing() && !found && textFormProc.GetNextFieldInCell())
			{
				String fieldText;
				if (!textFormProc.GetFieldText(out fieldText, false))
				{
					SetError(textFormProc.GetErrorText(), NO_SCANNER_POS);
					break;
				}
				scanner.SetSourceText(fieldText);
				Token tkn = scanner.GetToken(true);
				if (tkn == Token.endRepeatTkn)
				{
					depth--;
				}
				else if (tkn == Token.repeatTkn)
				{
					depth++;
				}
				if (depth == 0)
				{
					found = true;
				}
				else if (depth > Util.MAX_REPEAT_LEVELS)
				{
					SetError(Resources.DA_NO_NESTED_REPEATS, NO_SCANNER_POS, Util.MAX_REPEAT_LEVELS);
					break;
				}
			}
			textFormProc.SetInsertMode(oldInsertMode);
			return found;
		}

		protected bool ParsingCompLib()
		{
			// An interview item is a component item (ParseCompLib parses it); without it here it was cast to a template item.
			return _baseParseItem.ParseItemType >= ParseItemType.FirstParseItem &&
				_baseParseItem.ParseItemType <= ParseItemType.ScriptItem || _baseParseItem.ParseItemType == ParseItemType.InterviewItem;
		}

		protected bool ContParsing()
		{
			// Every loop and context notification in the parser tests this to stop after the first
			// error.
			return !ErrorSet();
		}

		public static bool ParseDotCmds(IDotCmdFormProc formProc,
			bool honorFontName, bool bConnToTpl, out String errText)
		{
			errText = String.Empty;
			// A constructor error or a failed parse returns false with the parser's error text.
			DotCodeParser parser = new DotCodeParser(formProc, honorFontName, bConnToTpl);
			if (parser.HasError() || !parser.ParseDotCmds())
			{
				errText = parser.GetErrorText();
				return false;
			}
			return true;
		}

		private static bool ParseDotCmds(ref String psResource, out String psError, FileType resultType)
		{
			bool bSucc = false;
			psError = String.Empty;
			// Loads psResource into an empty dot-command processor, parses it, and writes back the
			// processed text only when it is non-empty; the processor and factory are freed on
			// every path once created.
			IFormProcFactory formProcFactory = CFormProcFactory.CreateFormProcFactory();
			if (formProcFactory != null)
			{
				IDotCmdFormProc dotCmdFormProc = formProcFactory.CreateEmptyDotCmdFormProc();
				if (dotCmdFormProc != null)
				{
					dotCmdFormProc.SetText(psResource);
					String sError;
					bSucc = ParseDotCmds(dotCmdFormProc, true, false, out sError);
					if (bSucc)
					{
						if (dotCmdFormProc.GetTextLength() > 0)
						{
							String resourceText;
							if (dotCmdFormProc.GetText(out resourceText))
							{
								psResource = resourceText;
							}
							else
							{
								psError = Resources.OUTPUT_TEXT_TOO_LONG;
								bSucc = false;
							}
						}
					}
					else
					{
						psError = sError;
					}
					formProcFactory.FreeDotCmdFormProc(dotCmdFormProc);
				}
				else
				{
					psError = Resources.OUT_OF_MEMORY;
				}
				CFormProcFactory.FreeFormProcFactory(formProcFactory);
			}
			else
			{
				psError = Resources.OUT_OF_MEMORY;
			}
			return bSucc;
		}

		public static bool ParseResourceDotCmds(ref String psResource, out String psError)
		{
			return ParseDotCmds(ref psResource, out psError, FileType.UnknownFileType);
		}

		public static bool ParseTextDotCmds(ref String psResource, out String psError)
		{
			return ParseDotCmds(ref psResource, out psError, FileType.AutoAssembleFile);
		}

		/// <summary>
		/// Calls the load methods exported from native code so that the runtime can resolve the
		/// P/Invoke methods up front. A P/Invoke method that has never been actively referenced
		/// may otherwise fail to load when it is first used.
		/// </summary>
		public static void LoadAssemblies()
		{
			// Every load is attempted; failures are collected into one message and thrown together
			// at the end. The session is created only to check that it can be, and is destroyed at
			// once.
			string errorStr = string.Empty;
			string error;

			if (!HotForms.Load(out error))
				errorStr += string.Format("Calling {0} failed: {1}\r\n", "HotForms.Load", error);

			IHotFormsSession session = HotForms.CreateSession(HF_STYPE.AUTOMATOR, out error);
			if (session == null)
				errorStr += string.Format("Calling {0} failed: {1}\r\n", "HotForms.CreateSession", error);
			else
				HotForms.DestroySession(session);

			if (!CFormProcFactory.LoadNativeFormProc(out error))
				errorStr += string.Format("Calling {0} failed: {1}\r\n", "CFormProcFactory.LoadNativeFormProc", error);

			if (!FormProcFactory.LoadOpenXml(out error))
				errorStr += string.Format("Calling {0} failed: {1}\r\n", "FormProcFactory.LoadOpenXml", error);

			if (!String.IsNullOrEmpty(errorStr))
				throw new Exception(errorStr);
		}

		public static bool CanAssignRecordValue(RecordVariable recordVar, RecordValue recordVal, out String errMsg)
		{
			// Only fields that the variable defines and the value carries are checked; extra or
			// missing fields pass, and an unanswered field type matches anything. With no field
			// definitions or a null argument the assignment is allowed.
			if (recordVar != null && recordVar.HasFields && recordVal != null)
			{
				foreach (RecordFieldDef field in recordVar.Fields)
				{
					ValType fieldValType = field.Type;
					if (recordVal.HasField(field.Name))
					{
						ValType assignValtype = recordVal.GetFieldType(field.Name);
						if (fieldValType != assignValtype)
						{
							if (assignValtype != ValType.Unanswered)
							{
								errMsg = String.Format(Resources.RECORD_FIELD_WRONG_TYPE, field.Name, recordVar.Name,
									Value.ValueName(fieldValType), Value.ValueName(assignValtype));
								return false;
							}
						}
					}
				}
			}
			errMsg = String.Empty;
			return true;
		}

		public static bool CanAppendRecordValue(TableVariable tableVar, RecordValue recordVal, out String errMsg)
		{
			// Same rule when a record is appended as a table row.
			if (tableVar != null && tableVar.HasFields && recordVal != null)
			{
				foreach (RecordFieldDef field in tableVar.Fields)
				{
					ValType colType = field.Type;
					if (recordVal.HasField(field.Name))
					{
						ValType assignValtype = recordVal.GetFieldType(field.Name);
						if (colType != assignValtype)
						{
							if (assignValtype != ValType.Unanswered)
							{
								errMsg = String.Format(Resources.COLUMN_WRONG_TYPE, field.Name, tableVar.Name,
										Value.ValueName(colType), Value.ValueName(assignValtype));
								return false;
							}
						}
					}
				}
			}
			errMsg = String.Empty;
			return true;
		}

		public static bool CanAssignRecordListValue(TableVariable tableVar, RecordListValue recordListVal, out String errMsg)
		{
			if (tableVar != null && tableVar.HasFields && recordListVal != null)
			{
				// Each record is checked like an appended row; items that are not records are
				// skipped but still counted, so the row number in the message is the 1-based list
				// position.
				int recordCount = 0;
				foreach (Value recVal in recordListVal)
				{
					RecordValue rv = recVal as RecordValue;
					if (rv != null)
					{
						foreach (var field in tableVar.Fields)
						{
							ValType colType = field.Type;
							if (rv.HasField(field.Name))
							{
								ValType assignValtype = rv.GetFieldType(field.Name);
								if (colType != assignValtype)
								{
									if (assignValtype != ValType.Unanswered)
									{
										errMsg = String.Format(Resources.RECORD_LIST_ROW, recordCount + 1) +
											String.Format(Resources.COLUMN_WRONG_TYPE, field.Name, tableVar.Name,
											Value.ValueName(colType), Value.ValueName(assignValtype));
										return false;
									}
								}
							}
						}
					}
					++recordCount;
				}
			}
			errMsg = String.Empty;
			return true;
		}

		protected bool CanAssignKeyRecordValue(IOptionSourceComponent optSrcComp, RecordValue recordVal, String selVarName, out String errMsg)
		{
			if (optSrcComp != null && optSrcComp.HasFields && recordVal != null)
			{
				// Only key fields are checked. A required key must be present and answered, tested
				// both by its field type and by the type of its stored value; any answered key
				// must match the key's type, and optional keys may be missing.
				foreach (int index in optSrcComp.KeyIndices)
				{
					String keyFieldName = optSrcComp.GetLocalName(index);
					ValType keyValType = GetLocalType(optSrcComp, index);
					Boolean isOptional = GetLocalIsOptional(optSrcComp, index);
					if (recordVal.HasField(keyFieldName))
					{
						ValType assignValtype = recordVal.GetFieldType(keyFieldName);
						if (!isOptional && assignValtype == ValType.Unanswered)
						{
							errMsg = String.Format(Resources.COLUMN_KEY_UNANSWERED, keyFieldName, selVarName);
							return false;
						}
						RecordFieldValue rfv;
						if (!isOptional && recordVal.TryGetFieldRecordValue(keyFieldName, out rfv) &&
							rfv.Value.Type() == ValType.Unanswered)
						{
							errMsg = String.Format(Resources.COLUMN_KEY_UNANSWERED, keyFieldName, selVarName);
							return false;
						}
						if (keyValType != assignValtype && assignValtype != ValType.Unanswered)
						{
							errMsg = String.Format(Resources.COLUMN_WRONG_TYPE, keyFieldName, selVarName,
									Value.ValueName(keyValType), Value.ValueName(assignValtype));
							return false;
						}
					}
					else if (!isOptional)
					{
						errMsg = String.Format(Resources.COLUMN_KEY_MISSING, keyFieldName, selVarName);
						return false;
					}
				}
			}
			errMsg = String.Empty;
			return true;
		}

		protected bool CanAssignKeyRecordValue(SingleSelectVariable selVar, RecordValue recordVal, out String errMsg)
		{
			// The option source is found as in DummyValue; with no option source or no match the
			// assignment passes.
			if (selVar != null && !String.IsNullOrEmpty(selVar.OptionSource) && recordVal != null)
			{
				IOptionSourceComponent optSrcComp = selVar.FindChildComponent(selVar.OptionSource, CompMask.M_VARIABLE_LIST) as IOptionSourceComponent;
				if (optSrcComp == null)
					optSrcComp = GetComponent(selVar.OptionSource, CompMask.M_VARIABLE_LIST | CompMask.M_DATABASE) as IOptionSourceComponent;
				if (optSrcComp != null)
				{
					return CanAssignKeyRecordValue(optSrcComp, recordVal, selVar.Name, out errMsg);
				}
			}
			errMsg = String.Empty;
			return true;
		}

		protected bool CanAssignKeyRecordListValue(MultiSelectVariable selVar, RecordListValue recordListVal, out String errMsg)
		{
			if (selVar != null && !String.IsNullOrEmpty(selVar.OptionSource) && recordListVal != null)
			{
				IOptionSourceComponent optSrcComp = selVar.FindChildComponent(selVar.OptionSource, CompMask.M_VARIABLE_LIST) as IOptionSourceComponent;
				if (optSrcComp == null)
					optSrcComp = GetComponent(selVar.OptionSource, CompMask.M_VARIABLE_LIST | CompMask.M_DATABASE) as IOptionSourceComponent;
				if (optSrcComp != null)
				{
					int listItemIndex = 0;
					foreach (Value val in recordListVal)
					{
						if (val.Type() == ValType.Record &&
								!CanAssignKeyRecordValue(optSrcComp, (RecordValue)val, selVar.Name, out errMsg))
						{
							// The message is prefixed with the 1-based position of the failing
							// item.
							errMsg = String.Format("List item {0}: ", listItemIndex + 1) + errMsg;
							return false;
						}
						++listItemIndex;
					}
				}
			}
			errMsg = String.Empty;
			return true;
		}

		protected bool CanCompareRecordListValues(RecordListValue left, RecordListValue right, out String errMsg)
		{
			// Items are compared pairwise only up to the shorter list's length, and pairs that are
			// not both records are skipped.
			for (Int32 i = 0; i < Math.Min(left.Count, right.Count); ++i)
			{
				if (left[i].Type() == ValType.Record && right[i].Type() == ValType.Record &&
						!CanCompareRecordValues((RecordValue)left[i], (RecordValue)right[i], out errMsg))
				{
					errMsg = errMsg + " " + String.Format(Resources.RECORD_LIST_FIELDS_INCOMPATIBLE_TYPES, i + 1);
					return false;
				}
			}
			errMsg = String.Empty;
			return true;
		}

		protected bool CanCompareRecordValues(RecordValue left, RecordValue right, out String errMsg)
		{
			// Only fields present in both records and answered on both sides must agree in type.
			foreach (String fldName in left.FieldNames)
			{
				RecordFieldValue rfv;
				if (right.TryGetFieldRecordValue(fldName, out rfv))
				{
					ValType lft = left.GetFieldType(fldName);
					ValType rgt = rfv.FieldType;
					if (lft != ValType.Unanswered && rgt != ValType.Unanswered && lft != rgt)
					{
						errMsg = String.Format(Resources.RECORD_FIELDS_INCOMPATIBLE_TYPES,
							fldName, Value.ValueName(lft), rfv.FieldName, Value.ValueName(rgt));
						return false;
					}
				}
			}
			errMsg = String.Empty;
			return true;
		}

		protected bool CanConcatRecordListValues(RecordListValue left, RecordListValue right, out String errMsg)
		{
			Dictionary<String, RecordFieldValue> fieldDict = new Dictionary<String, RecordFieldValue>();
			// One field dictionary spans both operands, so the first record carrying a field fixes
			// its type for every later record on either side: a Number field a in left row 1 and a
			// Text field a in right row 2 fails, naming row 2 and the right operand.
			return CanConcatRecordListValues(left, Resources.LEFT_OF_OPERATOR, out errMsg, ref fieldDict) &&
				CanConcatRecordListValues(right, Resources.RIGHT_OF_OPERATOR, out errMsg, ref fieldDict);
		}

		private bool CanConcatRecordListValues(RecordListValue recordList, String operandPosition, out String errorMessage, ref Dictionary<String, RecordFieldValue> fieldDict)
		{
			for (Int32 r = 0; r < recordList.Count; r++)
			{
				RecordValue record = recordList[r] as RecordValue;
				if (record != null)
				{
					foreach (RecordFieldValue recordFieldValue in record.RecordFieldValues)
					{
						RecordFieldValue previousRecordFieldValue;
						if (fieldDict.TryGetValue(recordFieldValue.FieldName, out previousRecordFieldValue))
						{
							if (recordFieldValue.FieldType != previousRecordFieldValue.FieldType)
							{
								errorMessage = String.Format(Resources.RECORD_LIST_INCONSISTENT_FIELD, recordFieldValue.FieldName,
									r + 1, operandPosition);
								return false;
							}
						}
						else
						{
							fieldDict.Add(recordFieldValue.FieldName, recordFieldValue);
						}
					}
				}
			}
			errorMessage = String.Empty;
			return true;
		}

		// Number lists do not have a subtype.
		protected static bool ListTypesMatch(ValType t1, ValType t2)
		{
			// Rules are tried in order: Unanswered matches anything, so (Text, Unanswered) is
			// true; Text matches only Text; the generic List matches any list type; otherwise the
			// types must be equal.
			if (t1 == ValType.Unanswered || t2 == ValType.Unanswered)
				return true;
			if (t1 == ValType.Text || t2 == ValType.Text)
				return t1 == t2;
			if (t1 == ValType.List)
				return Value.IsListType(t2);
			if (t2 == ValType.List)
				return Value.IsListType(t1);
			return t1 == t2;
		}

		protected void CheckInsertionRepeatContext(String insertFilePath, ScriptRange tokenRange, bool checkRepeatStack = true)
		{
			String configFilePath;
			DateTime? timestamp;
			// Overload that discards the configuration path and timestamp.
			CheckInsertionRepeatContext(insertFilePath, tokenRange, checkRepeatStack, out configFilePath, out timestamp);
		}

		protected void CheckInsertionRepeatContext(String insertFilePath, ScriptRange tokenRange, bool checkRepeatStack,
			out String configFilePath, out DateTime? timeStamp)
		{
			if (String.IsNullOrEmpty(insertFilePath))
				throw new ArgumentNullException("insertFilePath");

			RepeatContextInfo repeatContextInfo = null;
			String repeatContextReadError = null;
			Component repeatContextComp = null;

			// The inserted template's configuration file must exist; its timestamp decides whether
			// the cached entry is current.
			configFilePath = Util.GetTemplateConfigFilePath(insertFilePath);
			timeStamp = Util.GetFileTimeStamp(configFilePath);
			if (!timeStamp.HasValue)
			{
				SetError(Resources.INS_TPL_CONFIG_NOT_FOUND, tokenRange,
					Path.GetFileName(insertFilePath), Path.GetFileName(configFilePath));
				return;
			}

			// The cache is shared by all instances, so lookup and refresh happen under a lock on
			// it. An entry is read when absent or when the timestamp differs, and at 2000 entries
			// the whole cache is cleared before adding. A failed read leaves any older entry with
			// its old timestamp, so the next call tries again.
			lock (s_repeatContextInfoDict)
			{
				Boolean contains = s_repeatContextInfoDict.TryGetValue(configFilePath, out repeatContextInfo);
				if (!contains || repeatContextInfo.TimeStamp != timeStamp)
				{
					try
					{
						TemplateProperties tmplProps =
							TemplatePropertiesXmlSerializer.DeserializeTemplateProperties(configFilePath);
						if (!contains)
						{
							repeatContextInfo = new RepeatContextInfo();
							if (s_repeatContextInfoDict.Count >= 2000) // 2000 x large max path means we'll bump our head if this file gets way too big
								s_repeatContextInfoDict.Clear(); // Too big!  Just remove 'em all, the auto rebuild will fix it
							s_repeatContextInfoDict[configFilePath] = repeatContextInfo;
						}
						repeatContextInfo.TimeStamp = timeStamp;
						repeatContextInfo.PointedToCmp = tmplProps.PointedToCmp;
						repeatContextInfo.AuxiliaryTemplateOnly = tmplProps.AuxiliaryTemplateOnly;
						repeatContextInfo.RepeatContext = tmplProps.RepeatContext;
						repeatContextReadError = String.Empty;
					}
					catch (Exception x)
					{
						repeatContextInfo = null;
						repeatContextReadError = String.Format(Resources.READING_FILE_FAILED,
							Path.GetFileName(configFilePath), x.Message);
					}
				}
			}

			if (repeatContextInfo == null)
			{
				SetError(repeatContextReadError, tokenRange);
				return;
			}

			// Only auxiliary templates that name a repeat context are checked further.
			if (!repeatContextInfo.AuxiliaryTemplateOnly || String.IsNullOrEmpty(repeatContextInfo.RepeatContext))
				return;

			if (!_parseItem.IsTemplateItem())
			{
				SetError(Resources.INS_TPL_REPEAT_CONTEXT_IN_TEMPLATE_ONLY, tokenRange,
					Path.GetFileName(insertFilePath));
				return;
			}

			// The component file the inserted template points to, taken as a .cmp file beside that
			// template, must be the current item's component file.
			if (!Util.EqualFilePath(Util.EnforceActualFileName(Path.Combine(Path.GetDirectoryName(insertFilePath), Path.GetFileNameWithoutExtension(repeatContextInfo.PointedToCmp) + ".cmp")), _parseItem.ComponentContext.FilePath))
			{
				SetError(Resources.INS_TPL_REPEAT_CONTEXT_UNEQUAL_CMP, tokenRange,
					Path.GetFileName(insertFilePath), Path.GetFileName(_parseItem.ComponentContext.FilePath));
				return;
			}

			// Looked up as a variable list first, then as any component so a wrong kind is told
			// apart from a missing name; it must be a repeated variable list.
			repeatContextComp = GetComponent(repeatContextInfo.RepeatContext, CompMask.M_VARIABLE_LIST);
			if (repeatContextComp == null)
			{
				repeatContextComp = GetComponent(repeatContextInfo.RepeatContext, CompMask.M_ALL_COMPONENTS);
				if (repeatContextComp == null)
				{
					SetError(Resources.INS_TPL_REPEAT_CONTEXT_NOT_FOUND, tokenRange,
						Path.GetFileName(insertFilePath), repeatContextInfo.RepeatContext);
					return;
				}
			}
			if (repeatContextComp.CompType != CompType.variableListType || !((Dialog)repeatContextComp).IsRepeated)
			{
				SetError(Resources.INS_TPL_REPEAT_CONTEXT_NOT_REPEATED_DIALOG, tokenRange,
					Path.GetFileName(insertFilePath), repeatContextInfo.RepeatContext);
				return;
			}

			if (!checkRepeatStack)
				return;

			// The enclosing repeat is the innermost open repeat component, or at top level the
			// current template's own repeat context when it is auxiliary; without one the insert
			// is misplaced. The check then passes when that component is not a variable list, has
			// the same name, or contains the target through nested repeated lists.
			Component parentRepComp = null;
			if (GetRepeatStackDepth() == 0)
			{
				if (_parseItem.TemplateProperties.AuxiliaryTemplateOnly &&
					!String.IsNullOrEmpty(_parseItem.TemplateProperties.RepeatContext))
				{
					parentRepComp = GetComponent(_parseItem.TemplateProperties.RepeatContext, CompMask.M_ALL_COMPONENTS);
				}
			}
			else
			{
				parentRepComp = GetTopRepeatComponent();
			}
			if (parentRepComp == null)
			{
				SetError(Resources.INS_TPL_REPEAT_CONTEXT_INVALID_LOCATION, tokenRange,
					Path.GetFileName(insertFilePath), repeatContextInfo.RepeatContext);
				return;
			}
			if (parentRepComp.CompType != CompType.variableListType)
				return;
			if (parentRepComp.Name == repeatContextComp.Name)
				return;
			if (!HasAsNestedRepeatDlg((Dialog)parentRepComp, repeatContextComp))
			{
				SetError(Resources.DA_VARLIST_NO_MATCH_REP, tokenRange, repeatContextComp.Name, parentRepComp.Name);
				return;
			}
		}

		protected bool StackOverflow()
		{
			// Fixed cap of 200 contexts, applied on every push regardless of MaxRecursionDepth.
			if (_parseContextStack.Count > 200)
			{
				SetError(Resources.STACK_OVERFLOW, GetTokenRange());
				return true;
			}
			return false;
		}

		#endregion Methods
	}
}
