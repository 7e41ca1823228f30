/*
 * Checks the structure and types of template fields and component scripts without evaluating them.
 * Expression methods return placeholder Values whose only job is to carry a ValType; Unanswered
 * passes through operators silently, and null marks an error that ends that branch. Starting a
 * template or component library parse creates two hash sets: ScanComponent fills the first with
 * referenced component names, and insert and assemble references enter the second once each. The
 * first reference to a component scans that component's own properties, so checking spreads
 * through dialogs, databases, formats and fixed tables. Cell and column-expression scans swap in a
 * temporary scanner and restore the shared parser state afterwards.
 */
using System;
using System.Collections.Generic;

using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Components.DialogElements;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Parser;

using I18N = EvmeDex.Platform.Parser.Properties.Resources;

namespace EvmeDex.Platform.Parser
  {
    /// <summary>
    /// Overrides the base parser's field and statement hooks so that each one consumes its tokens
    /// and checks types instead of producing output. Checks that only apply in strict mode are
    /// gated by UseStrictErrorChecking. After a parse, the collected references can be read through
    /// GetCompList and GetTmplRefList.
    /// </summary>
    public class ScanParser: CParser
      {
        /// <summary>
        /// Components reached during the current scan. Defined components are stored with their
        /// real CompType, and names that resolve to nothing are stored with the CompType the caller
        /// passed. The set is null from construction until AllocScanLists runs, so IsCompScanned
        /// and the Log methods need a parse to have begun.
        /// </summary>
        protected HashSet<ParserCompListEntry> _compList;
        /// <summary>
        /// Insert and assemble references found during the scan, each built from a reference type
        /// and the insert text (a variable name, a path or a command line). IsTmplRefScanned is
        /// checked before LogTmplRef, so a reference met several times is kept once.
        /// </summary>
        protected HashSet<TmplRefListEntry> _tmplRefList;

        /// <summary>
        /// Both lists start null; they are created only when OnBeginParseTemplate or
        /// OnBeginParseCompLib succeeds.
        /// </summary>
        public ScanParser()
          {
            _compList = null;
            _tmplRefList = null;
          }

        /// <summary>
        /// Returns the live set, not a copy, so callers see entries added by a later scan. It is
        /// null before any parse begins and again after InitParser resets it.
        /// </summary>
        public HashSet<ParserCompListEntry> GetCompList()
          {
            return _compList;
          }

        /// <summary>
        /// The caller should talk GetTopParseContext to verify whether this 
        /// result is valid or there was a syntax error.
        /// </summary>
        public HashSet<TmplRefListEntry> GetTmplRefList()
          {
            // Like GetCompList, this hands out the live set, which is null until a template or
            // component library parse has begun.
            return _tmplRefList;
          }

        /// <summary>
        /// Clears both lists after the base reset, so a new parse never reuses entries from an
        /// earlier one; fresh sets arrive with the next successful OnBeginParse call.
        /// </summary>
        protected override void InitParser()
          {
            base.InitParser();
            _compList = null;
            _tmplRefList = null;
          }

        /// <summary>
        /// Whether or not strict error checking should be performed
        /// </summary>
        protected virtual bool UseStrictErrorChecking()
          {
            // Returning false skips every check written as UseStrictErrorChecking() && …. That
            // covers repeat context rules, file existence, record and record-list compatibility,
            // column types, and fixed table column, key and row rules. A subclass returns true to
            // turn them on.
            return false;
          }

        /// <summary>
        /// Empty hooks, called whenever a name resolves to a script local or to a column of the
        /// current option source. Callers read the next token themselves afterwards, so an override
        /// that advanced the scanner would make them skip a token.
        /// </summary>
        protected virtual void ScanLocalRef(IScriptComponent scriptComp, bool isParam, int index, IScanner scanner, bool isEscaped = false) { }
        protected virtual void ScanColumnRef(IRecordComponent recordComp, Component[] recordCompLocation, int index, IScanner scanner, bool isEscaped = false) { }
        /// <summary>
        /// Overload for references that come from component properties, such as a text variable's
        /// answer suggestion column, rather than from the scanner. It is also a no-op here and has
        /// no token to consume.
        /// </summary>
        protected virtual void ScanColumnRef(IRecordComponent recordComp, Component[] recordCompLocation, CompRefSite refSite) { }
        /// <summary>
        /// Resolves a reference through ScanComponent using only the site's name; mergeRef is not
        /// consulted in this class. Subclasses that override it receive the full CompRefSite built
        /// by each caller, including the delimiters and dependent-format flag some callers set.
        /// </summary>
        protected virtual Component ScanComponentRef(CompRefSite refSite, CompMask compMask, bool mergeRef = false, CompType undefCompType = CompType.lastType)
          {
            return ScanComponent(refSite.GetCompName(), compMask, undefCompType);
          }
        /// <summary>
        /// Returns the component matching compMask, or null. The first time a name is met it is
        /// also recorded. A match is logged and its properties are scanned. A name that exists only
        /// under another mask raises a syntax error built from BuildSyntaxErrorMsg and the
        /// expected-kind text, and null is returned. A name that matches nothing is logged as
        /// undefined with undefCompType. Example: a number variable referenced where M_TEXT_VAR is
        /// required still exists under M_ALL_COMPONENTS, so the error path runs.
        /// </summary>
        protected virtual Component ScanComponent(string compName, CompMask compMask, CompType undefCompType = CompType.lastType)
          {
            Component comp = GetComponent(compName, compMask);
            // Later references to an already listed name skip scanning and errors and just return
            // the mask lookup. That lookup can be null when the name is listed but of another
            // kind.
            if (!IsCompScanned(compName))
              {
                if (comp != null)
                  {
                    // Logging before ScanComponentProps matters. If the component's properties
                    // refer back to it, directly or through another component, IsCompScanned
                    // already finds the name, and the recursion stops instead of scanning the same
                    // properties again.
                    LogDefinedComp(comp);
                    ScanComponentProps(comp);
                  }
                else
                  {
                    // The wrong-kind case logs nothing, so each further reference to this name
                    // repeats the lookup and the error.
                    comp = GetComponent(compName, CompMask.M_ALL_COMPONENTS);
                    if (comp != null)
                      {
                        string syntaxErrorText = BuildSyntaxErrorMsg(Token.varTkn, compName);
                        syntaxErrorText += GetCompExpectedText(compMask);
                        SetError(syntaxErrorText, NO_SCANNER_POS);
                        comp = null;
                      }
                    else
                      {
                        // This is reached only when the all-components lookup returned null, so
                        // LogUndefinedComp takes its logging branch from here.
                        LogUndefinedComp(compName, compMask, undefCompType);
                      }
                  }
              }
            return comp;
          }
        /// <summary>
        /// Dispatches on CompType to the property scanner for that kind of component. The range
        /// tests rely on enum order: values below lastVarType are variables, and values between
        /// lastVarType and lastFormatType are formats. Kinds that match no branch have no
        /// properties to scan.
        /// </summary>
        protected virtual void ScanComponentProps(Component comp)
          {
            // The three exact type matches come first, so those types never reach the range tests
            // that follow.
            if (comp.CompType == CompType.variableListType)
              {
                ScanDialog(comp as Dialog);
              }
            else if (comp.CompType == CompType.dataBaseType)
              {
                ScanDatabase(comp as DataBase);
              }
            else if (comp.CompType == CompType.compVarType)
              {
                ScanComputation(comp as ComputedVariable);
              }
            else if (comp.CompType < CompType.lastVarType)
              {
                // Our base comp is a variable.
                DataBase dbComp = GetDataBase(comp);
                // A variable's owning database and its dialog are scanned before the variable
                // itself. Each step runs only while ContParsing() holds, so trouble in the
                // database stops the rest.
                if (dbComp != null)
                  {
                    ScanComponent(dbComp.Name, CompMask.M_DATABASE);
                  }
                if (ContParsing())
                  {
                    Dialog dlgComp = GetVarList(comp);
                    if (dlgComp != null)
                      {
                        ScanComponent(dlgComp.Name, CompMask.M_VARIABLE_LIST);
                      }
                  }
                if (ContParsing())
                  {
                    ScanVariable(comp);
                  }
              }
            else if (comp.CompType > CompType.lastVarType && comp.CompType < CompType.lastFormatType)
              {
                // Only multiple-choice formats carry text to check; see ScanFormat(Format).
                ScanFormat(comp as Format);
              }
            else if (comp.CompType == CompType.fixedTableType)
              {
                ScanFixedTable(comp as FixedTable);
              }
          }
        /// <summary>
        /// Probes with an entry built from the name and CompType.lastType. Whether that matches a
        /// logged entry is decided by ParserCompListEntry's equality and hashing. Calling this
        /// before AllocScanLists throws a NullReferenceException, because _compList is still null.
        /// </summary>
        protected virtual bool IsCompScanned(string compName)
          {
            ParserCompListEntry compEntry = new ParserCompListEntry(compName, CompType.lastType);
            return _compList.Contains(compEntry);
          }
        protected virtual void LogDefinedComp(Component comp)
          {
            // Stores the component's real type, unlike LogUndefinedComp, which stores whatever
            // type the caller supplied.
            _compList.Add(new ParserCompListEntry(comp.Name, comp.CompType));
          }
        /// <summary>
        /// Checks existence again under every mask. A name that exists is reported as the wrong
        /// kind for compMask and is not logged. A name that exists nowhere is logged with
        /// undefCompType. That type is CompType.lastType by default, CompType.lastFormatType for
        /// format names from ScanFormat, and a concrete type for answer source mappings in
        /// ScanDialog.
        /// </summary>
        protected virtual void LogUndefinedComp(string compName, CompMask compMask, CompType undefCompType)
          {
            if (GetComponent(compName, CompMask.M_ALL_COMPONENTS) != null)
              {
                string syntaxErrorText = BuildSyntaxErrorMsg(Token.varTkn, compName);
                syntaxErrorText += GetCompExpectedText(compMask);
                SetError(syntaxErrorText, NO_SCANNER_POS);
              }
            else
              {
                _compList.Add(new ParserCompListEntry(compName, undefCompType));
              }
          }
        /// <summary>
        /// The probe uses the refInTemplate location and a null last argument. Whether a reference
        /// logged from a computed variable counts as the same entry therefore depends on
        /// TmplRefListEntry's equality.
        /// </summary>
        protected virtual bool IsTmplRefScanned(TmplRefListEntry.TmplRefType refType, string insertText)
          {
            TmplRefListEntry tmplRefEntry = new TmplRefListEntry(refType, insertText, TmplRefListEntry.TmplRefLocation.refInTemplate, null);
            return _tmplRefList.Contains(tmplRefEntry);
          }
        /// <summary>
        /// Callers pass refInComputedVariable when the reference comes from a computed variable
        /// script and refInTemplate otherwise.
        /// </summary>
        protected virtual void LogTmplRef(TmplRefListEntry.TmplRefType refType, string insertText, TmplRefListEntry.TmplRefLocation refLocation = TmplRefListEntry.TmplRefLocation.refInTemplate)
          {
            _tmplRefList.Add(new TmplRefListEntry(refType, insertText, refLocation, null));
          }

        /// <summary>
        /// Always returns true. It sits at the end of an &amp;&amp; chain, so the lists are created
        /// only after the base begin step succeeds.
        /// </summary>
        protected virtual bool AllocScanLists()
          {
            _compList = new HashSet<ParserCompListEntry>();
            _tmplRefList = new HashSet<TmplRefListEntry>();
            return true;
          }

        /// <summary>
        /// Makes the base parser use FormProcMode.TEMPLATE_READ_ONLY for this parser's form
        /// processor.
        /// </summary>
        protected override FormProcMode GetFormProcMode()
          {
            return FormProcMode.TEMPLATE_READ_ONLY;
          }

        protected override bool OnBeginParseTemplate()
          {
            // Short-circuits: if the base step fails, AllocScanLists never runs and both lists
            // stay null. The component library variant below works the same way.
            return base.OnBeginParseTemplate() && AllocScanLists();
          }

        protected override bool OnBeginParseCompLib()
          {
            return base.OnBeginParseCompLib() && AllocScanLists();
          }

        /// <summary>
        /// Walks the template field by field while parsing may continue. For each field, the top
        /// parse context is told a script begins and the field text is loaded into the scanner. The
        /// first token is then read and TextField handles the field. Finally the form processor is
        /// moved to the field end before the context is told the script ended.
        /// </summary>
        protected override void ParseTextFields(BoolRef escapedFieldMarkerParsed = null)
          {
            while (ContParsing() && _formProc.GetNextField())
              {
                ParseContext pc = GetTopParseContext();
                if (pc != null)
                  {
                    pc.OnBeginScript();
                  }

                string script;
                // When the form processor cannot supply the text, its own error text is reported
                // with no scanner position, and nothing is scanned for this field.
                if (!_formProc.GetFieldText(out script))
                  {
                    SetError(_formProc.GetErrorText(), NO_SCANNER_POS);
                  }
                else
                  {
                    SetScanSourceText(script);
                    // The first token is read before OnBeginParseTextField and TextField, so the
                    // field handlers start with the field's first token already current.
                    GetNextToken();
                    OnBeginParseTextField();
                    try
                      {
                        TextField();
                      }
                    catch (EVMEDEX_DIVZERO)
                      {
                        SetError(I18N.FP_ZERO_DIVIDE, GetTokenRange());
                      }

                    OnEndParseTextField();
                  }

                // The top context is fetched again because scanning the field may push or pop
                // contexts. OnEndScript is skipped when ContParsing() is false.
                pc = GetTopParseContext();
                if (ContParsing() && pc != null)
                  {
                    pc.OnEndScript();
                  }
              }
          }

        /// <summary>
        /// The cast requires a form processor that implements ITextFormProc. Every field's scan
        /// ends by moving it to the end of the current field, whether or not the field text could
        /// be read.
        /// </summary>
        protected override void OnEndParseTextField()
          {
            ((ITextFormProc)_formProc).MoveToFieldEnd();
          }

        /// <summary>
        /// The field forms of ASK, ASSEMBLE, INCREMENT, DECREMENT, INSERT and SET share the
        /// scanners used by the matching script statements, so both forms are checked the same way.
        /// </summary>
        protected override void AskField()
          {
            ScanAsk();
          }
        protected override void AssembleField()
          {
            ScanAssemble();
          }
        protected override void DecrementField()
          {
            ScanIncrementDecrement();
          }
        /// <summary>
        /// Skips the IF keyword and checks the condition; Expression accepts a Text result here by
        /// treating it as TrueFalse. The ELSE IF, ELSE and END IF field handlers below only consume
        /// their tokens, and none of these handlers tracks nesting.
        /// </summary>
        protected override void IfField()
          {
            GetNextToken();
            Expression(ValType.TrueFalse);
          }
        protected override void ElseIfField()
          {
            GetNextToken();
            Expression(ValType.TrueFalse);
          }
        protected override void ElseField()
          {
            GetNextToken();
          }
        protected override void EndIfField()
          {
            GetNextToken();
          }
        protected override void IncrementField()
          {
            ScanIncrementDecrement();
          }
        protected override void InsertField()
          {
            ScanInsert();
          }
        /// <summary>
        /// END INSERT fields have nothing to check and consume no tokens.
        /// </summary>
        protected override void EndInsertField() { }
        /// <summary>
        /// Reads the name after PLAY with GetNextToken(false). A bare identifier or a text token is
        /// accepted and consumed; anything else is a syntax error that leaves the token current.
        /// </summary>
        protected override void PlayField()
          {
            GetNextToken(false);
            if (_token != Token.identTkn && _token != Token.textTkn)
              {
                SetSyntaxError(I18N.DA_EXPECT_MACRONAME);
              }
            else
              {
                GetNextToken();
              }
          }
        protected override void SetField()
          {
            ScanSet();
          }
        /// <summary>
        /// Accepts a language token, ENU, DEFAULT or a text code after LANGUAGE. A two-character
        /// text token containing a character that is not an ASCII letter is treated as an old-style
        /// code and skipped. The token after it must then be a language token, because a text or
        /// DEFAULT token in that position reports AD_OLD_LANG_CODE_EXPECTED.
        /// </summary>
        protected override void LanguageField()
          {
            GetNextToken();

            bool isOldLangCode = false;

            //check for an "old" language code - Scriptease will backup scripts with these.
            if (_token == Token.textTkn)
              {
                string langCode = GetTokenText();
                // Example: a two-character code whose second character is a digit counts as
                // old-style. Two ASCII letters, like text of any other length, stay current and
                // are looked up in the text case below.
                if (langCode.Length == 2)
                  {
                    if (!Util.IsAsciiLetter(langCode[0]) || !Util.IsAsciiLetter(langCode[1]))
                      {
                        isOldLangCode = true;
                        GetNextToken();
                      }
                  }
              }

            // ENU currently acts as a wild card so there is no matching language component.
            // We turn ENU into a language token here so we don't hit the rest of this code. 
            if (_token == Token.identTkn && GetTokenText() == "ENU")
              {
                // The default case accepts the retyped token only if languageTkn lies between
                // firstLanguageTkn and zhhTkn in the Token enum.
                _token = Token.languageTkn;
              }

            switch (_token)
              {
              case Token.textTkn:
                {
                  if (isOldLangCode)
                    {
                      SetError(I18N.AD_OLD_LANG_CODE_EXPECTED, GetTokenRange());
                      return;
                    }

                  string langCode = GetTokenText();
                  LanguageCode langInfo;
                  LangInfo li;

                  // Codes known to Lang are consumed. An unknown code is an error only in strict
                  // mode and is otherwise consumed as well, so the default scan accepts any text
                  // code.
                  if (Lang.TryGetLangInfo(langCode, out langInfo, out li))
                    {
                      GetNextToken();
                    }
                  else
                    {
                      if (UseStrictErrorChecking())
                        {
                          SetError(I18N.AD_UNKNOWN_LANG_CODE, GetTokenRange(), langCode);
                        }
                      else
                        {
                          GetNextToken();
                        }
                    }
                  break;
                }
              case Token.defaultTkn:
                {
                  if (isOldLangCode)
                    {
                      SetError(I18N.AD_OLD_LANG_CODE_EXPECTED, GetTokenRange());
                      return;
                    }

                  GetNextToken();
                  break;
                }

              default:
                {
                  // Language tokens are recognised by their position between firstLanguageTkn and
                  // zhhTkn. ScanSet uses the same range, so a language token placed outside it
                  // would be rejected here and not treated as a Number destination there.
                  if (_token >= Token.firstLanguageTkn && _token <= Token.zhhTkn)
                    {
                      GetNextToken();
                    }
                  else
                    {
                      // Reaching the end of the field after LANGUAGE reads as a missing code; any
                      // other token is reported as a bad code.
                      SetError(_token == Token.endOfSrcTkn ? I18N.AD_MISSING_LANG_CODE : I18N.AD_BAD_LANG_CODE, GetTokenRange());
                    }
                  break;
                }
              }
          }
        /// <summary>
        /// Resolves the component named after REPEAT and makes it the top repeat component. Script
        /// locals and option-source columns are rejected. In strict mode a database cannot be
        /// repeated, and a dialog must use the Series or Spreadsheet repeat type. A component
        /// already on the repeat stack cannot repeat inside itself, and inside a repeated dialog
        /// the new component must be one of its nested repeat dialogs. Null is returned, leaving
        /// the top slot unset, on any of these errors or when the name resolves to nothing.
        /// </summary>
        private Component ParseRepeatComponent(Component topRptComp)
          {
            // Is the token a local variable or a component?
            bool isParam;
            int index;
            // The local and column tests apply only to identifier tokens inside a script parse
            // context; the parameter flag picks which message is shown.
            if (_scriptComp != null && _token == Token.identTkn && InScriptParseContext() && _scriptComp.IsLocalName(GetTokenText(), out isParam, out index))
              {
                SetError(isParam ? I18N.DA_NO_PARAMS_EXPECTED : I18N.DA_NO_LOCALVARS_EXPECTED, GetTokenRange());
                return null;
              }
            if (_optSrcComp != null && _token == Token.identTkn && InScriptParseContext() && _optSrcComp.IsLocalName(GetTokenText(), out index))
              {
                SetError(I18N.DA_NO_COLUMN_EXPECTED, GetTokenRange());
                return null;
              }
            // The site captures the current scanner token and the top location context, so the
            // reference is tied to where it appears.
            var compRefSite = new ScannerCompRefSite(GetTopLocationParseContext(), _scanner);
            Component comp = ScanComponentRef(compRefSite, CompMask.M_ALL_REPEAT_CONTEXTS);
            if (comp != null)
              {
                if (UseStrictErrorChecking() && comp.CompType == CompType.dataBaseType)
                  {
                    SetError(I18N.CPT_NOT_ALLOWED_IN_SERVER, GetTokenRange(), I18N.DATABASE_COMPONENTS);
                    return null;
                  }
                if (UseStrictErrorChecking() && comp.CompType == CompType.variableListType && ((Dialog)comp).RepeatType != RepeatType.Series && ((Dialog)comp).RepeatType != RepeatType.Spreadsheet)
                  {
                    SetError(I18N.DA_VARLIST_NOT_REPEATED, GetTokenRange(), comp.Name);
                    return null;
                  }
                if (UseStrictErrorChecking() && RepeatStackContains(comp))
                  {
                    SetError(I18N.DA_NO_NESTED_REPEAT_WITHIN_ITSELF, GetTokenRange(), comp.Name);
                    return null;
                  }
                // topRptComp is the component of the enclosing repeat, captured by the caller
                // before PushRepeat. When it is not a dialog, or there is none, the nesting check
                // is skipped.
                Dialog topDlg = topRptComp as Dialog;
                if (UseStrictErrorChecking() && topDlg != null && !HasAsNestedRepeatDlg(topDlg, comp))
                  {
                    SetError(I18N.DA_VARLIST_NO_MATCH_REP, GetTokenRange(), comp.Name, topDlg.Name);
                    return null;
                  }
                // This fills the slot the caller's PushRepeat created, so ParseRepeatComponent
                // must only run after a successful push.
                SetTopRepeatComponent(comp);
              }
            return comp;
          }
        /// <summary>
        /// Returns true when the REPEAT stays open for a later END REPEAT field. It returns false
        /// when the push failed, when ContParsing() turned false, or when a text-template table
        /// cell holds no matching END REPEAT, in which case the repeat is popped at once. The
        /// enclosing repeat component is read before PushRepeat so that it describes the outer
        /// repeat.
        /// </summary>
        protected override bool RepeatField()
          {
            bool result = false;

            Component topRptComp = (GetRepeatStackDepth() > 0) ? GetTopRepeatComponent() : null;
            if (PushRepeat())
              {
                // Skips the REPEAT keyword, leaving the component name current for
                // ParseRepeatComponent.
                GetNextToken();
                ParseRepeatComponent(topRptComp);
                if (ContParsing())
                  {
                    // Steps past the component name, which ParseRepeatComponent leaves current,
                    // before the format part is scanned.
                    GetNextToken();
                    // ScanFormat with ValType.Repeat accepts a format segment, up to two sort
                    // keys, a filter and a final S segment, each introduced by a colon.
                    ScanFormat(ValType.Repeat);
                    if (_formProc.InTable() && _formProc.GetClass() == FORMPROC_CLASS.FC_TEXT)
                      {
                        // The FormProc for a text template keeps track of the current table.  We want to record
                        // whether there's an ENDREPEAT field in this table cell.  To do this, we 1) save our
                        // FormProc position (so that we can restore it); 2) scan the rest of the table cell until
                        // we either find an ENDREPEAT field or find a non-ENDREPEAT (text or non-RECORD_LIST format); 
                        // 3) remember whether we found an ENDREPEAT field *in the same table cell* and restore the
                        // FormProc position; and 4) call ITextFormProc.GetNextField() (to advance the FormProc position
                        // past the current REPEAT field).  The FormProc's current position should now be exactly where
                        // we left it in step 1.
                        ITextFormProc gettferformproc = (ITextFormProc)_formProc;
                        IFormMarker marker = gettferformproc.AllocMarker();
                        gettferformproc.GetPos(marker);
                        bool foundEndRepeat = FindMatchingEndRepeatInTableCell();
                        gettferformproc.SetPos(marker);
                        gettferformproc.FreeMarker(marker);
                        gettferformproc.GetNextField();

                        if (!foundEndRepeat)
                          {
                            // With no END REPEAT in the same cell, the repeat is closed
                            // immediately and false is returned, so no END REPEAT field is
                            // expected later for it.
                            PopRepeat();
                          }
                        else
                          {
                            result = true;
                          }
                      }
                    else
                      {
                        // Outside a text-template table, the repeat stays open until an END REPEAT
                        // field pops it.
                        result = true;
                      }
                  }
              }

            return result;
          }

        /// <summary>
        /// NEXT fields carry nothing to check and consume no tokens.
        /// </summary>
        protected override void NextField() { }
        /// <summary>
        /// Pops whatever repeat is on top; there is no check that this END REPEAT belongs to a
        /// particular REPEAT.
        /// </summary>
        protected override void EndRepeatField()
          {
            GetNextToken();
            PopRepeat();
          }
        /// <summary>
        /// A paragraph-number field may take a format checked as one for a Number value.
        /// </summary>
        protected override void ParaNumField()
          {
            GetNextToken();
            ScanFormat(ValType.Number);
          }
        /// <summary>
        /// A span must name a component variable. Locals and option-source columns are errors, and
        /// the name is resolved with M_ALL_VARIABLES and then consumed whether or not it was found.
        /// </summary>
        protected override void SpanField()
          {
            GetNextToken();

            // Is the token a local variable or a component?
            bool isParam;
            int index;
            if (_scriptComp != null && _token == Token.identTkn && InScriptParseContext() && _scriptComp.IsLocalName(GetTokenText(), out isParam, out index))
              {
                SetError(isParam ? I18N.DA_NO_PARAMS_EXPECTED : I18N.DA_NO_LOCALVARS_EXPECTED, GetTokenRange());
                return;
              }
            if (_optSrcComp != null && _token == Token.identTkn && InScriptParseContext() && _optSrcComp.IsLocalName(GetTokenText(), out index))
              {
                SetError(I18N.DA_NO_COLUMN_EXPECTED, GetTokenRange());
                return;
              }
            var compRefSite = new ScannerCompRefSite(GetTopLocationParseContext(), _scanner);
            ScanComponentRef(compRefSite, CompMask.M_ALL_VARIABLES);
            GetNextToken();
          }
        protected override void EndSpanField()
          {
            GetNextToken();
          }
        protected override void DebugField()
          {
            GetNextToken();
          }
        /// <summary>
        /// Parses a merge field: an optional LIST keyword, an expression or variable, and an
        /// optional format after a colon. Values that cannot be merged — records, record lists,
        /// and lists without LIST or scalars with LIST — are reported only in strict mode. In every
        /// mode the value becomes null, so no format is scanned for them.
        /// </summary>
        protected override void MergeField()
          {
            Value value = null;
            // The optional LIST keyword later decides whether the value must be a list (with LIST)
            // or a scalar (without it).
            bool isList = _token == Token.listTkn;
            if (isList)
              {
                GetNextToken();
              }
            // mergeStart marks the value's first token, after any LIST, and bounds the range of
            // the LIST mismatch errors below.
            int mergeStart = GetTokenStart();
            // A lone name is tried first as a script local, then as an option-source column, then
            // as a component variable. Each of the first two yields a placeholder of the name's
            // declared type.
            if (_token == Token.identTkn || _token == Token.varTkn)
              {
                // Determine if TOK_NAME is a local or a component
                bool isParam;
                int index;
                if (_scriptComp != null && InScriptParseContext() && _scriptComp.IsLocalName(GetTokenText(), out isParam, out index))
                  {
                    ScanLocalRef(_scriptComp, isParam, index, _scanner);
                    value = Value.DummyValue(_scriptComp.GetLocalType(isParam, index));
                    GetNextToken();
                  }
                else if (_optSrcComp != null && InScriptParseContext() && _optSrcComp.IsLocalName(GetTokenText(), out index))
                  {
                    IRecordComponent rc = _optSrcComp as IRecordComponent;
                    if (rc != null)
                      {
                        // Column references go through ScanColumnRef for record option sources and
                        // through ScanComponentRef when the option source is a dialog. The column
                        // index is collected only when a column set exists, which
                        // ScanColumnExpression provides.
                        ScanColumnRef(rc, _optSrcCompLocation, index, _scanner);
                      }
                    else if (_optSrcComp is Dialog)
                      {
                        ScanComponentRef(new ScannerCompRefSite(GetTopLocationParseContext(), _scanner), CompMask.M_ALL_COMPONENTS);
                      }
                    _optSrcCompColumns?.Add(index);
                    value = Value.DummyValue(GetLocalType(_optSrcComp, index));
                    GetNextToken();
                  }
                else
                  {
                    // Passing true as mergeRef lets the strict merge checks in
                    // ScanVariableReference run. It also keeps a multiple-choice variable typed as
                    // MultipleChoice instead of being turned into Text.
                    value = ScanVariableReference(ScanVariableName(CompMask.M_ALL_VARIABLES | CompMask.M_RECORD_VAR | CompMask.M_NULL_MASK), true);
                  }
                // A null value or a stopped scan ends the field with no format scanned.
                if (value == null || !ContParsing())
                  {
                    return;
                  }
                // Anything other than the end of the field, a format separator or a closing chevron
                // means the name was only the start of a larger expression. The scan rewinds to
                // position 0 and reparses the field from the beginning, picking up LIST again.
                if (_token != Token.colonTkn && _token != Token.endOfSrcTkn && _token != Token.closeDoubleAngleTkn)
                  {
                    SetScanPosition(0);
                    GetNextToken();
                    isList = _token == Token.listTkn;
                    if (isList)
                      {
                        GetNextToken();
                      }
                    mergeStart = GetTokenStart();
                    value = null;
                  }
              }
            if (value == null)
              {
                int exprTypeStart = GetTokenStart();
                // ValType.Undefined accepts any result type, so the record, record-list and LIST
                // tests below decide what may be merged.
                value = Expression(ValType.Undefined);
                if (value != null && value.Type() == ValType.Record)
                  {
                    if (UseStrictErrorChecking())
                      {
                        SetError(I18N.CANNOT_MERGE_RECORD_VALUE, new ScriptRange(exprTypeStart, GetPrevTokenEnd()));
                      }
                    value = null;
                  }
                if (value != null && value.Type() == ValType.RecordList)
                  {
                    if (UseStrictErrorChecking())
                      {
                        SetError(I18N.CANNOT_MERGE_RECORD_LIST_VALUE, new ScriptRange(exprTypeStart, GetPrevTokenEnd()));
                      }
                    value = null;
                  }
              }
            // Unanswered values pass both LIST tests, because nothing is known about whether they
            // are lists.
            if (value != null && value.Type() != ValType.Unanswered && Value.IsListType(value.Type()) && !isList)
              {
                if (UseStrictErrorChecking())
                  {
                    SetError(I18N.CANNOT_MERGE_LIST_VALUE_WITHOUT_LIST_KEYWORD, new ScriptRange(mergeStart, GetPrevTokenEnd()), Value.ValueName(value.Type()), "LIST");
                  }
                value = null;
              }
            if (value != null && value.Type() != ValType.Unanswered && !Value.IsListType(value.Type()) && isList)
              {
                if (UseStrictErrorChecking())
                  {
                    SetError(I18N.CANNOT_MERGE_SCALAR_VALUE_WITH_LIST_KEYWORD, new ScriptRange(mergeStart, GetPrevTokenEnd()), Value.ValueName(value.Type()), "LIST");
                  }
                value = null;
              }
            // A colon starts a format. The format token is read ahead to find out whether it
            // is a number picture with decimal places.
            if (value != null && _token == Token.colonTkn)
              {
                int savedPosition = GetScanPosition();
                GetNextFormatToken();
                char padChar;
                int padWidth;
                bool isLeft;
                string padStringName;
                string padStringValue;
                // When GetPadInfo returns false, the scan position is rewound and the colon is
                // restored, so ScanFormat sees the format from its start.
                bool currentNumberFormatHasDecimalPlaces = FormatUtil.GetPadInfo(GetFormatTokenText(), out padChar, out padWidth, out isLeft, out padStringName, out padStringValue);
                if (currentNumberFormatHasDecimalPlaces)
                  {
                    // The format text is consumed here, so ScanFormat starts on the token after it
                    // rather than on a colon.
                    GetNextToken();
                  }
                else
                  {
                    SetScanPosition(savedPosition);
                    _token = Token.colonTkn;
                  }
                // The format is checked against the merged value's type; see ScanFormat(ValType).
                ScanFormat(value.Type());
              }
          }

        /// <summary>
        /// Skips the base script parse for empty scripts. A dialog returns null. Any other
        /// component returns NoneValue when its value type is None and UnansweredValue otherwise,
        /// so callers still receive a typed placeholder.
        /// </summary>
        protected override Value Script(IScriptComponent scriptComp, ParsePurposeType parsePurpose = ParsePurposeType.UndefinedPurpose)
          {
            if (scriptComp.CompType == CompType.variableListType)
              {
                if (string.IsNullOrEmpty(scriptComp.Script))
                  {
                    return null;
                  }
              }
            else
              {
                if (string.IsNullOrEmpty(scriptComp.Script))
                  {
                    if (scriptComp.ValType == ValType.None)
                      {
                        return new NoneValue();
                      }
                    return new UnansweredValue();
                  }
              }
            return base.Script(scriptComp, parsePurpose);
          }

        /// <summary>
        /// Parses a computed variable's statements, then supplies a result when no statement
        /// produced one. A None-typed variable gets NoneValue, and any other variable gets
        /// UnansweredValue. If ContParsing() is false afterwards, the result is cleared to null
        /// with type Undefined, so nothing partial is kept.
        /// </summary>
        protected override void CompVarScript(ComputedVariable compVar)
          {
            Statements();
            if (ContParsing())
              {
                // The first test covers a None-typed variable whose statements never set a result
                // type.
                if (_compVarType == ValType.Undefined && compVar.ValType == ValType.None)
                  {
                    _compVarResult = new NoneValue();
                    _compVarType = ValType.None;
                  }
                else if (_compVarResult == null)
                  {
                    // NOTE: We can get here if the script consists of an IF or WHILE statement or a
                    // SET <DLGVAR> TO statement with no corresponding answer.  It's possible that a CompVar
                    // script ends with a failed IF or WHILE statement, but it's not likely.
                    if (compVar.ValType == ValType.None)
                      {
                        _compVarResult = new NoneValue();
                        _compVarType = ValType.None;
                      }
                    else
                      {
                        _compVarResult = new UnansweredValue();
                        _compVarType = ValType.Unanswered;
                      }
                  }
              }
            else
              {
                _compVarResult = null;
                _compVarType = ValType.Undefined;
              }
          }
        /// <summary>
        /// Dialog scripts have no result value, so only their statements are checked.
        /// </summary>
        protected override void DialogScript(Dialog varList)
          {
            Statements();
          }
        /// <summary>
        /// Checks ADD &lt;expression&gt; TO &lt;variable&gt; [index]. The expression's type picks
        /// the allowed targets: Text goes to a multiple-choice variable, Record to a table
        /// variable, and any other type (including Unanswered) to either. Strict mode then checks
        /// the value against the target it resolved to, including record compatibility through
        /// CanAppendRecordValue. Example: a quoted text added to a table variable is resolved
        /// against M_MULT_CHOICE_VAR only, so the table variable is reported as the wrong kind.
        /// </summary>
        protected override void AddStatement()
          {
            GetNextToken();
            int exprStart = GetTokenStart();
            Value rAns = Expression(ValType.Undefined);
            // A null expression ends the statement without looking for TO.
            if (rAns != null)
              {
                if (_token != Token.toTkn)
                  {
                    SetSyntaxError(Token.toTkn, "TO");
                    return;
                  }
                // The range is captured before TO is consumed, so the type errors below cover only
                // the expression.
                ScriptRange exprRange = new ScriptRange(exprStart, GetPrevTokenEnd());
                CompMask lAnsVarMask;
                if (rAns.Type() == ValType.Text)
                  {
                    lAnsVarMask = CompMask.M_MULT_CHOICE_VAR;
                  }
                else if (rAns.Type() == ValType.Record)
                  {
                    lAnsVarMask = CompMask.M_TABLE_VAR;
                  }
                else
                  {
                    lAnsVarMask = CompMask.M_MULT_CHOICE_VAR | CompMask.M_TABLE_VAR;
                  }
                GetNextToken();

                // Is the token a local variable or a component?
                bool isParam;
                int index;
                // Targets must be components; script locals and option-source columns are
                // rejected.
                if (_scriptComp != null && _token == Token.identTkn && InScriptParseContext() && _scriptComp.IsLocalName(GetTokenText(), out isParam, out index))
                  {
                    SetError(isParam ? I18N.DA_NO_PARAMS_EXPECTED : I18N.DA_NO_LOCALVARS_EXPECTED, GetTokenRange());
                    return;
                  }
                if (_optSrcComp != null && _token == Token.identTkn && InScriptParseContext() && _optSrcComp.IsLocalName(GetTokenText(), out index))
                  {
                    SetError(I18N.DA_NO_COLUMN_EXPECTED, GetTokenRange());
                    return;
                  }
                var compRefSite = new ScannerCompRefSite(GetTopLocationParseContext(), _scanner);
                Component lAnsVar = ScanComponentRef(compRefSite, lAnsVarMask);
                if (lAnsVar != null && ContParsing() && UseStrictErrorChecking())
                  {
                    if (lAnsVar.CompType == CompType.tableVarType)
                      {
                        if (rAns.Type() != ValType.Unanswered && rAns.Type() != ValType.Record)
                          {
                            SetError(I18N.WRONG_EXPR_TYPE1, exprRange, Value.ValueName(rAns.Type()), Value.ValueName(ValType.Record));
                            return;
                          }
                        if (rAns.Type() == ValType.Record)
                          {
                            string msg;
                            if (!CParser.CanAppendRecordValue((TableVariable)lAnsVar, (RecordValue)rAns, out msg))
                              {
                                SetError(msg, exprRange);
                                return;
                              }
                          }
                      }
                    else if (lAnsVar.CompType == CompType.multChoiceVarType)
                      {
                        if (rAns.Type() != ValType.Unanswered && rAns.Type() != ValType.Text)
                          {
                            SetError(I18N.WRONG_EXPR_TYPE1, exprRange, Value.ValueName(rAns.Type()), Value.ValueName(ValType.Text));
                            return;
                          }
                      }
                  }
                // A bracket index is read only for table or unresolved targets. The '[' must also
                // start on the same text line as the name; a bracket on a later line is left as
                // the current token.
                int tempTokenEnd = GetTokenEnd();
                GetNextToken();
                if (lAnsVar == null || lAnsVar.CompType == CompType.tableVarType)
                  {
                    if (_token == Token.leftSqrBrktTkn)
                      {
                        if (IsOnSameTextLine(tempTokenEnd, GetTokenStart()))
                          {
                            ScanManualIndex();
                          }
                      }
                  }
              }
          }
        protected override void AskStatement()
          {
            ScanAsk();
          }
        protected override void AssembleStatement()
          {
            ScanAssemble();
          }
        /// <summary>
        /// Checks CLEAR &lt;variable&gt; [index]. Only multiple-choice and table variables can be
        /// cleared; locals and columns are rejected, and the index rule matches the one in ADD.
        /// </summary>
        protected override void ClearStatement()
          {
            GetNextToken();

            // Is the token a local variable or a component?
            bool isParam;
            int index;
            if (_scriptComp != null && _token == Token.identTkn && InScriptParseContext() && _scriptComp.IsLocalName(GetTokenText(), out isParam, out index))
              {
                SetError(isParam ? I18N.DA_NO_PARAMS_EXPECTED : I18N.DA_NO_LOCALVARS_EXPECTED, GetTokenRange());
                return;
              }
            if (_optSrcComp != null && _token == Token.identTkn && InScriptParseContext() && _optSrcComp.IsLocalName(GetTokenText(), out index))
              {
                SetError(I18N.DA_NO_COLUMN_EXPECTED, GetTokenRange());
                return;
              }

            var compRefSite = new ScannerCompRefSite(GetTopLocationParseContext(), _scanner);
            Component lAnsVar = ScanComponentRef(compRefSite, CompMask.M_MULT_CHOICE_VAR | CompMask.M_TABLE_VAR);
            int tempTokenEnd = GetTokenEnd();
            GetNextToken();
            if (lAnsVar == null || lAnsVar.CompType == CompType.tableVarType)
              {
                if (_token == Token.leftSqrBrktTkn)
                  {
                    if (IsOnSameTextLine(tempTokenEnd, GetTokenStart()))
                      {
                        ScanManualIndex();
                      }
                  }
              }
          }
        protected override void DecrementStatement()
          {
            ScanIncrementDecrement();
          }
        /// <summary>
        /// Checks ERASE &lt;name&gt;. A script local is allowed and consumed, option-source columns
        /// are rejected, and components must be text or number variables.
        /// </summary>
        protected override void EraseStatement()
          {
            GetNextToken();

            // Is the token a local variable or a component?
            bool isParam;
            int index;
            if (_scriptComp != null && _token == Token.identTkn && InScriptParseContext() && _scriptComp.IsLocalName(GetTokenText(), out isParam, out index))
              {
                ScanLocalRef(_scriptComp, isParam, index, _scanner);
                GetNextToken();
                return;
              }
            if (_optSrcComp != null && _token == Token.identTkn && InScriptParseContext() && _optSrcComp.IsLocalName(GetTokenText(), out index))
              {
                SetError(I18N.DA_NO_COLUMN_EXPECTED, GetTokenRange());
                return;
              }

            var compRefSite = new ScannerCompRefSite(GetTopLocationParseContext(), _scanner);
            ScanComponentRef(compRefSite, CompMask.M_TEXT_VAR | CompMask.M_NUMBER_VAR);
            GetNextToken();
          }

        /// <summary>
        /// The value of the AST evaluated expression will be copied to
        /// CParser::_compVarResult so that it can be used as the result of a computed
        /// variable.
        /// </summary>
        protected override void ExpressionStatement()
          {
            // The expected type comes from the computed variable's declared type when a computed
            // variable script is being parsed, and otherwise from the result type gathered so far.
            // Records and lists cannot be statement results in any script.
            int stmtStart = GetTokenStart();
            ValType compVarValType = ParsingCompVarScript() ? _scriptComp.ValType : _compVarType;
            Value result = OrExpression(compVarValType);
            if (result != null)
              {
                if (result.Type() == ValType.Record)
                  {
                    SetError(I18N.WRONG_RECORD_VALUE, new ScriptRange(stmtStart, GetPrevTokenEnd()));
                    return;
                  }
                if (Value.IsListType(result.Type()))
                  {
                    SetError(I18N.WRONG_LIST_VALUE, new ScriptRange(stmtStart, GetPrevTokenEnd()));
                    return;
                  }
                // In a computed variable script whose declared type is not None, the result must
                // be Unanswered, Text, Number, TrueFalse, Date or MultipleChoice. MultipleChoice
                // is converted to Text, and the type must then equal the declared type. Example:
                // in a Number computed variable, 2 * 3 stores a Number result, while a later
                // statement giving Text fails the declared-type test.
                if (ParsingCompVarScript())
                  {
                    if (compVarValType != ValType.None && result.Type() != ValType.None)
                      {
                        ValType resultType = result.Type();
                        if (resultType != ValType.Unanswered && resultType != ValType.Text && resultType != ValType.Number && resultType != ValType.TrueFalse && resultType != ValType.Date && resultType != ValType.MultipleChoice)
                          {
                            SetError(I18N.WRONG_TYPE, new ScriptRange(stmtStart, GetPrevTokenEnd()));
                            return;
                          }
                        if (resultType == ValType.MultipleChoice)
                          {
                            result = Value.MultipleChoiceToText((MultipleChoiceValue)result);
                            resultType = ValType.Text;
                          }
                        if (resultType != ValType.Unanswered && resultType != compVarValType)
                          {
                            SetError(I18N.SCR_EXPECTING_OTHER_TYPE, new ScriptRange(stmtStart, GetPrevTokenEnd()), Value.ValueName(resultType), Value.ValueName(compVarValType));
                            return;
                          }

                        // We got this far - assign result to this statement to _compVarResult
                        if (_compVarType == ValType.Undefined || _compVarType == ValType.Unanswered)
                          {
                            _compVarResult = result;
                            _compVarType = resultType;
                            return;
                          }
                        // Once a result type is fixed, later statements may only produce the same
                        // type or Unanswered.
                        if (resultType != ValType.Unanswered && resultType != _compVarType)
                          {
                            SetError(I18N.SCR_EXPECTING_OTHER_TYPE, new ScriptRange(stmtStart, GetPrevTokenEnd()), Value.ValueName(resultType), Value.ValueName(_compVarType));
                            return;
                          }
                        _compVarResult = result;
                        _compVarType = resultType;
                      }
                  }
              }
          }

        /// <summary>
        /// Checks IF, each ELSE IF, an optional ELSE and END IF. Conditions go through
        /// OrExpression, so Text and Unanswered are accepted alongside TrueFalse without
        /// conversion. A condition of another type reports an error, and that branch's statements
        /// are not scanned. ifRange keeps the IF keyword's range, so a missing END IF at the end of
        /// the source is reported there.
        /// </summary>
        protected override void IfStatement()
          {
            ScriptRange ifRange = GetTokenRange();
            Value result;
            int exprStart;
            do
              {
                GetNextToken();
                exprStart = GetTokenStart();
                result = OrExpression(ValType.TrueFalse);
                if (result != null)
                  {
                    ValType resultType = result.Type();
                    if (resultType != ValType.TrueFalse && resultType != ValType.Text && resultType != ValType.Unanswered)
                      {
                        SetError(I18N.SCR_EXPECTING_OTHER_TYPE, new ScriptRange(exprStart, GetPrevTokenEnd()), Value.ValueName(result.Type()), Value.ValueName(ValType.TrueFalse));
                      }
                    else
                      {
                        Statements();
                      }
                  }
              } while (ContParsing() && _token == Token.elseIfTkn);
            // The ELSE branch is scanned once the ELSE IF chain ends.
            if (ContParsing() && _token == Token.elseTkn)
              {
                GetNextToken();
                Statements();
              }
            if (ContParsing())
              {
                if (_token == Token.endIfTkn)
                  {
                    GetNextToken();
                  }
                else if (_token == Token.endOfSrcTkn)
                  {
                    SetError(I18N.DA_NO_MATCHING_ENDIF, ifRange);
                  }
                else
                  {
                    SetSyntaxError(I18N.DA_EXPECT_ENDIF);
                  }
              }
          }
        protected override void IncrementStatement()
          {
            ScanIncrementDecrement();
          }
        protected override void InsertStatement()
          {
            ScanInsert();
          }
        /// <summary>
        /// LIMIT takes a Number expression.
        /// </summary>
        protected override void LimitStatement()
          {
            GetNextToken();
            Expression(ValType.Number);
          }
        /// <summary>
        /// Checks REPEAT &lt;component&gt; [LIST &lt;text&gt;] [ASCEND or DESCEND &lt;variable&gt;,
        /// at most twice] [FILTER &lt;variable&gt;] &lt;statements&gt; END REPEAT. The enclosing
        /// repeat component is captured before PushRepeat. Only a matching END REPEAT pops the
        /// repeat; at the end of the source, the error points at the REPEAT keyword.
        /// </summary>
        protected override void RepeatStatement()
          {
            Component topRptComp = (GetRepeatStackDepth() > 0) ? GetTopRepeatComponent() : null;
            if (PushRepeat())
              {
                ScriptRange rptRange = GetTokenRange();
                GetNextToken();
                Component rptComp = ParseRepeatComponent(topRptComp);
                // Steps past the component name, which ParseRepeatComponent leaves current even
                // when it did not resolve.
                GetNextToken();
                // GetCurrentChar looks at the character right after the LIST token without reading
                // a new token. LIST followed directly by '(' is therefore not taken as a list
                // format and is left as the first token of the body.
                if (_token == Token.listTkn && _scanner.GetCurrentChar() != '(')
                  {
                    GetNextToken();
                    if (_token == Token.textTkn)
                      {
                        GetNextToken();
                      }
                    else
                      {
                        SetSyntaxError(I18N.DA_EXPECT_LIST_FORMAT);
                        return;
                      }
                  }
                // At most two sort keys are read; a third ASCEND or DESCEND ends the loop and is
                // left for Statements.
                for (int sortKeyNo = 1; sortKeyNo <= 2 && (_token == Token.ascendTkn || _token == Token.descendTkn); sortKeyNo++)
                  {
                    GetNextToken();
                    if (_token == Token.identTkn)
                      {
                        // Is the token a local variable or a component?
                        bool isParam;
                        int index;
                        if (_scriptComp != null && InScriptParseContext() && _scriptComp.IsLocalName(GetTokenText(), out isParam, out index))
                          {
                            SetError(isParam ? I18N.DA_NO_PARAMS_EXPECTED : I18N.DA_NO_LOCALVARS_EXPECTED, GetTokenRange());
                            return;
                          }
                        if (_optSrcComp != null && InScriptParseContext() && _optSrcComp.IsLocalName(GetTokenText(), out index))
                          {
                            SetError(I18N.DA_NO_COLUMN_EXPECTED, GetTokenRange());
                            return;
                          }
                        var compRefSite = new ScannerCompRefSite(GetTopLocationParseContext(), _scanner);
                        ScanComponentRef(compRefSite, CompMask.M_ALL_VARIABLES);
                        GetNextToken();
                      }
                    else
                      {
                        SetSyntaxError(I18N.DA_EXPECT_LIST_SORT_KEY);
                        return;
                      }
                  }
                if (_token == Token.filterTkn)
                  {
                    GetNextToken();
                    if (_token == Token.identTkn)
                      {
                        // Is the token a local variable or a component?
                        bool isParam;
                        int index;
                        if (_scriptComp != null && InScriptParseContext() && _scriptComp.IsLocalName(GetTokenText(), out isParam, out index))
                          {
                            SetError(isParam ? I18N.DA_NO_PARAMS_EXPECTED : I18N.DA_NO_LOCALVARS_EXPECTED, GetTokenRange());
                            return;
                          }
                        if (_optSrcComp != null && InScriptParseContext() && _optSrcComp.IsLocalName(GetTokenText(), out index))
                          {
                            SetError(I18N.DA_NO_COLUMN_EXPECTED, GetTokenRange());
                            return;
                          }
                        var compRefSite = new ScannerCompRefSite(GetTopLocationParseContext(), _scanner);
                        // A filter may be a parameterless computed variable of TrueFalse type or a
                        // single-select variable whose value type is TrueFalse. Other kinds
                        // allowed by M_FILTER_COMPS pass without further checks.
                        Component filterVar = ScanComponentRef(compRefSite, M_FILTER_COMPS);
                        if (filterVar != null)
                          {
                            if (filterVar.CompType == CompType.compVarType)
                              {
                                if (((ComputedVariable)filterVar).HasParameters() || filterVar.ValType != ValType.TrueFalse)
                                  {
                                    SetError(I18N.DA_BAD_FILTER, GetTokenRange());
                                    return;
                                  }
                              }
                            if (filterVar.CompType == CompType.singleSelectVarType && filterVar.ValType != ValType.TrueFalse)
                              {
                                SetError(I18N.DA_BAD_FILTER_VAR, GetTokenRange());
                                return;
                              }
                          }
                        GetNextToken();
                      }
                    else
                      {
                        SetSyntaxError(I18N.DA_EXPECT_FILTER);
                        return;
                      }
                  }
                Statements();
                if (ContParsing())
                  {
                    // END REPEAT pops the repeat. Without it, the repeat stays on the stack and
                    // either a missing-match error or an unexpected-token error is reported.
                    if (_token == Token.endRepeatTkn)
                      {
                        PopRepeat();
                        GetNextToken();
                      }
                    else if (_token == Token.endOfSrcTkn)
                      {
                        SetError(I18N.DA_NO_MATCHING_ENDREPEAT, rptRange);
                      }
                    else
                      {
                        SetSyntaxError(I18N.DA_EXPECT_ENDREPEAT);
                      }
                  }
              }
          }

        protected override void SetStatement()
          {
            ScanSet();
          }
        /// <summary>
        /// STEP may be followed by a noTkn token, which is consumed.
        /// </summary>
        protected override void StepStatement()
          {
            GetNextToken();
            if (_token == Token.noTkn)
              {
                GetNextToken();
              }
          }
        protected override void DebugStatement()
          {
            GetNextToken();
          }
        /// <summary>
        /// Checks either the ALL keyword or a dialog item name. A text token is retyped as an
        /// identifier, so a quoted name goes through the same local and column checks as a bare one
        /// before it is resolved with M_ALL_DLGITEMS.
        /// </summary>
        protected override void VariableModifierStatement()
          {
            GetNextToken();
            if (_token != Token.allTkn)
              {
                if (_token == Token.textTkn)
                  {
                    _token = Token.identTkn;
                  }

                // Is the token a local variable or a component?
                bool isParam;
                int index;
                if (_scriptComp != null && _token == Token.identTkn && InScriptParseContext() && _scriptComp.IsLocalName(GetTokenText(), out isParam, out index))
                  {
                    SetError(isParam ? I18N.DA_NO_PARAMS_EXPECTED : I18N.DA_NO_LOCALVARS_EXPECTED, GetTokenRange());
                    return;
                  }
                if (_optSrcComp != null && _token == Token.identTkn && InScriptParseContext() && _optSrcComp.IsLocalName(GetTokenText(), out index))
                  {
                    SetError(I18N.DA_NO_COLUMN_EXPECTED, GetTokenRange());
                    return;
                  }
                var compRefSite = new ScannerCompRefSite(GetTopLocationParseContext(), _scanner);
                ScanComponentRef(compRefSite, CompMask.M_ALL_DLGITEMS);
              }
            GetNextToken();
          }
        /// <summary>
        /// Checks WHILE &lt;condition&gt; &lt;statements&gt; END WHILE with the same condition
        /// rules as IF. A condition of the wrong type returns before the body is scanned, and only
        /// a matching END WHILE pops the while entry pushed by PushWhile.
        /// </summary>
        protected override void WhileStatement()
          {
            if (PushWhile())
              {
                ScriptRange whileRange = GetTokenRange();
                GetNextToken();
                int exprStart = GetTokenStart();
                Value result = OrExpression(ValType.TrueFalse);
                if (result != null)
                  {
                    if (result.Type() != ValType.TrueFalse && result.Type() != ValType.Text && result.Type() != ValType.Unanswered)
                      {
                        SetError(I18N.SCR_EXPECTING_OTHER_TYPE, new ScriptRange(exprStart, GetPrevTokenEnd()), Value.ValueName(result.Type()), Value.ValueName(ValType.TrueFalse));
                        return;
                      }
                    Statements();
                    if (ContParsing())
                      {
                        if (_token == Token.endWhileTkn)
                          {
                            PopWhile();
                            GetNextToken();
                          }
                        else if (_token == Token.endOfSrcTkn)
                          {
                            SetError(I18N.DA_NO_MATCHING_ENDWHILE, whileRange);
                          }
                        else
                          {
                            SetSyntaxError(I18N.DA_EXPECT_ENDWHILE);
                          }
                      }
                  }
              }
          }
        /// <summary>
        /// Parses a full expression and checks it against expectedValType. When TrueFalse is
        /// expected, a Text result is replaced by a TrueFalseValue. Undefined accepts any type,
        /// Unanswered always passes, and Formattable accepts any type Value.IsFormattableType
        /// allows; otherwise the types must be equal. Example: Expression(ValType.Number) over two
        /// quoted texts joined by + yields Text, reports WRONG_EXPR_TYPE1 over the whole expression
        /// and returns null.
        /// </summary>
        protected override Value Expression(ValType expectedValType)
          {
            int exprStart = GetTokenStart();
            Value result = OrExpression(expectedValType);
            if (result != null)
              {
                ValType resultType = result.Type();
                if (expectedValType == ValType.TrueFalse && resultType == ValType.Text)
                  {
                    result = new TrueFalseValue();
                    resultType = ValType.TrueFalse;
                  }
                if (expectedValType != ValType.Undefined && resultType != ValType.Unanswered && (expectedValType == ValType.Formattable ? !Value.IsFormattableType(resultType) : resultType != expectedValType))
                  {
                    SetError(I18N.WRONG_EXPR_TYPE1, new ScriptRange(exprStart, GetPrevTokenEnd()), Value.ValueName(result.Type()), Value.ValueName(expectedValType));
                    result = null;
                  }
              }
            return result;
          }
        /// <summary>
        /// Left-associative OR chain over AndExpression, so AND binds tighter. Each right operand
        /// is parsed with the left value's type as its expected type. None on either side is an
        /// operator error, and Unanswered on either side makes the result Unanswered without an
        /// error. Otherwise both sides must be TrueFalse, and the left value object is kept as the
        /// result.
        /// </summary>
        protected override Value OrExpression(ValType expectedValType)
          {
            Value leftValue = AndExpression(expectedValType);
            while (leftValue != null && _token == Token.orTkn)
              {
                Value rightValue;
                Token operatorToken = _token;
                ScriptRange operatorRange = GetTokenRange();
                GetNextToken();
                rightValue = AndExpression(leftValue.Type());
                if (rightValue != null)
                  {
                    if (leftValue.Type() == ValType.None || rightValue.Type() == ValType.None)
                      {
                        BinaryOpError(leftValue.Type(), operatorToken, rightValue.Type(), operatorRange);
                        leftValue = null;
                      }
                    else if (leftValue.Type() == ValType.Unanswered || rightValue.Type() == ValType.Unanswered)
                      {
                        if (leftValue.Type() != ValType.Unanswered)
                          {
                            // An Unanswered left object is reused as the result; a new
                            // UnansweredValue replaces the left only when the right side was the
                            // Unanswered one.
                            leftValue = new UnansweredValue();
                          }
                      }
                    else if (leftValue.Type() != ValType.TrueFalse || rightValue.Type() != ValType.TrueFalse)
                      {
                        BinaryOpError(leftValue.Type(), operatorToken, rightValue.Type(), operatorRange);
                        leftValue = null;
                      }
                  }
                else
                  {
                    leftValue = null;
                  }
              }
            return leftValue;
          }
        /// <summary>
        /// Same shape as OrExpression one level down, built over ComparisonExpression, with the
        /// same None and Unanswered handling.
        /// </summary>
        protected override Value AndExpression(ValType expectedValType)
          {
            Value leftValue = ComparisonExpression(expectedValType);
            while (leftValue != null && _token == Token.andTkn)
              {
                Value rightValue;
                Token operatorToken = _token;
                ScriptRange operatorRange = GetTokenRange();
                GetNextToken();
                rightValue = ComparisonExpression(leftValue.Type());
                if (rightValue != null)
                  {
                    if (leftValue.Type() == ValType.None || rightValue.Type() == ValType.None)
                      {
                        BinaryOpError(leftValue.Type(), operatorToken, rightValue.Type(), operatorRange);
                        leftValue = null;
                      }
                    else if (leftValue.Type() == ValType.Unanswered || rightValue.Type() == ValType.Unanswered)
                      {
                        if (leftValue.Type() != ValType.Unanswered)
                          {
                            leftValue = new UnansweredValue();
                          }
                      }
                    else if (leftValue.Type() != ValType.TrueFalse || rightValue.Type() != ValType.TrueFalse)
                      {
                        BinaryOpError(leftValue.Type(), operatorToken, rightValue.Type(), operatorRange);
                        leftValue = null;
                      }
                  }
                else
                  {
                    leftValue = null;
                  }
              }
            return leftValue;
          }
        /// <summary>
        /// Parses at most one comparison, so a second comparison operator is left for the caller.
        /// With = and &lt;&gt;, Text and MultipleChoice mix freely; Number, Date and TrueFalse need
        /// the same type; records pair with records; typed lists pair with the same list or a
        /// generic List; a generic List pairs with any list. Ordering operators need equal Number,
        /// Date or Text types. CONTAINS takes Text in Text or an item in a list. STARTS WITH and
        /// ENDS WITH take Text only.
        /// </summary>
        protected override Value ComparisonExpression(ValType expectedValType)
          {
            Value leftValue = TermExpression(expectedValType);
            if (leftValue != null)
              {
                if (_token == Token.equalTkn || _token == Token.notEqualTkn || _token == Token.greaterThanTkn || _token == Token.greaterThanEquTkn || _token == Token.lessThanTkn || _token == Token.lessThanEquTkn || _token == Token.containsTkn || _token == Token.startsWithTkn || _token == Token.endsWithTkn)
                  {
                    Token operatorToken = _token;
                    ScriptRange operatorRange = GetTokenRange();
                    GetNextToken();
                    Value rightValue = TermExpression(leftValue.Type());
                    if (rightValue != null)
                      {
                        if (leftValue.Type() == ValType.None || rightValue.Type() == ValType.None)
                          {
                            BinaryOpError(leftValue.Type(), operatorToken, rightValue.Type(), operatorRange);
                            leftValue = null;
                          }
                        else if (leftValue.Type() == ValType.Unanswered || rightValue.Type() == ValType.Unanswered)
                          {
                            // An Unanswered side makes the result Unanswered without checking the
                            // operator.
                            if (leftValue.Type() != ValType.Unanswered)
                              {
                                leftValue = new UnansweredValue();
                              }
                          }
                        else
                          {
                            switch (operatorToken)
                              {
                              case Token.equalTkn:
                              case Token.notEqualTkn:
                                {
                                  switch (leftValue.Type())
                                    {
                                    case ValType.Text:
                                    case ValType.MultipleChoice:
                                      {
                                        if (rightValue.Type() != ValType.Text && rightValue.Type() != ValType.MultipleChoice)
                                          {
                                            BinaryOpError(leftValue.Type(), operatorToken, rightValue.Type(), operatorRange);
                                          }

                                        break;
                                      }

                                    case ValType.Number:
                                    case ValType.Date:
                                    case ValType.TrueFalse:
                                      {
                                        // Number, Date and TrueFalse compare only with a value of
                                        // the same type.
                                        if (leftValue.Type() != rightValue.Type())
                                          {
                                            BinaryOpError(leftValue.Type(), operatorToken, rightValue.Type(), operatorRange);
                                          }

                                        break;
                                      }
                                    case ValType.Record:
                                      {
                                        if (rightValue.Type() != ValType.Record)
                                          {
                                            BinaryOpError(leftValue.Type(), operatorToken, rightValue.Type(), operatorRange);
                                            break;
                                          }

                                        // Record structure compatibility is checked only in strict
                                        // mode, and a mismatch is reported at the operator.
                                        if (UseStrictErrorChecking())
                                          {
                                            string errMsg;
                                            if (!CanCompareRecordValues((RecordValue)leftValue, (RecordValue)rightValue, out errMsg))
                                              {
                                                SetError(errMsg, operatorRange);
                                              }
                                          }
                                        break;
                                      }
                                    case ValType.NumberList:
                                    case ValType.DateList:
                                    case ValType.TextList:
                                      {
                                        // A typed list compares with the same list type or a
                                        // generic List; a generic List on the left accepts any
                                        // list type.
                                        if (leftValue.Type() != rightValue.Type() && rightValue.Type() != ValType.List)
                                          {
                                            BinaryOpError(leftValue.Type(), operatorToken, rightValue.Type(), operatorRange);
                                          }

                                        break;
                                      }
                                    case ValType.RecordList:
                                      {
                                        if (rightValue.Type() != ValType.RecordList && rightValue.Type() != ValType.List)
                                          {
                                            BinaryOpError(leftValue.Type(), operatorToken, rightValue.Type(), operatorRange);
                                            break;
                                          }

                                        if (rightValue.Type() == ValType.RecordList && UseStrictErrorChecking())
                                          {
                                            string errMsg;
                                            if (!CanCompareRecordListValues((RecordListValue)leftValue, (RecordListValue)rightValue, out errMsg))
                                              {
                                                SetError(errMsg, operatorRange);
                                              }
                                          }
                                        break;
                                      }
                                    case ValType.List:
                                      {
                                        if (!Value.IsListType(rightValue.Type()))
                                          {
                                            BinaryOpError(leftValue.Type(), operatorToken, rightValue.Type(), operatorRange);
                                          }
                                        break;
                                      }
                                    default:
                                      {
                                        BinaryOpError(leftValue.Type(), operatorToken, rightValue.Type(), operatorRange);
                                        break;
                                      }
                                    }

                                  break;
                                }

                              case Token.greaterThanTkn:
                              case Token.greaterThanEquTkn:
                              case Token.lessThanTkn:
                              case Token.lessThanEquTkn:
                                {
                                  switch (leftValue.Type())
                                    {
                                    case ValType.Number:
                                    case ValType.Date:
                                    case ValType.Text:
                                      {
                                        if (leftValue.Type() != rightValue.Type())
                                          {
                                            BinaryOpError(leftValue.Type(), operatorToken, rightValue.Type(), operatorRange);
                                          }

                                        break;
                                      }

                                    default:
                                      {
                                        BinaryOpError(leftValue.Type(), operatorToken, rightValue.Type(), operatorRange);
                                        break;
                                      }
                                    }

                                  break;
                                }

                              case Token.containsTkn:
                                {
                                  switch (leftValue.Type())
                                    {
                                    case ValType.Text:
                                      {
                                        if (rightValue.Type() != ValType.Text)
                                          {
                                            BinaryOpError(leftValue.Type(), operatorToken, rightValue.Type(), operatorRange);
                                          }
                                        break;
                                      }
                                    case ValType.NumberList:
                                    case ValType.DateList:
                                    case ValType.TextList:
                                    case ValType.RecordList:
                                      {
                                        // The right side must have the item type that
                                        // Value.GetListItemType gives for the left list type, so a
                                        // list cannot be searched for another list.
                                        if (rightValue.Type() != Value.GetListItemType(leftValue.Type()))
                                          {
                                            BinaryOpError(leftValue.Type(), operatorToken, rightValue.Type(), operatorRange);
                                          }
                                        break;
                                      }
                                    default:
                                      {
                                        BinaryOpError(leftValue.Type(), operatorToken, rightValue.Type(), operatorRange);
                                        break;
                                      }
                                    }
                                  break;
                                }
                              case Token.startsWithTkn:
                              case Token.endsWithTkn:
                                {
                                  switch (leftValue.Type())
                                    {
                                    case ValType.Text:
                                      {
                                        if (rightValue.Type() != ValType.Text)
                                          {
                                            BinaryOpError(leftValue.Type(), operatorToken, rightValue.Type(), operatorRange);
                                          }
                                        break;
                                      }
                                    default:
                                      {
                                        BinaryOpError(leftValue.Type(), operatorToken, rightValue.Type(), operatorRange);
                                        break;
                                      }
                                    }
                                  break;
                                }
                              default:
                                {
                                  break;
                                }
                              }

                            // BinaryOpError calls in the switch leave leftValue in place. A
                            // TrueFalse placeholder is returned only when ContParsing() is still
                            // true afterwards; otherwise the result is null.
                            leftValue = ContParsing() ? Value.DummyValue(ValType.TrueFalse) : null;
                          }
                      }
                    else
                      {
                        leftValue = null;
                      }
                  }
              }
            return leftValue;
          }
        /// <summary>
        /// Left-associative + and - over FactorExpression. For +, the valid pairs are Number with
        /// Number, Text with Text, Date with a DMY duration, a typed list with the same list or a
        /// generic List, a record list with a record list or List, and a generic List with any
        /// list. For -, Number with Number or Date with DMY is required. Any other pair, or None on
        /// either side, is an operator error; Unanswered on either side gives Unanswered.
        /// </summary>
        protected override Value TermExpression(ValType expectedValType)
          {
            Value leftOperand = FactorExpression(expectedValType);
            while (leftOperand != null && (_token == Token.plusTkn || _token == Token.minusTkn))
              {
                Value rightOperand;
                Token operatorToken = _token;
                ScriptRange operatorRange = GetTokenRange();
                GetNextToken();
                // After a Date, the right side is parsed expecting DMY, the duration type
                // PostfixExpression produces from DAYS, MONTHS or YEARS.
                rightOperand = FactorExpression(leftOperand.Type() == ValType.Date ? ValType.DMY : leftOperand.Type());
                if (rightOperand != null)
                  {
                    ValType resultType = ValType.Undefined;
                    if (leftOperand.Type() == ValType.None || rightOperand.Type() == ValType.None)
                      {
                        BinaryOpError(leftOperand.Type(), operatorToken, rightOperand.Type(), operatorRange);
                      }
                    else if (leftOperand.Type() == ValType.Unanswered || rightOperand.Type() == ValType.Unanswered)
                      {
                        resultType = ValType.Unanswered;
                      }
                    else if (operatorToken == Token.plusTkn)
                      {
                        switch (leftOperand.Type())
                          {
                          case ValType.Number:
                          case ValType.Text:
                            {
                              if (rightOperand.Type() != leftOperand.Type())
                                {
                                  BinaryOpError(leftOperand.Type(), operatorToken, rightOperand.Type(), operatorRange);
                                  break;
                                }

                              resultType = (leftOperand.Type() == ValType.Text) ? ValType.Text : ValType.Number;
                              break;
                            }
                          case ValType.Date:
                            {
                              // Date + needs a DMY duration, so adding two dates, or a Date and a
                              // plain Number, is an error.
                              if (rightOperand.Type() != ValType.DMY)
                                {
                                  BinaryOpError(leftOperand.Type(), operatorToken, rightOperand.Type(), operatorRange);
                                  break;
                                }

                              resultType = ValType.Date;
                              break;
                            }
                          case ValType.NumberList:
                          case ValType.DateList:
                          case ValType.TextList:
                            {
                              if (leftOperand.Type() != rightOperand.Type() && rightOperand.Type() != ValType.List)
                                {
                                  BinaryOpError(leftOperand.Type(), operatorToken, rightOperand.Type(), operatorRange);
                                  break;
                                }

                              resultType = leftOperand.Type();
                              break;
                            }
                          case ValType.RecordList:
                            {
                              if (rightOperand.Type() != ValType.RecordList && rightOperand.Type() != ValType.List)
                                {
                                  BinaryOpError(leftOperand.Type(), operatorToken, rightOperand.Type(), operatorRange);
                                  break;
                                }

                              string errMsg;
                              // In strict mode, two record lists are concatenated only when
                              // CanConcatRecordListValues accepts their records.
                              if (rightOperand.Type() == ValType.RecordList && UseStrictErrorChecking() && !CanConcatRecordListValues((RecordListValue)leftOperand, (RecordListValue)rightOperand, out errMsg))
                                {
                                  SetError(errMsg, operatorRange);
                                  break;
                                }

                              // Record lists are actually combined with Plus rather than replaced
                              // by a placeholder, so later record-list checks still see the
                              // combined structure.
                              leftOperand = leftOperand.Plus(rightOperand);
                              resultType = ValType.RecordList;
                              break;
                            }

                          case ValType.List:
                            {
                              if (!Value.IsListType(rightOperand.Type()))
                                {
                                  BinaryOpError(leftOperand.Type(), operatorToken, rightOperand.Type(), operatorRange);
                                  break;
                                }

                              if (rightOperand.Type() == ValType.List)
                                {
                                  resultType = ValType.List;
                                }
                              else
                                {
                                  // A generic List joined to a typed list takes the typed list's
                                  // type, with the values combined through Plus.
                                  leftOperand = leftOperand.Plus(rightOperand);
                                  resultType = rightOperand.Type();
                                }

                              break;
                            }
                          default:
                            {
                              BinaryOpError(leftOperand.Type(), operatorToken, rightOperand.Type(), operatorRange);
                              break;
                            }
                          }
                      }
                    else
                      {
                        switch (leftOperand.Type())
                          {
                          case ValType.Number:
                            {
                              if (rightOperand.Type() != ValType.Number)
                                {
                                  BinaryOpError(leftOperand.Type(), operatorToken, rightOperand.Type(), operatorRange);
                                  break;
                                }

                              resultType = ValType.Number;
                              break;
                            }
                          case ValType.Date:
                            {
                              // Subtraction from a Date also needs a DMY duration, so the
                              // difference of two dates is an error here.
                              if (rightOperand.Type() != ValType.DMY)
                                {
                                  BinaryOpError(leftOperand.Type(), operatorToken, rightOperand.Type(), operatorRange);
                                  break;
                                }

                              resultType = ValType.Date;
                              break;
                            }
                          default:
                            {
                              BinaryOpError(leftOperand.Type(), operatorToken, rightOperand.Type(), operatorRange);
                              break;
                            }
                          }
                      }

                    // After an error, resultType stays Undefined and the result becomes null. A
                    // left operand already of the result type is returned as it is, so nothing is
                    // computed: 3 + 4 returns the NumberValue 3, which only carries
                    // ValType.Number. Other results become placeholders of resultType.
                    leftOperand = (!ContParsing() || resultType == ValType.Undefined) ? null : (leftOperand.Type() == resultType) ? leftOperand : Value.DummyValue(resultType);
                  }
                else
                  {
                    leftOperand = null;
                  }
              }
            return leftOperand;
          }
        /// <summary>
        /// Left-associative * and / over UnaryExpression. Both sides must be Number, None on either
        /// side is an error, and Unanswered on either side gives Unanswered. As in the other binary
        /// levels, a valid pair keeps the left value object as the result.
        /// </summary>
        protected override Value FactorExpression(ValType expectedValType)
          {
            Value leftOperand = UnaryExpression(expectedValType);
            while (leftOperand != null && (_token == Token.multiplyTkn || _token == Token.divideTkn))
              {
                Value rightOperand;
                Token operatorToken = _token;
                ScriptRange operatorRange = GetTokenRange();
                GetNextToken();
                rightOperand = UnaryExpression(leftOperand.Type());
                if (rightOperand != null)
                  {
                    if (leftOperand.Type() == ValType.None || rightOperand.Type() == ValType.None)
                      {
                        BinaryOpError(leftOperand.Type(), operatorToken, rightOperand.Type(), operatorRange);
                        leftOperand = null;
                      }
                    else if (leftOperand.Type() == ValType.Unanswered || rightOperand.Type() == ValType.Unanswered)
                      {
                        if (leftOperand.Type() != ValType.Unanswered)
                          {
                            leftOperand = new UnansweredValue();
                          }
                      }
                    else if (leftOperand.Type() != ValType.Number || rightOperand.Type() != ValType.Number)
                      {
                        BinaryOpError(leftOperand.Type(), operatorToken, rightOperand.Type(), operatorRange);
                        leftOperand = null;
                      }
                  }
                else
                  {
                    leftOperand = null;
                  }
              }
            return leftOperand;
          }
        /// <summary>
        /// A prefix operator (-, +, NOT or $) applies to a single Operand, not to another unary
        /// expression. One postfix %, DAYS, MONTHS or YEARS may follow the operand.
        /// </summary>
        protected override Value UnaryExpression(ValType expectedValType)
          {
            Value result;
            if (_token == Token.minusTkn || _token == Token.plusTkn || _token == Token.notTkn || _token == Token.dollarTkn)
              {
                result = PrefixExpression();
              }
            else
              {
                result = Operand(expectedValType);
              }
            if (result != null && (_token == Token.percentTkn || _token == Token.daysTkn || _token == Token.monthsTkn || _token == Token.yearsTkn))
              {
                result = PostfixExpression(result);
              }
            return result;
          }
        /// <summary>
        /// NOT expects TrueFalse and the other prefixes expect Number. Unanswered operands pass
        /// without a check, and a mismatch returns null after UnaryOpError.
        /// </summary>
        protected override Value PrefixExpression()
          {
            Token operatorToken = _token;
            ScriptRange operatorRange = GetTokenRange();
            GetNextToken();
            Value result = Operand(operatorToken == Token.notTkn ? ValType.TrueFalse : ValType.Number);
            if (result != null && result.Type() != ValType.Unanswered)
              {
                if (operatorToken == Token.notTkn)
                  {
                    if (result.Type() != ValType.TrueFalse)
                      {
                        UnaryOpError(operatorToken, result.Type(), operatorRange);
                        result = null;
                      }
                  }
                else
                  {
                    if (result.Type() != ValType.Number)
                      {
                        UnaryOpError(operatorToken, result.Type(), operatorRange);
                        result = null;
                      }
                  }
              }
            return result;
          }
        /// <summary>
        /// % leaves a Number unchanged. DAYS, MONTHS or YEARS turn a Number into a DMY placeholder,
        /// which TermExpression accepts after a Date. Unanswered values skip both checks, and the
        /// postfix token is then not consumed.
        /// </summary>
        protected override Value PostfixExpression(Value result)
          {
            if (result.Type() != ValType.Unanswered)
              {
                if (_token == Token.percentTkn)
                  {
                    if (result.Type() == ValType.Number)
                      {
                        GetNextToken();
                      }
                    else
                      {
                        SetError(I18N.OPER_PRECEDED_BY, GetTokenRange(), GetTokenText(), Value.ValueName(ValType.Number));
                        result = null;
                      }
                  }
                else if (_token == Token.daysTkn || _token == Token.monthsTkn || _token == Token.yearsTkn)
                  {
                    if (result.Type() == ValType.Number)
                      {
                        GetNextToken();
                        result = Value.DummyValue(ValType.DMY);
                      }
                    else
                      {
                        SetError(I18N.KEYWORD_PRECEDED_BY, GetTokenRange(), GetTokenText());
                        result = null;
                      }
                  }
              }
            return result;
          }
        /// <summary>
        /// ParseLiteralText converts the raw token text into the literal's value before the token
        /// is consumed.
        /// </summary>
        protected override Value TextLitOperand()
          {
            TextValue value = new TextValue(ParseLiteralText(GetTokenText()));
            GetNextToken();
            return value;
          }
        protected override Value DecimalLitOperand()
          {
            // Util.StrToDouble reads the decimal literal's text.
            NumberValue value = new NumberValue(Util.StrToDouble(GetTokenText()));
            GetNextToken();
            return value;
          }
        /// <summary>
        /// An integer token either stands alone as a NumberValue or starts a date literal made of a
        /// day, a month token and a year. A day from 1 to 31 followed by a month token switches to
        /// date parsing. The year must be an integer within Util.MIN_YEAR..Util.MAX_YEAR, and the
        /// whole date must pass Util.IsValidDate. Integer text that int.TryParse rejects, such as a
        /// value beyond int's range, is read as a double instead.
        /// </summary>
        protected override Value IntegerLitOperand()
          {
            Value result = null;

            int intValue;
            if (int.TryParse(GetTokenText(), out intValue))
              {
                GetNextToken();
                // A day outside 1..31 leaves the month token current and returns a plain number.
                if (_token >= Token.janTkn && _token <= Token.decTkn && intValue >= 1 && intValue <= 31)
                  {
                    int parsedDay = intValue;
                    // The month number is the token's offset from janTkn plus one, which assumes
                    // the month tokens run consecutively from janTkn to decTkn. Example: a token
                    // two places after janTkn gives month 3.
                    int parsedMonth = (_token - Token.janTkn) + 1;
                    GetNextToken();
                    if (_token != Token.integerTkn)
                      {
                        SetSyntaxError(I18N.YEAR_EXPECTED);
                      }
                    else
                      {
                        int parsedYear;
                        // Year text that int.TryParse rejects becomes 0, which fails the range
                        // test and reports YEAR_RANGE.
                        intValue = int.TryParse(GetTokenText(), out parsedYear) ? parsedYear : 0;
                        if (intValue >= Util.MIN_YEAR && intValue <= Util.MAX_YEAR)
                          {
                            int year = intValue;
                            if (Util.IsValidDate(parsedDay, parsedMonth, year))
                              {
                                result = new DateValue(parsedDay, parsedMonth, year);
                                GetNextToken();
                              }
                            else
                              {
                                SetError(I18N.NOT_A_VALID_DATE, GetTokenRange());
                              }
                          }
                        else
                          {
                            SetError(I18N.YEAR_RANGE, GetTokenRange());
                          }
                      }
                  }
                else
                  {
                    result = new NumberValue(intValue);
                  }
              }
            else
              {
                double doubleValue = Util.StrToDouble(GetTokenText());
                GetNextToken();
                result = new NumberValue(doubleValue);
              }
            return result;
          }
        protected override Value BooleanLitOperand()
          {
            // The token kind alone sets the value: trueTkn gives true, and any other token that
            // reaches here gives false.
            TrueFalseValue value = new TrueFalseValue(_token == Token.trueTkn);
            GetNextToken();
            return value;
          }
        /// <summary>
        /// Resolves an identifier used as an operand. A script local gives a placeholder of its
        /// declared type. An option-source column gives a placeholder of the column type and
        /// records its index. Any other name is resolved as a variable or record variable through
        /// ScanVariableReference, which also handles indexes and fields.
        /// </summary>
        protected override Value VariableOperand()
          {
            // Is the token a local variable or a component?
            bool isParam;
            int index;
            if (_scriptComp != null && _token == Token.identTkn && InScriptParseContext() && _scriptComp.IsLocalName(GetTokenText(), out isParam, out index))
              {
                ScanLocalRef(_scriptComp, isParam, index, _scanner);
                GetNextToken();
                return Value.DummyValue(_scriptComp.GetLocalType(isParam, index));
              }
            if (_optSrcComp != null && _token == Token.identTkn && InScriptParseContext() && _optSrcComp.IsLocalName(GetTokenText(), out index))
              {
                IRecordComponent rc = _optSrcComp as IRecordComponent;
                if (rc != null)
                  {
                    ScanColumnRef(rc, _optSrcCompLocation, index, _scanner);
                  }
                else if (_optSrcComp is Dialog)
                  {
                    ScanComponentRef(new ScannerCompRefSite(GetTopLocationParseContext(), _scanner), CompMask.M_ALL_COMPONENTS);
                  }
                _optSrcCompColumns?.Add(index);
                GetNextToken();
                return Value.DummyValue(GetLocalType(_optSrcComp, index));
              }
            return ScanVariableReference(ScanVariableName(CompMask.M_ALL_VARIABLES | CompMask.M_RECORD_VAR));
          }
        /// <summary>
        /// RESULT takes the computed variable's declared type when the script belongs to one, and
        /// otherwise the result type gathered so far; an undetermined type reads as Unanswered.
        /// </summary>
        protected override Value ResultOperand()
          {
            GetNextToken();
            ValType resultType;
            if (_scriptComp != null && _scriptComp.CompType == CompType.compVarType)
              {
                resultType = _scriptComp.ValType;
              }
            else
              {
                resultType = _compVarType;
              }
            return Value.DummyValue(resultType == ValType.Undefined ? ValType.Unanswered : resultType);
          }
        /// <summary>
        /// The dialog's error text is copied when it is set; otherwise the operand is Unanswered.
        /// </summary>
        protected override Value ErrorTextOperand()
          {
            GetNextToken();
            return (_variableListErrorText == null) ? new UnansweredValue() : _variableListErrorText.ValueCopy();
          }
        protected override Value UnansweredOperand()
          {
            GetNextToken();
            return new UnansweredValue();
          }
        /// <summary>
        /// This and the following keyword operands take no arguments, so each one only consumes its
        /// token and yields a Number placeholder.
        /// </summary>
        protected override Value CounterOperand()
          {
            GetNextToken();
            return Value.DummyValue(ValType.Number);
          }
        protected override Value PiOperand()
          {
            GetNextToken();
            return Value.DummyValue(ValType.Number);
          }
        protected override Value TauOperand()
          {
            GetNextToken();
            return Value.DummyValue(ValType.Number);
          }
        protected override Value ParaNumOperand()
          {
            GetNextToken();
            return Value.DummyValue(ValType.Number);
          }
        /// <summary>
        /// MY cannot start an expression; it is a syntax error and returns null.
        /// </summary>
        protected override Value MyOperand()
          {
            SetSyntaxError(I18N.EXPECTING_EXPRESSION);
            return null;
          }
        /// <summary>
        /// Answer file and language keywords yield Text placeholders.
        /// </summary>
        protected override Value AnswerFileOperand()
          {
            GetNextToken();
            return Value.DummyValue(ValType.Text);
          }
        protected override Value LanguageOperand()
          {
            GetNextToken();
            return Value.DummyValue(ValType.Text);
          }
        protected override Value LanguageCodeOperand()
          {
            GetNextToken();
            return Value.DummyValue(ValType.Text);
          }
        /// <summary>
        /// Each intrinsic function delegates to ScanFunction with its definition from Intrinsics,
        /// which supplies the parameter list and the rule for the result type.
        /// </summary>
        protected override Value AbsoluteValueFunction()
          {
            return ScanFunction(Intrinsics.AbsoluteValueFuncDef);
          }
        protected override Value AgeFunction()
          {
            return ScanFunction(Intrinsics.AgeFuncDef);
          }
        protected override Value AnsweredFunction()
          {
            return ScanFunction(Intrinsics.AnsweredFuncDef);
          }
        protected override Value CountFunction()
          {
            return ScanFunction(Intrinsics.CountFuncDef);
          }
        protected override Value DateOfFunction()
          {
            return ScanFunction(Intrinsics.DateOfFuncDef);
          }
        protected override Value DayOfFunction()
          {
            return ScanFunction(Intrinsics.DayOfFuncDef);
          }
        protected override Value DayOfWeekFunction()
          {
            return ScanFunction(Intrinsics.DayOfWeekFuncDef);
          }
        protected override Value DaysFromFunction()
          {
            return ScanFunction(Intrinsics.DaysFromFuncDef);
          }
        protected override Value FirstFunction()
          {
            return ScanFunction(Intrinsics.FirstFuncDef);
          }
        protected override Value FormatFunction()
          {
            return ScanFunction(Intrinsics.FormatFuncDef);
          }
        protected override Value IntegerFunction()
          {
            return ScanFunction(Intrinsics.IntegerFuncDef);
          }
        protected override Value LastFunction()
          {
            return ScanFunction(Intrinsics.LastFuncDef);
          }
        protected override Value LengthFunction()
          {
            return ScanFunction(Intrinsics.LengthFuncDef);
          }
        protected override Value MaxFunction()
          {
            return ScanFunction(Intrinsics.MaxFuncDef);
          }
        protected override Value MidFunction()
          {
            return ScanFunction(Intrinsics.MidFuncDef);
          }
        protected override Value MinFunction()
          {
            return ScanFunction(Intrinsics.MinFuncDef);
          }
        protected override Value MonthOfFunction()
          {
            return ScanFunction(Intrinsics.MonthOfFuncDef);
          }
        protected override Value MonthsFromFunction()
          {
            return ScanFunction(Intrinsics.MonthsFromFuncDef);
          }
        protected override Value OtherFunction()
          {
            return ScanFunction(Intrinsics.OtherFuncDef);
          }
        protected override Value PositionFunction()
          {
            return ScanFunction(Intrinsics.PositionFuncDef);
          }
        protected override Value PowerFunction()
          {
            return ScanFunction(Intrinsics.PowerFuncDef);
          }
        protected override Value ExpFunction()
          {
            return ScanFunction(Intrinsics.ExpFuncDef);
          }
        protected override Value LnFunction()
          {
            return ScanFunction(Intrinsics.LnFuncDef);
          }
        protected override Value LogFunction()
          {
            return ScanFunction(Intrinsics.LogFuncDef);
          }
        protected override Value SqrtFunction()
          {
            return ScanFunction(Intrinsics.SqrtFuncDef);
          }
        protected override Value FloorFunction()
          {
            return ScanFunction(Intrinsics.FloorFuncDef);
          }
        protected override Value CeilingFunction()
          {
            return ScanFunction(Intrinsics.CeilingFuncDef);
          }
        protected override Value FutureValueFunction()
          {
            return ScanFunction(Intrinsics.FutureValueFuncDef);
          }
        protected override Value PresentValueFunction()
          {
            return ScanFunction(Intrinsics.PresentValueFuncDef);
          }
        protected override Value RateFunction()
          {
            return ScanFunction(Intrinsics.RateFuncDef);
          }
        protected override Value TermFunction()
          {
            return ScanFunction(Intrinsics.TermFuncDef);
          }
        protected override Value PaymentFunction()
          {
            return ScanFunction(Intrinsics.PaymentFuncDef);
          }
        protected override Value RemainderFunction()
          {
            return ScanFunction(Intrinsics.RemainderFuncDef);
          }
        protected override Value ReplaceFunction()
          {
            return ScanFunction(Intrinsics.ReplaceFuncDef);
          }
        protected override Value RoundFunction()
          {
            return ScanFunction(Intrinsics.RoundFuncDef);
          }
        protected override Value SelectionFunction()
          {
            return ScanFunction(Intrinsics.SelectionFuncDef);
          }
        protected override Value SpaceFunction()
          {
            return ScanFunction(Intrinsics.SpaceFuncDef);
          }
        protected override Value StripFunction()
          {
            return ScanFunction(Intrinsics.StripFuncDef);
          }
        protected override Value TrimFunction()
          {
            return ScanFunction(Intrinsics.TrimFuncDef);
          }
        protected override Value SumNumFunction()
          {
            return ScanFunction(Intrinsics.SumNumFuncDef);
          }
        protected override Value TodayFunction()
          {
            return ScanFunction(Intrinsics.TodayFuncDef);
          }
        protected override Value TruncateFunction()
          {
            return ScanFunction(Intrinsics.TruncateFuncDef);
          }
        protected override Value UnionFunction()
          {
            return ScanFunction(Intrinsics.UnionFuncDef);
          }
        protected override Value ValueFunction()
          {
            return ScanFunction(Intrinsics.ValueFuncDef);
          }
        protected override Value YearOfFunction()
          {
            return ScanFunction(Intrinsics.YearOfFuncDef);
          }
        protected override Value YearsFromFunction()
          {
            return ScanFunction(Intrinsics.YearsFromFuncDef);
          }
        protected override Value ZeroFunction()
          {
            return ScanFunction(Intrinsics.ZeroFuncDef);
          }
        /// <summary>
        /// Checks ASSEMBLE &lt;path&gt;. Util.IsValidFileReference splits the token into a relative
        /// path and a switch string, which ParserSwitches.TryParse must accept. The path is made
        /// absolute against the folder of the primary component file, or the pointed-to one when
        /// there is no primary, and then run through Util.EnforceActualFileName. In strict mode a
        /// file that HDCmdLine.Exists rejects is an error; otherwise the full command line,
        /// switches included, is logged once.
        /// </summary>
        protected virtual void ScanAssemble()
          {
            // The path must arrive as a text token; anything else is a syntax error and nothing
            // more is read.
            GetNextToken(false);
            if (_token != Token.textTkn)
              {
                SetSyntaxError(I18N.DA_EXPECT_PATHNAME);
                return;
              }

            string relPath;
            string sLineSwitch;
            string errMsg;
            if (!Util.IsValidFileReference(GetTokenText(), out relPath, out sLineSwitch, out errMsg))
              {
                SetError(errMsg, GetTokenRange());
                return;
              }

            // Validate the /L switch
            ParserSwitches switches;
            if (!ParserSwitches.TryParse(sLineSwitch, out switches, out errMsg))
              {
                SetError(errMsg, GetTokenRange());
                return;
              }

            // Add the full path
            HDFileName fileName = new HDFileName((!string.IsNullOrEmpty(_parseItem.PrimaryCmpFilePath)) ? _parseItem.PrimaryCmpFilePath : _parseItem.PointedToCmpFilePath);
            HDCmdLine fileWithPath = new HDCmdLine(Util.MakeFullPath(relPath, fileName.GetPath()));

            fileWithPath.SetPathAndFileName(Util.EnforceActualFileName(fileWithPath.GetPathAndFileName()));

            // Switches are attached after the path and file name are settled, so the logged
            // command line carries both.
            fileWithPath.SetSwitches(sLineSwitch);

            if (UseStrictErrorChecking() && !fileWithPath.Exists())
              {
                // File.Exists picks the message: either the file is missing, or it exists but
                // HDCmdLine.Exists still rejected it.
                SetError(!System.IO.File.Exists(fileWithPath.GetPathAndFileName()) ? I18N.ASM_INSERT_FILE_NOT_EXIST : I18N.ASM_INSERT_FILE_NO_PERMISSION, GetTokenRange(), fileWithPath.GetFileName());
              }
            else if (!IsTmplRefScanned(TmplRefListEntry.TmplRefType.refAssemble, fileWithPath.GetCmdLine()))
              {
                // The location records whether the reference came from a computed variable script.
                LogTmplRef(TmplRefListEntry.TmplRefType.refAssemble, fileWithPath.GetCmdLine(), ParsingCompVarScript() ? TmplRefListEntry.TmplRefLocation.refInComputedVariable : TmplRefListEntry.TmplRefLocation.refInTemplate);
              }
            GetNextToken();
          }
        /// <summary>
        /// Checks INSERT and logs what it inserts. After an optional leading noTkn, the target is
        /// one of three forms. A name in angle brackets names a text variable. A bare identifier
        /// without '.' may be a text or multiple-choice local or column, a variable, a computed
        /// text variable, or a clause variable. Anything else is a file reference. insideMergeField
        /// is set for locals, columns, variables and plain template files, and only then may the
        /// image option follow. The insert position is checked for text templates, and the
        /// reference is logged once.
        /// </summary>
        protected virtual void ScanInsert()
          {
            TmplRefListEntry.TmplRefType refType = TmplRefListEntry.TmplRefType.refNoInsert;
            string insText = String.Empty;
            bool insideMergeField = false;
            bool insideScript;

            GetNextToken(false);

            ScriptRange insRange = GetTokenRange();

            if (_token == Token.noTkn)
              {
                GetNextToken();
                // With the leading noTkn, a target whose text contains '.' is rejected with
                // INS_IF_W_TPL_CLAUSES_ONLY.
                if (GetTokenText().IndexOf('.') >= 0)
                  {
                    SetError(I18N.INS_IF_W_TPL_CLAUSES_ONLY, GetTokenRange());
                  }
              }

            if (ContParsing())
              {
                if (_token != Token.textTkn && _token != Token.identTkn)
                  {
                    SetSyntaxError(I18N.INS_EXPECT_PATHNAME_OR_COMPONENT);
                  }
                else
                  {
                    string tokenText = GetTokenText();
                    // Example: the token text <Addr> becomes Addr, and the brackets go into the
                    // reference site as its delimiters. An unresolved name is still recorded, as
                    // refVariableMissing with the bare name.
                    if (tokenText.Length > 1 && tokenText[0] == '<' && tokenText[tokenText.Length - 1] == '>')
                      {
                        tokenText = tokenText.Substring(1, tokenText.Length - 2);
                        Variable var = null;
                        int index;
                        // Is the token a local variable or a component?
                        if (_scriptComp != null && _token == Token.identTkn && InScriptParseContext() && _scriptComp.IsLocalName(tokenText, out insideScript, out index))
                          {
                            // insideScript receives IsLocalName's parameter flag and picks the
                            // message.
                            SetError(insideScript ? I18N.DA_NO_PARAMS_EXPECTED : I18N.DA_NO_LOCALVARS_EXPECTED, GetTokenRange());
                          }
                        else if (_optSrcComp != null && _token == Token.identTkn && InScriptParseContext() && _optSrcComp.IsLocalName(tokenText, out index))
                          {
                            SetError(I18N.DA_NO_COLUMN_EXPECTED, GetTokenRange());
                          }
                        else
                          {
                            var compRefSite = new ScannerCompRefSite(GetTopLocationParseContext(), _scanner, tokenText, "<", ">");
                            var = (Variable)ScanComponentRef(compRefSite, CompMask.M_TEXT_VAR);
                          }
                        if (var == null)
                          {
                            refType = TmplRefListEntry.TmplRefType.refVariableMissing;
                            insText = tokenText;
                          }
                        else
                          {
                            refType = TmplRefListEntry.TmplRefType.refVariableTemplateInsert;
                            insText = var.Name;
                          }
                        GetNextToken();
                      }
                    else if (_token == Token.identTkn && !tokenText.Contains("."))
                      {
                        // Is the token a local variable or a component?
                        int index;
                        // A Text or MultipleChoice local is accepted like a merge. It leaves
                        // refType at refNoInsert, so nothing is logged for it. Other local types
                        // report a variable-kind error.
                        if (_scriptComp != null && _token == Token.identTkn && InScriptParseContext() && _scriptComp.IsLocalName(tokenText, out insideScript, out index))
                          {
                            ValType localType = _scriptComp.GetLocalType(insideScript, index);
                            switch (localType)
                              {
                              case ValType.Text:
                              case ValType.MultipleChoice:
                                {
                                  ScanLocalRef(_scriptComp, insideScript, index, _scanner);
                                  GetNextToken();
                                  insideMergeField = true;
                                  break;
                                }

                              default:
                                {
                                  string syntaxErrorText = BuildSyntaxErrorMsg(Token.varTkn, null);
                                  syntaxErrorText += GetCompExpectedText(CompMask.M_TEXT_VAR | CompMask.M_MULT_CHOICE_VAR);
                                  SetError(syntaxErrorText, GetTokenRange());
                                  break;
                                }
                              }
                          }
                        else if (_optSrcComp != null && _token == Token.identTkn && InScriptParseContext() && _optSrcComp.IsLocalName(tokenText, out index))
                          {
                            // Option-source columns follow the same rule using the column type,
                            // and add their index to the column set when one exists.
                            ValType localType = GetLocalType(_optSrcComp, index);
                            switch (localType)
                              {
                              case ValType.Text:
                              case ValType.MultipleChoice:
                                {
                                  IRecordComponent rc = _optSrcComp as IRecordComponent;
                                  if (rc != null)
                                    {
                                      ScanColumnRef(rc, _optSrcCompLocation, index, _scanner);
                                    }
                                  else if (_optSrcComp is Dialog)
                                    {
                                      ScanComponentRef(new ScannerCompRefSite(GetTopLocationParseContext(), _scanner, tokenText), CompMask.M_ALL_COMPONENTS);
                                    }
                                  _optSrcCompColumns?.Add(index);
                                  GetNextToken();
                                  insideMergeField = true;
                                  break;
                                }

                              default:
                                {
                                  string syntaxErrorText = BuildSyntaxErrorMsg(Token.varTkn, null);
                                  syntaxErrorText += GetCompExpectedText(CompMask.M_TEXT_VAR | CompMask.M_MULT_CHOICE_VAR);
                                  SetError(syntaxErrorText, GetTokenRange());
                                  break;
                                }
                              }
                          }
                        else
                          {
                            // The name is resolved as a text, multiple-choice, computed or clause
                            // variable.
                            Variable var = ScanVariableName(CompMask.M_TEXT_VAR | CompMask.M_MULT_CHOICE_VAR | CompMask.M_COMPUTED_VAR | CompMask.M_CLAUSE_VAR);
                            if (var == null)
                              {
                                // A missing variable is recorded as refVariableMissing.
                                // ScanVariableReference(null) then consumes the name and any
                                // parameter, index or field syntax after it.
                                refType = TmplRefListEntry.TmplRefType.refVariableMissing;
                                insText = tokenText;

                                // Use fake variable reference so that editor recognizes "${unknown}" as a variable.
                                insideMergeField = true;
                                ScanVariableReference(var);
                              }
                            else if (var.CompType == CompType.clauseVarType)
                              {
                                // A clause variable becomes a command line. It is built from the
                                // variable's component file path with the HtmlDocument extension,
                                // plus a /cl= switch carrying the clause identifier. Example: an
                                // identifier of 7 gives the switch text /cl=7.
                                HDCmdLine fileName = new HDCmdLine(_parseItem.ComponentContext.GetFilePath(var));
                                fileName.SetExtension(Util.GetFileExt(FileType.HtmlDocument));
                                string clInsArgs = "/cl=";
                                clInsArgs += ((ClauseVariable)var).Identifier;
                                fileName.SetSwitches(clInsArgs);
                                refType = TmplRefListEntry.TmplRefType.refClauseInsert;
                                insText = fileName.GetCmdLine();
                                GetNextToken();
                              }
                            else
                              {
                                // A computed variable must have a Text value to be inserted. Text
                                // and multiple-choice variables are logged as variable template
                                // inserts.
                                if (var.CompType == CompType.compVarType && var.ValType != ValType.Text)
                                  {
                                    SetError(I18N.INS_NON_TEXT_COMPUTED_VARIABLE, GetTokenRange());
                                  }
                                else
                                  {
                                    refType = TmplRefListEntry.TmplRefType.refVariableTemplateInsert;
                                    insText = var.Name;
                                    insideMergeField = true;
                                    ScanVariableReference(var);
                                  }
                              }
                          }
                      }
                    else
                      {
                        string fileRef;
                        string switches;
                        string errMsg;
                        // File inserts get the same path handling as ASSEMBLE, but any switch is
                        // rejected.
                        if (!Util.IsValidFileReference(tokenText, out fileRef, out switches, out errMsg))
                          {
                            SetError(errMsg, GetTokenRange());
                            return;
                          }
                        if (!String.IsNullOrEmpty(switches))
                          {
                            SetError(I18N.NO_SWITCHES_IN_INSERT, GetTokenRange());
                            return;
                          }
                        HDFileName fileName = new HDFileName(!String.IsNullOrEmpty(_parseItem.PrimaryCmpFilePath) ? _parseItem.PrimaryCmpFilePath : _parseItem.PointedToCmpFilePath);
                        HDCmdLine fileWithPath = new HDCmdLine(Util.MakeFullPath(fileRef, fileName.GetPath()));

                        fileWithPath.SetPathAndFileName(Util.EnforceActualFileName(fileWithPath.GetPathAndFileName()));

                        if (UseStrictErrorChecking() && !fileWithPath.Exists())
                          {
                            SetError(!System.IO.File.Exists(fileWithPath.GetPathAndFileName()) ? I18N.ASM_INSERT_FILE_NOT_EXIST : I18N.ASM_INSERT_FILE_NO_PERMISSION, GetTokenRange(), fileWithPath.GetFileName());
                          }
                        else
                          {
                            String fileExt;
                            // A component-file extension makes this a clause library insert, which
                            // does not set insideMergeField, so the image option cannot follow it.
                            if (fileWithPath.GetExtension(out fileExt) && String.Equals(fileExt, Util.GetFileExt(FileType.ComponentFile), StringComparison.OrdinalIgnoreCase))
                              {
                                refType = TmplRefListEntry.TmplRefType.refClauseLibraryInsert;
                                insText = fileWithPath.GetPathAndFileName();
                                GetNextToken();
                              }
                            else if (String.Equals(fileExt, Util.GetFileExt(FileType.HtmlDocument), StringComparison.OrdinalIgnoreCase))
                              {
                                Util.NotImplemented();
                              }
                            else
                              {
                                // Any other extension is a template insert. Strict mode also
                                // checks it against the current repeat context through
                                // CheckInsertionRepeatContext before the path token is consumed.
                                refType = TmplRefListEntry.TmplRefType.refTemplateInsert;
                                insText = fileWithPath.GetPathAndFileName();
                                insideMergeField = true;

                                if (UseStrictErrorChecking() && ContParsing())
                                  {
                                    CheckInsertionRepeatContext(insText, GetTokenRange(), true);
                                  }

                                GetNextToken();
                              }
                          }
                      }
                  }
              }
            if (ContParsing())
              {
                INSERT_FILE_OPTIONS insertOptions = INSERT_FILE_OPTIONS.KEEP_NONE;
                if (_token == Token.noTkn)
                  {
                    do
                      {
                        GetNextToken();
                        if (_token == Token.noTkn)
                          {
                            insertOptions |= INSERT_FILE_OPTIONS.KEEP_NONE;
                          }
                        else if (_token == Token.noTkn)
                          {
                            insertOptions |= INSERT_FILE_OPTIONS.KEEP_NONE;
                          }
                        else
                          {
                            break;
                          }
                      }
                    while (ContParsing());
                  }
                else if (insideMergeField && _token == Token.imageTkn)
                  {
                    insertOptions = INSERT_FILE_OPTIONS.IMAGE_FILE;
                    if (refType == TmplRefListEntry.TmplRefType.refTemplateInsert)
                      {
                        refType = TmplRefListEntry.TmplRefType.refImageInsert;
                      }
                    else if (refType == TmplRefListEntry.TmplRefType.refVariableTemplateInsert)
                      {
                        refType = TmplRefListEntry.TmplRefType.refVariableImageInsert;
                      }
                    GetNextToken();
                  }
                string errMsg;
                // Text templates check that an insertion with these options is allowed at the
                // current form processor position. The error uses the range of the first token
                // after INSERT and quotes the whole field source.
                if (_formProc != null && _formProc.GetClass() == FORMPROC_CLASS.FC_TEXT && !((ITextFormProc)_formProc).IsValidFileInsertPos(null, insertOptions, out errMsg))
                  {
                    SetError(I18N.DA_INVALID_INSERT_LOCATION, insRange, _scanner.GetSourceText());
                  }
                else if (ContParsing() && refType != TmplRefListEntry.TmplRefType.refNoInsert)
                  {
                    // refNoInsert, left by locals, columns and error paths, logs nothing.
                    if (!IsTmplRefScanned(refType, insText))
                      {
                        LogTmplRef(refType, insText, ParsingCompVarScript() ? TmplRefListEntry.TmplRefLocation.refInComputedVariable : TmplRefListEntry.TmplRefLocation.refInTemplate);
                      }
                  }
              }
          }

        /// <summary>
        /// Resolves the current token as a component matching compMask. A component that is not a
        /// Variable yields null, as does an unresolved name.
        /// </summary>
        protected virtual Variable ScanVariableName(CompMask compMask)
          {
            var compRefSite = new ScannerCompRefSite(GetTopLocationParseContext(), _scanner);
            return ScanComponentRef(compRefSite, compMask) as Variable;
          }
        /// <summary>
        /// Reads the field or column part after a record, table or selection variable and returns
        /// that reference's type. Two forms reach here: a period token followed by a name, or a
        /// dot-command token that already holds the name, recovered by dropping the token's first
        /// character. Example: for a dot-command token five characters long, itemName is the four
        /// characters after its first.
        /// </summary>
        private ValType ScanRecordField(Variable variable)
          {
            ValType valType = variable.ValType;
            string itemName;
            if (_token == Token.periodTkn)
              {
                GetNextToken();
                if (_token != Token.identTkn && _token != Token.varTkn)
                  {
                    SetSyntaxError(((variable.CompType == CompType.recordVarType) ? I18N.DA_EXPECT_RECORD_FIELD_NAME : I18N.DA_EXPECT_COLUMN_NAME));
                    return ValType.Unanswered;
                  }
                itemName = GetTokenText();
              }
            else
              {
                // The scanner has eaten column ref, return token as such
                itemName = _scanner.GetSourceText().Substring(_scanner.GetTokenStart() + 1, GetTokenText().Length - 1);
              }
            // If the variable is of type Multi-choice, check to see if
            // it has an option source so that we can scan that option source. 
            if (variable.CompType == CompType.singleSelectVarType || variable.CompType == CompType.multiSelectVarType)
              {
                var selVar = (SelectionVariable)variable;
                if (!String.IsNullOrEmpty(selVar.OptionSource))
                  {
                    // Do we have an embedded fixed table?
                    IOptionSourceComponent optSrc = variable.FindChildComponent(selVar.OptionSource, CompMask.M_FIXEDTABLE) as IOptionSourceComponent;
                    if (optSrc == null)
                      {
                        optSrc = GetComponent(selVar.OptionSource, CompMask.M_ALL_OPTION_SOURCES) as IOptionSourceComponent;
                      }

                    // When the option source is empty or cannot be found, valType keeps the
                    // variable's own type.
                    if (optSrc != null)
                      {
                        int index;
                        if (optSrc.IsLocalName(itemName, out index))
                          {
                            valType = GetLocalType(optSrc, index);
                            if (UseStrictErrorChecking() && !Value.IsValidColumnType(valType))
                              {
                                SetError(I18N.WRONG_COLUMN_TYPE, GetTokenRange(), itemName, selVar.OptionSource);
                                return ValType.Unanswered;
                              }
                            if (variable.CompType == CompType.multiSelectVarType)
                              {
                                valType = (Value.IsListItemType(valType) && valType != ValType.Unanswered) ? Value.GetListType(valType) : ValType.Unanswered;
                              }
                          }
                        else
                          {
                            // An unknown column is an error only in strict mode; otherwise it
                            // reads as Unanswered.
                            if (UseStrictErrorChecking())
                              {
                                SetError(I18N.DA_COLUMN_NOT_FOUND, GetTokenRange(), itemName);
                                return ValType.Unanswered;
                              }
                            valType = ValType.Unanswered;
                          }
                      }
                  }
              }
            else if (variable.CompType == CompType.recordVarType || variable.CompType == CompType.tableVarType)
              {
                // A record variable gives the field's type. A table variable gives the list type
                // Value.GetListType returns for the column's type, or Unanswered when that type
                // has no list form.
                IRecordComponent rc = (IRecordComponent)variable;
                int index;
                if (rc.IsLocalName(itemName, out index))
                  {
                    valType = rc.GetLocalType(index);
                    if (variable.CompType == CompType.tableVarType)
                      {
                        valType = (Value.IsListItemType(valType) && valType != ValType.Unanswered) ? Value.GetListType(valType) : ValType.Unanswered;
                      }
                  }
                else
                  {
                    if (UseStrictErrorChecking())
                      {
                        SetError((variable.CompType == CompType.recordVarType) ? I18N.DA_RECORD_FIELD_NOT_FOUND : I18N.DA_COLUMN_NOT_FOUND, GetTokenRange(), itemName);
                        return ValType.Unanswered;
                      }
                    valType = ValType.Unanswered;
                  }
              }
            // The name token is consumed only on the success paths; the early error returns leave
            // it current.
            GetNextToken();
            return valType;
          }
        /// <summary>
        /// For variables that did not resolve, consumes an optional period and the following name
        /// without any lookup. A period not followed by a name reports a syntax error.
        /// </summary>
        private void ScanRecordField()
          {
            if (_token == Token.periodTkn)
              {
                GetNextToken();
                if (_token != Token.identTkn && _token != Token.varTkn)
                  {
                    SetSyntaxError(I18N.DA_EXPECT_RECORD_FIELD_NAME);
                  }
              }
            GetNextToken();
          }

        /// <summary>
        /// Consumes a variable name and returns a placeholder for its value. For a resolved
        /// non-computed variable it reads an optional same-line index and an optional field or
        /// column part. In strict mode it rejects Undefined or None types and, for merges, records,
        /// record lists and image variables. A computed variable with parameters has its argument
        /// list scanned like a function call. An unresolved name still consumes any parameters,
        /// index and field syntax and yields Unanswered.
        /// </summary>
        protected virtual Value ScanVariableReference(Variable variable, bool mergeRef = false)
          {
            Value result = null;
            ScriptRange varRange = GetTokenRange();
            GetNextToken();
            if (variable != null)
              {
                ValType varValueType = variable.ValType;
                if (variable.CompType != CompType.compVarType)
                  {
                    if (UseStrictErrorChecking() && varValueType == ValType.Undefined)
                      {
                        SetError(I18N.UNDEFINED_VALUE_TYPE, varRange, variable.Name);
                        return null;
                      }
                    if (UseStrictErrorChecking() && varValueType == ValType.None)
                      {
                        SetError(I18N.WRONG_VALUE_TYPE, varRange, variable.Name, Value.ValueName(varValueType));
                        return null;
                      }
                    if (_token == Token.leftSqrBrktTkn)
                      {
                        if (IsOnSameTextLine(varRange.EndPos, GetTokenStart()))
                          {
                            ScanManualIndex();
                          }
                      }
                    // A period or any dot-command token starts a field or column reference.
                    if (_token == Token.periodTkn || (_token >= Token.punctBeginDotCmdTkn && _token <= Token.mergeParagraphReverseDotCmdTkn))
                      {
                        if (variable.CompType == CompType.recordVarType || variable.CompType == CompType.tableVarType || variable.CompType == CompType.singleSelectVarType || variable.CompType == CompType.multiSelectVarType)
                          {
                            // IMPORTANT: We scan the field variable so that the editor can recognize
                            // indexed record references, but we just return a dummy value because
                            // we're interested in the type of the record, rather than the type of a
                            // record field.
                            varValueType = ScanRecordField(variable);
                          }
                        else
                          {
                            // Record fields and table columns can only be used on record and list
                            // variables.  They can only be used with table columns, however, if the
                            // column option source is a user-dialog.
                            SetError(I18N.RECORD_FIELD_NOT_SUPPORTED, GetTokenRange());
                          }
                      }
                    else if (UseStrictErrorChecking() && mergeRef && varValueType == ValType.Record)
                      {
                        SetError(variable.CompType == CompType.recordVarType ? I18N.CANNOT_MERGE_RECORD_VARIABLE : I18N.CANNOT_MERGE_RECORD_VALUE, varRange);
                      }
                    else if (UseStrictErrorChecking() && mergeRef && varValueType == ValType.RecordList)
                      {
                        SetError(variable.CompType == CompType.tableVarType ? I18N.CANNOT_MERGE_TABLE_VARIABLE : I18N.CANNOT_MERGE_RECORD_LIST_VALUE, varRange);
                      }
                    else if (UseStrictErrorChecking() && mergeRef && variable.CompType == CompType.imageVarType)
                      {
                        SetError(I18N.CANNOT_MERGE_IMAGE_VAR, varRange, variable.Name);
                      }
                  }
                else
                  {
                    ComputedVariable compVar = (ComputedVariable)variable;
                    if (compVar.HasParameters())
                      {
                        // needNextToken is false because the variable's name was already consumed
                        // above.
                        ScanFunction(new CompFunctionDef(compVar), false);
                      }
                  }
                if (ContParsing())
                  {
                    // Outside merges, a multiple-choice variable counts as Text unless its style
                    // is Checkboxes, MultipleSelList or SingleSelList.
                    if (!mergeRef && varValueType == ValType.MultipleChoice)
                      {
                        MultipleChoiceVariable multi = (MultipleChoiceVariable)variable;
                        // For checkboxes and multiselect lists, where each item is a separate answer
                        // coming from the merge field, we must use the merge field type, not MULTICHOICE, 
                        // even though it appears to be a multi-choice question.
                        if (multi.Style != MultipleChoiceStyle.Checkboxes && multi.Style != MultipleChoiceStyle.MultipleSelList && multi.Style != MultipleChoiceStyle.SingleSelList)
                          {
                            varValueType = ValType.Text;
                          }
                      }
                    // The variable's record or record-list form survives only when no field was
                    // read. In that case DummyValue(variable) builds a value with the variable's
                    // record layout. Example: a table variable referenced by a Number column gets
                    // its type from ScanRecordField and a plain placeholder here.
                    if ((variable.CompType == CompType.recordVarType && varValueType == ValType.Record) || (variable.CompType == CompType.tableVarType && varValueType == ValType.RecordList) || (variable.CompType == CompType.singleSelectVarType && varValueType == ValType.Record) || (variable.CompType == CompType.multiSelectVarType && varValueType == ValType.RecordList))
                      {
                        result = DummyValue(variable);
                      }
                    else
                      {
                        result = Value.DummyValue(varValueType);
                      }
                  }
              }
            else
              {
                // An unresolved name followed by '(' has its arguments parsed loosely through
                // ScanParameterList.
                if (_token == Token.leftParenTkn)
                  {
                    ScanParameterList();
                  }
                else if (_token == Token.leftSqrBrktTkn)
                  {
                    if (IsOnSameTextLine(varRange.EndPos, GetTokenStart()))
                      {
                        ScanManualIndex();
                      }
                  }
                // Handling for users typing colons in the middle of a dialog ref without
                // specifying the component name so the editor can give intellisense to the users.
                if (_token == Token.periodTkn || (_token >= Token.punctBeginDotCmdTkn && _token <= Token.mergeParagraphReverseDotCmdTkn))
                  {
                    ScanRecordField();
                  }
                if (ContParsing())
                  {
                    result = new UnansweredValue();
                  }
              }
            return result;
          }

        /// <summary>
        /// Scans the texts and references a variable carries. Title, a script-link element's
        /// computed variable and prompt come first. Then, while ContParsing() holds, its default
        /// format, text resource and type-specific parts follow. For a text variable these are
        /// validation plus answer suggestion source and column. For a multiple-choice variable they
        /// are option prompts, option resources and the default merge list format. For a selection
        /// variable they are option source and display column.
        /// </summary>
        protected virtual void ScanVariable(Component var)
          {
            string text = var.Title;
            if (!string.IsNullOrEmpty(text))
              {
                ParseTitleText(var, text);
              }
            if (var.CompType == CompType.staticTextType && ((IDialogItem)var).Type == DialogItemType.ScriptLinkDialogElement)
              {
                // The script-link element's computed variable name is resolved as a computed
                // variable reference.
                ScanComponentRef(new AtComputeCompRefSite((ScriptLinkDialogElement)var, ((ScriptLinkDialogElement)var).ComputedVariableName), CompMask.M_COMPUTED_VAR);
              }

            if (var is Variable && !string.IsNullOrEmpty(((Variable)var).Prompt))
              {
                ParsePromptText(var, ((Variable)var).Prompt);
              }

            if (ContParsing() && var is Variable)
              {
                ScanVarDefFormat((Variable)var);
              }
            if (ContParsing())
              {
                ScanResourceText(var);
              }
            if (ContParsing())
              {
                switch (var.CompType)
                  {
                  case CompType.textVarType:
                    {
                      TextVariable textVar = (TextVariable)var;
                      //
                      // NOTE: We once tried to save a bit of memory and make an optimization by
                      // only saving a reference when the AnswerSuggestionSourceName is specified.
                      // This was a bad idea - a bunch of the code in Optionsource.cpp, ans_src.cpp
                      // and ansrc.cpp WILL NOT FUNCTION if the very first reference is to a column.
                      // This is because those chunks of code, while poorly written, are still 
                      // very important.
                      //
                      if (!String.IsNullOrEmpty(textVar.Validation))
                        ScanComponentRef(new TextVarCompRefSite(textVar), CompMask.M_ALL_COMPONENTS);

                      if (!String.IsNullOrEmpty(textVar.AnswerSuggestionSourceName))
                        {
                          // The option source is looked up first to decide how its column is
                          // referenced: through ScanColumnRef for record components, through
                          // ScanComponentRef for dialogs.
                          IOptionSourceComponent optionSource = GetComponent(textVar.AnswerSuggestionSourceName, CompMask.M_ALL_OPTION_SOURCES) as IOptionSourceComponent;
                          ScanComponentRef(new TextVarAnsSrcCompRefSite(textVar), CompMask.M_ALL_COMPONENTS);
                          if (!String.IsNullOrEmpty(textVar.AnswerSuggestionSourceColumn))
                            {
                              IRecordComponent rc = optionSource as IRecordComponent;
                              if (rc != null)
                                {
                                  ScanColumnRef(rc, null, new TextVarAnsColCompRefSite(textVar));
                                }
                              else if (optionSource is Dialog)
                                {
                                  ScanComponentRef(new TextVarAnsColCompRefSite(textVar), CompMask.M_ALL_COMPONENTS);
                                }
                            }
                        }

                      return;
                    }
                  case CompType.multChoiceVarType:
                    {
                      MultipleChoiceVariable choiceVar = (MultipleChoiceVariable)var;
                      // Each option's prompt and text resource are parsed, index by index, while
                      // scanning continues.
                      for (int i = 0; ContParsing() && i < choiceVar.OptionsCount; i++)
                        {
                          ParseMCOptionPromptText(choiceVar, i, choiceVar.Options[i].Prompt);
                          ScanResourceText(choiceVar, i);
                        }
                      string s = choiceVar.DefaultMergeList;
                      if (!String.IsNullOrEmpty(s))
                        {
                          // A default merge list names a multiple-choice format component.
                          ScanComponentRef(new MultChoiceVarCompRefSite(choiceVar), CompMask.M_MULT_CHOICE_FORMAT);
                        }
                      return;
                    }
                  case CompType.singleSelectVarType:
                  case CompType.multiSelectVarType:
                    {
                      // Handle Selection Variables
                      string s;
                      SelectionVariable selVar = (SelectionVariable)var;
                      s = selVar.OptionSource;
                      if (!String.IsNullOrEmpty(s))
                        {
                          // Do we have an embedded fixed table?
                          FixedTable fixedTable = selVar.FindChildComponent(s, CompMask.M_FIXEDTABLE) as FixedTable;
                          // An embedded fixed table with the option source's name is scanned in
                          // place, using a location built from the variable. Otherwise the name is
                          // resolved as a global option source.
                          if (fixedTable == null)
                            {
                              ScanComponentRef(new SelectionVarCompRefSite(selVar), CompMask.M_ALL_OPTION_SOURCES);
                            }
                          else
                            {
                              // if we have a reference to a fixed table make sure that we use it
                              Component[] location = Component.CombineLocation(var, null, fixedTable);
                              this.ScanFixedTable(fixedTable, location);
                            }
                          // The display column is scanned whichever option source was used.
                          this.ScanSelectionVariableDisplayColumn(selVar);
                        }
                      return;
                    }
                  }
              }
          }
        /// <summary>
        /// Scans a dialog's texts: title, child prompt, repeat title, resource and add-iteration
        /// button text. Each item is then handled: its component is scanned under its own type's
        /// mask, and the item is recorded as a dialog item reference. The dialog script follows.
        /// When AnswerSource equals the literal CURRENT ANSWER FILE, each item's mapped name that
        /// resolves under the mask for its column value type is recorded as an answer source
        /// mapping.
        /// </summary>
        private void ScanDialog(Dialog varList)
          {
            string text = varList.Title;
            if (!string.IsNullOrEmpty(text))
              {
                ParseTitleText(varList, text);
              }

            string script = varList.ChildPrompt;
            if (!string.IsNullOrEmpty(script))
              {
                ParsePromptText(varList, script);
              }

            text = varList.RepeatTitle;
            if (!string.IsNullOrEmpty(text))
              {
                ParseRepeatTitleText(varList, text);
              }
            if (ContParsing())
              {
                ScanResourceText(varList);
              }

            text = varList.AddIterationButtonText;
            if (!string.IsNullOrEmpty(text))
              {
                ParseAddIterationButtonText(varList, text);
              }

            for (int i = 0; ContParsing() && i < varList.ItemsCount; i++)
              {
                // Items for which GetVar returns null are still recorded as dialog item
                // references.
                Component comp = GetVar(varList, i);
                if (comp != null)
                  {
                    ScanComponent(comp.Name, Component.CompTypeToMask(comp.CompType));
                  }
                ScanComponentRef(new DialogItemCompRefSite(varList, varList.Items[i]), CompMask.M_ALL_DLGITEMS);
              }
            if (ContParsing() && !string.IsNullOrEmpty(varList.Script))
              {
                Script(varList);
              }
            if (!String.IsNullOrEmpty(varList.AnswerSource) && varList.AnswerSource == "CURRENT ANSWER FILE" && varList.ItemsCount > 0)
              {
                for (int i = 0; i < varList.ItemsCount; i++)
                  {
                    ValType col_type;
                    BackfillType bft;
                    string varName = GetVarFromName(varList, i, out col_type, out bft);
                    if (!String.IsNullOrEmpty(varName))
                      {
                        CompType compType = Component.ValTypeToCompType(col_type);
                        var compMask = Component.CompTypeToMask(compType);
                        // Example: an item whose mapping gives a Number column type is looked up
                        // under the mask of the matching component type; a name that does not
                        // resolve there is skipped.
                        if (GetComponent(varName, compMask) != null)
                          {
                            ScanComponentRef(new AnswerSourceMappingCompRefSite(varList, i, varName), compMask, false, compType);
                          }
                      }
                  }
              }
          }
        /// <summary>
        /// Scans a database's title, prompt and resource, then each column's linked variable. It
        /// then checks either the user command text or the variables used by its variable
        /// conditions.
        /// </summary>
        private void ScanDatabase(DataBase database)
          {
            string text = database.Title;
            if (!string.IsNullOrEmpty(text))
              {
                ParseTitleText(database, text);
              }
            if (!string.IsNullOrEmpty(database.Prompt))
              {
                ParsePromptText(database, database.Prompt);
              }
            if (ContParsing())
              {
                ScanResourceText(database);
              }
            int col;
            int count = database.ColumnsCount;
            // Columns are numbered from 1 to ColumnsCount for GetColLinkedVar, unlike the 0-based
            // filter index below.
            for (col = 1; ContParsing() && col <= count; col++)
              {
                Component colLinkedVar = GetColLinkedVar(database, col);
                if (colLinkedVar != null)
                  {
                    ScanComponent(colLinkedVar.Name, Component.CompTypeToMask(colLinkedVar.CompType));
                  }
              }
            if (ContParsing())
              {
                if (database.IsUserCommand)
                  {
                    ParseDBCommandText(database, database.CommandText);
                  }
                else
                  {
                    count = database.FiltersCount;
                    int index = 0;
                    while (ContParsing() && index < count)
                      {
                        if (database.Filters[index].CondType == CondType.VARIABLE_COND)
                          {
                            DataBaseFilter filter = database.Filters[index];
                            ScanComponentRef(new DBColCondCompRefSite(database, filter), CompMask.M_ALL_VARIABLES);
                          }
                        index++;
                      }
                  }
              }
          }
        /// <summary>
        /// Resolves a variable's default format as a format component. This happens only for
        /// variables, only when DefFormat is set, and only when UseFormatComponents() is true. The
        /// mask follows the value type: Text, Number, Date and TrueFalse use their own format
        /// kinds. MultipleChoice uses the multiple-choice format when multiple selection is allowed
        /// and the text format otherwise, and list types use the multiple-choice format. Other
        /// value types leave the mask as M_NULL_MASK, and nothing is looked up.
        /// </summary>
        private void ScanVarDefFormat(Variable variable)
          {
            if ((Component.CompTypeToMask(variable.CompType) & CompMask.M_ALL_VARIABLES) != CompMask.M_NULL_MASK)
              {
                if (!string.IsNullOrEmpty(variable.DefFormat) && UseFormatComponents())
                  {
                    CompMask None = CompMask.M_NULL_MASK;
                    switch (variable.ValType)
                      {
                      case ValType.Text:
                        {
                          None = CompMask.M_TEXT_FORMAT;
                          break;
                        }
                      case ValType.Number:
                        {
                          None = CompMask.M_NUMBER_FORMAT;
                          break;
                        }
                      case ValType.Date:
                        {
                          None = CompMask.M_DATE_FORMAT;
                          break;
                        }
                      case ValType.TrueFalse:
                        {
                          None = CompMask.M_TRUE_FALSE_FORMAT;
                          break;
                        }
                      case ValType.MultipleChoice:
                        {
                          None = ((MultipleChoiceVariable)variable).MultipleSelect ? CompMask.M_MULT_CHOICE_FORMAT : CompMask.M_TEXT_FORMAT;
                          break;
                        }
                      case ValType.NumberList:
                      case ValType.DateList:
                      case ValType.TextList:
                        {
                          None = CompMask.M_MULT_CHOICE_FORMAT;
                          break;
                        }
                      }
                    if (None != CompMask.M_NULL_MASK)
                      {
                        ScanComponentRef(new VarDefFormatCompRefSite(variable), None, false, CompType.lastType);
                      }
                  }
              }
          }
        /// <summary>
        /// A computed variable's default format, resource text and script are scanned in that
        /// order; the last two run only while scanning continues.
        /// </summary>
        private void ScanComputation(ComputedVariable compVar)
          {
            ScanVarDefFormat(compVar);
            if (ContParsing())
              {
                ScanResourceText(compVar);
              }
            if (ContParsing() && !string.IsNullOrEmpty(compVar.Script))
              {
                Script(compVar);
              }
          }
        private void ScanFormat(Format format)
          {
            if (format.CompType == CompType.multChoiceFormatType)
              {
                MultipleChoiceFormat choiceFormat = (MultipleChoiceFormat)format;
                for (int i = 0; ContParsing() && i < choiceFormat.ChoicesCount; i++)
                  {
                    ParseMCFormatChoiceText(choiceFormat, i, choiceFormat.Choices[i]);
                  }
              }
          }
        /// <summary>
        /// A plain text cell becomes its own key value.
        /// </summary>
        private string ScanStaticTextDataCell(string cellText, RecordFieldDef fieldDef, out Value keyValue)
          {
            keyValue = new TextValue(cellText);

            return cellText;
          }
        /// <summary>
        /// Used for text cells that contain '»'. ParseText parses them, and its result is returned
        /// instead of the original text.
        /// </summary>
        private string ScanDynamicTextDataCell(string cellText, RecordFieldDef fieldDef)
          {
            return ParseText(cellText, null, true);
          }
        /// <summary>
        /// Checks that a non-text key cell holds exactly one literal of the column's type and
        /// returns that literal as the key value. Numbers, dates starting with a day number, and
        /// TRUE or FALSE are read by the literal operand methods on a temporary scanner. A literal
        /// of the wrong type leaves keyValue null, with an error in strict mode. Example: the cell
        /// text 12 in a Date key column gives a NumberValue, so keyValue stays null and that row's
        /// key is not compared.
        /// </summary>
        private string ScanNonTextKeyDataCell(string cellText, RecordFieldDef fieldDef, out Value keyValue)
          {
            keyValue = null;

            string errorMsg;
            switch (fieldDef.Type)
              {
              case ValType.Number:
                errorMsg = I18N.LITERAL_NUMBER_EXPECTED;
                break;
              case ValType.Date:
                errorMsg = I18N.LITERAL_DATE_EXPECTED;
                break;
              default:
                errorMsg = I18N.LITERAL_TRUEFALSE_EXPECTED;
                break;
              }

            // A blank cell gets a placeholder key of the column type.
            if (String.IsNullOrWhiteSpace(cellText))
              {
                keyValue = Value.DummyValue(fieldDef.Type);
              }
            else
              {
                Value retVal = null;
                // The parser state that literal and expression scanning read or write is saved
                // here and restored below, with no return between the two points. The cell scan
                // therefore leaves the surrounding script's scanner, token and result state as
                // they were.
                IScanner origScanner = _scanner;
                Token origCurrentToken = _token;

                _scanner = ScannerFactory.CreateTextScanner(cellText);

                IScriptComponent origScriptComp = _scriptComp;
                IOptionSourceComponent origOptSrcComp = _optSrcComp;
                Component[] optSrcCompLocation = _optSrcCompLocation;
                HashSet<int> optSrcCompColumns = _optSrcCompColumns;
                Value origCompVarResult = _compVarResult;
                ValType origCompVarType = _compVarType;
                _scriptComp = null;
                _optSrcComp = null;
                _optSrcCompLocation = null;
                _optSrcCompColumns = null;
                // Inside the cell there are no script locals, no option-source columns and no
                // column set, and the result type starts as the column type.
                _compVarResult = new UnansweredValue();
                _compVarType = fieldDef.Type;
                GetNextToken();
                ScriptRange srng = GetTokenRange();
                switch (_token)
                  {
                  case Token.decimalTkn:
                    retVal = DecimalLitOperand();
                    if (retVal != null)
                      {
                        if (retVal.Type() != fieldDef.Type)
                          {
                            if (UseStrictErrorChecking())
                              {
                                SetError(errorMsg, srng);
                              }
                          }
                        else
                          {
                            keyValue = retVal;
                          }
                      }
                    break;
                  case Token.integerTkn:
                    retVal = IntegerLitOperand();
                    if (retVal != null)
                      {
                        if (retVal.Type() != fieldDef.Type)
                          {
                            if (UseStrictErrorChecking())
                              {
                                SetError(errorMsg, srng);
                              }
                          }
                        else
                          {
                            keyValue = retVal;
                          }
                      }
                    break;
                  case Token.trueTkn:
                  case Token.falseTkn:
                    retVal = BooleanLitOperand();
                    if (retVal != null)
                      {
                        if (retVal.Type() != fieldDef.Type)
                          {
                            if (UseStrictErrorChecking())
                              {
                                SetError(errorMsg, srng);
                              }
                          }
                        else
                          {
                            keyValue = retVal;
                          }
                      }
                    break;
                  default:
                    if (UseStrictErrorChecking())
                      {
                        SetError(errorMsg, srng);
                      }
                    break;
                  }
                // Anything after the literal is an error in strict mode.
                if (_token != Token.endOfSrcTkn && UseStrictErrorChecking())
                  {
                    SetError(I18N.LITERAL_SINGLE_EXPECTED, GetTokenRange());
                  }
                _compVarType = origCompVarType;
                _compVarResult = origCompVarResult;
                _scriptComp = origScriptComp;
                _optSrcComp = origOptSrcComp;
                _optSrcCompLocation = optSrcCompLocation;
                _optSrcCompColumns = optSrcCompColumns;
                _scanner = origScanner;
                _token = origCurrentToken;
              }
            return cellText;
          }
        /// <summary>
        /// Checks a non-key, non-text cell as an expression of the column type on a temporary
        /// scanner. The state is saved and restored exactly as in the key case. Commas after the
        /// expression are consumed one at a time, and any other leftover token is an error in
        /// strict mode. The returned text is the temporary scanner's source text, not the input
        /// string.
        /// </summary>
        private string ScanNonTextExpressionDataCell(string cellText, RecordFieldDef fieldDef)
          {
            if (!String.IsNullOrWhiteSpace(cellText))
              {
                IScanner origScanner = _scanner;
                Token origCurrentToken = _token;

                _scanner = ScannerFactory.CreateTextScanner(cellText);

                IScriptComponent origScriptComp = _scriptComp;
                IOptionSourceComponent origOptSrcComp = _optSrcComp;
                Component[] optSrcCompLocation = _optSrcCompLocation;
                HashSet<int> optSrcCompColumns = _optSrcCompColumns;
                Value origCompVarResult = _compVarResult;
                ValType origCompVarType = _compVarType;
                _scriptComp = null;
                _optSrcComp = null;
                _optSrcCompLocation = null;
                _optSrcCompColumns = null;
                _compVarResult = new UnansweredValue();
                _compVarType = fieldDef.Type;

                GetNextToken();
                ScriptRange valRange = GetTokenRange();
                Expression(fieldDef.Type);

                while (ContParsing() && _token == Token.commaTkn)
                  {
                    GetNextToken();
                  }

                if (UseStrictErrorChecking() && ContParsing() && _token != Token.endOfSrcTkn)
                  {
                    SetSyntaxError(I18N.DA_EXPECT_SCRIPT_END);
                  }

                _compVarType = origCompVarType;
                _compVarResult = origCompVarResult;
                _scriptComp = origScriptComp;
                _optSrcComp = origOptSrcComp;
                _optSrcCompLocation = optSrcCompLocation;
                _optSrcCompColumns = optSrcCompColumns;
                cellText = _scanner.GetSourceText();
                _scanner = origScanner;
                _token = origCurrentToken;
              }

            return cellText;
          }
        /// <summary>
        /// Picks how a cell is checked from its column. A blank key cell yields no key and is an
        /// error in strict mode. A text cell containing '»' is parsed as field text, unless it is a
        /// key, which is an error in strict mode. Other text cells are static and become their own
        /// key. Non-text keys must be a single literal, and other non-text cells are expressions.
        /// Only the static text and valid literal paths set keyValue.
        /// </summary>
        private string ScanFixedTableDataCell(string cellText, RecordFieldDef fieldDef, out Value keyValue)
          {
            keyValue = null;

            if (fieldDef.IsKey && String.IsNullOrWhiteSpace(cellText))
              {
                if (UseStrictErrorChecking())
                  {
                    SetError(I18N.KEY_EMPTY, NO_SCANNER_POS);
                  }
                return cellText;
              }
            if (fieldDef.Type == ValType.Text)
              {
                if (cellText.IndexOf('»') >= 0)
                  {
                    if (fieldDef.IsKey)
                      {
                        if (UseStrictErrorChecking())
                          {
                            SetError(I18N.NO_FIELDS_IN_KEY, NO_SCANNER_POS);
                          }
                        return cellText;
                      }

                    return ScanDynamicTextDataCell(cellText, fieldDef);
                  }

                return ScanStaticTextDataCell(cellText, fieldDef, out keyValue);
              }

            if (fieldDef.IsKey)
              {
                return ScanNonTextKeyDataCell(cellText, fieldDef, out keyValue);
              }

            return ScanNonTextExpressionDataCell(cellText, fieldDef);
          }
        /// <summary>
        /// Pushes a parse context for the cell, so errors raised inside refer to that cell. If the
        /// push fails, the cell is not scanned, and its text is returned unchanged with no key.
        /// </summary>
        protected virtual string ScanFixedTableDataCell(FixedTable fixedTable, Component[] location, int row, int col, string prefixMsg, out Value keyValue)
          {
            RecordFieldDef fieldDef = fixedTable.Fields[col];
            string cellText = fixedTable.GetCell(row, col);
            string retText = cellText;

            keyValue = null;

            if (PushFixedTableDataCellParseContext(fixedTable, location, row, col))
              {
                retText = ScanFixedTableDataCell(cellText, fieldDef, out keyValue);
                PopParseContext();
              }
            return retText;
          }
        /// <summary>
        /// Scans every cell of a row and checks the row's key for duplicates. Key column values are
        /// gathered in column order. At lastKeyIndex they form a RecordValue, which is compared
        /// with the keys of earlier rows through Equals. A duplicate is reported at the last key
        /// cell in strict mode, and the key is added either way. A null value in any key column
        /// stops key collection for the row. Example: with key columns 0 and 2, a row repeating an
        /// earlier row's values in both reports KEY_DUPLICATE at column 2.
        /// </summary>
        private void ScanFixedTableDataRow(FixedTable fixedTable, Component[] location, int row, List<RecordValue> keys, int lastKeyIndex)
          {
            int colCount = fixedTable.FieldsCount;
            List<Tuple<string, Value>> keyVals = new List<Tuple<string, Value>>();
            bool allKeysValid = true;
            for (int i = 0; i < colCount && ContParsing(); i++)
              {
                string pfxMsg = $"Row {row + 1}, Column '{fixedTable.Fields[i].Name}': ";
                Value keyVal;
                this.ScanFixedTableDataCell(fixedTable, location, row, i, pfxMsg, out keyVal);
                RecordFieldDef fieldDef = fixedTable.Fields[i];
                if (fieldDef.IsKey && ContParsing())
                  {
                    allKeysValid = allKeysValid && (keyVal != null);
                    if (allKeysValid)
                      {
                        keyVals.Add(Tuple.Create(fieldDef.Name, keyVal));
                        if (i == lastKeyIndex)
                          {
                            RecordValue keyRV = new RecordValue(keyVals);
                            int j = 0;
                            // A linear search: each new key is compared with every key collected
                            // from earlier rows.
                            while (j < keys.Count && !keyRV.Equals(keys[j]))
                              {
                                j++;
                              }
                            // A second context push places the duplicate error on the last key
                            // cell, because the cell's own context was already popped.
                            if (j < keys.Count && UseStrictErrorChecking() && PushFixedTableDataCellParseContext(fixedTable, location, row, i))
                              {
                                SetError(I18N.KEY_DUPLICATE, NO_SCANNER_POS);
                                PopParseContext();
                              }
                            keys.Add(keyRV);
                          }
                      }
                  }
              }
          }
        /// <summary>
        /// A table with no data rows is an error in strict mode, and no row is scanned. Otherwise
        /// rows are scanned in order against one shared key list.
        /// </summary>
        private void ScanFixedTableDataRows(FixedTable fixedTable, Component[] location)
          {
            int rowCount = fixedTable.ActualRowCount;
            int lastKeyIndex = fixedTable.LastKeyIndex;
            List<RecordValue> keys = new List<RecordValue>();
            if (rowCount <= 0)
              {
                if (UseStrictErrorChecking() && PushFixedTableDataParseContext(fixedTable, location))
                  {
                    SetError(I18N.NO_DATA_ROWS, NO_SCANNER_POS);
                    this.PopParseContext();
                  }
                return;
              }

            for (int row = 0; row < rowCount && ContParsing(); row++)
              {
                this.ScanFixedTableDataRow(fixedTable, location, row, keys, lastKeyIndex);
              }
          }
        /// <summary>
        /// Scans a fixed table's title, then requires at least one column and at least one key
        /// column before its rows are scanned; both errors are reported only in strict mode.
        /// location is null for a top-level table and holds the combined location for a table
        /// embedded in a selection variable.
        /// </summary>
        private void ScanFixedTable(FixedTable fixedTable, Component[] location = null)
          {
            string compName = Component.GetTopLevelName(fixedTable, location);
            string text = fixedTable.Title;
            if (!String.IsNullOrEmpty(text))
              {
                this.ParseTitleText(fixedTable, text);
              }

            if (fixedTable.FieldsCount <= 0)
              {
                if (UseStrictErrorChecking() && PushFixedTableColumnsParseContext(fixedTable, location))
                  {
                    SetError(I18N.NO_COLUMNS, NO_SCANNER_POS);
                    this.PopParseContext();
                  }
                return;
              }
            if (fixedTable.HasAnyKey == false)
              {
                if (UseStrictErrorChecking() && this.PushFixedTableColumnsParseContext(fixedTable, location))
                  {
                    string msg = string.Format(I18N.NO_KEY_COLUMN_TABLE, compName);
                    this.SetError(msg, NO_SCANNER_POS);
                    this.PopParseContext();
                  }
                return;
              }
            this.ScanFixedTableDataRows(fixedTable, location);
          }
        /// <summary>
        /// Checks a display column expression on a temporary scanner. The option source becomes
        /// _optSrcComp, so bare names resolve to its columns, and a fresh column set collects every
        /// column index referenced. In strict mode the result must be a valid column type and must
        /// reference at least one column. Example: a display expression that is only a quoted text
        /// leaves the set empty and reports WRONG_COLUMN_EXPR_NO_REF. State is saved and restored
        /// as in the cell scans, and the temporary scanner's text is returned.
        /// </summary>
        private string ScanColumnExpression(string expressionText, IOptionSourceComponent optSrcComp, Component[] optSrcCompLocation)
          {
            Value retVal = null;

            IScanner origScanner = _scanner;
            Token origCurrentToken = _token;

            _scanner = ScannerFactory.CreateTextScanner(expressionText);

            IScriptComponent origScriptComp = _scriptComp;
            IOptionSourceComponent origOptSrcComp = _optSrcComp;
            Component[] origOptSrcCompLocation = _optSrcCompLocation;
            HashSet<int> optSrcCompColumns = _optSrcCompColumns;
            Value origCompVarResult = _compVarResult;
            ValType origCompVarType = _compVarType;
            _scriptComp = null;
            _optSrcComp = optSrcComp;
            _optSrcCompLocation = optSrcCompLocation;
            _optSrcCompColumns = new HashSet<int>();
            _compVarResult = new UnansweredValue();
            _compVarType = ValType.Undefined;

            GetNextToken();
            int exprStartPos = GetTokenStart();
            ScriptRange valRange = GetTokenRange();
            retVal = Expression(ValType.Undefined);
            if (UseStrictErrorChecking() && ContParsing() && retVal != null)
              {
                if (!Value.IsValidColumnType(retVal.Type()))
                  {
                    SetError(I18N.WRONG_COLUMN_EXPR_TYPE, new ScriptRange(exprStartPos, GetPrevTokenEnd()));
                  }
                else if (_optSrcCompColumns.Count == 0)
                  {
                    // We got to the end of the column options and no references to a column
                    // in the record.
                    SetError(I18N.WRONG_COLUMN_EXPR_NO_REF, new ScriptRange(exprStartPos, GetPrevTokenEnd()));
                  }
              }

            // Commas after the expression are consumed; any other leftover token is an error in
            // strict mode.
            while (ContParsing() && _token == Token.commaTkn)
              {
                GetNextToken();
              }

            if (UseStrictErrorChecking() && ContParsing() && _token != Token.endOfSrcTkn)
              {
                SetSyntaxError(I18N.DA_EXPECT_SCRIPT_END);
              }

            _compVarType = origCompVarType;
            _compVarResult = origCompVarResult;
            _scriptComp = origScriptComp;
            _optSrcComp = origOptSrcComp;
            _optSrcCompLocation = origOptSrcCompLocation;
            _optSrcCompColumns = optSrcCompColumns;
            expressionText = _scanner.GetSourceText();
            _scanner = origScanner;
            _token = origCurrentToken;
            return expressionText;
          }
        /// <summary>
        /// Scans a selection variable's display column against its option source, which is resolved
        /// the same way as in ScanVariable. The scan runs under a script parse context for the
        /// variable. Blank display columns and missing option sources skip the scan, and the stored
        /// text is returned.
        /// </summary>
        protected virtual string ScanSelectionVariableDisplayColumn(SelectionVariable selVar)
          {
            string displayText = selVar.DisplayColumn;
            string retText = displayText;
            if (!string.IsNullOrEmpty(selVar.OptionSource))
              {
                // Do we have an embedded fixed table?
                IOptionSourceComponent optSrc = selVar.FindChildComponent(selVar.OptionSource, CompMask.M_FIXEDTABLE) as IOptionSourceComponent;
                Component[] optSrcLocation = null;
                if (optSrc == null)
                  {
                    optSrc = GetComponent(selVar.OptionSource, CompMask.M_ALL_OPTION_SOURCES) as IOptionSourceComponent;
                  }
                else
                  {
                    optSrcLocation = Component.CombineLocation(selVar, null, (Component)optSrc);
                  }
                if (optSrc != null && !string.IsNullOrWhiteSpace(selVar.DisplayColumn))
                  {
                    ParseContext pc = new CompScriptParseContext(_parseItem.ItemFilePath, _parseItem.ComponentContext.GetFilePath(selVar), selVar.Name, selVar.CompType, -1, -1);
                    if (PushParseContext(pc))
                      {
                        retText = ScanColumnExpression(displayText, optSrc, optSrcLocation);
                        PopParseContext();
                      }
                  }
              }

            return retText;
          }

        /// <summary>
        /// Parses a component's text resource. An index of -1 means the component itself; any other
        /// index on a multiple-choice variable selects that option's resource. Databases, options,
        /// variables and dialogs may carry a resource; static text never does. Only resources of
        /// ResourceType.Text are parsed.
        /// </summary>
        private void ScanResourceText(Component comp, int index = -1)
          {
            Resource resource = null;
            MultipleChoiceVariable mcVarComp = null;
            if (comp.CompType == CompType.dataBaseType)
              {
                resource = ((DataBase)comp).HasResource() ? ((DataBase)comp).Resource : null;
              }
            else if (comp.CompType == CompType.multChoiceVarType && index != -1)
              {
                mcVarComp = (MultipleChoiceVariable)comp;
                Option option = mcVarComp.Options[index];
                resource = option.HasResource() ? option.Resource : null;
              }
            else if (comp.CompType == CompType.staticTextType)
              {
                resource = null;
              }
            else if (comp.CompType < CompType.lastVarType || comp.CompType == CompType.variableListType)
              {
                resource = ((Variable)comp).HasResource() ? ((Variable)comp).Resource : null;
              }

            if (resource != null && resource.ResourceType == ResourceType.Text)
              {
                if (mcVarComp != null)
                  {
                    ParseMCOptionResourceText(mcVarComp, index, resource.Text);
                  }
                else
                  {
                    ParseResourceText(comp, resource.Text);
                  }
              }
          }
        /// <summary>
        /// Checks ASK &lt;name&gt;. A SET, text, ASK or DEFAULT token after ASK is reported and
        /// skipped, and ASK is refused inside dialog scripts. Locals and columns are rejected,
        /// other names are resolved with M_ASK_COMPS, and a trailing noTkn token is consumed.
        /// </summary>
        private void ScanAsk()
          {
            GetNextToken();
            if (_token == Token.setTkn || _token == Token.textTkn || _token == Token.askTkn || _token == Token.defaultTkn)
              {
                SetError(I18N.DA_EXPECT_VAR_OR_DIALOG, GetTokenRange(), GetTokenText());
                GetNextToken();
                return;
              }
            if (ParsingDialogScript())
              {
                SetError(I18N.NO_ASK_IN_DLG, GetTokenRange());
                return;
              }

            // Is the token a local variable or a component?
            bool isParam;
            int index;
            if (_scriptComp != null && _token == Token.identTkn && InScriptParseContext() && _scriptComp.IsLocalName(GetTokenText(), out isParam, out index))
              {
                SetError(isParam ? I18N.DA_NO_PARAMS_EXPECTED : I18N.DA_NO_LOCALVARS_EXPECTED, GetTokenRange());
              }
            else if (_optSrcComp != null && _token == Token.identTkn && InScriptParseContext() && _optSrcComp.IsLocalName(GetTokenText(), out index))
              {
                SetError(I18N.DA_NO_COLUMN_EXPECTED, GetTokenRange());
              }
            else
              {
                var compRefSite = new ScannerCompRefSite(GetTopLocationParseContext(), _scanner);
                ScanComponentRef(compRefSite, M_ASK_COMPS);
              }
            GetNextToken();
            if (_token == Token.noTkn)
              {
                GetNextToken();
              }
          }

        /// <summary>
        /// Parses the part of a field after the value: ":format" and, for REPEAT and selection
        /// fields, ":sortkeys:filter:S". Format components are looked up only when
        /// UseFormatComponents is true. When it is false, references are marked as dependent
        /// formats instead.
        /// </summary>
        private void ScanFormat(ValType valType)
          {
            // isDependentFormat, the inverse of scanFormatComponents, is passed to every reference
            // site built below.
            bool scanFormatComponents = UseFormatComponents();
            bool isDependentFormat = !scanFormatComponents;
            // For an Unanswered value, two tokens are consumed and no format lookup happens.
            if (valType == ValType.Unanswered)
              {
                GetNextToken("", null); // get the comma
                GetNextToken("", null); // get the content
              }
            else
              {
                // Multiple-choice and list values take a first segment naming the format for each
                // entry: a multiple-choice format for MultipleChoice, a text format for lists. A
                // name that resolves nowhere is consumed silently. An empty segment, meaning a
                // second colon right away, is allowed.
                if (_token == Token.colonTkn && (valType == ValType.MultipleChoice || valType == ValType.MultipleChoice || Value.IsListType(valType)))
                  {
                    GetNextFormatToken();
                    if (_token == Token.identTkn)
                      {
                        CompMask compMask = (valType == ValType.MultipleChoice) ? CompMask.M_MULT_CHOICE_FORMAT : CompMask.M_TEXT_FORMAT;
                        string compName = GetFormatTokenText();
                        if (GetComponent(compName, compMask) != null)
                          {
                            ScanComponentRef(new ScannerCompRefSite(GetTopLocationParseContext(), _scanner, compName, null, null, isDependentFormat), compMask, false, CompType.lastFormatType);
                          }
                        GetNextToken();
                      }
                    else if (_token != Token.colonTkn)
                      {
                        if (valType == ValType.MultipleChoice)
                          {
                            SetSyntaxError(I18N.DA_EXPECT_MERGE_TEXT);
                          }
                        else
                          {
                            SetSyntaxError(I18N.DA_EXPECT_LIST_ENTRY_FORMAT);
                          }
                        return;
                      }
                  }
                // The next segment is the value's own format, with a mask that depends on the
                // value type. When UseFormatComponents() is false, the mask stays M_NULL_MASK and
                // the name is consumed without a lookup. Repeat and multiple-choice values may
                // leave this segment empty; other types must name a format.
                if (_token == Token.colonTkn)
                  {
                    GetNextFormatToken();
                    if (_token == Token.identTkn)
                      {
                        CompMask compMask = CompMask.M_NULL_MASK;
                        switch (valType)
                          {
                          case ValType.Text:
                            if (scanFormatComponents)
                              {
                                compMask = CompMask.M_TEXT_FORMAT;
                              }
                            break;
                          case ValType.Number:
                            if (scanFormatComponents)
                              {
                                compMask = CompMask.M_NUMBER_FORMAT;
                              }
                            break;
                          case ValType.Date:
                            if (scanFormatComponents)
                              {
                                compMask = CompMask.M_DATE_FORMAT;
                              }
                            break;
                          case ValType.TrueFalse:
                            if (scanFormatComponents)
                              {
                                compMask = CompMask.M_TRUE_FALSE_FORMAT;
                              }
                            break;
                          case ValType.MultipleChoice:
                            if (scanFormatComponents)
                              {
                                compMask = CompMask.M_TEXT_FORMAT | CompMask.M_MULT_CHOICE_FORMAT;
                              }
                            break;
                          case ValType.TrueFalseList:
                          case ValType.Repeat:
                          case ValType.TextList:
                          case ValType.NumberList:
                          case ValType.DateList:
                            if (scanFormatComponents)
                              {
                                compMask = CompMask.M_MULT_CHOICE_FORMAT;
                              }
                            break;
                          }
                        string compName = GetFormatTokenText();
                        if (compMask != CompMask.M_NULL_MASK && GetComponent(compName, compMask) != null)
                          {
                            ScanComponentRef(new ScannerCompRefSite(GetTopLocationParseContext(), _scanner, compName, null, null, isDependentFormat), compMask, false, CompType.lastFormatType);
                          }
                        GetNextToken();
                      }
                    else if (valType == ValType.Repeat || valType == ValType.MultipleChoice)
                      {
                        if (_token != Token.colonTkn)
                          {
                            SetSyntaxError(I18N.DA_EXPECT_LIST_FORMAT);
                            return;
                          }
                      }
                    else
                      {
                        SetSyntaxError(I18N.DA_EXPECT_FORMAT_EXAMPLE);
                        return;
                      }
                  }
                // Repeat and multiple-choice values then take up to two sort key segments. The
                // first character of each key is split off as a delimiter and the rest is resolved
                // as a variable. Example: the format text +Age gives the delimiter + and the name
                // Age.
                if (valType == ValType.Repeat || valType == ValType.MultipleChoice)
                  {
                    int i;
                    for (i = 1; i <= 2 && _token == Token.colonTkn; i++)
                      {
                        GetNextFormatToken();
                        if (_token == Token.identTkn)
                          {
                            string compStr = GetFormatTokenText();
                            string delimiterStr = String.Empty;
                            if (compStr.Length > 0)
                              {
                                delimiterStr = compStr.Substring(0, 1);
                              }

                            compStr = compStr.Substring(1, compStr.Length - 1);

                            // Is the token a local variable or a component?
                            bool isParam;
                            int index;
                            if (_scriptComp != null && InScriptParseContext() && _scriptComp.IsLocalName(compStr, out isParam, out index))
                              {
                                SetError(isParam ? I18N.DA_NO_PARAMS_EXPECTED : I18N.DA_NO_LOCALVARS_EXPECTED, GetTokenRange());
                                return;
                              }
                            if (_optSrcComp != null && InScriptParseContext() && _optSrcComp.IsLocalName(compStr, out index))
                              {
                                SetError(I18N.DA_NO_COLUMN_EXPECTED, GetTokenRange());
                                return;
                              }
                            var compRefSite = new ScannerCompRefSite(GetTopLocationParseContext(), _scanner, compStr, delimiterStr, null, isDependentFormat);
                            ScanComponentRef(compRefSite, CompMask.M_ALL_VARIABLES);
                            GetNextFormatToken();
                          }
                        else if (_token != Token.colonTkn)
                          {
                            SetSyntaxError(I18N.DA_EXPECT_LIST_SORT_KEY);
                            return;
                          }
                      }
                    // Only REPEAT takes a filter segment, with the same filter rules as the REPEAT
                    // statement.
                    if (valType == ValType.Repeat && _token == Token.colonTkn)
                      {
                        GetNextFormatToken();
                        if (_token == Token.identTkn)
                          {
                            string compStr = GetFormatTokenText();

                            // Is the token a local variable or a component?
                            bool isParam;
                            int index;
                            if (_scriptComp != null && InScriptParseContext() && _scriptComp.IsLocalName(compStr, out isParam, out index))
                              {
                                SetError(isParam ? I18N.DA_NO_PARAMS_EXPECTED : I18N.DA_NO_LOCALVARS_EXPECTED, GetTokenRange());
                                return;
                              }
                            if (_optSrcComp != null && InScriptParseContext() && _optSrcComp.IsLocalName(compStr, out index))
                              {
                                SetError(I18N.DA_NO_COLUMN_EXPECTED, GetTokenRange());
                                return;
                              }

                            Component tempComp = ScanComponentRef(new ScannerCompRefSite(GetTopLocationParseContext(), _scanner, compStr, null, null, isDependentFormat), M_FILTER_COMPS);

                            if (tempComp != null)
                              {
                                if (tempComp.CompType == CompType.compVarType)
                                  {
                                    if (((ComputedVariable)tempComp).HasParameters() || tempComp.ValType != ValType.TrueFalse)
                                      {
                                        SetError(I18N.DA_BAD_FILTER, GetTokenRange());
                                        return;
                                      }
                                  }
                                if (tempComp.CompType == CompType.singleSelectVarType && tempComp.ValType != ValType.TrueFalse)
                                  {
                                    SetError(I18N.DA_BAD_FILTER_VAR, GetTokenRange());
                                    return;
                                  }
                              }
                            GetNextToken();
                          }
                        else if (_token != Token.colonTkn)
                          {
                            SetSyntaxError(I18N.DA_EXPECT_FILTER);
                            return;
                          }
                      }
                    // The final REPEAT segment must be the identifier S, compared with
                    // current-culture rules.
                    if (valType == ValType.Repeat && _token == Token.colonTkn)
                      {
                        GetNextFormatToken();
                        if (_token == Token.identTkn)
                          {
                            if (String.Equals(GetFormatTokenText(), "S", StringComparison.CurrentCulture))
                              {
                                GetNextToken();
                              }
                            else
                              {
                                SetSyntaxError(I18N.DA_EXPECT_SORT_FIRST);
                                return;
                              }
                          }
                        else if (_token != Token.colonTkn)
                          {
                            SetSyntaxError(I18N.DA_EXPECT_SORT_FIRST);
                            return;
                          }
                      }
                  }
              }
          }
        /// <summary>
        /// Checks a function call against funcDef and returns a placeholder of its result type.
        /// paramTypes records each argument's type as it is read, because later parameters and the
        /// result type can be defined in terms of earlier ones. needNextToken is false when the
        /// caller has already consumed the function name.
        /// </summary>
        private Value ScanFunction(IFunctionDef funcDef, bool needNextToken = true)
          {
            if (needNextToken)
              {
                GetNextToken();
              }
            ValType[] paramTypes = new ValType[funcDef.GetNumParams()];
            Value refObject = null;
            int numParams = funcDef.GetNumParams();
            // Functions without parameters take no parentheses at all; for the others, a missing
            // '(' is a syntax error.
            if (numParams > 0)
              {
                if (_token != Token.leftParenTkn)
                  {
                    SetSyntaxError(I18N.L_PAREN_EXPECTED);
                  }
                else
                  {
                    GetNextToken();
                  }
              }
            for (int i = 0; ContParsing() && i < numParams; ++i)
              {
                // By-reference parameters need a name, not an expression. Accepted forms are: VAR
                // inside a computed variable with a result type; the dialog placeholder inside a
                // dialog script, typed Text; a local or column whose type fits ValidVarMask; or a
                // component resolved with ValidVarMask, optionally indexed and followed by a field
                // when the parameter allows record fields.
                if (funcDef.GetParamDef(i).GetPassType() == ParameterDef.PassType.passByReference)
                  {
                    ReferenceParamDef paramDef = (ReferenceParamDef)funcDef.GetParamDef(i);
                    if (_token == Token.varTkn)
                      {
                        if (!ParsingCompVarScript())
                          {
                            SetError(I18N.KEYWORD_IN_COMPVAR_ONLY, GetTokenRange(), GetTokenText());
                          }
                        else if (_scriptComp != null && _scriptComp.CompType == CompType.compVarType && _scriptComp.ValType == ValType.None)
                          {
                            SetError(I18N.KEYWORD_IN_COMPVAR_WITH_RESULTTYPE_ONLY, GetTokenRange(), GetTokenText());
                          }
                        else if (paramDef.AllowLocals())
                          {
                            // VAR takes the type of the current result, or Unanswered when no
                            // result exists yet.
                            paramTypes[i] = (_compVarResult != null) ? _compVarResult.Type() : ValType.Unanswered;
                            GetNextToken();
                          }
                        else
                          {
                            SetError(I18N.DA_NO_LOCALVARS_EXPECTED, GetTokenRange());
                          }
                      }
                    else if (_token == Token.varListPHolderTkn)
                      {
                        if (!ParsingDialogScript())
                          {
                            SetError(I18N.KEYWORD_IN_DIALOG_ONLY, GetTokenRange(), GetTokenText());
                          }
                        else if (paramDef.AllowLocals())
                          {
                            paramTypes[i] = ValType.Text;
                            GetNextToken();
                          }
                        else
                          {
                            SetError(I18N.DA_NO_LOCALVARS_EXPECTED, GetTokenRange());
                          }
                      }
                    else if (_token == Token.personalInfoPHolderTkn && paramDef.AllowPersonalInfo())
                      {
                        SetSyntaxError(I18N.EXPECTING_VARIABLE);
                      }
                    else
                      {
                        bool isParam;
                        int index;
                        if (_scriptComp != null && _token == Token.identTkn && InScriptParseContext() && _scriptComp.IsLocalName(GetTokenText(), out isParam, out index))
                          {
                            if (paramDef.AllowLocals())
                              {
                                ValType eValType = _scriptComp.GetLocalType(isParam, index);
                                CompType compType = Component.ValTypeToCompType(eValType);
                                var compMask = Component.CompTypeToMask(compType);
                                // A local fits when the component mask derived from its value type
                                // overlaps ValidVarMask.
                                if ((paramDef.ValidVarMask() & compMask) != CompMask.M_NULL_MASK)
                                  {
                                    // Make the local explicit
                                    ScanLocalRef(_scriptComp, isParam, index, _scanner);
                                    paramTypes[i] = eValType;
                                    GetNextToken();
                                  }
                                else
                                  {
                                    string syntaxErrorText = BuildSyntaxErrorMsg(Token.varTkn, null);
                                    syntaxErrorText += GetCompExpectedText(paramDef.ValidVarMask());
                                    SetError(syntaxErrorText, GetTokenRange());
                                  }
                              }
                            else
                              {
                                SetError(isParam ? I18N.DA_NO_PARAMS_EXPECTED : I18N.DA_NO_LOCALVARS_EXPECTED, GetTokenRange());
                              }
                          }
                        else if (_optSrcComp != null && _token == Token.identTkn && InScriptParseContext() && _optSrcComp.IsLocalName(GetTokenText(), out index))
                          {
                            if (paramDef.AllowLocals())
                              {
                                ValType eValType = GetLocalType(_optSrcComp, index);
                                CompType compType = Component.ValTypeToCompType(eValType);
                                var compMask = Component.CompTypeToMask(compType);
                                // A column must also have a valid column type before its mask is
                                // compared.
                                if (Value.IsValidColumnType(eValType) && (paramDef.ValidVarMask() & compMask) != CompMask.M_NULL_MASK)
                                  {
                                    IRecordComponent rc = _optSrcComp as IRecordComponent;
                                    if (rc != null)
                                      {
                                        ScanColumnRef(rc, _optSrcCompLocation, index, _scanner);
                                      }
                                    else if (_optSrcComp is Dialog)
                                      {
                                        ScanComponentRef(new ScannerCompRefSite(GetTopLocationParseContext(), _scanner), CompMask.M_ALL_COMPONENTS);
                                      }
                                    _optSrcCompColumns?.Add(index);
                                    paramTypes[i] = eValType;
                                    GetNextToken();
                                  }
                                else
                                  {
                                    string syntaxErrorText = BuildSyntaxErrorMsg(Token.varTkn, null);
                                    syntaxErrorText += GetCompExpectedText(paramDef.ValidVarMask());
                                    SetError(syntaxErrorText, GetTokenRange());
                                  }
                              }
                            else
                              {
                                SetError(I18N.DA_NO_COLUMN_EXPECTED, GetTokenRange());
                              }
                          }
                        else
                          {
                            // A component argument's type is its value type; an unresolved name
                            // counts as Unanswered.
                            var refComp = ScanComponentRef(new ScannerCompRefSite(GetTopLocationParseContext(), _scanner), paramDef.ValidVarMask());
                            if (refComp != null)
                              {
                                Variable refVar = (Variable)refComp;
                                ValType eValType = refVar.ValType;
                                if (UseStrictErrorChecking() && refVar.CompType != CompType.compVarType && eValType == ValType.Undefined)
                                  {
                                    SetError(I18N.UNDEFINED_VALUE_TYPE, GetTokenRange(), refVar.Name);
                                  }
                                else if (UseStrictErrorChecking() && refVar.CompType != CompType.compVarType && eValType == ValType.None)
                                  {
                                    SetError(I18N.WRONG_VALUE_TYPE, GetTokenRange(), refVar.Name, Value.ValueName(eValType));
                                  }
                                paramTypes[i] = eValType;
                                // When the result type follows this parameter and the argument is
                                // a record list, a placeholder carrying the variable's records is
                                // kept so that the result can be its first record.
                                if (funcDef.GetResType() == ValType.Undefined && funcDef.GetResBasedOnParamIndex() == i && eValType == ValType.RecordList)
                                  {
                                    refObject = DummyValue(refVar);
                                  }
                              }
                            else
                              {
                                paramTypes[i] = ValType.Unanswered;
                              }
                            int manIdxEndPos = GetTokenEnd();
                            GetNextToken();
                            if (_token == Token.leftSqrBrktTkn)
                              {
                                if (IsOnSameTextLine(manIdxEndPos, GetTokenStart()))
                                  {
                                    ScanManualIndex();
                                  }
                              }
                            if (refComp != null && (_token == Token.periodTkn || (_token >= Token.punctBeginDotCmdTkn && _token <= Token.mergeParagraphReverseDotCmdTkn)))
                              {
                                if (paramDef.AllowRecordFields() && (refComp.CompType == CompType.recordVarType || refComp.CompType == CompType.tableVarType || refComp.CompType == CompType.singleSelectVarType || refComp.CompType == CompType.multiSelectVarType))
                                  {
                                    // IMPORTANT: We scan the field variable so that the editor can recognize
                                    // indexed record references, but we just return an unanswered because
                                    // we're interested in the type of the record, rather than the type of a
                                    // record field.
                                    paramTypes[i] = ScanRecordField((Variable)refComp);
                                    // A field reference replaces the argument type with the
                                    // field's type and drops the record placeholder.
                                    refObject = null;
                                  }
                                else
                                  {
                                    SetError(refComp.CompType == CompType.recordVarType ? I18N.RECORD_FIELD_NOT_SUPPORTED : I18N.COLUMN_NOT_SUPPORTED, GetTokenRange());
                                  }
                              }
                          }
                      }
                  }
                else
                  {
                    // Value parameters take either a fixed type or the type recorded for an
                    // earlier parameter. Example: a parameter based on index 0, after a Date first
                    // argument, is parsed expecting Date.
                    ValueParamDef paramDef = (ValueParamDef)funcDef.GetParamDef(i);
                    if (paramDef.GetParamType() != ValType.Undefined)
                      {
                        paramTypes[i] = paramDef.GetParamType();
                      }
                    else
                      {
                        paramTypes[i] = paramTypes[paramDef.GetParamBasedOnParamIndex()];
                      }
                    // An optional parameter may be omitted only when the closing parenthesis comes
                    // where it would start; its type then stays the declared one.
                    if (_token != Token.rightParenTkn || !paramDef.IsOptional())
                      {
                        int pxStart = GetTokenStart();
                        ValType pt = paramTypes[i];
                        // FileHeader and ClauseLibrary parameters are parsed with no expected type
                        // and checked here. FileHeader needs MultipleChoice or a list, and as the
                        // second argument its list type must match the first argument's.
                        // ClauseLibrary needs a formattable type.
                        Value result = Expression(((pt == ValType.FileHeader || pt == ValType.ClauseLibrary) ? ValType.Undefined : pt));
                        if (result != null)
                          {
                            if (pt == ValType.FileHeader)
                              {
                                if (result.Type() != ValType.Unanswered && result.Type() != ValType.MultipleChoice && !Value.IsListType(result.Type()))
                                  {
                                    SetError(I18N.WRONG_EXPR_TYPE1, new ScriptRange(pxStart, GetPrevTokenEnd()), Value.ValueName(result.Type()), Value.ValueName(ValType.FileHeader));
                                  }
                                else if (result.Type() != ValType.Unanswered && i == 1 && paramTypes[0] != ValType.Unanswered && !CParser.ListTypesMatch(result.Type(), paramTypes[0]))
                                  {
                                    SetError(I18N.WRONG_EXPR_TYPE1, new ScriptRange(pxStart, GetPrevTokenEnd()), Value.ValueName(result.Type()), Value.ValueName(paramTypes[0] == ValType.List ? ValType.FileHeader : paramTypes[0]));
                                  }
                                paramTypes[i] = result.Type();
                              }
                            else if (pt == ValType.ClauseLibrary)
                              {
                                if (!Value.IsFormattableType(result.Type()))
                                  {
                                    SetError(I18N.WRONG_EXPR_TYPE1, new ScriptRange(pxStart, GetPrevTokenEnd()), Value.ValueName(result.Type()), Value.ValueName(ValType.ClauseLibrary));
                                  }
                              }
                          }
                      }
                  }
                // A comma is required between arguments unless the parenthesis closes early.
                if (ContParsing() && i < numParams - 1 && _token != Token.rightParenTkn)
                  {
                    if (_token != Token.commaTkn)
                      {
                        SetSyntaxError(I18N.COMMA_EXPECTED);
                      }
                    else
                      {
                        GetNextToken();
                      }
                  }
              }
            // Calls with parameters must end with ')'.
            if (ContParsing() && numParams > 0)
              {
                if (_token != Token.rightParenTkn)
                  {
                    SetSyntaxError(I18N.R_PAREN_EXPECTED);
                  }
                else
                  {
                    GetNextToken();
                  }
              }
            Value funcResult = null;
            if (ContParsing())
              {
                // The result type follows one of three rules. Undefined follows the referenced
                // parameter through GetResTypeBasedOnRefParamType. FileHeader is computed from all
                // parameter types. Any other type is fixed. A record result taken from a non-empty
                // record list copies its first record, so later field access sees real fields.
                if (funcDef.GetResType() == ValType.Undefined)
                  {
                    ValType paramType = paramTypes[funcDef.GetResBasedOnParamIndex()];
                    ValType resType = funcDef.GetResTypeBasedOnRefParamType(paramType);
                    if (refObject != null && paramType == ValType.RecordList && resType == ValType.Record && refObject.Type() == ValType.RecordList && ((RecordListValue)refObject).Count > 0)
                      {
                        funcResult = ((RecordListValue)refObject)[0].ValueCopy();
                      }
                    else
                      {
                        funcResult = Value.DummyValue(resType);
                      }
                  }
                else if (funcDef.GetResType() == ValType.FileHeader)
                  {
                    funcResult = Value.DummyValue(funcDef.GetResTypeBasedOnValParamTypes(paramTypes));
                  }
                else
                  {
                    funcResult = Value.DummyValue(funcDef.GetResType());
                  }
              }
            return funcResult;
          }
        /// <summary>
        /// Reads [expr, expr, …] after a name, allowing at most four Number subscripts. Example:
        /// [1,2,3,4] is accepted, but a fifth subscript finds count already at 4 and reports
        /// EXPECTING_RIGHT_BRACKET before reading it.
        /// </summary>
        private void ScanManualIndex()
          {
            int count = 0;
            do
              {
                if (count >= 4)
                  {
                    SetSyntaxError(I18N.EXPECTING_RIGHT_BRACKET);
                    return;
                  }
                GetNextToken();
                Expression(ValType.Number);
                count++;
              }
            while (ContParsing() && _token == Token.commaTkn);

            if (_token != Token.rightSqrBrktTkn)
              {
                SetSyntaxError(I18N.EXPECTING_RIGHT_BRACKET);
              }
            else
              {
                GetNextToken();
              }
          }
        /// <summary>
        /// Used for unresolved names followed by '('. It reads comma-separated expressions of any
        /// type up to the closing parenthesis.
        /// </summary>
        private void ScanParameterList()
          {
            do
              {
                GetNextToken();
                Expression(ValType.Undefined);
              }
            while (ContParsing() && _token == Token.commaTkn);
            if (_token != Token.rightParenTkn)
              {
                SetSyntaxError(I18N.R_PAREN_EXPECTED);
              }
            else
              {
                GetNextToken();
              }
          }
        /// <summary>
        /// Checks SET &lt;destination&gt; TO &lt;expression&gt;. rValType comes from the
        /// destination. A language token is Number. VAR uses the computed variable's declared type,
        /// or the result type so far. The dialog placeholder is Text. A local has its declared
        /// type, and a component has its value type. Record, table and record-valued selection
        /// destinations are kept for strict structure checks on the assigned value.
        /// </summary>
        private void ScanSet()
          {
            GetNextToken();
            Token destToken = _token;
            // The value type of the LValue, used to determine the legality of the RValue.
            ValType rValType = ValType.Undefined;
            RecordVariable tempRecord = null;
            TableVariable tempTable = null;
            SingleSelectVariable tempSingleSelect = null;
            MultiSelectVariable tempMultiSelect = null;

            if (destToken >= Token.firstLanguageTkn && destToken <= Token.zhhTkn)
              {
                rValType = ValType.Number;
                GetNextToken();
              }
            else if (destToken == Token.varTkn)
              {
                // VAR is valid only in computed variable scripts, and not in one whose declared
                // type is None.
                if (!ParsingCompVarScript())
                  {
                    SetError(I18N.KEYWORD_IN_COMPVAR_ONLY, GetTokenRange(), GetTokenText());
                    return;
                  }
                if (_scriptComp != null && _scriptComp.CompType == CompType.compVarType)
                  {
                    rValType = _scriptComp.ValType;
                    if (rValType == ValType.None)
                      {
                        SetError(I18N.KEYWORD_IN_COMPVAR_WITH_RESULTTYPE_ONLY, GetTokenRange(), GetTokenText());
                        return;
                      }
                  }
                else
                  {
                    rValType = _compVarType;
                  }
                GetNextToken();
              }
            else if (destToken == Token.varListPHolderTkn)
              {
                if (!ParsingDialogScript())
                  {
                    SetError(I18N.KEYWORD_IN_DIALOG_ONLY, GetTokenRange(), GetTokenText());
                    return;
                  }
                rValType = ValType.Text;
                GetNextToken();
              }
            else
              {
                // MY cannot be a destination.
                if (destToken == Token.myTkn)
                  {
                    SetSyntaxError(I18N.EXPECTING_VARIABLE);
                    return;
                  }

                // Is the token a local variable or a component?
                bool isParam;
                int index;
                if (_scriptComp != null && destToken == Token.identTkn && InScriptParseContext() && _scriptComp.IsLocalName(GetTokenText(), out isParam, out index))
                  {
                    // Make the variable explicit
                    ScanLocalRef(_scriptComp, isParam, index, _scanner);
                    rValType = _scriptComp.GetLocalType(isParam, index);
                    GetNextToken();
                  }
                else if (_optSrcComp != null && destToken == Token.identTkn && InScriptParseContext() && _optSrcComp.IsLocalName(GetTokenText(), out index))
                  {
                    SetError(I18N.DA_NO_COLUMN_EXPECTED, GetTokenRange());
                    return;
                  }
                else
                  {
                    Component comp = ScanComponentRef(new ScannerCompRefSite(GetTopLocationParseContext(), _scanner), M_SET_COMPS);
                    if (comp != null)
                      {
                        rValType = comp.ValType;
                        if (UseStrictErrorChecking() && comp.CompType != CompType.compVarType && rValType == ValType.Undefined)
                          {
                            SetError(I18N.UNDEFINED_LVALUE_TYPE, GetTokenRange());
                            return;
                          }
                        if (UseStrictErrorChecking() && comp.CompType != CompType.compVarType && rValType == ValType.None)
                          {
                            SetError(I18N.WRONG_LVALUE_TYPE, GetTokenRange(), Value.ValueName(rValType));
                            return;
                          }
                        // Only selection variables whose value type is Record or RecordList are
                        // kept, because only those receive record values.
                        if (comp.CompType == CompType.recordVarType)
                          {
                            tempRecord = (RecordVariable)comp;
                          }
                        else if (comp.CompType == CompType.tableVarType)
                          {
                            tempTable = (TableVariable)comp;
                          }
                        else if (comp.CompType == CompType.singleSelectVarType && rValType == ValType.Record)
                          {
                            tempSingleSelect = (SingleSelectVariable)comp;
                          }
                        else if (comp.CompType == CompType.multiSelectVarType && rValType == ValType.RecordList)
                          {
                            tempMultiSelect = (MultiSelectVariable)comp;
                          }
                      }
                    int desTokenEndPos = GetTokenEnd();
                    GetNextToken();
                    if (_token == Token.leftSqrBrktTkn)
                      {
                        if (IsOnSameTextLine(desTokenEndPos, GetTokenStart()))
                          {
                            ScanManualIndex();
                          }
                      }
                    // Assigning to a record field or table column is not supported.
                    if (_token == Token.periodTkn || (_token >= Token.punctBeginDotCmdTkn && _token <= Token.mergeParagraphReverseDotCmdTkn))
                      {
                        if (comp != null && (comp.CompType == CompType.recordVarType || comp.CompType == CompType.tableVarType || comp.CompType == CompType.singleSelectVarType || comp.CompType == CompType.multiSelectVarType))
                          {
                            SetError(comp.CompType == CompType.recordVarType ? I18N.RECORD_FIELD_NOT_SUPPORTED : I18N.COLUMN_NOT_SUPPORTED, GetTokenRange());
                          }
                      }
                  }
              }
            if (ContParsing())
              {
                if (_token != Token.toTkn)
                  {
                    SetSyntaxError(Token.toTkn, "TO");
                    return;
                  }
                GetNextToken();
                int exprStartPos = GetTokenStart();
                // OrExpression is used rather than Expression, so no Text-to-TrueFalse conversion
                // happens; the comparison with rValType is done below.
                Value result = OrExpression(rValType);
                if (result != null)
                  {
                    // Text and MultipleChoice may be assigned to each other. List destinations
                    // also accept a generic List, and an Undefined destination accepts anything.
                    if (rValType == ValType.MultipleChoice && result.Type() == ValType.Text)
                      {
                        // OK
                      }
                    else if (rValType == ValType.Text && result.Type() == ValType.MultipleChoice)
                      {
                        // OK
                      }
                    else if (rValType != ValType.Undefined && result.Type() != ValType.Unanswered && result.Type() != rValType && (!Value.IsListType(rValType) || result.Type() != ValType.List))
                      {
                        SetError(I18N.WRONG_EXPR_TYPE1, new ScriptRange(exprStartPos, GetPrevTokenEnd()), Value.ValueName(result.Type()), Value.ValueName(rValType));
                      }
                    else if (destToken == Token.varTkn && rValType == ValType.Undefined)
                      {
                        _compVarResult = result;
                        _compVarType = result.Type();
                      }
                    else
                      {
                        string msg;
                        // The strict structure checks run only for component destinations named by
                        // an identifier.
                        if (UseStrictErrorChecking() && destToken == Token.identTkn && tempRecord != null && result.Type() == ValType.Record && !CParser.CanAssignRecordValue(tempRecord, (RecordValue)result, out msg))
                          {
                            SetError(msg, new ScriptRange(exprStartPos, GetPrevTokenEnd()));
                          }
                        else if (UseStrictErrorChecking() && destToken == Token.identTkn && tempTable != null && result.Type() == ValType.RecordList && !CParser.CanAssignRecordListValue(tempTable, (RecordListValue)result, out msg))
                          {
                            SetError(msg, new ScriptRange(exprStartPos, GetPrevTokenEnd()));
                          }
                        else if (UseStrictErrorChecking() && destToken == Token.identTkn && tempSingleSelect != null && result.Type() == ValType.Record && !CanAssignKeyRecordValue(tempSingleSelect, (RecordValue)result, out msg))
                          {
                            SetError(msg, new ScriptRange(exprStartPos, GetPrevTokenEnd()));
                          }
                        else if (UseStrictErrorChecking() && destToken == Token.identTkn && tempMultiSelect != null && result.Type() == ValType.RecordList && !CanAssignKeyRecordListValue(tempMultiSelect, (RecordListValue)result, out msg))
                          {
                            SetError(msg, new ScriptRange(exprStartPos, GetPrevTokenEnd()));
                          }
                      }
                    // For VAR, the assigned value follows the same result-type rules as an
                    // expression statement in a computed variable script. Only certain types are
                    // allowed, MultipleChoice becomes Text, and the value must match the
                    // destination type and then any result type already set.
                    if (destToken == Token.varTkn)
                      {
                        ValType resultType = rValType;
                        ValType fromTypeValType = result.Type();
                        if (fromTypeValType != ValType.Unanswered && fromTypeValType != ValType.Text && fromTypeValType != ValType.Number && fromTypeValType != ValType.TrueFalse && fromTypeValType != ValType.Date && fromTypeValType != ValType.MultipleChoice)
                          {
                            SetError(I18N.WRONG_TYPE, new ScriptRange(exprStartPos, GetPrevTokenEnd()));
                            return;
                          }
                        if (fromTypeValType == ValType.MultipleChoice)
                          {
                            result = Value.MultipleChoiceToText((MultipleChoiceValue)result);
                            fromTypeValType = ValType.Text;
                          }
                        if (fromTypeValType != ValType.Unanswered && fromTypeValType != resultType)
                          {
                            SetError(I18N.SCR_EXPECTING_OTHER_TYPE, new ScriptRange(exprStartPos, GetPrevTokenEnd()), Value.ValueName(fromTypeValType), Value.ValueName(resultType));
                            return;
                          }

                        // We got this far - assign result to this statement to _compVarResult
                        if (_compVarType == ValType.Undefined || _compVarType == ValType.Unanswered)
                          {
                            _compVarResult = result;
                            _compVarType = fromTypeValType;
                          }
                        else
                          {
                            if (fromTypeValType != ValType.Unanswered && fromTypeValType != _compVarType)
                              {
                                SetError(I18N.SCR_EXPECTING_OTHER_TYPE, new ScriptRange(exprStartPos, GetPrevTokenEnd()), Value.ValueName(result.Type()), Value.ValueName(_compVarType));
                                return;
                              }
                            _compVarResult = result;
                            _compVarType = fromTypeValType;
                          }
                      }
                  }
              }
          }
        /// <summary>
        /// Checks INCREMENT or DECREMENT of a number. A script local must have Number type,
        /// option-source columns are rejected, and components are resolved with M_NUMBER_VAR. An
        /// optional same-line index may follow.
        /// </summary>
        private void ScanIncrementDecrement()
          {
            GetNextToken();

            // Is the token a local variable or a component?
            bool isParam;
            int index;
            if (_scriptComp != null && _token == Token.identTkn && InScriptParseContext() && _scriptComp.IsLocalName(GetTokenText(), out isParam, out index))
              {
                ScanLocalRef(_scriptComp, isParam, index, _scanner);
                // A local of another type is reported, but its token is still consumed before
                // returning.
                if (_scriptComp.GetLocalType(isParam, index) != ValType.Number)
                  {
                    string syntaxErrorText = BuildSyntaxErrorMsg(Token.varTkn, null);
                    syntaxErrorText += GetCompExpectedText(CompMask.M_NUMBER_VAR);
                    SetError(syntaxErrorText, GetTokenRange());
                  }
                GetNextToken();
                return;
              }
            if (_optSrcComp != null && _token == Token.identTkn && InScriptParseContext() && _optSrcComp.IsLocalName(GetTokenText(), out index))
              {
                SetError(I18N.DA_NO_COLUMN_EXPECTED, GetTokenRange());
                return;
              }

            ScanComponentRef(new ScannerCompRefSite(GetTopLocationParseContext(), _scanner), CompMask.M_NUMBER_VAR);
            int incDecTokenEndPos = GetTokenEnd();
            GetNextToken();
            if (_token == Token.leftSqrBrktTkn)
              {
                if (IsOnSameTextLine(incDecTokenEndPos, GetTokenStart()))
                  {
                    ScanManualIndex();
                  }
              }
          }
      }
  }
