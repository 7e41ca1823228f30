/*
 * Overrides parser hooks so that merge fields, dot-command fields, scripts, computed-variable
 * scripts and the ADD, CLEAR, ASK, ASSEMBLE and DECREMENT statements are evaluated while a form or
 * template is processed. A shared insert packet (_scriptInsertObject, _scriptInsertType,
 * _scriptInsertOptions) ties the merge path together: MergeField clears it, expression parsing may
 * fill it, and MergeField then either acts on the request or merges the value and clears it again.
 * Script swaps _localVals while choice parameters run, and CompVarScript saves and restores
 * _compVarAssigned around a nested script body. ADD and CLEAR change a table variable's stored
 * value through AssignVarLValue, or change the options of a choice variable's shadow component,
 * which is created and registered on first use.
 */
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Parser.Properties;
using EvmeDex.Platform.Utility;
using System;
using System.Collections.Generic;

namespace EvmeDex.Core.Assembler.Parsers {
  internal abstract partial class EvaluationParser : CParser, ITextMarkupBuilder {

    #region CParser overrides

    /// <summary>
    /// Parses one merge field and either carries out an insert the field requested or merges its
    /// value into the output. Markup spans only accept a bare variable name; other fields accept an
    /// optional LIST keyword, then a variable reference or, failing that, a full expression. Every
    /// path except the early return after a failed variable parse ends at ScanToFieldEnd.
    /// </summary>
    protected override void MergeField() {
      Logger.Log.MergeField();

      // ParseVariableReference fills indices, manualIndex and IDText; they are later passed to the
      // merge and field-update calls and are used to reject whole record or table variables.
      Value result = null;
      Variable variable = null;
      ValType listItemType = ValType.Unanswered;
      RepeatPtrStack indices = new RepeatPtrStack();
      bool manualIndex = false;
      string IDText = null;

      // We may be parsing some text merged from an assembled document.
      // Set our insert packet to a "no insert" state so we can decide between insert/merging.
      _scriptInsertObject = string.Empty;
      // The packet has to be cleared before parsing, because the code after parsing treats any
      // type other than noInsert as a request made by this field.
      _scriptInsertType = InsertType.noInsert;
      _scriptInsertOptions = INSERT_FILE_OPTIONS.KEEP_NONE;

      // Markup statements take no expressions: the token either names a variable or the raw source
      // text is inserted as unanswered text.
      if ( _spanItem != null && _spanItem.GetStmtType() == STMT_TYPE.STMT_MARKUP ) {
        // Form markup
        if ( _token == Token.identTkn ) {
          bool bIsParam;
          int storageIndex;
          // Local names, parameters and source columns leave variable null here, so they are
          // inserted as raw source text rather than evaluated.
          if ( _localVals != null && InScriptParseContext() && _localVals.IsLocalName( GetTokenText(), out bIsParam, out storageIndex ) ) { // Inside an overriden BlockParser::Script.
            variable = null;
          } else if ( _optSrcComp != null && InScriptParseContext() && _optSrcComp.IsLocalName( GetTokenText(), out storageIndex ) ) {
            variable = null;
          } else {
            // The "as" cast yields null for a component that is not a Variable, which also sends
            // it to the raw-text branch.
            variable = GetComponent( GetTokenText(), ( CompMask.M_COMPUTED_VAR | CompMask.M_TABLE_VAR | CompMask.M_ALL_VARIABLES | CompMask.M_STATIC_TEXT_VAR | CompMask.M_RECORD_VAR ) ) as Variable;
          }
        }

        if ( variable == null ) {
          InsertFormattedUnansText( _scanner.GetSourceText() );
        } else {
          AnswerUsage usage = AnswerUsage.Referenced;

          if ( _formProc.GetSpecificType() == FORMPROC_SPECIFIC_TYPE.FST_HFT || variable.CompType == CompType.multChoiceVarType ) {
            usage |= AnswerUsage.Tested;
          }

          result = ParseVariableReference( variable, indices, out manualIndex, out IDText, true, usage );
        }
      } else {
        // "LIST" means user is expecting a list result
        bool wantsList = ( _token == Token.listTkn );
        // The LIST keyword is consumed here and remembered in wantsList for the list and scalar
        // checks near the end.
        if ( wantsList ) {
          GetNextToken( true );
        }

        // tokenStart points past any LIST keyword and is the start of the range reported by the
        // LIST mismatch errors.
        int tokenStart = GetTokenStart();

        if ( _token == Token.identTkn || _token == Token.paramIdentTkn ) {
          // Check for a parameter
          bool bIsParam;
          int storageIndex;
          if ( _localVals != null && InScriptParseContext() && _localVals.IsLocalName( GetTokenText(), out bIsParam, out storageIndex ) ) { // Inside an overriden BlockParser::Script.
            // With evaluation off, a dummy value of the local's declared type stands in, so later
            // type checks still have a type to test.
            listItemType = _localVals.GetLocalType( bIsParam, storageIndex );
            if ( EvalOff() ) {
              result = Value.DummyValue( listItemType );
            } else {
              result = _localVals.GetValParam( bIsParam, storageIndex ).Val().ValueCopy();;
            }
            GetNextToken( true );
          } else if ( _optSrcComp != null && InScriptParseContext() && _optSrcComp.IsLocalName( GetTokenText(), out storageIndex ) ) {
            // Source columns only get a dummy value; with evaluation on, an error is set and
            // result stays null.
            listItemType = GetLocalType( _optSrcComp, storageIndex );
            if ( EvalOff() ) {
              result = Value.DummyValue( listItemType );
            } else {
              // FWIW, we should presently never come our way.
              SetError( EvmeDex.Core.Assembler.Properties.Resources.DA_NO_COLUMN_SUPPORTED_YET, GetTokenRange() );
            }
            GetNextToken( true );
          } else {
            // ParseVariableName may return null, and result then stays null, which ends the method
            // at the check below.
            variable = ParseVariableName( ( CompMask.M_COMPUTED_VAR | CompMask.M_TABLE_VAR | CompMask.M_ALL_VARIABLES | CompMask.M_STATIC_TEXT_VAR | CompMask.M_RECORD_VAR ) );
          }

          if ( variable != null ) {
            AnswerUsage usage = AnswerUsage.Referenced;

            if ( _formProc.GetSpecificType() == FORMPROC_SPECIFIC_TYPE.FST_HFT || variable.CompType == CompType.multChoiceVarType ) {
              usage |= AnswerUsage.Tested;
            }

            result = ParseVariableReference( variable, indices, out manualIndex, out IDText, true, usage );
          }

          // A name that gave no value, or a parse that has stopped, ends the method here, before
          // ScanToFieldEnd.
          if ( result == null || !ContParsing() ) {
            result = null;
            return;
          }

          // Handles a few cases with variable name fields
          // ParseVariableReference will handle following for table variables.
          // 1) "<<{Question}>>"
          // 2) "<<{Question}}"                    Syntax error
          // 3) "<<{Condition}. ..."               Part of an annoying behavior of the parser reporting errors twice (when checking scripts)
          // 4) "<<Question>>"                     Plain old merge field
          // 5) <<Question.2.5>>                   Plain old merge field with a reference
          if ( _token != Token.closeDoubleAngleTkn && _token != Token.endOfSrcTkn && _token != Token.colonTkn ) {
						// Any token other than >>, end of source or a colon after the name means
						// the field is an expression such as <<Price * 2>>. The scanner is rewound
						// to position 0 and the whole field is parsed again, including a leading
						// LIST.
						SetScanPosition( 0 );  // we want to reparse the current token as an expression
						GetNextToken( true );
						wantsList = ( _token == Token.listTkn );
						if( wantsList ) {
							GetNextToken( true );
						}			
						tokenStart = GetTokenStart();
						// Clearing result is what sends control into the expression branch below;
						// variable and IDText are cleared so the later merge checks do not test
						// the discarded name.
						result = null;
						variable = null;
						IDText = null;
						listItemType = ValType.Unanswered;

						// Let expression parser figure it out.
						_scriptInsertObject = string.Empty;
						_scriptInsertType = InsertType.noInsert;
						_scriptInsertOptions = INSERT_FILE_OPTIONS.KEEP_NONE;
          } else if ( _formProc.GetClass() == FORMPROC_CLASS.FC_GRAPHIC ) {
            // Only a clean variable-only field on a graphic form is reported to
            // OnParseFormMergeField.
            OnParseFormMergeField( variable, indices );
          }
        }

        // Reached when no variable could be read, or when the field was rewound for expression
        // parsing.
        if ( result == null ) {
          // We couldn't parse a variable out of the merge field data; parse an expression.
          int tokenStart2 = GetTokenStart();
          result = Expression( ValType.Undefined );
          // Record and record-list results are always dropped; the error is set only while
          // evaluating, so a non-evaluating pass drops them silently.
          if ( result != null && result.Type() == ValType.Record ) {
            if ( EvalOn() ) {
              SetError( Resources.CANNOT_MERGE_RECORD_VALUE, ScriptRange.Create( tokenStart2, GetPrevTokenEnd() ) );
            }
            result = null;
          }

          if ( result != null && result.Type() == ValType.RecordList ) {
            if ( EvalOn() ) {
              SetError( Resources.CANNOT_MERGE_RECORD_LIST_VALUE, ScriptRange.Create( tokenStart2, GetPrevTokenEnd() ) );
            }
            result = null;
          }
        }
        
        // The LIST keyword must match the result kind: a list needs LIST, and a scalar must not
        // have it. An unanswered result passes either way.
        if ( result != null && result.Type() != ValType.Unanswered && Value.IsListType( result.Type() ) && !wantsList ) {
          if ( EvalOn() ) {
            SetError( Resources.CANNOT_MERGE_LIST_VALUE_WITHOUT_LIST_KEYWORD, 
              ScriptRange.Create( tokenStart, GetPrevTokenEnd() ), 
              Value.ValueName( result.Type() ),
              "LIST" );
          }
          // For example, with a text-list variable Names, <<Names>> fails here while <<LIST
          // Names>> passes; an unanswered Names passes either form.
          result = null;
        }

        if ( result != null && result.Type() != ValType.Unanswered && !Value.IsListType( result.Type() ) && wantsList ) {
          if ( EvalOn() ) {
            SetError( Resources.CANNOT_MERGE_SCALAR_VALUE_WITH_LIST_KEYWORD, 
              ScriptRange.Create( tokenStart, GetPrevTokenEnd() ), 
              Value.ValueName( result.Type() ),
              "LIST");
          }
          // The reverse case: <<LIST Title>> for a text variable Title reports the value's type
          // name and the keyword.
          result = null;
        }
      }

      // If we didn't use the expression result but we inserted something we need to mark the form
      if ( result != null ) {
        // A non-null result together with a packet type other than noInsert means the expression
        // requested an insert; outside markup insert mode that request is carried out instead of a
        // merge.
        if ( !InMarkupInsertMode() && _scriptInsertType != InsertType.noInsert ) {
          if ( GetRepeatStackDepth() > 0 ) {
            // Inserts inside a REPEAT are rejected, with no source position for the error.
            SetError( EvmeDex.Core.Assembler.Properties.Resources.DA_INSERT_IN_REPEAT, NO_SCANNER_POS );
          } else {
            if ( _formProc.GetClass() == FORMPROC_CLASS.FC_GRAPHIC ) {
              // Graphic forms accept only a generic file insert without the IMAGE_FILE option;
              // anything else is an error here.
              if ( _scriptInsertType != InsertType.genericFile || ( _scriptInsertOptions & INSERT_FILE_OPTIONS.IMAGE_FILE ) != 0 ) {
                SetError( EvmeDex.Core.Assembler.Properties.Resources.INS_INVALID_GRAPHICAL_FORM_INSERT, NO_SCANNER_POS );
              }
            }

            if ( EvalOn() && InHiddenFieldInsertMode() && _formProc.GetClass() == FORMPROC_CLASS.FC_TEXT ) {
              // Insert a hidden field.
              if ( _formProc.GetSpecificType() == FORMPROC_SPECIFIC_TYPE.FST_RTF ||
                  _formProc.GetSpecificType() == FORMPROC_SPECIFIC_TYPE.FST_DOCX ||
                  _formProc.GetSpecificType() == FORMPROC_SPECIFIC_TYPE.FST_WML ) {
                // For RTF, DOCX and WML text forms in template assembly or preview, the insert is
                // also recorded as a hidden field whose text is rebuilt from the packet.
                if ( GetFormProcMode() == FormProcMode.BASED_ON_TEMPLATE_ASSEMBLY || GetFormProcMode() == FormProcMode.Preview ) {
                  string scriptText = "INSERT";
                  scriptText += " \"";
                  scriptText += _scriptInsertObject;
                  scriptText += "\"";
                  // Example: object a.rtf with KEEP_HEADER gives INSERT "a.rtf" KEEP HEADER *.
                  // KEEP options win over IMAGE because of the else-if, and a text literal adds a
                  // second asterisk, giving **.
                  if ( ( _scriptInsertOptions & ( INSERT_FILE_OPTIONS.KEEP_HEADER | INSERT_FILE_OPTIONS.KEEP_FOOTER ) ) != 0 ) {
                    scriptText += " ";
                    scriptText += "KEEP";
                    if ( ( _scriptInsertOptions & INSERT_FILE_OPTIONS.KEEP_HEADER ) != 0 ) {
                      scriptText += " ";
                      scriptText += "HEADER";
                    }
                    if ( ( _scriptInsertOptions & INSERT_FILE_OPTIONS.KEEP_FOOTER ) != 0 ) {
                      scriptText += " ";
                      scriptText += "FOOTER";
                    }
                  } else if ( ( _scriptInsertOptions & INSERT_FILE_OPTIONS.IMAGE_FILE ) != 0 ) {
                    scriptText += " ";
                    scriptText += "IMAGE";
                  }
                  scriptText += " ";
                  scriptText += '*';
                  if ( _scriptInsertType == InsertType.textLiteral ) {
                    scriptText += '*';
                  }
                  InsertHiddenFormField( scriptText );
                  // The form position after the hidden field is stored in _marker.
                  _formProc.GetPos( _marker );
                }
              }
            }
          }

          if ( ContParsing() ) {
            // When parsing a template, ProcessInsert raises the insert events; otherwise the
            // object string itself is inserted into the form as text.
            if ( ParsingTemplate() ) {
              // We are parsing a template, fire events from within the insert construct.
              ProcessInsert( _scriptInsertType, _scriptInsertObject, _scriptInsertOptions );
            } else {
              // We are parsing a form, probably the call is a script component sensitive to parse purpose.
              InsertFormText( _scriptInsertObject, false, null );
            }
          }

          // The packet is cleared after it has been used, so the next field starts with noInsert.
          _scriptInsertObject = string.Empty;
          _scriptInsertType = InsertType.noInsert;
          _scriptInsertOptions = INSERT_FILE_OPTIONS.KEEP_NONE;
        } else {
          if ( EvalOn() ) {
            // Check validity of merging.
            if ( variable != null && variable.CompType == CompType.recordVarType && IDText == null ) {
              SetError( Resources.CANNOT_MERGE_RECORD_VARIABLE, GetTokenRange() );
              result = null;
            } else if ( variable != null && variable.CompType == CompType.tableVarType && IDText == null ) {
              SetError( Resources.CANNOT_MERGE_TABLE_VARIABLE, GetTokenRange() );
              result = null;
            } else if ( result != null && result.Type() == ValType.Record ) {
              SetError( Resources.CANNOT_MERGE_RECORD_VALUE, GetTokenRange() );
              result = null;
            } else if ( result != null && result.Type() == ValType.RecordList ) {
              SetError( Resources.CANNOT_MERGE_RECORD_LIST_VALUE, GetTokenRange() );
              result = null;
            }

            if ( result != null ) {
              // A variable of type DataBase has the field's value replaced through
              // UpdateFieldWithValue rather than having new text inserted.
              if ( variable != null && variable.ValType == ValType.DataBase ) {
                // Merging into a citation.  We don't want to insert this one but rather substitute.
                UpdateFieldWithValue( result, variable, IDText, listItemType, indices, manualIndex );
              } else {
                InsertFormattedMergeText( result, variable, IDText, listItemType, indices, manualIndex );
              }
            }
          }

          // result is cleared on both the merge path and the rejected path; the method does not
          // pass it on.
          result = null;
        }
      }
    
      // Moves the scanner to the end of the field whatever was consumed, so trailing tokens after
      // an accepted value are skipped.
      ScanToFieldEnd();
    }    

    /// <summary>
    /// The base class handles the dot command first; in markup insert mode the markup is then
    /// inserted as generic markup, but only when parsing continues and evaluation is on.
    /// </summary>
    protected override void DotCommandField( ) {
      base.DotCommandField();

      if ( ContParsing() && EvalOn() && InMarkupInsertMode() ) {
        InsertGenericMarkup();
      }
    }

    /// <summary>
    /// For an expression component, which holds a choice's parameters, an empty script returns
    /// null. Otherwise _localVals is replaced by the component's own locals, or null when it has
    /// none, so that locals of the enclosing script cannot be seen, and it is restored after
    /// base.Script. Any other component with an empty script gets NoneValue for a multiple-choice
    /// type or UnansweredValue otherwise, and base.Script is not called.
    /// </summary>
    protected override Value Script( IScriptComponent scriptComp, ParsePurposeType parsePurpose = ParsePurposeType.UndefinedPurpose ) {
      if ( scriptComp.CompType == CompType.expressionType ) { // We're processing the paramaters of a choice.
        // Calculate them once before processing.
        if ( string.IsNullOrEmpty( scriptComp.Script ) ) {
          return null;
        }

        // We've got to watch out for local parameters, as each choice can have its own
        // parameters that are initialized here.
        LocalValues saveLocals = _localVals;
        _localVals = scriptComp.HasLocalVars() ? new LocalValues( scriptComp, false ) : null;

        Value result = base.Script( scriptComp, parsePurpose );

        _localVals = saveLocals;

        return result;
      } else {
        if ( string.IsNullOrEmpty( scriptComp.Script ) ) {
          if ( scriptComp.ValType == ValType.MultipleChoice ) {
            return new NoneValue();
          } else {
            return new UnansweredValue();
          }
        }

        // Let the base class, CParser, do it's thing
        return base.Script( scriptComp, parsePurpose );
      }
    }

    /// <summary>
    /// Runs a computed variable's statements and then normalises _compVarResult and _compVarType. A
    /// script that started with no pending insert but requested one while also producing a typed
    /// result is an error, because it both inserts and merges. A multiple-choice variable that was
    /// never assigned gets NoneValue. A result that is still Undefined becomes NoneValue or
    /// UnansweredValue according to the variable's type. A parse that stopped leaves a null result
    /// and an Undefined type.
    /// </summary>
    protected override void CompVarScript( ComputedVariable compVar ) {
      // Reset the compiled script text.
      InsertType idtSaved = _scriptInsertType;

      bool savedcCompVarAssigned = _compVarAssigned;
      // The saved flag is restored at the end, so a computed variable evaluated inside another one
      // does not change the outer script's assignment check.
      _compVarAssigned = false;  // Check to see if it's assigned within this script.
      
      Statements();
      if ( ContParsing() ) {
        if ( idtSaved == InsertType.noInsert && _scriptInsertType != InsertType.noInsert && _compVarType != ValType.Undefined ) {
          SetError( EvmeDex.Core.Assembler.Properties.Resources.DA_INSERT_OR_MERGE, ScriptRange.Empty );
          _compVarResult = null;
          _compVarType = ValType.Undefined;
        } else if ( !_compVarAssigned && compVar.ValType == ValType.MultipleChoice ) {
          _compVarResult = new NoneValue();
          _compVarType = ValType.MultipleChoice;
        } else if ( _compVarType == ValType.Undefined ) {
          if ( compVar.ValType == ValType.MultipleChoice ) {
            _compVarResult = new NoneValue();
            _compVarType = ValType.MultipleChoice;
          } else {
            _compVarResult = new UnansweredValue();
            _compVarType = ValType.Unanswered;
          }
        }
      } else {
        _compVarResult = null;
        _compVarType = ValType.Undefined;
      }

      _compVarAssigned = savedcCompVarAssigned;
    }

    /// <summary>
    /// Builds the new value for a table variable: the existing records when curVal is a RecordList
    /// (an unanswered value starts an empty list), followed by one new record. The record's fields
    /// follow the table's field order, and any supplied fields that the table does not define are
    /// ignored. It returns null for a table with no fields, a type mismatch (which also sets an
    /// error), a key that is missing or unanswered, or a record with no answered field.
    /// </summary>
    private RecordListValue AppendRecordValue( TableVariable tableVariable, Value curVal, RecordValue recordVal, ScriptRange exprRange ) {
      // Returns the table list on success, nil on failure.

      int fieldCount = tableVariable.FieldsCount;
      if ( fieldCount == 0 ) {
        return null;
      }

      List<Value> tableList = new List<Value>();
      List<RecordFieldValue> newRecordFields = new List<RecordFieldValue>();
      bool addedNonBlankValue = false;

      if ( curVal.Type() == ValType.RecordList ) {
        tableList.AddRange( ( RecordListValue )curVal );
      }

      for ( int i = 0; i < fieldCount; ++i ) {
        RecordFieldDef fieldDef = tableVariable.Fields[ i ];
        string fieldName = fieldDef.Name;
        ValType fieldType = fieldDef.Type;
        bool isKey = fieldDef.IsKey;

        if ( recordVal.TryGetFieldRecordValue( fieldName, out RecordFieldValue newRecordFieldVal ) ) {
          ValType valType = newRecordFieldVal.FieldType;

          // An unanswered value is accepted for any non-key field; any other type has to match the
          // field's definition exactly.
          if ( valType == fieldType || valType == ValType.Unanswered ) {
            if ( isKey && newRecordFieldVal.Value.Type() == ValType.Unanswered ) {
              // May not specify NULL for key values, and must specify values for those
              // keys which don't automatically increment.
              return null;
            }

            newRecordFields.Add( newRecordFieldVal );
            // Only a value whose type matches the field counts as answered. Example: with key Id
            // (Number) and Name (Text), {Id: 5} is appended, while {Name: "x"} returns null
            // because the key is missing.
            addedNonBlankValue = addedNonBlankValue || newRecordFieldVal.Value.Type() == fieldType;
          } else {
            SetError( Resources.COLUMN_WRONG_TYPE, exprRange, fieldName, tableVariable.Name, Value.ValueName( fieldType ), Value.ValueName( valType ) );
            return null;
          }
        } else {
          // Must specify values for the key fields.
          if ( isKey ) {
            return null;
          }
        }
      }

      if ( addedNonBlankValue ) {
        tableList.Add( new RecordValue( newRecordFields ) );
      } else {
        return null;
      }

      return new RecordListValue( tableList );
    }

    /// <summary>
    /// Parses ADD value TO name. A text value adds an option to a multiple-choice variable's shadow
    /// component; a record value is appended to a table variable. Locals, parameters and source
    /// columns are rejected as targets. An unanswered value passes the type checks but changes
    /// nothing.
    /// </summary>
    protected override void AddStatement() {
      // Get the value to be added to the variable
      GetNextToken( true );
      int valueRangeStart = GetTokenStart();
      Value addVal = Expression( ValType.Undefined );

      if ( addVal != null ) {
        if ( _token != Token.toTkn ) {
          SetSyntaxError( Token.toTkn, "TO" );
        } else {
          ScriptRange valueRange = ScriptRange.Create( valueRangeStart, GetPrevTokenEnd() );
          // The value type limits the target: text (an option) needs a choice variable, a
          // record needs a table, and anything else may go to either. This only shapes the error
          // text.
          CompMask allowableCompMask = ( addVal.Type() == ValType.Text ? CompMask.M_MULT_CHOICE_VAR : ( addVal.Type() == ValType.Record ? CompMask.M_TABLE_VAR : ( CompMask.M_MULT_CHOICE_VAR | CompMask.M_TABLE_VAR ) ) );

          GetNextToken( true );

          if ( _token != Token.identTkn ) {
            SetSyntaxError( GetCompExpectedText( allowableCompMask ) );
          } else if ( _localVals != null && InScriptParseContext() && _localVals.IsLocalName( GetTokenText(), out bool isParam, out int storageIndex ) ) {
            SetError( isParam ? Resources.DA_NO_PARAMS_EXPECTED : Resources.DA_NO_LOCALVARS_EXPECTED, GetTokenRange() );
          } else if ( _optSrcComp != null && InScriptParseContext() && _optSrcComp.IsLocalName( GetTokenText(), out int colStorageIndex ) ) {
            SetError( Resources.DA_NO_COLUMN_EXPECTED, GetTokenRange() );
          } else if ( GetComponent( GetTokenText(), CompMask.M_TABLE_VAR ) is TableVariable tableVariable ) {
            if ( addVal.Type() != ValType.Unanswered && addVal.Type() != ValType.Record ) {
              SetError( Resources.WRONG_EXPR_TYPE1, valueRange, Value.ValueName( addVal.Type() ), Value.ValueName( ValType.Record ) );
            } else {
              // CanAppendRecordValue checks the record against the table before any index is
              // parsed; its message becomes the error for the value's range.
              if ( addVal.Type() == ValType.Record && !CanAppendRecordValue( tableVariable, ( RecordValue )addVal, out string error ) ) {
                SetError( error, valueRange );
              } else {
                Variable destVariable = tableVariable;
                int tokenEnd = GetTokenEnd();

                GetNextToken( true );

                RepeatPtrStack indices = new RepeatPtrStack();
                bool manualIndex = false;
                // A parenthesis counts as a manual index only on the same text line as the name;
                // with a manual index, the value is not modified.
                if ( _token == Token.leftParenTkn && IsOnSameTextLine( tokenEnd, GetTokenStart() ) ) {
                  if ( !ParseManualIndex( indices, ref manualIndex ) ) {
                    return;
                  }
                } else if ( EvalOn() ) {
                  GetRepeatIndices( destVariable, indices );
                }

                // Only record adds are evaluated; the current value is fetched without marking the
                // answer as tested.
                if ( EvalOn() && !manualIndex && addVal.Type() == ValType.Record ) {
                  Value destValue = GetValuePtr( destVariable, indices, AnswerUsage.NotTested );

                  // See if the variable name has an index which makes it ambiguous which
                  // variable's value is to be modified.
                  try {
                    // A destination that is neither unanswered nor a record list, a null
                    // destination, or a failed append leaves the variable as it was.
                    if ( HasNoIndexConflicts( tableVariable, destValue, ( RecordValue )addVal ) ) {
                      // This should reduce destVal to an l-value.
                      if ( destValue != null ) {
                        // Blank variables will have NULL destination values.
                        if ( destValue.Type() == ValType.Unanswered || destValue.Type() == ValType.RecordList ) {
                          Value assignVal = AppendRecordValue( tableVariable, destValue, ( RecordValue )addVal, valueRange );
                          if ( assignVal != null ) {
                            AssignVarLValue( destVariable, indices, manualIndex, assignVal );
                          }
                        }
                      }
                    }
                  }
                  catch ( Exception e ) {
                    // Any exception thrown during the append is turned into an unexpected-error
                    // message on the value's range, so parsing can carry on.
                    SetError( String.Format( EvmeDex.Core.Assembler.Properties.Resources.Assembly_Error_Unexpected, e.Message ), valueRange );
                  }
                }
              }
            }
          } else {
            MultipleChoiceVariable choiceVariable = ( MultipleChoiceVariable )GetComponent( GetTokenText(), CompMask.M_MULT_CHOICE_VAR );

            if ( choiceVariable == null ) {
              string errorStr = BuildSyntaxErrorMsg( Token.identTkn );
              errorStr += GetCompExpectedText( allowableCompMask );
              SetError( errorStr, GetTokenRange() );
            } else if ( addVal.Type() != ValType.Unanswered && addVal.Type() != ValType.Text ) {
              SetError( Resources.WRONG_EXPR_TYPE1, valueRange, Value.ValueName( addVal.Type() ), Value.ValueName( ValType.Text ) );
            } else {
              // Options are added to the shadow component, not to choiceVariable. The shadow is
              // created from the variable and registered in the variable's library on the first
              // ADD, and the same shadow is found and reused by later statements.
              MultipleChoiceVariable shadowComp = ( MultipleChoiceVariable )GetShadowComponent( GetTokenText(), CompMask.M_MULT_CHOICE_VAR );

              if ( shadowComp == null ) {
                if ( choiceVariable == null ) {
                  string errorStr = BuildSyntaxErrorMsg( Token.identTkn );
                  errorStr += GetCompExpectedText( allowableCompMask );
                  SetError( errorStr, GetTokenRange() );
                } else {
                  shadowComp = new MultipleChoiceVariable( choiceVariable, false );

                  if ( shadowComp == null || !AddShadowComponent( shadowComp, choiceVariable.CompLib ) ) {
                    SetError( Resources.OUT_OF_MEMORY, GetTokenRange() );
                    shadowComp = null;
                  }
                }
              }

              if ( shadowComp != null && EvalOn() && addVal.Type() == ValType.Text ) {
                // GetText can return '\0's
                string optionName = ( ( TextValue )addVal ).GetText();
                // Text may carry its own prompt after the first bar: "Red|Bright red" gives the
                // name Red and the prompt Bright red. Without a bar, the prompt is copied from a
                // defined option whose name matches, ignoring case, or is left empty.
                int barIndex = optionName.IndexOf( '|' );
                string optionPrompt = string.Empty;
                if ( barIndex != -1 ) {
                  optionPrompt = optionName.Substring( barIndex + 1, optionName.Length - ( barIndex + 1 ) );
                  optionName = optionName.Substring( 0, barIndex );
                } else {
                  for ( int i = 0; i < choiceVariable.OptionsCount; ++i ) {
                    if ( optionName.Equals( choiceVariable.Options[ i ].Name, StringComparison.OrdinalIgnoreCase ) ) {
                      optionPrompt = choiceVariable.Options[ i ].Prompt;
                      break;
                    }
                  }
                }
                // An empty name, as in "|Prompt", adds no option.
                if ( !string.IsNullOrEmpty( optionName ) ) {
                  shadowComp.AddOption( new Option( optionName, optionPrompt ) );
                }
              }
            }

            //	Get past the variable name.
            GetNextToken( true );
          }
        }

        addVal = null;
      }
    }

    /// <summary>
    /// The whole ASK statement is handled by ParseAsk.
    /// </summary>
    protected override void AskStatement() {
      // Ask statement
      ParseAsk();
    }

    /// <summary>
    /// The whole ASSEMBLE statement is handled by ParseAssemble.
    /// </summary>
    protected override void AssembleStatement() {
      ParseAssemble();
    }

    /// <summary>
    /// Parses CLEAR name for a table or multiple-choice variable and rejects locals, parameters and
    /// source columns. A table variable is set to UnansweredValue, but only while evaluating,
    /// without a manual index and with an existing destination. A choice variable has all options
    /// removed from its shadow component, which is created and registered first if it does not
    /// exist yet.
    /// </summary>
    protected override void ClearStatement() {
      GetNextToken( true );
      if ( _token != Token.identTkn ) {
        SetSyntaxError( GetCompExpectedText( CompMask.M_MULT_CHOICE_VAR | CompMask.M_TABLE_VAR ) );
        return;
      }

      bool isParam;
      int storageIndex;
      int colStorageIndex;
      if ( _localVals != null && InScriptParseContext() && _localVals.IsLocalName( GetTokenText(), out isParam, out storageIndex ) ) {
        SetError( isParam ? Resources.DA_NO_PARAMS_EXPECTED : Resources.DA_NO_LOCALVARS_EXPECTED, GetTokenRange() );
      }
      else if ( _optSrcComp != null && InScriptParseContext() && _optSrcComp.IsLocalName( GetTokenText(), out colStorageIndex ) ) {
        SetError( Resources.DA_NO_COLUMN_EXPECTED, GetTokenRange() );
      }
      else if ( GetComponent( GetTokenText(), CompMask.M_TABLE_VAR ) is TableVariable tableVariable ) {
        Variable destVariable = tableVariable;
        int tokenEnd = GetTokenEnd();

        GetNextToken( true );

        RepeatPtrStack indices = new RepeatPtrStack();
        bool manualIndex = false;
        // The same rule as in ADD applies: the parenthesis must be on the name's line to be read
        // as a manual index, and a manual index leaves the table unchanged.
        if ( _token == Token.leftParenTkn && IsOnSameTextLine( tokenEnd, GetTokenStart() ) ) {
          if ( !ParseManualIndex( indices, ref manualIndex ) ) {
            return;
          }
        } else if ( EvalOn() ) {
          GetRepeatIndices( destVariable, indices );
        }

        if ( EvalOn() && !manualIndex ) {
          Value destValue = GetValuePtr( destVariable, indices, AnswerUsage.NotTested );

          if ( destValue != null ) {
            destValue = new UnansweredValue();
            AssignVarLValue( destVariable, indices, manualIndex, destValue );
          }
        }
      }
      else {
        MultipleChoiceVariable choice = ( MultipleChoiceVariable )GetShadowComponent( GetTokenText(), CompMask.M_MULT_CHOICE_VAR );

        if ( choice == null ) {
          MultipleChoiceVariable choiceVariable = ( MultipleChoiceVariable )GetComponent( GetTokenText(), CompMask.M_MULT_CHOICE_VAR );

          if ( choiceVariable == null ) {
            string error = BuildSyntaxErrorMsg( Token.identTkn );
            error += GetCompExpectedText( CompMask.M_MULT_CHOICE_VAR | CompMask.M_TABLE_VAR );
            SetError( error, GetTokenRange() );
          } else {
            choice = new MultipleChoiceVariable( choiceVariable, false );
            if ( choice == null || !AddShadowComponent( choice, choiceVariable.CompLib ) ) {
              SetError( Resources.OUT_OF_MEMORY, GetTokenRange() );
              choice = null;
            }
          }
        }

        if ( choice != null && EvalOn() ) {
          // Only the shadow's options are cleared; choiceVariable is only used to create the
          // shadow.
          choice.ClearOptions();
        }

        //	Get past the variable name.
        GetNextToken( true );   
      }
    }

    /// <summary>
    /// DecrementStatement is handled entirely by ParseIncrementDecrement.
    /// </summary>
    protected override void DecrementStatement() {
      ParseIncrementDecrement();
    }    

    #endregion
  }
}
