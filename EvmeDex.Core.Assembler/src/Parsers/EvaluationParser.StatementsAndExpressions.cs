/*
 * Parses a script's statements and expressions in one recursive-descent pass and runs them when
 * evaluation is on. Expressions descend from OR through AND, comparison, plus and minus, and times
 * and divide down to unary operands. At each level the left operand's type is passed down as the
 * expected type of the right one. SetEval switches evaluation off to syntax-check untaken IF
 * branches, short-circuited operands and skipped loop bodies, and REPEAT and WHILE rewind the
 * scanner with SetScanPosition to re-read their bodies. In a computed-variable script, expression
 * statements build the result in _compVarResult and _compVarType.
 */
using System;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;
using Parser_Resources = EvmeDex.Platform.Parser.Properties.Resources;

namespace EvmeDex.Core.Assembler.Parsers
{
  internal abstract partial class EvaluationParser : CParser, ITextMarkupBuilder
  {
    /// <summary>
    /// Clears the value named after the erase keyword. A local variable or parameter is reset to an
    /// Undefined dummy value, a column of the optional source component is rejected, and any other
    /// name must be a dialog item component whose answer is cleared. Values change only while
    /// evaluation is on; with it off the name is still parsed and checked.
    /// </summary>
    protected override void EraseStatement()
    {
      // Skips the erase keyword so that the name to erase becomes the current token.
      this.GetNextToken(true);

      bool bParam;
      int paramIndex;
      // Local names are checked first and only in a script parse context, so a local with the same
      // name as a component hides that component there.
      if ((this._localVals != null) && (this._token == Token.identTkn) && this.InScriptParseContext() && this._localVals.IsLocalName(this.GetTokenText(), out bParam, out paramIndex))
      {
        if (this.EvalOn())
          this._localVals.SetValParam(bParam, paramIndex, Value.DummyValue(ValType.Undefined));
        this.GetNextToken(true);
      }
      else if ((this._optSrcComp != null) && (this._token == Token.identTkn) && (this.InScriptParseContext() && this._optSrcComp.IsLocalName(this.GetTokenText(), out paramIndex)))
      {
        // This branch sets the error without consuming the name token.
        this.SetError(Parser_Resources.DA_NO_COLUMN_EXPECTED, this.GetTokenRange());
      }
      else
      {
        Component comp = this.ParseComponent(CompMask.M_ALL_DLGITEMS, null);
        if ((comp != null) && this.EvalOn())
        {
          Answer answer;
          // A variable list is cast to Dialog. Each item's answer is cleared except for static
          // text items, and then the list's own answer is cleared.
          if (comp.CompType == CompType.variableListType)
          {
            Dialog dialog = (Dialog) comp;
            for (int subItemNo = 0; subItemNo < dialog.ItemsCount; ++subItemNo)
            {
              Component var = this.GetVar(dialog, subItemNo);
              if ((var != null) && (var.CompType != CompType.staticTextType))
              {
                answer = this.GetAnswer((Variable) var, null, AnswerUsage.NotTested);
                if (answer != null)
                  answer.ClearValue();
              }
            }
            answer = this.GetAnswer(dialog, null, AnswerUsage.NotTested);
            if (answer != null)
              answer.ClearValue();
          }
          else
          {
            answer = this.GetAnswer((Variable) comp, null, AnswerUsage.NotTested);
            if (answer != null)
              answer.ClearValue();
          }
        }
        // Advances past the component, even when ParseComponent returned null.
        this.GetNextToken(true);
      }
    }

    /// <summary>
    /// Evaluates a bare expression. Records and lists are rejected. Inside a computed-variable
    /// script the value becomes the script's result; elsewhere it is discarded. The first accepted
    /// value fixes _compVarType while that type is still Undefined or Unanswered, and later values
    /// must match it.
    /// </summary>
    protected override void ExpressionStatement()
    {
      int startPos = this.GetTokenStart();
      // In a computed-variable script the declared type of the script component is the target.
      // Otherwise the target is the type collected so far, which may be Undefined or Unanswered.
      ValType pOutputType = !this.ParsingCompVarScript() ? this._compVarType : this._scriptComp.ValType;
      Value pResult = this.OrExpression(pOutputType);
      if (pResult == null)
        return;

      if (pResult.Type() == ValType.Record)
      {
        this.SetError(Parser_Resources.WRONG_RECORD_VALUE, ScriptRange.Create(startPos, this.GetPrevTokenEnd()));
      }
      else if (Value.IsListType(pResult.Type()))
      {
        this.SetError(Parser_Resources.WRONG_LIST_VALUE, ScriptRange.Create(startPos, this.GetPrevTokenEnd()));
      }
      else if (this.ParsingCompVarScript() && (pOutputType != ValType.None && pResult.Type() != ValType.None))
      {
        ValType valType = pResult.Type();
        // Only unanswered, true/false, number, date, text and multiple-choice results can become a
        // computed variable's value.
        if (valType != ValType.Unanswered && valType != ValType.TrueFalse && valType != ValType.Number && valType != ValType.Date && valType != ValType.Text && valType != ValType.MultipleChoice)
        {
          this.SetError(Parser_Resources.WRONG_TYPE, ScriptRange.Create(startPos, this.GetPrevTokenEnd()));
          pResult = null;
        }
        else
        {
          if (valType == ValType.MultipleChoice)
          {
            // A multiple-choice result is stored as its text, so a Text output type accepts it.
            pResult = Value.MultipleChoiceToText((MultipleChoiceValue) pResult);
            valType = ValType.Text;
          }
          // An unanswered result is always accepted, because it comes from parsing with evaluation
          // off or from an unanswered value. Any other type must equal the declared output type.
          if (valType != ValType.Unanswered && valType != pOutputType)
          {
            // With evaluation off, a mismatched value is dropped without an error being reported.
            if (this.EvalOn())
              this.SetError(Parser_Resources.SCR_EXPECTING_OTHER_TYPE, ScriptRange.Create(startPos, this.GetPrevTokenEnd()), Value.ValueName(valType), Value.ValueName(pOutputType));
            pResult = null;
          }
          else if (this._compVarType == ValType.Undefined || this._compVarType == ValType.Unanswered)
          {
            // With evaluation off nothing is stored, so the collected result keeps its earlier
            // value.
            if (this.EvalOn())
            {
              this._compVarResult = pResult;
              this._compVarType = valType;
            }
            else
              pResult = null;
          }
          else if (valType != ValType.Unanswered && valType != this._compVarType)
          {
            this.SetError(Parser_Resources.SCR_EXPECTING_OTHER_TYPE, ScriptRange.Create(startPos, this.GetPrevTokenEnd()), Value.ValueName(valType), Value.ValueName(this._compVarType));
            pResult = null;
          }
          else
          {
            if (this.EvalOn())
            {
              this._compVarResult = pResult;
              this._compVarType = valType;
            }
            else
              pResult = null;
          }
          // The assigned flag is set for every result of an accepted type, including one just
          // rejected for a type mismatch.
          this._compVarAssigned = true;
        }
      }
      else
        pResult = null;
    }

    /// <summary>
    /// Parses IF, any ELSE IF branches, an optional ELSE and ENDIF, evaluating only where the top
    /// condition flags allow. Each evaluated condition goes to ProcessBranchCond. The flags are
    /// read again before every branch, and they decide whether that branch is evaluated.
    /// </summary>
    protected override void IfStatement()
    {
      ScriptRange fullRange = this.GetTokenRange();
      // An IF met while evaluation is off marks its whole chain as not evaluated, so no branch
      // inside a skipped block can switch evaluation back on.
      if (this.EvalOff())
        this.SetTopCondFlags(PARSE_EVAL_OFF);
      do
      {
        this.SetEval((this.GetTopCondFlags() & PARSE_EVAL_OFF) == 0);
        // Consumes IF or ELSE IF so that the condition starts at the current token.
        this.GetNextToken(true);
        int startPos = this.GetTokenStart();
        Value condVal = this.OrExpression(ValType.TrueFalse);
        if (condVal != null)
        {
          ValType valType = condVal.Type();
          // A text condition is true when it is non-empty: "yes" gives true and "" gives false.
          if (valType == ValType.Text)
          {
            condVal = new TrueFalseValue(!string.IsNullOrEmpty(((TextValue) condVal).GetText()));
            valType = ValType.TrueFalse;
          }
          // An unanswered condition is accepted, and its branch body is still parsed.
          if (valType != ValType.TrueFalse && valType != ValType.Unanswered)
          {
            this.SetError(Parser_Resources.SCR_EXPECTING_OTHER_TYPE, ScriptRange.Create(startPos, this.GetPrevTokenEnd()), Value.ValueName(valType), Value.ValueName(ValType.TrueFalse));
            condVal = null;
          }
          else
          {
            if (this.EvalOn())
              this.ProcessBranchCond(condVal);
            condVal = null;
            this.Statements();
          }
        }
      }
      while (this.ContParsing() && this._token == Token.elseIfTkn);
      // ELSE takes its evaluation state from the same top flags as the other branches.
      if (this.ContParsing() && this._token == Token.elseTkn)
      {
        this.SetEval((this.GetTopCondFlags() & PARSE_EVAL_OFF) == 0);
        this.GetNextToken(true);
        this.Statements();
      }
      if (!this.ContParsing())
        return;

      // Reaching END instead of ENDIF means the script ended inside the IF, so the error covers
      // the range of the opening IF token.
      if (this._token == Token.endIfTkn)
        this.GetNextToken(true);
      else if (this._token == Token.endTkn)
        this.SetError(Parser_Resources.DA_NO_MATCHING_ENDIF, fullRange);
      else
        this.SetSyntaxError(Parser_Resources.DA_EXPECT_ENDIF);
    }

    protected override void IncrementStatement() { this.ParseIncrementDecrement(); }

    /// <summary>
    /// Rejects INSERT in script items. Once an insert is recorded, a further INSERT under
    /// evaluation is an error. Otherwise ParseInsert fills the three script insert fields by
    /// reference.
    /// </summary>
    protected override void InsertStatement()
    {
      if (this._baseParseItem.ParseItemType == ParseItemType.ScriptItem)
        this.SetError(Parser_Resources.CPT_COMP_INSERT_NOT_ALLOWED_IN_SERVER, this.GetTokenRange(), this.GetTokenText());
      else if (this.EvalOn() && this._scriptInsertType != EvaluationParser.InsertType.noInsert)
      {
        // The duplicate check runs only with evaluation on, so an INSERT inside a skipped branch
        // goes on to ParseInsert.
        this.SetError(Parser_Resources.DA_TOO_MANY_INSERTS, this.GetTokenRange());
      }
      else
      {
        this.ParseInsert(ref this._scriptInsertType, ref this._scriptInsertObject, ref this._scriptInsertOptions);
      }
    }

    protected override void LimitStatement() { }

    /// <summary>
    /// Parses REPEAT with its optional LIST format, up to two sort keys and a FILTER, and packs
    /// them into a string table that is pushed with the repeat level. With evaluation on, the body
    /// is re-read once per repeat index by rewinding the scanner. Between passes, punctuation is
    /// appended to a text result.
    /// </summary>
    protected override void RepeatStatement()
    {
      ScriptRange fullRange = this.GetTokenRange();
      this.GetNextToken(true);
      Component compRpt = this.ParseRepeatComponent();
      if (compRpt == null)
        return;

      this.GetNextToken(true);
      // Slot 0 holds the list format, slots 1 and 2 hold the sort keys, and slot 3 holds the
      // filter name.
      HDStringTable optParams = new HDStringTable();
      // LIST followed by '(' belongs to an expression and is not a list format, so the current
      // character is checked before LIST is consumed.
      if ((this._token == Token.listTkn) && (this._scanner.GetCurrentChar() != '('))
      {
        this.GetNextToken(true);
        if (this._token == Token.textTkn)
        {
          optParams[0] = this.GetTokenText();
          this.GetNextToken(true);
        }
        else
        {
          this.SetSyntaxError(Parser_Resources.DA_EXPECT_LIST_FORMAT);
          return;
        }
      }
      // Each sort key is stored as a direction mark followed by the current token text. ASCENDING
      // with token text Name gives ">Name", and DESCENDING gives "<Name".
      for (int sortKeyNo = 1; (sortKeyNo <= 2) && ((this._token == Token.ascendTkn) || (this._token == Token.descendTkn)); ++sortKeyNo)
      {
        optParams[sortKeyNo] = this._token == Token.ascendTkn ? ">" : "<";
        this.GetNextToken(true);
        if (this._token != Token.identTkn)
        {
          this.SetSyntaxError(Parser_Resources.DA_EXPECT_LIST_SORT_KEY);
          return;
        }
        bool bParam;
        int paramIndex;
        // Locals, parameters and source columns cannot be sort keys; the key must be a variable
        // reached through ParseComponent.
        if ((this._localVals != null) && (this.InScriptParseContext() && this._localVals.IsLocalName(this.GetTokenText(), out bParam, out paramIndex)))
        {
          this.SetError(!bParam ? Parser_Resources.DA_NO_LOCALVARS_EXPECTED : Parser_Resources.DA_NO_PARAMS_EXPECTED, this.GetTokenRange());
          return;
        }
        if ((this._optSrcComp != null) && (this.InScriptParseContext() && this._optSrcComp.IsLocalName(this.GetTokenText(), out paramIndex)))
        {
          this.SetError(Parser_Resources.DA_NO_COLUMN_EXPECTED, this.GetTokenRange());
          return;
        }
        if (this.ParseComponent(CompMask.M_ALL_VARIABLES, null) == null)
          return;

        optParams[sortKeyNo] += this.GetTokenText();
        this.GetNextToken(true);
      }
      if (this._token == Token.filterTkn)
      {
        this.GetNextToken(true);
        if (this._token == Token.identTkn)
        {
          bool bParam;
          int paramIndex;
          if ((this._localVals != null) && (this.InScriptParseContext() && this._localVals.IsLocalName(this.GetTokenText(), out bParam, out paramIndex)))
          {
            this.SetError(!bParam ? Parser_Resources.DA_NO_LOCALVARS_EXPECTED : Parser_Resources.DA_NO_PARAMS_EXPECTED, this.GetTokenRange());
            return;
          }
          if ((this._optSrcComp != null) && (this.InScriptParseContext() && this._optSrcComp.IsLocalName(this.GetTokenText(), out paramIndex)))
          {
            this.SetError(Parser_Resources.DA_NO_COLUMN_EXPECTED, this.GetTokenRange());
            return;
          }
          Component filter = this.ParseComponent(CompMask.M_COMPUTED_VAR, null);
          if (filter != null)
          {
            // A computed-variable filter must take no parameters and yield true/false, and a list
            // variable used as a filter must also be true/false.
            if (filter.CompType == CompType.compVarType && (((ComputedVariable) filter).HasParameters() || filter.ValType != ValType.TrueFalse))
            {
              this.SetError(Parser_Resources.DA_BAD_FILTER, this.GetTokenRange());
              return;
            }
            if (filter.CompType == CompType.listVarType && filter.ValType != ValType.TrueFalse)
            {
              this.SetError(Parser_Resources.DA_BAD_FILTER_VAR, this.GetTokenRange());
              return;
            }
            optParams[3] = this.GetTokenText();
            this.GetNextToken(true);
          }
          else
            return;
        }
        else
        {
          this.SetSyntaxError(Parser_Resources.DA_EXPECT_FILTER);
          return;
        }
      }
      // If PushRepeatLevel refuses the component, the statement ends without parsing its body.
      if (!this.ContParsing() || !this.PushRepeatLevel(compRpt, optParams, false))
        return;

      if (this.EvalOn())
      {
        // startPos marks the first token of the body, and each pass rewinds to it.
        int startPos = this.GetTokenStart();
        REPEAT_DATA_STRUCT repeatData = this._pRptDataStack.GetTopLevelData();
        while (this.ContParsing() && repeatData._repeatInd < repeatData._repeatCnt)
        {
          if (repeatData._repeatInd > 0)
          {
            string strPunct = this.GetInterRepeatPunctuation();
            // Punctuation is added only once a result has been collected, and only a text result
            // can take it.
            if (!string.IsNullOrEmpty(strPunct) && this._compVarType != ValType.Unanswered && this._compVarType != ValType.Undefined)
            {
              if (this._compVarType != ValType.Text)
              {
                this.SetError(Parser_Resources.SCR_EXPECTING_OTHER_TYPE, this.GetTokenRange(), Value.ValueName(this._compVarType), Value.ValueName(ValType.Text));
              }
              else
              {
                string text = ((TextValue) this._compVarResult).GetText();
                int length = text.Length;
                string punctuated = text + strPunct;
                // When the joined text has a newline at index length-1, the two characters before
                // the original end are cut and the punctuation then "\r\n" is appended in their place.
                if (length > 1 && punctuated[length - 1] == '\n')
                {
                  // For example, the text "a" plus CR LF has length 3 with '\n' at index 2. With
                  // punctuation ", " it becomes "a, " followed by CR LF.
                  punctuated = punctuated.Substring(0, length - 2) + strPunct;
                  punctuated += "\r\n";
                }
                this._compVarResult = new TextValue(punctuated);
              }
            }
          }
          if (!this.ContParsing())
            return;

          this.SetScanPosition(startPos);
          this.GetNextToken(true);
          this.Statements();
          // The index advances only while parsing continues, so an error stops the loop at the
          // current pass.
          if (this.ContParsing())
            this.IncrementRepeatIndex();
        }
      }
      // With evaluation off the loop above is skipped and the body is parsed here once. After
      // evaluated passes, this call starts where the last pass stopped.
      this.Statements();
      if (!this.ContParsing())
        return;

      // Only ENDREPEAT pops the repeat level. END reports an unclosed REPEAT over the range of the
      // opening token.
      if (this._token == Token.endRepeatTkn)
      {
        this.EvalOn();
        this.PopRepeatLevel();
        this.GetNextToken(true);
      }
      else if (this._token == Token.endTkn)
        this.SetError(Parser_Resources.DA_NO_MATCHING_ENDREPEAT, fullRange);
      else
        this.SetSyntaxError(Parser_Resources.DA_EXPECT_ENDREPEAT);
    }

    protected override void SetStatement() { this.ParseSet(); }

    /// <summary>
    /// Consumes STEP and an optional INTO or OUT OF after it, with no other effect.
    /// </summary>
    protected override void StepStatement()
    {
      this.GetNextToken(true);
      if (this._token != Token.intoTkn && this._token != Token.outOfTkn)
        return;

      this.GetNextToken(true);
    }

    protected override void DebugStatement() { this.GetNextToken(true); }

    protected override void VariableModifierStatement() { }

    /// <summary>
    /// Runs a WHILE loop by rewinding the scanner to the condition before each test and parsing the
    /// body again while the condition is true and evaluation is on. The parse item's preference and
    /// CParseItem's hard limit together cap the number of passes. When the test fails, the body is
    /// skipped: on the first test it is parsed with evaluation off, and later the scanner jumps to
    /// the position saved after the previous pass.
    /// </summary>
    protected override void WhileStatement()
    {
      if (!this.PushWhile())
        return;

      ScriptRange fullRange = this.GetTokenRange();
      this.GetNextToken(true);
      int condStart = this.GetTokenStart();
      // Start of the token that follows the body, recorded after each evaluated pass; it stays -1
      // until the body has run once.
      int endStart = -1;
      int cntLoop = 0;
      bool bExitLoop = false;
      do
      {
        ++cntLoop;
        this.SetScanPosition(condStart);
        this.GetNextToken(true);
        Value condVal = this.OrExpression(ValType.TrueFalse);
        if (condVal != null)
        {
          if (condVal.Type() == ValType.Text)
            condVal = new TrueFalseValue(!string.IsNullOrEmpty(((TextValue) condVal).GetText()));
          if (condVal.Type() != ValType.TrueFalse && condVal.Type() != ValType.Unanswered)
          {
            this.SetError(Parser_Resources.SCR_EXPECTING_OTHER_TYPE, ScriptRange.Create(condStart, this.GetPrevTokenEnd()), Value.ValueName(condVal.Type()), Value.ValueName(ValType.TrueFalse));
          }
          else
          {
            if (this.EvalOn() && (condVal.Type() == ValType.TrueFalse && ((TrueFalseValue) condVal).GetBool()))
            {
              // Both limits must hold. With a preference of 3, the fourth true test brings cntLoop
              // to 4 and reports an error instead of running the body.
              if (cntLoop <= this._parseItem.MaxRepeatCountPref && cntLoop <= CParseItem.MaxRepeatCountLimit)
              {
                this.Statements();
                endStart = this.GetTokenStart();
              }
              else
              {
                string errorText = string.Empty;
                // When both limits are passed, the preference message is used because it is
                // checked first.
                if (cntLoop > this._parseItem.MaxRepeatCountPref)
                {
                  errorText = string.Format(Parser_Resources.MAX_REPEAT_COUNT_EXCEEDED1, _parseItem.MaxRepeatCountPref);
                  errorText += Parser_Resources.MAX_REPEAT_COUNT_EXCEEDED2;
                }
                else if (cntLoop > CParseItem.MaxRepeatCountLimit)
                  errorText = string.Format(Parser_Resources.MAX_WHILE_COUNT_SETTING_EXCEEDED, CParseItem.MaxRepeatCountLimit);
                this.SetError(errorText, ScriptRange.Create(condStart, this.GetPrevTokenEnd()));
              }
            }
            else
            {
              // On the first test no end position is known yet, so the body is parsed with
              // evaluation off just to move past it.
              if (cntLoop == 1)
              {
                bool prevEval = this.EvalOn();
                this.SetEval(false);
                this.Statements();
                this.SetEval(prevEval);
              }
              else
              {
                // Later passes jump straight to the position saved after the previous body instead
                // of parsing it again.
                this.SetScanPosition(endStart);
                this.GetNextToken(true);
              }
              bExitLoop = true;
            }
            condVal = null;
          }
        }
      }
      while (this.ContParsing() && !bExitLoop);
      if (!this.ContParsing())
        return;

      if (this._token == Token.endWhileTkn)
      {
        this.PopWhile();
        this.GetNextToken(true);
      }
      else if (this._token == Token.endTkn)
        this.SetError(Parser_Resources.DA_NO_MATCHING_ENDWHILE, fullRange);
      else
        this.SetSyntaxError(Parser_Resources.DA_EXPECT_ENDWHILE);
    }

    /// <summary>
    /// Parses an expression that must have a required type. Formattable is not a concrete type, so
    /// the expression is parsed untyped and checked afterward against the formattable types. A
    /// TrueFalse expectation also accepts text, which is converted by emptiness. A divide-by-zero
    /// raised below this call becomes a parse error.
    /// </summary>
    protected override Value Expression(ValType expectedValType)
    {
      Value pResult = null;
      int startPos = this.GetTokenStart();
      try
      {
        bool wantFormattable = expectedValType == ValType.Formattable;
        pResult = this.OrExpression(!wantFormattable ? expectedValType : ValType.Undefined);
        if (pResult != null)
        {
          ValType valType = pResult.Type();
          if (!wantFormattable && expectedValType == ValType.TrueFalse && valType == ValType.Text)
          {
            pResult = new TrueFalseValue(!string.IsNullOrEmpty(((TextValue) pResult).GetText()));
            valType = ValType.TrueFalse;
          }
          bool wrongType = wantFormattable ? !Value.IsFormattableType(valType) : valType != expectedValType;
          // An Undefined expectation accepts any type, and an unanswered result is never
          // reported.
          if (expectedValType != ValType.Undefined && valType != ValType.Unanswered & wrongType)
            this.SetError(Parser_Resources.WRONG_EXPR_TYPE1, ScriptRange.Create(startPos, this.GetPrevTokenEnd()), Value.ValueName(pResult.Type()), Value.ValueName(expectedValType));
        }
      }
      catch (EVMEDEX_DIVZERO)
      {
        this.SetError(Parser_Resources.FP_ZERO_DIVIDE, this.GetTokenRange());
      }
      // Callers get null whenever parsing has stopped, even if a value was computed.
      if (!this.ContParsing())
        pResult = null;
      return pResult;
    }

    /// <summary>
    /// Folds OR operators left to right at the lowest precedence. For example, with evaluation on,
    /// TRUE OR X parses X with evaluation off and returns a copy of TRUE.
    /// </summary>
    protected override Value OrExpression(ValType expectedValType)
    {
      Value opOperand = this.AndExpression(expectedValType);
      while (opOperand != null && this._token == Token.orTkn)
      {
        ScriptRange fullRange = this.GetTokenRange();
        this.GetNextToken(true);
        Value leftOperand = opOperand;
        // Short-circuit: once the left operand is true, or unanswered, the right side is parsed with
        // evaluation off and the left value is kept. Evaluation is switched back on after the
        // right side is parsed.
        bool shortCircuit = this.EvalOn() && (leftOperand.Type() == ValType.Unanswered || leftOperand.Type() == ValType.TrueFalse && ((TrueFalseValue) leftOperand).GetBool());
        if (shortCircuit)
          this.SetEval(false);
        Value rightOperand = this.AndExpression(leftOperand.Type());
        // A null from Or means the two operand types cannot be combined.
        if (rightOperand != null)
        {
          // A None right operand skips the shortcut, so Or still decides how a None value is
          // combined.
          if (shortCircuit && rightOperand.Type() != ValType.None)
            opOperand = leftOperand.ValueCopy();
          else if ((opOperand = leftOperand.Or(rightOperand)) == null)
            this.BinaryOpError(leftOperand.Type(), Token.orTkn, rightOperand.Type(), fullRange);
        }
        else
          opOperand = null;
        // Setting evaluation back to true restores the earlier state, because the shortcut is
        // taken only while evaluation was on.
        if (shortCircuit)
          this.SetEval(true);
      }
      return opOperand;
    }

    /// <summary>
    /// Folds AND operators left to right, one level above OR. For example, FALSE AND X parses X
    /// with evaluation off and returns a copy of FALSE.
    /// </summary>
    protected override Value AndExpression(ValType expectedValType)
    {
      Value opOperand = this.ComparisonExpression(expectedValType);
      while (opOperand != null && this._token == Token.andTkn)
      {
        ScriptRange fullRange = this.GetTokenRange();
        this.GetNextToken(true);
        Value leftOperand = opOperand;
        // Short-circuit for AND mirrors OR: a false or unanswered left side disables evaluation of
        // the right side.
        bool shortCircuit = this.EvalOn() && (leftOperand.Type() == ValType.Unanswered || leftOperand.Type() == ValType.TrueFalse && !((TrueFalseValue) leftOperand).GetBool());
        if (shortCircuit)
          this.SetEval(false);
        Value rightOperand = this.ComparisonExpression(leftOperand.Type());
        if (rightOperand != null)
        {
          // As in OrExpression, a None right operand is still combined through And even when
          // short-circuiting.
          if (shortCircuit && rightOperand.Type() != ValType.None)
            opOperand = leftOperand.ValueCopy();
          else if ((opOperand = leftOperand.And(rightOperand)) == null)
            this.BinaryOpError(leftOperand.Type(), Token.andTkn, rightOperand.Type(), fullRange);
        }
        else
          opOperand = null;
        if (shortCircuit)
          this.SetEval(true);
      }
      return opOperand;
    }

    /// <summary>
    /// Applies at most one comparison operator between two terms, so a second operator after the
    /// right term is left for the caller. Each operator maps to a Value method. A null result means
    /// the two types are not comparable, and while parsing continues it is reported as a binary
    /// operator error.
    /// </summary>
    protected override Value ComparisonExpression(ValType expectedValType)
    {
      Value result = null;
      Value compareValue = this.TermExpression(expectedValType);
      if (compareValue != null)
      {
        if (this._token == Token.equalTkn || this._token == Token.notEqualTkn || this._token == Token.lessThanTkn || this._token == Token.lessThanEquTkn || this._token == Token.greaterThanTkn || this._token == Token.greaterThanEquTkn || this._token == Token.containsTkn || this._token == Token.startsWithTkn || this._token == Token.endsWithTkn)
        {
          Token eOperator = this._token;
          ScriptRange fullRange = this.GetTokenRange();
          this.GetNextToken(true);
          // The right term is parsed expecting the left term's type.
          Value opOperand = this.TermExpression(compareValue.Type());
          if (opOperand != null)
          {
            switch (eOperator)
            {
              case Token.equalTkn:
              case Token.notEqualTkn:
                // Equality is computed only while parsing continues; otherwise result stays null
                // and no further error is added.
                if (this.ContParsing())
                {
                  result = eOperator == Token.equalTkn ? compareValue.Equal(opOperand) : compareValue.NotEqual(opOperand);
                  break;
                }
                break;
              case Token.lessThanTkn:
                result = compareValue.LessThan(opOperand);
                break;
              case Token.lessThanEquTkn:
                result = compareValue.LessThanEqual(opOperand);
                break;
              case Token.greaterThanTkn:
                result = compareValue.GreaterThan(opOperand);
                break;
              case Token.greaterThanEquTkn:
                result = compareValue.GreaterThanEqual(opOperand);
                break;
              case Token.containsTkn:
                result = compareValue.Contains(opOperand);
                break;
              case Token.startsWithTkn:
                result = compareValue.StartsWith(opOperand);
                break;
              case Token.endsWithTkn:
                result = compareValue.EndsWith(opOperand);
                break;
            }
            if (this.ContParsing() && result == null)
              this.BinaryOpError(compareValue.Type(), eOperator, opOperand.Type(), fullRange);
            opOperand = null;
          }
          compareValue = null;
        }
        else
          result = compareValue;
      }
      return result;
    }

    /// <summary>
    /// Folds plus and minus left to right above comparisons, and each Value decides how its types
    /// add or subtract.
    /// </summary>
    protected override Value TermExpression(ValType expectedValType)
    {
      Value operand = this.FactorExpression(expectedValType);
      while (operand != null && (this._token == Token.plusTkn || this._token == Token.minusTkn))
      {
        Token eOperator = this._token;
        ScriptRange fullRange = this.GetTokenRange();
        this.GetNextToken(true);
        Value leftOperand = operand;
        // A date on the left makes the right operand expect DMY instead of Date.
        Value opOperand = this.FactorExpression(leftOperand.Type() == ValType.Date ? ValType.DMY : leftOperand.Type());
        if (opOperand != null)
        {
          if (eOperator == Token.plusTkn)
          {
            string strError;
            // Two record lists are joined only if CanConcatRecordListValues accepts them;
            // otherwise its message is reported and the result is null.
            if (leftOperand.Type() == ValType.RecordList && opOperand.Type() == ValType.RecordList && !this.CanConcatRecordListValues((RecordListValue) leftOperand, (RecordListValue) opOperand, out strError))
            {
              this.SetError(strError, fullRange);
              operand = null;
            }
            else
              operand = leftOperand.Plus(opOperand);
          }
          else
            operand = leftOperand.Minus(opOperand);
          if (this.ContParsing() && operand == null)
            this.BinaryOpError(leftOperand.Type(), eOperator, opOperand.Type(), fullRange);
          opOperand = null;
        }
        else
          operand = null;
        leftOperand = null;
      }
      return operand;
    }

    /// <summary>
    /// Folds multiply and divide left to right above plus and minus, over unary operands. A null
    /// product or quotient is reported as a binary operator error. EVMEDEX_DIVZERO is not caught
    /// here; it is caught in Expression when the call comes through it.
    /// </summary>
    protected override Value FactorExpression(ValType expectedValType)
    {
      Value operand = this.UnaryExpression(expectedValType);
      while (operand != null && (this._token == Token.multiplyTkn || this._token == Token.divideTkn))
      {
        Token eOperator = this._token;
        ScriptRange fullRange = this.GetTokenRange();
        this.GetNextToken(true);
        Value leftOperand = operand;
        Value opOperand = this.UnaryExpression(leftOperand.Type());
        if (opOperand != null)
        {
          operand = eOperator != Token.multiplyTkn ? leftOperand.Divide(opOperand) : leftOperand.Multiply(opOperand);
          if (operand == null)
            this.BinaryOpError(leftOperand.Type(), eOperator, opOperand.Type(), fullRange);
          opOperand = null;
        }
        else
          operand = null;
        leftOperand = null;
      }
      return operand;
    }

    /// <summary>
    /// Parses either a plain operand or a prefix expression, then applies at most one postfix
    /// percent or date unit, because the postfix check runs only once.
    /// </summary>
    protected override Value UnaryExpression(ValType expectedValType)
    {
      // NOT, MINUS, PLUS and $ start a prefix expression. A percent sign or a DAYS, MONTHS or
      // YEARS unit may follow any operand.
      Value result = this._token != Token.notTkn && this._token != Token.minusTkn && (this._token != Token.plusTkn && this._token != Token.dollarTkn) ? this.Operand(expectedValType) : this.PrefixExpression();
      if (result != null && (this._token == Token.percentTkn || this._token == Token.daysTkn || this._token == Token.monthsTkn || this._token == Token.yearsTkn))
        result = this.PostfixExpression(result);
      return result;
    }
  }
}
