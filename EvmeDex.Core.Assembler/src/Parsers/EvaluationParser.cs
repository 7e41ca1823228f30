using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using D = EvmeDex.Core.Assembler.Properties.Resources;
using P = EvmeDex.Platform.Parser.Properties.Resources;
using Resources = EvmeDex.Core.Assembler.Properties.Resources;
 
namespace EvmeDex.Core.Assembler.Parsers
{
  internal abstract partial class EvaluationParser : CParser, ITextMarkupBuilder
  {
    /* class constants ********************************************************/
    private const byte PARSE_COND_INS_MARKUP = 0x04;
    private const byte PARSE_COND_WAS_MARKUP = 0x08;
    private const byte PARSE_EVAL_ON = 16;
    private const byte PARSE_IN_TABLE = 32;
    private const byte PARSE_EVAL_OFF = 0x01;
    private const byte PARSE_RPT_WAS_MARKUP = 0x01;
    private const byte PARSE_RPT_EVAL_ON = 0x10;
    private const int PARSE_MAX_PARAGRAPH_NUMBERS = 9;
    private const int PARSE_MAX_MANUAL_INDEX = 1000;
    private const double PI = 3.141592653589793;
    private const double RUN_RATE_EPSILON = 0.0001;

    /* instance data **********************************************************/
    protected RepeatDataStack _pRptDataStack;
    protected LocalValues _localVals;
    private bool _eval;
    private IAnswerSet _ansSet;
    private ModifiedTextCache _modifiedTextCache;
    private AskMode _askMode;
    private string _scriptInsertObject;
    private InsertType _scriptInsertType;
    private INSERT_FILE_OPTIONS _scriptInsertOptions;
    private IFormMarker _marker;
    private bool _compVarAssigned;
    private ISpanItem _spanItem;
    private STMT_TYPE _spanStmtType;
    private IFormMarker _spanMarker;
    private int _fieldNumber;
    private PrettyTplOpt _markupOptions;
    private MarkupGenerator _markupGenerator;
    private bool _markupInsertEnabled;
    private Dictionary<string, EvalParserComputationInfo> _compInfo;
    private bool _deleteEndOfPara;
    private bool _textResolved;
    private bool _insertedNonEmptyFile;
    private int[] _paraNum = new int[PARSE_MAX_PARAGRAPH_NUMBERS];
    private HDStringTable _paraNumFmt = new HDStringTable();
    private Stack<RepeatDataStack> _rptDataStackStack = new Stack<RepeatDataStack>();
    private Stack<InsertLevel> _insStack = new Stack<InsertLevel>();

    /* abstract methods *******************************************************/
    protected abstract void ParseAssemble();
    protected abstract string ResolveGenericFileInsertPath(string filePath);
    protected abstract void ParseInsertIf();
    protected abstract void ParseClauseLibraryInsert(string fileText, ref InsertType insertType, ref string insertObject);
    protected abstract void ParseClauseTextInsert(string fileText, ref InsertType insertType, ref string insertObject);
    protected abstract Component GetShadowComponent(string compName, CompMask compMask);
    protected abstract bool AddShadowComponent(Component comp, ComponentCollection pOrigCmpLib);
    protected abstract bool CreateMergeSpans();
    protected abstract bool CreateTextSpans();

    /* public instance methods ************************************************/
    internal EvaluationParser()
    {
      // The map is keyed by computation name and cleared on every init and cleanup.
      _compInfo = new Dictionary<string, EvalParserComputationInfo>(25);

      _ansSet = null; _modifiedTextCache = null; _askMode = AskMode.askAll;
      _pRptDataStack = null;
      _scriptInsertType = InsertType.noInsert; _scriptInsertOptions = INSERT_FILE_OPTIONS.KEEP_NONE;
      _marker = null; _compVarAssigned = false; _spanItem = null; _spanStmtType = STMT_TYPE.STMT_NONE; _spanMarker = null; _fieldNumber = 0;
      _markupInsertEnabled = false; _localVals = null;
      _eval = true; _deleteEndOfPara = false; _textResolved = true;

      _markupOptions = new PrettyTplOpt();
      _markupGenerator = new MarkupGenerator(_markupOptions, true);

      _pRptDataStack = new RepeatDataStack();
      InitParser();
    }

    // CParser methods
    /**************************************************************************/
    /// <summary>Initialize the parser.</summary>
    protected override void InitParser()
    {
      base.InitParser();

      _askMode = AskMode.askAll;
      _scriptInsertObject = string.Empty;
      _scriptInsertType = InsertType.noInsert;
      _scriptInsertOptions = INSERT_FILE_OPTIONS.KEEP_NONE;
      _marker = null; _spanItem = null; _spanStmtType = STMT_TYPE.STMT_NONE; _spanMarker = null; _fieldNumber = 0;
      _markupInsertEnabled = false;
      // The builder is attached before markup insertion is switched on, so the generator never
      // runs without it.
      _markupGenerator.SetTextMarkupBuilder(this); _markupInsertEnabled = true;
      if (_localVals != null) _localVals = null;
      _localVals = null;

      _eval = true; _textResolved = true;

      ClearParaNums(0);
      _paraNumFmt.ClearEntries();

      _compInfo.Clear();
    }

    /**************************************************************************/
    /// <summary>Cleanup the parser.</summary>
    protected override void CleanupParser()
    {
      base.CleanupParser();

      while (_pRptDataStack.StackLevelValid()) _pRptDataStack.Pop();

      _paraNumFmt.ClearEntries();

      _compInfo.Clear();
    }

    // EvaluationParser methods
    /**************************************************************************/
    /// <summary>Method to handle inserting a generic (non-clause, non-template) file.</summary>
    /// <param name="insertObject">The file to insert.</param>
    /// <param name="insertOptions">Insert options for controlling special behavior.</param>
    protected virtual void InsertGenericFile(string insertObject, INSERT_FILE_OPTIONS insertOptions)
    {
      if ((insertOptions & INSERT_FILE_OPTIONS.IMAGE_FILE) != 0) // image picture  
      {
        // Picture inserts are produced only in assemble or evaluate mode with the default, eval or
        // assemble form processor type. In every other case the insert adds nothing.
        if ((GetFormProcMode() == FormProcMode.BASED_ON_TEMPLATE_ASSEMBLY || GetFormProcMode() == FormProcMode.Preview) &&
            (_formProc.GetSpecificType() == FORMPROC_SPECIFIC_TYPE.FST_RTF ||
             _formProc.GetSpecificType() == FORMPROC_SPECIFIC_TYPE.FST_WML ||
             _formProc.GetSpecificType() == FORMPROC_SPECIFIC_TYPE.FST_DOCX))
          InsertImageFile(insertObject);
      }
      else // generic text file
      {
        TmplParseItem? tpi;
        var fileName = new HDCmdLine(insertObject);
        var fileType = Util.GetFileType(fileName);
        // Raster and vector files get a graphic parse item whose session and document handle come
        // from the base item, which must then be a GraphicTmplParseItem. All other files are read
        // as text.
        if (fileType == FileType.AutomatorPdfTemplate || fileType == FileType.AutomatorTemplate)
          tpi = new GraphicTmplParseItem(fileName.GetPathAndFileName(),
                                         _baseParseItem.GetTemplateContextFactory(), ((TmplParseItem)_baseParseItem).GetTmplCache(),
                                         null, ((GraphicTmplParseItem)_baseParseItem).GetSession(), ((GraphicTmplParseItem)_baseParseItem).GetDocHandle(),
                                         3u);
        else
          tpi = new TextTmplParseItem(fileName.GetPathAndFileName(),
                                      _baseParseItem.GetTemplateContextFactory(), ((TmplParseItem)_baseParseItem).GetTmplCache(),
                                      null, null, 3u);

        // A failed initialize or push stops the insert with the error recorded. InsertTemplate
        // runs only when both succeed.
        if (!tpi.Initialize()) { SetError(tpi.GetLastError(), GetTokenRange()); return; }
        if (!PushInsert(tpi, ParsePurposeType.DocumentAssemble)) return;

        InsertTemplate(tpi, insertOptions);
      }
    }

    /**************************************************************************/
    /// <summary>Method to handle inserting a generic image file.</summary>
    /// <param name="insertObject">The name of the image file to insert.</param>
    protected void InsertImageFile(string insertObject)
    {
      var markup = ".img";
      markup += " \"";
      markup += insertObject;
      markup += "\"";
      InsertFormField(markup, false);
      // Clearing _textResolved tells the caller the insert was handled here as a form field, so no
      // text is put in for it.
      _textResolved = false;  // set flag to let HyperParser know that we handled the image file insert
    }

    /**************************************************************************/
    /// <summary>Method that starts an unscripted repeat based on the specified
    ///          component's repeat variable.</summary>
    /// <remarks>Pushes an unscripted repeat level for 'comp'.</remarks>
    protected virtual bool PushRepeatLevel(Component comp, HDStringTable format, bool tempVarList = false)
    {
      if (!PushUnscriptedRepeat((Dialog)comp))
        return false;

      var rds = _pRptDataStack.GetTopLevelData();
      rds._repeatTempList = tempVarList;
      // When not evaluating, the level is still pushed so that END REPEAT stays balanced, but no
      // counts, map or sort are set up.
      if (!EvalOn()) return true;

      var repeatPtrStack = new RepeatPtrStack();
      if (_pRptDataStack.GetTopOfStack() >= 0)
        GetRepeatIndices(repeatPtrStack);

      rds = _pRptDataStack.GetTopLevelData();
      rds._repeatInd = 0;
      // The count starts as the largest answer count among the repeat variables at the enclosing
      // repeat indices. It is stored twice so that the count before filtering is still known after
      // filtering shrinks _repeatCnt.
      rds._repeatCnt = rds._rptCntUnfiltered = MaxAnswer(rds._repeatVarList, repeatPtrStack);
      rds._savedEval = true;
      rds._repeatMap = CreateRepeatMap();
      if (rds._repeatMap != null)
      {
        bool b;
        // format holds the repeat options: [0] group parts, [1] and [2] sort arguments, [3]
        // filter, [4] order. For example, "S" in [4] sorts the list first and then filters it. Any
        // other value filters first and then sorts.
        if (format[4] == "S")  // sort first
          b = SortRepeatList(format[1], format[2]) && FilterRepeatList(format[3]);
        else // sort after (default)
          b = FilterRepeatList(format[3]) && SortRepeatList(format[1], format[2]);

        if (b)
        {
          ComputeGroupParts(format[0], rds._repeatPart);
          ProcessRepeatCond(rds);
          return true;
        }
      }
      // A failed map, sort or filter pops the level just pushed, so the repeat stack is left as it
      // was before the call.
      PopUnscriptedRepeat();
      return false;
    }

    /**************************************************************************/
    /// <summary>Method to push condition onto the stack.</summary>
    protected override bool PushCondition()
    {
      var wasInsertingMarkup = InMarkupInsertMode();
      if (base.PushCondition())
      {
        if (wasInsertingMarkup) SetTopCondFlags(PARSE_COND_INS_MARKUP | PARSE_COND_WAS_MARKUP);
        // The evaluation state in force before the IF is stored on the condition entry, so
        // PopCondition can restore it at END IF whatever the branches did to _eval.
        if (EvalOn()) SetTopCondFlags(PARSE_EVAL_ON);
        return true;
      }
      return false;
    }

    /**************************************************************************/
    /// <summary>Method to pop condition from stack based on directed insert.</summary>
    protected override void PopCondition()
    {
      // Directed-insert markup opened for the block is closed before the condition entry goes,
      // while InMarkupInsertMode still sees this block's flags.
      if (InMarkupInsertMode()) InsertBlockMarkup(Token.endIfTkn);
      // Evaluation is restored from the flag saved by PushCondition before the entry is popped.
      // Popping first would read the flags of the enclosing condition.
      SetEval((GetTopCondFlags() & PARSE_EVAL_ON) != 0);
      base.PopCondition();
    }

    /**************************************************************************/
    /// <summary>Method that determines if the assembler generates text using markup</summary>
    /// <remarks>true - use markup, false - use FormProc major modes</remarks>
    protected virtual bool AssembleUsingMarkup() { return false; }

    /**************************************************************************/
    /// <summary>Method that determines if we are inserting markup text or raw text.</summary>
    /// <returns>
    /// <list type="bullet">
    /// <item> <term>true</term>  - inserting markup</item>
    /// <item> <term>false</term> - inserting text</item>
    /// </list>
    /// </returns>
    protected bool InMarkupInsertMode()
    {
      return CanInsertMarkup() && // check if we can insert markup
             ((GetCondStackDepth() > 0 && (GetTopCondFlags() & PARSE_COND_WAS_MARKUP) != 0) || // conditional block insert markup
              (GetRepeatStackDepth() > 0 && (GetTopRepeatFlags() & PARSE_RPT_WAS_MARKUP) != 0)); // repeat block insert markup
    }

    /**************************************************************************/
    /// <summary>Method that determines if the Server is assembling a document in the Web DA screen</summary>
    protected virtual bool AssembleForServerDocPreview() { return false; }

    /**************************************************************************/
    /// <summary>Method that gets the localized assembly date/time</summary>
    protected virtual DateTime GetLocalizedDateTime() { return DateTime.Today; }

    /**************************************************************************/
    /// <summary>Method that performs the insert of a template file or insert grammar
    ///          file, performing startup insert process.</summary>
    /// <remarks>
    /// Pushes a template or insert parse item onto the template/insert stack. 
    /// The 'marker' member is set to delineate the location used to check
    /// for backward deleterious movement following imported templates and inserts.
    /// </remarks>
    protected virtual void InsertTemplate(TmplParseItem tmplParseItem, INSERT_FILE_OPTIONS options = INSERT_FILE_OPTIONS.KEEP_NONE)
    {
      // The file is put into the form processor at the current marker. On failure nothing is
      // pushed and the marker is left unchanged.
      if (!tmplParseItem.InsertIntoTmplFormProc(_formProc, GetFormProcMode(), _marker, "END INSERT", options))
      {
        SetError(tmplParseItem.GetLastError(), GetTokenRange());
        return;
      }
      if (_formProc.GetClass() == FORMPROC_CLASS.FC_TEXT)
      {
        var tpf = (ITextFormProc)_formProc;
        var tempMarker = _marker;
        // The outer marker is saved on _insStack and a new one is allocated for the embedded text.
        // If no start position is reported, the new marker takes the old marker's place.
        _insStack.Push(new InsertLevel(_marker, _fieldNumber));
        _marker = _formProc.AllocMarker();
        if (!tpf.GetStartOfEmbeddedFormProcPos(_marker))
          _marker.Duplicate(tempMarker);

        // The processor is moved to the marker and the marker is then re-read, so both agree on
        // the position the processor actually settled on.
        tpf.SetPos(_marker);
        tpf.GetPos(_marker);
      }
    }

    /**************************************************************************/
    /// <summary>Method that parses the supplied item based on type.</summary>
    protected virtual bool ParseItem(CParseItem parseItem, IAnswerSet ansSet, ModifiedTextCache modifiedTextCache, ParsePurposeType parsePurpose = ParsePurposeType.UndefinedPurpose)
    {
      _ansSet = ansSet;
      _modifiedTextCache = modifiedTextCache;
      return base.ParseItem(parseItem, parsePurpose);
    }

    /**************************************************************************/
    /// <summary>Override of parent method that adds entity resolution.</summary>
    protected override Component GetComponent(string compName, CompMask compMask)
    {
      // Shadow components take precedence, and the normal library is searched only when no shadow
      // copy exists.
      var c = GetShadowComponent(compName, compMask);
      if (c == null)
        c = base.GetComponent(compName, compMask);
      return c;
    }

    /**************************************************************************/
    /// <summary>Override of parent method that adds setup after base class setup.</summary>
    protected override bool OnBeginParseTemplate()
    {
      if (base.OnBeginParseTemplate())
      {
        // Every template parse owns one marker from the form processor, and OnEndParseTemplate
        // frees it. A null marker is reported as out of memory.
        _marker = _formProc.AllocMarker();
        if (_marker == null)
        {
          SetError(P.OUT_OF_MEMORY, NO_SCANNER_POS);
          return false;
        }

        _formProc.GetPos(_marker);

        if (CanInsertMarkup())  // check if we can use markup formatted output
        {
          var formProc = (ITextFormProc)_formProc;
          if (AssembleUsingMarkup())
            _markupGenerator.SetInserter(formProc);
        }

        return true;
      }

      return false;
    }

    /**************************************************************************/
    /// <summary>Override of parent method that adds cleanup after base class cleanup.</summary>
    protected override void OnEndParseTemplate()
    {
      _formProc.FreeMarker(_marker);
      _marker = null;

      base.OnEndParseTemplate();
    }

    /**************************************************************************/
    /// <summary>Override of parent method that adds setup after base class setup.</summary>
    protected override void OnBeginParseTemplateField()
    {
      Logger.Log.BeginParseTemplateField();
      // _fieldNumber counts fields across the parse. _insertedNonEmptyFile is reset for every
      // field so that the end-of-paragraph rule looks only at this field.
      _fieldNumber++;
      _insertedNonEmptyFile = false;

      var fieldIsInsert = IsTokenDotCmd();

      if (_formProc.GetClass() == FORMPROC_CLASS.FC_TEXT)
      {
        var tpf = (ITextFormProc)_formProc;
        var fmm = GetFormProcMode();

        // While not evaluating, everything between the last marker and this field belongs to a
        // branch that is not taken, so it is removed in assemble and evaluate modes.
        if (EvalOff())
        {
          if (fmm == FormProcMode.BASED_ON_TEMPLATE_ASSEMBLY || fmm == FormProcMode.Preview)
            tpf.Delete(_marker);
        }

        // Fields are skipped (left in place) unless a rule below chooses hide or delete. In delete
        // mode, only an INSERT inside a table is changed.
        var fa = FieldAction.SkipField;

        if (fmm == FormProcMode.BASED_ON_TEMPLATE_ASSEMBLY || fmm == FormProcMode.Preview)
        {
          if (EvalOn())
          {
            if (fieldIsInsert)
            {
              if (InMarkupInsertMode()) // inserting within directed inserts
              {
                if (InHiddenFieldInsertMode()) fa = FieldAction.HideField;
                else fa = FieldAction.DeleteField;
              }
              else _textResolved = false;
            }
            else if (InHiddenFieldInsertMode())
            {
              // An index span met at an ASSEMBLE gets an extra empty hidden field before the usual
              // handling.
              if (_token == Token.assembleTkn && _spanStmtType == STMT_TYPE.STMT_INDEX) InsertHiddenFormField(string.Empty);  // one-off workaround for CF's problem with .Assemble field numbering

              // In hidden-field mode an INSERT inside a table is deleted rather than hidden, in
              // every mode that reaches this point.
              if (_token == Token.insertTkn && tpf.InTable()) fa = FieldAction.DeleteField;
              else fa = FieldAction.HideField;
            }
            else fa = FieldAction.DeleteField;
          }
          else // EvalOff()
          {
            if (InHiddenFieldInsertMode())
            {
              // In hidden-field mode a non-evaluated field is still kept hidden inside tables. It
              // is also kept when it is the END IF or END REPEAT that closes a block entered while
              // evaluating, so the output keeps its matching control field.
              if (tpf.InTable()) fa = FieldAction.HideField;
              else if ((_token == Token.endIfTkn && GetCondStackDepth() > 0 && (GetTopCondFlags() & PARSE_EVAL_ON) != 0) ||
                       (_token == Token.endRepeatTkn && GetRepeatStackDepth() > 0 && (GetTopRepeatFlags() & PARSE_RPT_EVAL_ON) != 0)) fa = FieldAction.HideField;
              else fa = FieldAction.DeleteField;
            }
            else fa = FieldAction.DeleteField;
          }
        }
        else // fmm == fpDeleteMode
        {
          if (_token == Token.insertTkn && tpf.InTable()) fa = FieldAction.DeleteField;
        }

        // The marker is read at different points for each action. For a skip it is read after
        // moving past the field. For a delete it is read before the field is removed, since the
        // removed text no longer has a position. For a hide it is read after hiding. The next
        // field deletes back to this marker when evaluation is off.
        switch (fa)
        {
          case FieldAction.SkipField:
            tpf.MoveToFieldEnd();
            _formProc.GetPos(_marker);
            break;
          case FieldAction.DeleteField:
            _formProc.GetPos(_marker);
            tpf.DeleteField();
            break;
          case FieldAction.HideField:
            tpf.HideField();
            _formProc.GetPos(_marker);
            break;
        }
      }
      else _formProc.GetPos(_marker);
    }

    /**************************************************************************/
    /// <summary>Override of parent method that adds EOP cleanup.</summary>
    protected override void OnEndParseTemplateField(Token fieldToken)
    {
      Logger.Log.EndParseTemplateField();
      if (_formProc.GetClass() == FORMPROC_CLASS.FC_TEXT)
      {
        // delete EOP before field if template had field not followed by "|", if evaluating, and no non-empty file was inserted by field
        // we don't delete the EOP for insert or endrepeat since they could be on lines by themselves.
        if (_deleteEndOfPara &&
            fieldToken != Token.insertTkn && fieldToken != Token.endRepeatTkn &&
            EvalOn() && !_insertedNonEmptyFile)
          ((ITextFormProc)_formProc).DeleteEmptyParagraph();

        _formProc.GetPos(_marker);
      }
    }

    /**************************************************************************/
    /// <summary>Method that returns true if template is to be evaluated.</summary>
    protected bool EvalOn()
    {
      return _eval;
    }

    /**************************************************************************/
    /// <summary>Method that returns true if template is not to be evaluated.</summary>
    protected bool EvalOff()
    {
      return !_eval;
    }

    /**************************************************************************/
    /// <summary>Method that returns true if no text is to be inserted.</summary>
    protected bool TextResolved()
    {
      return _textResolved;
    }

    /**************************************************************************/
    /// <summary>Method that sets the source text to be scanned while handling the
    ///          the case of a field followed by an EOP ("|").</summary>
    protected override void SetScanSourceText(string sourceText)
    {
      _deleteEndOfPara = false;
      if (_formProc.GetClass() == FORMPROC_CLASS.FC_TEXT)
      {
        // When the field text ends in '|', that character is stripped and the paragraph end after
        // the field is kept. Otherwise _deleteEndOfPara is set, and OnEndParseTemplateField may
        // later remove the empty paragraph. Non-compound form processors always leave the flag
        // false.
        if (sourceText.Length > 0 && sourceText[sourceText.Length - 1] == '|')
          sourceText = sourceText.Substring(0, sourceText.Length - 1);
        else
          _deleteEndOfPara = true;
      }
      _scanner.SetSourceText(sourceText);
    }

    /**************************************************************************/
    /// <summary>Override of parent method that pushes a new parse context and sets
    ///          the parse context to the default language in effect</summary>
    protected override bool PushParseContext(ParseContext parseContext)
    {
      // The language is read before the push, because the new context becomes current and would
      // otherwise be the source of its own default.
      var lang = GetCurLang();
      var result = base.PushParseContext(parseContext);
      if (result)
      {
        // push a new parse context and set the parse context to the default language in effect
        parseContext.SetDfltLang(lang);
        parseContext.SetCurLang(lang);

        // Only insert, filter and filter-path contexts take ASSEMBLY_LOCALE. Other contexts keep
        // the inherited language.
        if (parseContext.ContextType == ParseContextType.TextTmpl ||
            parseContext.ContextType == ParseContextType.GraphicTmpl ||
            parseContext.ContextType == ParseContextType.Clause)
        {
          // override the parse context language using the ASSEMBLY_LOCALE property
          var props = _parseItem?.TemplateContext?.TemplateProperties;
          var localeString = props?.AssemblyLocale;
          // A missing property gives '\0' for either separator.
          var thousandsSeparator = props?.AssemblyLocaleThousandsSeparator ?? '\0';
          var decimalSeparator = props?.AssemblyLocaleDecimalSeparator ?? '\0';
          if (!string.IsNullOrWhiteSpace(localeString))
          {
            if (Lang.TryGetLangInfo(localeString, out var langCode, out var langInfo))
            {
              parseContext.SetDfltLang(langCode, langInfo, thousandsSeparator, decimalSeparator);
              parseContext.SetCurLang(langCode, langInfo, thousandsSeparator, decimalSeparator);
            }
            else
            {
              // A temporary property context is pushed so that the unknown-language error is
              // reported against ASSEMBLY_LOCALE rather than the current field. It is popped right
              // after. If the push fails, no error is raised and the inherited language stays.
              if (PushTemplatePropertyParseContext("(ASSEMBLY_LOCALE)", -1)) // frig around a bit with the parse context so the error context is set to the ASSEMBLY_LOCALE
              {
                SetError(P.AD_UNKNOWN_LANG_CODE, NO_SCANNER_POS, localeString);
                PopParseContext();
              }
            }
          }
        }
      }
      return result;
    }

    /**************************************************************************/
    /// <summary>Method that pushes a template/insert and corresponding parse
    ///          context onto the respective stack. Template field is added
    ///          if in hidden field insert mode.</summary>
    protected override bool PushInsertParseContext(TmplParseItem tmplParseItem, ParsePurposeType parsePurpose = ParsePurposeType.UndefinedPurpose)
    {
      // In hidden-field mode each inserted template leaves a hidden TEMPLATE field naming its
      // file. Clause inserts also carry a /cl= switch with the clause identifier. Other items give
      // an empty command line.
      if (InHiddenFieldInsertMode())
      {
        HDCmdLine cmdLine;
        if (tmplParseItem.ParseItemType == ParseItemType.TextTmplItem)
          cmdLine = new HDCmdLine(tmplParseItem.TmplFilePath);
        else if (tmplParseItem.ParseItemType == ParseItemType.ClauseItem)
        {
          cmdLine = new HDCmdLine(((ClauseParseItem)tmplParseItem).ItemFilePath);
          var s = "/cl=";
          s += ((ClauseParseItem)tmplParseItem).GetClauseIdentifier();
          cmdLine.SetSwitches(s);
        }
        else cmdLine = new HDCmdLine();

        var str = "TEMPLATE";
        str += " \"" + cmdLine.GetCmdLine() + "\"";

        InsertHiddenFormField(str);
        // The marker is moved past the hidden field, so a later delete back to the marker cannot
        // remove it.
        _formProc.GetPos(_marker);
      }
      return base.PushInsertParseContext(tmplParseItem, parsePurpose);
    }

    /**************************************************************************/
    /// <summary>Method to pop a template/insert and parse context from the respective stack.</summary>
    protected override void PopInsertParseContext()
    {
      base.PopInsertParseContext();
    }

    /**************************************************************************/
    /// <summary>Method to get a *reference* to a variable's value.</summary>
    protected virtual Value GetValuePtr(Variable variable, RepeatPtrStack? indexInfo = null, AnswerUsage usage = AnswerUsage.Tested | AnswerUsage.Referenced)
    {
      var answer = GetAnswer(variable, indexInfo, usage);
      if (answer == null)
      {
        return null;
      }

      var ourIndexInfo = new RepeatPtrStack();
      // Without explicit indices, the variable's current position in the active repeats is used.
      if (indexInfo == null)
      {
        GetRepeatIndices(variable, ourIndexInfo);
        indexInfo = ourIndexInfo;
      }
      return answer.GetValuePtr(indexInfo);
    }

    /**************************************************************************/
    /// <summary>Method to get a *copy* of a variable's value.</summary>
    protected virtual Value GetValueCopy(Variable variable, RepeatPtrStack indexInfo = null, AnswerUsage usage = AnswerUsage.Tested | AnswerUsage.Referenced)
    {
      var answer = GetAnswer(variable, indexInfo, usage);
      if (answer == null)
      {
        return null;
      }


      var ourIndexInfo = new RepeatPtrStack();
      if (indexInfo == null)
      {
        GetRepeatIndices(variable, ourIndexInfo);
        indexInfo = ourIndexInfo;
      }
      return answer.GetValueCopy(indexInfo);
    }

    /**************************************************************************/
    /// <summary>Method that marks an answer as tested, referenced.</summary>
    protected virtual void MarkVariable(Variable variable, Value val, AnswerUsage usage) { }

    /**************************************************************************/
    /// <summary>Method that parses a "form.xxx" variable.</summary>
    protected virtual void OnParseFormMergeField(Variable variable, RepeatPtrStack indexInfo) { }

    /**************************************************************************/
    /// <summary>Override of parent method that adds case handling.</summary>
    protected override string ParseText(string text, BoolRef? dotCmdParsed = null, bool convertParaMarks = true)
    {
      // The form processor is captured only when markup can be inserted, so the inserter is
      // restored only in that case.
      var formProc = CanInsertMarkup() ? (ITextFormProc)_formProc : null;
      var marker = _marker;
      var textResolved = _textResolved;

      _textResolved = true;

      var result = base.ParseText(text, dotCmdParsed, convertParaMarks);
      // Dot-command handlers clear _textResolved while the base parse runs, so a cleared flag is
      // reported to the caller as "a dot command was parsed". The OR keeps a true value that the
      // caller already held.
      if (dotCmdParsed != null) dotCmdParsed.Value |= !_textResolved;

      // ParseText can be entered again from inside a field, and the nested parse allocates and
      // frees its own marker and retargets the markup inserter. The outer flag, marker and
      // inserter are put back here so the enclosing field carries on at its own position.
      _textResolved = textResolved;
      _marker = marker;
      if (formProc != null && AssembleUsingMarkup())
        _markupGenerator.SetInserter(formProc);

      return result;
    }

    /**************************************************************************/
    /// <summary>Override of parent method that adds setup after base class setup.</summary>
    protected override bool OnBeginParseText()
    {
      if (base.OnBeginParseText())
      {
        _marker = ((ITextFormProc)_formProc).AllocMarker();
        if (_marker != null)
        {
          ((ITextFormProc)_formProc).GetPos(_marker);

          if (CanInsertMarkup())  // check if we can use markup formatted output
          {
            var formProc = (ITextFormProc)_formProc;
            if (AssembleUsingMarkup())
              _markupGenerator.SetInserter(formProc);
          }

          return true;
        }
        SetError(P.OUT_OF_MEMORY, NO_SCANNER_POS);
      }
      return false;
    }

    /**************************************************************************/
    /// <summary>Override of parent method that adds cleanup after base class cleanup.</summary>
    protected override void OnEndParseText()
    {
      ((ITextFormProc)_formProc).FreeMarker(_marker);
      _marker = null;

      base.OnEndParseText();
    }

    /**************************************************************************/
    /// <summary>Override of parent method that adds setup after base class setup.</summary>
    protected override void OnBeginParseTextField()
    {
      if (EvalOff())
        ((ITextFormProc)_formProc).Delete(_marker);

      var fieldIsInsert = IsTokenDotCmd();
      // In text parses, an evaluated dot command stays in place and is flagged unresolved unless
      // directed-insert markup is active. Every other field is deleted.
      if (EvalOn() && fieldIsInsert)
      {
        if (InMarkupInsertMode())
          ((ITextFormProc)_formProc).DeleteField();
        else
        {
          _textResolved = false;
          ((ITextFormProc)_formProc).MoveToFieldEnd();
        }
      }
      else ((ITextFormProc)_formProc).DeleteField();

      ((ITextFormProc)_formProc).GetPos(_marker);
    }

    /**************************************************************************/
    /// <summary>Override of parent method that adds EOP cleanup.</summary>
    protected override void OnEndParseTextField()
    {
      ((ITextFormProc)_formProc).GetPos(_marker);
    }

    /**************************************************************************/
    /// <summary>Override of parent method to handle span case.</summary>
    protected override void TemplateField(string fieldText)
    {
      Logger.Log.TemplateField(fieldText);
      // Inside an index span every field except ASSEMBLE is treated as a merge field.
      if (_spanItem != null && _spanItem.GetStmtType() == STMT_TYPE.STMT_INDEX && _token != Token.assembleTkn)
        MergeField();
      else
        base.TemplateField(fieldText);
    }

    /**************************************************************************/
    /// <summary>Override of parent method</summary>
    protected override void AskField()
    {
      ParseAsk();
    }

    /**************************************************************************/
    /// <summary>Override of parent method</summary>
    protected override void AssembleField()
    {
      ParseAssemble();
    }

    /**************************************************************************/
    /// <summary>Override of parent method</summary>
    protected override void DecrementField()
    {
      ParseIncrementDecrement();
    }

    /**************************************************************************/
    /// <summary>Override of parent method</summary>
    protected override void IfField()
    {
      GetNextToken(true);

      var cond = Expression(ValType.TrueFalse);
      if (cond != null)
      {
        if (EvalOn()) // currently evaluating
        {
          // this is based on whether or not the condition evaluates to true or false and not the if statement itself
          ProcessBranchCond(cond);

          // Insert mode follows the branch result. Contiguous delete is used only when no script
          // component is running.
          _formProc.SetInsertMode(EvalOn());
          if (_scriptComp == null && _formProc.GetClass() == FORMPROC_CLASS.FC_TEXT)
            ((ITextFormProc)_formProc).SetContiguousDeleteMode(!EvalOn());

          // insert a conditional text textResult for directed inserts
          if (_formProc.GetClass() == FORMPROC_CLASS.FC_TEXT)
          {
            if (InMarkupInsertMode())  // check if we are directed inserts
              InsertBlockMarkup(Token.ifTkn);
            else if (cond.Type() == ValType.Unanswered)
              InsertFormattedUnansText(_scanner.GetSourceText());

            // A branch not taken inside a table marks the condition as PARSE_IN_TABLE and allows
            // whole cells and marks within the table to be deleted.
            if (!EvalOn() && (GetFormProcMode() == FormProcMode.BASED_ON_TEMPLATE_ASSEMBLY
                        || GetFormProcMode() == FormProcMode.Preview))
            {
              // branch is not being taken:
              // - if within a table,
              //   - flag the table to be deleted if nothing is in the cell(s) following the branch
              //   - set interDeleteFlag to allow entire cells to be deleted and
              //     EOFs *within* a table to be deleted
              if (_formProc.InTable())
              {
                SetTopCondFlags(PARSE_IN_TABLE);
                ((ITextFormProc)_formProc).SetIntraTableDeleteMode(true);
              }
            }
          }
        }
        else // not evaluating (conditional has not been evaluated)
        {
          // flag the condition so that following elseifs are not evaluated
          SetTopCondFlags(PARSE_EVAL_OFF);
        }

        cond = null;
      }
    }

    /**************************************************************************/
    /// <summary>Override of parent method</summary>
    protected override void ElseIfField()
    {
      // An ELSE IF is evaluated only if the IF was reached while evaluating and no earlier branch
      // was taken. PARSE_EVAL_OFF (0x01, as ELSE reads it) marks both, so none of the later
      // branches may switch evaluation back on.
      SetEval((GetTopCondFlags() & PARSE_EVAL_OFF) == 0);
      GetNextToken(true);

      var cond = Expression(ValType.TrueFalse);
      if (cond != null)
      {
        if (EvalOn())
        {
          // This is read before ProcessBranchCond, because the branch result changes the flags
          // InMarkupInsertMode looks at. It shows whether the previous branch was inserting markup
          // and so needs closing.
          var wasInsertingMarkup = InMarkupInsertMode();  // cache this before processing the branch condition since the flag will change for repeats
          ProcessBranchCond(cond);

          _formProc.SetInsertMode(EvalOn());
          if (_scriptComp == null && _formProc.GetClass() == FORMPROC_CLASS.FC_TEXT)
            ((ITextFormProc)_formProc).SetContiguousDeleteMode(!EvalOn());

          // insert a conditional text textResult for directed inserts
          if (_formProc.GetClass() == FORMPROC_CLASS.FC_TEXT)
          {
            if (wasInsertingMarkup)  // this was previously an inserting state, so close off the markup for that block
              InsertBlockMarkup(Token.elseIfTkn);
            else
            {
              if (InMarkupInsertMode())  // inserting state
                InsertBlockMarkup(Token.ifTkn);
              else if (cond.Type() == ValType.Unanswered)
                InsertFormattedUnansText(_scanner.GetSourceText());
            }
          }
        }
        else // currently !evaluating (branch could be taken)
        {
          // turn off scanning past the impending elseif clause
          _formProc.SetInsertMode(false);
          if (_scriptComp == null && _formProc.GetClass() == FORMPROC_CLASS.FC_TEXT)
            ((ITextFormProc)_formProc).SetContiguousDeleteMode(true);

          // insert a conditional text textResult for directed inserts
          if (_formProc.GetClass() == FORMPROC_CLASS.FC_TEXT)
          {
            if (GetFormProcMode() is FormProcMode.BASED_ON_TEMPLATE_ASSEMBLY or FormProcMode.Preview)
            {
              // branch is not being taken...
              // if within a table, set interDeleteFlag to allow entire cells to be deleted and
              // EOFs *within* a table to be deleted
              if (_formProc.InTable())
              {
                SetTopCondFlags(PARSE_IN_TABLE);
                ((ITextFormProc)_formProc).SetIntraTableDeleteMode(true);
              }
            }
          }
        }

        cond = null;
      }
    }
  }
}
