/*
 * Translates script statements and references into JavaScript text appended to _invStrm, reading
 * tokens one at a time through GetNextToken and _token. Each Emit method checks the current tokens
 * and writes runtime calls such as $.Inc, $.GV or $.Ins. On bad input it reports through SetError
 * or SetSyntaxError and returns early, so callers check ContParsing() before going on. Variable
 * references may carry a same-line bracket index, built by EmitManualIndex from Number-typed
 * EmitExpression calls, and a record field, built by EmitRecordFieldName. Insert and assemble
 * resolve file paths relative to the current parse item and record dependencies, with unresolved
 * files going to MissingFiles and trigger dates to TriggerFiles.
 */
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Parser.Properties;
using EvmeDex.Platform.Utility;
using System;
using System.IO;

namespace EvmeDex.Platform.Parser {
	/// <summary>
	/// Provides functionality for translating script to JavaScript.
	/// </summary>
	public partial class TranslateToJavascriptParser : TranslationParser {

		/// <summary>
		/// Emits code for an increment or decrement expression.
		/// </summary>
		private void EmitIncrementDecrement() {
			// The operator token is kept because GetNextToken overwrites _token; the ++/-- or
			// Inc/Dec choice is made later from op.
			Token op = _token;
			GetNextToken(true);

			// check for local variable
			bool bfound;
			int index;
			Variable var;
			int varEnd;
			// Script locals are tried first and need a non-null _scriptComp and script parse
			// context; they compile to a plain prefix operator on the local's identifier, such as
			// "++ident;", instead of a runtime call.
			if(_scriptComp != null && _token == Token.identTkn && InScriptParseContext() && _scriptComp.IsLocalName(this.GetTokenText(), out bfound, out index)) {
				// someone asked for a local variable
				ValType vt = _scriptComp.GetLocalType(bfound, index);
				// Only Number locals can be stepped; any other type gets an
				// expected-number-variable error and nothing is written.
				if(vt != ValType.Number) {
					string sError = BuildSyntaxErrorMsg(Token.varTkn, null);
					sError += GetCompExpectedText(CompMask.M_NUMBER_VAR);
					SetError(sError, GetTokenRange());
					return;
				}

				string ident = this.GetLocalIdent(bfound, index);
				if(op == Token.incrementTkn) {
					_invStrm.Append("++");
				} else {
					_invStrm.Append("--");
				}
				_invStrm.Append(ident, ";", NEWL());
				// Consumes the local's name so the caller sees the token after the statement.
				GetNextToken(true);
				return;
			}

			// check for optional source column
			int column;
			// A column name of the optional source component is rejected here, since only
			// variables can be incremented or decremented.
			if(this._optSrcComp != null && _token == Token.identTkn && InScriptParseContext() && this._optSrcComp.IsLocalName(this.GetTokenText(), out column)) {
				SetError(Resources.DA_NO_COLUMN_EXPECTED, GetTokenRange());
				return;
			}				
			
			// Otherwise the name must resolve to a number variable; a null result ends the method
			// with nothing written.
			var = ParseVariableName(CompMask.M_NUMBER_VAR);
			if(var == null) {
				return;
			}
			ProcessComponentReference(var);
			if(op == Token.incrementTkn) {
				_invStrm.Append("$.Inc(\"");
			} else {
				_invStrm.Append("$.Dec(\"");
			}
			
			// The variable's end offset is kept so that a '[' counts as an index only when it
			// starts on the same text line; a bracket on a later line is left for the caller.
			varEnd = GetTokenEnd();
			GetNextToken(true);
			// With an index the output is $.Inc("name",[i]); because EmitManualIndex writes the
			// brackets itself; without one it is $.Inc("name");.
			if (_token == Token.leftSqrBrktTkn && IsOnSameTextLine(varEnd, GetTokenStart())) {
				_invStrm.Append(EscapeName(var));
				_invStrm.Append(@""",");
				EmitManualIndex();
				_invStrm.Append(");", NEWL());
			} else {
				_invStrm.Append(EscapeName(var));
				_invStrm.Append(@""");", NEWL());
			}
		}

		/// <summary>
		/// Emits code for a variable modifier expression (e.g. HIDDEN variable, REQUIRED).
		/// </summary>
		/// <param name="token">The token we're modifying (e.g. HIDDEN, NOT_HIDDEN, REQUIRED, etc.)</param>
		/// <param name="comp">The component we're modifying.</param>
		private void EmitVariableModifier(Token token, Component comp) {
			// Gray and ungray share one call that differs only by the boolean argument, and hide
			// and show do the same; a token outside these cases writes nothing.
			switch (token) {
				case Token.grayTkn:
				case Token.ungrayTkn:
					_invStrm.Append("$.Gry(\"", EscapeName(comp), @""",");
					_invStrm.Append(token == Token.grayTkn);
					_invStrm.Append(");", NEWL());
					break;
				case Token.hideTkn:
				case Token.showTkn:
					_invStrm.Append("$.Hid(\"", EscapeName(comp), @""",");
					_invStrm.Append(token == Token.hideTkn);
					_invStrm.Append(");", NEWL());
					break;
				case Token.requireTkn:
					_invStrm.Append("$.Req(\"", EscapeName(comp), @""");", NEWL());
					break;
			}
			// Runs after the switch for every token, including one that matched no case.
			ProcessComponentReference(comp);
		}

		/// <summary>
		/// Emits code for an insert statement.
		/// </summary>
		private void EmitInsert() {
			// Read before any token is consumed; it selects which parse item path the file is
			// resolved against and skips the checks that apply only to templates.
			bool isPart = IsTranslatingPart();
			GetNextToken(false);
			if (_token == Token.noTkn) {
				SetError(Resources.CPT_NOT_ALLOWED_IN_SERVER, GetTokenRange(), Resources.CLAUSES_AND_LIBRARIES);
				return;
			}
			if (_token != Token.identTkn && _token != Token.textTkn) {
				SetSyntaxError(Resources.DA_EXPECT_PATHNAME);
				return;
			}
			string varPath = GetTokenText();
			// A name wrapped in angle brackets, such as "<X>", is rejected with an
			// expected-text-variable error.
			if (varPath.Length > 1 && varPath[0] == '<' && varPath[varPath.Length - 1] == '>') {
				//removeing <,>, and indirect reference symbols
				varPath = varPath.Substring(1, varPath.Length - 2);
				SetSyntaxError(GetCompExpectedText(CompMask.M_TEXT_VAR));
				return;
			}
			// A bare identifier with no dot inserts a variable's value; a text token or dotted
			// name is handled as a file path below.
			if (_token == Token.identTkn && !varPath.Contains(".")) {
				// Writes $.PsU(); then $.InV( value , merge ); then $.PpU();, and the closing part
				// is written only while ContParsing() is true.
				_invStrm.Append("$.PsU();", NEWL());
				_invStrm.Append("$.InV(");

				// Check for local variable
				bool bfound;
				int iIndex;
				// Lookup order is script local, then a column of the optional source, then a
				// component variable, and the first match wins.
				if ( (this._scriptComp != null ) && (this._token == Token.identTkn) && this.InScriptParseContext() && this._scriptComp.IsLocalName(varPath, out bfound, out iIndex)) {
					ValType vt = this._scriptComp.GetLocalType(bfound, iIndex);
					// Only Text and MultipleChoice locals can be inserted; other types get an
					// expected-computed-variable error.
					if(vt == ValType.Text || vt == ValType.MultipleChoice) {
						this._invStrm.Append(this.GetLocalIdent(bfound, iIndex));
						GetNextToken(true);
					} else {
						string sError = BuildSyntaxErrorMsg(Token.varTkn, null);
						sError += GetCompExpectedText(CompMask.M_COMPUTED_VAR);
						SetError(sError, GetTokenRange());
					}
				} else if ((this._optSrcComp != null) && (this._token == Token.identTkn) && this.InScriptParseContext() && this._optSrcComp.IsLocalName(varPath, out iIndex)) {
					// A column of the optional source records the source component and, for record
					// components, the column; for a Dialog it records the component of the same
					// name.
					ProcessComponentReference(this._optSrcComp, this._optSrcCompLocation);
					IRecordComponent rtbl = this._optSrcComp as IRecordComponent;
					if(rtbl != null) {
						ProcessColumnReference(rtbl, this._optSrcCompLocation, varPath);
					} else if(this._optSrcComp is Dialog) {
						ProcessComponentReference(this.GetComponent(varPath, CompMask.M_ALL_VARIABLES | CompMask.M_CLAUSE_VAR | CompMask.M_CLAUSE_VAR));
					}
					ValType vt = this.GetLocalType(this._optSrcComp, iIndex);
					if(vt == ValType.Text || vt == ValType.MultipleChoice) {
						this._invStrm.Append(this.GetLocalColumnIdent(iIndex));
						// The column index is collected only when the _optSrcCompColumns list
						// exists.
						if(this._optSrcCompColumns != null) {
							this._optSrcCompColumns.Add(iIndex);
						}
						GetNextToken(true);
					} else {
						string sError = BuildSyntaxErrorMsg(Token.varTkn, null);
						sError += GetCompExpectedText(CompMask.M_COMPUTED_VAR);
						SetError(sError, GetTokenRange());
					}
				} else {
					Variable var = ParseVariableName(CompMask.M_STATIC_TEXT_VAR | CompMask.M_COMPUTED_VAR | CompMask.M_TEXT_VAR);
					if (var != null) {
						// Computed variables must be Text-valued; other variables go through
						// EmitVariableReference with mergeRef true, so multiple-choice values keep
						// their type.
						if (var.CompType == CompType.compVarType && var.ValType != ValType.Text) {
							SetError(Resources.INS_NON_TEXT_COMPUTED_VARIABLE, GetTokenRange());
						} else {
							EmitVariableReference(var, true);
						}
					}
				}
				if(this.ContParsing()) {
					// The merge flag defaults to true and is written as the second $.InV argument.
					bool fMerge = true;
					if(this._token == Token.noTkn) {
						do {
							GetNextToken(true);
							if(this._token!=Token.noTkn && this._token!=Token.noTkn) {
								break;
							}
							
						} while(this.ContParsing());
					} else if(this._token == Token.noTkn) {
						fMerge = false;
						GetNextToken(true);
					}
					_invStrm.Append(",");
					_invStrm.Append(fMerge);
					_invStrm.Append(");", NEWL());
					_invStrm.Append("$.PpU();", NEWL());
				}
			} else {
				// The range is taken now so later errors point at the path token, not at whatever
				// token follows.
				ScriptRange range = GetTokenRange();
				string filename;
				string switches;
				string err;
				// IsValidFileReference splits the reference into a file name and switches; insert
				// accepts no switches.
				if (!Util.IsValidFileReference(varPath, out filename, out switches, out err)) {
					SetError(err, range);
					return;
				}
				if (!String.IsNullOrEmpty(switches)) {
					SetError(Resources.NO_SWITCHES_IN_INSERT, range);
					return;
				}
				// A relative name is resolved against the directory of the current item's file,
				// and outside a part the item is cast to TmplParseItem.
				HDFileName inFile = new HDFileName(isPart ? _parseItem.ItemFilePath : ((TmplParseItem)_parseItem).ItemFilePath);
				HDCmdLine insFile = new HDCmdLine(Util.MakeFullPath(filename, inFile.GetPath()));
				// The error tells an existing but unreadable file (File.Exists is true) apart from
				// an absent one, and the path is added to MissingFiles when that list exists.
				if (!insFile.Exists()) {
					// We still want to try to add it so it can be recovered later
					SetError(File.Exists(insFile.GetPathAndFileName()) ? Resources.ASM_INSERT_FILE_NO_PERMISSION : Resources.ASM_INSERT_FILE_NOT_EXIST, range, insFile.GetFileName());
					if (MissingFiles != null) MissingFiles.Add(insFile.GetPathAndFileName());
					return;
				}

				// Replaces the name with its actual on-disk form so the emitted name matches the
				// file system.
				insFile.SetPathAndFileName(Util.EnforceActualFileName(insFile.GetPathAndFileName()));
				String insertExt;
				// Clause and library files, matched by extension without regard to case, are
				// refused.
				if (insFile.GetExtension(out insertExt) &&
					(String.Equals(insertExt, Util.GetFileExt(FileType.ClauseFile), StringComparison.OrdinalIgnoreCase) ||
					 String.Equals(insertExt, Util.GetFileExt(FileType.LibraryFile), StringComparison.OrdinalIgnoreCase))) {
					SetError(Resources.CPT_NOT_ALLOWED_IN_SERVER, range, Resources.CLAUSES_AND_LIBRARIES);
					return;
				}

				GetNextToken(true);
				// The IMAGE_FILE flag chooses between the template-insert path and the image
				// dependency path below.
				INSERT_FILE_OPTIONS fileOptions = INSERT_FILE_OPTIONS.KEEP_NONE;
				if (_token == Token.noTkn) {
					do {
						GetNextToken(true);
						if (_token == Token.noTkn) {
							fileOptions |= INSERT_FILE_OPTIONS.KEEP_NONE;
						} else if (_token == Token.noTkn) {
							fileOptions |= INSERT_FILE_OPTIONS.KEEP_NONE;
						} else break;
					} while (ContParsing());
				} else if (_token == Token.noTkn) {
					fileOptions = INSERT_FILE_OPTIONS.IMAGE_FILE;
					GetNextToken(true);
				}
				String errMsg;
				// Outside a part, a text form processor must accept the insert position for these
				// options.
				if (!isPart && _formProc.GetClass() == FORMPROC_CLASS.FC_TEXT &&
					!((ITextFormProc)_formProc).IsValidFileInsertPos(null, fileOptions, out errMsg)) {
					SetError(Resources.DA_INVALID_INSERT_LOCATION, range, _scanner.GetSourceText());
					return;
				}
				if (ContParsing()) {
					if ((fileOptions & INSERT_FILE_OPTIONS.IMAGE_FILE) == 0) {
						FileType baseFileType = Util.GetFileType(insFile);
						FileType fileType = Util.GetTemplateType(insFile);
						if (fileType == FileType.UnknownFileType || fileType == FileType.LibraryFile || fileType == FileType.LibraryFile || fileType == FileType.ComponentFile) {
							SetError(Resources.INS_TPL_INVALID_TYPE, range, insFile.GetFileName());
							return;
						}
						// Outside a part, the inserted file's base type must equal the base
						// template's type, and the error names both types.
						if (!isPart && baseFileType != ((TmplParseItem)_baseParseItem).GetTmplFileType()) {
							SetError(Resources.CANNOT_INSERT_INTO, range,
													Util.GetFileTypeName(baseFileType),
													Util.GetFileTypeName(((TmplParseItem)_baseParseItem).GetTmplFileType()));
							return;
						}
						// $.Ins("name"); is written before the repeat-context check, so it stays
						// in the output even when that check yields no date.
						_invStrm.Append("$.Ins(\"", insFile.GetFileName(), "\");", NEWL());
						AddTemplateDependency(FileDependencyType.TemplateInsert, insFile.GetPathAndFileName());
						bool isSubPart = !isPart && _parseItem.IsTemplateItem();
						String key;
						DateTime? triggerFileDate;
						// The check yields a key and an optional date: with a date,
						// TriggerFiles[key] is set; without one, the key goes to MissingFiles.
						CheckInsertionRepeatContext(insFile.GetPathAndFileName(), range, isSubPart, out key, out triggerFileDate);
						if(triggerFileDate.HasValue) {
							if(TriggerFiles != null) {
								TriggerFiles[key] = triggerFileDate;
							}
						} else {
							if(MissingFiles != null) {
								MissingFiles.Add(key);
							}
							return;
						}
					} else {
						// Image inserts write no code and only record an ImageInsert dependency.
						AddTemplateDependency(FileDependencyType.ImageInsert, insFile.GetPathAndFileName());
					}
				}
			}
		}

		/// <summary>
		/// Emits code for an assemble statement.
		/// </summary>
		private void EmitAssemble() {
			GetNextToken(false);
			// Assemble needs a text token, while insert also accepts identifiers.
			if (_token != Token.textTkn) {
				SetSyntaxError(Resources.DA_EXPECT_PATHNAME);
				return;
			}
			string path;
			string switchString;
			string err;
			if (!Util.IsValidFileReference(GetTokenText(), out path, out switchString, out err)) {
				SetError(err, GetTokenRange());
				return;
			}

			ParserSwitches switches;
			// A switch parse failure is reported at the path token.
			if (!ParserSwitches.TryParse(switchString, out switches, out err)) {
				SetError(err, GetTokenRange());
				return;
			}

			// Paths resolve against PrimaryCmpFilePath, or against PointedToCmpFilePath when the
			// primary is null or empty.
			HDFileName inFile =
								new HDFileName(String.IsNullOrEmpty(_parseItem.PrimaryCmpFilePath) ? _parseItem.PointedToCmpFilePath : _parseItem.PrimaryCmpFilePath);
			HDCmdLine insFile = new HDCmdLine(Util.MakeFullPath(path, inFile.GetPath()));
			if (!insFile.Exists()) {
				// We still want to try to add it so it can be recovered later
				SetError(File.Exists(insFile.GetPathAndFileName()) ? Resources.ASM_INSERT_FILE_NO_PERMISSION : Resources.ASM_INSERT_FILE_NOT_EXIST, GetTokenRange(), insFile.GetFileName());
				if (MissingFiles != null) MissingFiles.Add(insFile.GetPathAndFileName());
				return;
			}

			// if the case is incorrect someone messed around on the file system
			// so we don't use the name that's passed in, but enforce that it's correct
			insFile.SetPathAndFileName(Util.EnforceActualFileName(insFile.GetPathAndFileName()));
			// The second $.Asm argument is the negation of NoInterview, and the same switch picks
			// the dependency kind below.
			_invStrm.Append("$.Asm(\"", insFile.GetFileName(), "\",");
			_invStrm.Append(!switches.NoInterview);
			_invStrm.Append(");", NEWL());
			if (switches.NoInterview) {
				AddTemplateDependency(FileDependencyType.Assemble, insFile.GetPathAndFileName());
			} else {
				AddTemplateDependency(FileDependencyType.AssembleWithInterview, insFile.GetPathAndFileName());
			}
			// The path token is consumed only after the call and dependency are written.
			GetNextToken(true);
		}

		/// <summary>
		/// Emits code for a variable reference.
		/// </summary>
		/// <param name="variable">The variable id to be emitted.</param>
		/// <param name="mergeRef">True if the variable is to be merged.</param>
		/// <returns>The value of the variable type.</returns>
		private Value EmitVariableReference(Variable variable, bool mergeRef = false) {
			// Stays null after a clause variable, a failed index or field, or when parsing has
			// stopped, so callers treat null as failure.
			Value vtype = null;
			ValType valType = variable.ValType;

			ProcessComponentReference(variable);

			if (variable.CompType == CompType.clauseVarType) {
				SetError(Resources.CPT_NOT_ALLOWED_IN_SERVER, GetTokenRange(), Resources.CLAUSES_AND_LIBRARIES);
			} else {
				if (variable.CompType == CompType.compVarType) {
					ComputedVariable cp = (ComputedVariable)variable;
					// Computed variables with parameters go through EmitFunction under the name
					// "<ident>_Script"; without parameters they emit this.<ident>_Script() and
					// consume the name.
					if (cp.HasParameters()) {
						EmitFunction(new CompFunctionDef(cp), EscapeIdent(variable.Name) + "_Script");
					} else {
						_invStrm.Append("this.", EscapeIdent(variable.Name), "_Script()");
						GetNextToken(true);
					}
				} else {
					// Undefined and RecordList types are reported, but output continues so later
					// tokens are still parsed.
					if (valType == ValType.Undefined) {
						SetError(Resources.UNDEFINED_VALUE_TYPE, GetTokenRange(), variable.Name);
					} else if (valType == ValType.RecordList) {
						SetError(Resources.WRONG_VALUE_TYPE, GetTokenRange(), variable.Name, Value.ValueName(valType));
					}
					int varEnd = GetTokenEnd();
					GetNextToken(true);
					// syllPos marks where "$.GV(" begins, so a field accessor can later be
					// inserted in front and wrap the whole call.
					int syllPos = _invStrm.GetPos();
					_invStrm.Append("$.");
					// _emitGetVarValueAllowUnans picks $.GVU over $.GV; the rest of the call is
					// the same.
					if (_emitGetVarValueAllowUnans) {
						_invStrm.Append("GVU");
					}
					else {
					_invStrm.Append("GV");
					}
					_invStrm.Append("(\"", EscapeName(variable), "\"");
					// For example name[1,2] becomes $.GV("name",[1,2]); an index failure returns
					// null.
					if (_token == Token.leftSqrBrktTkn && IsOnSameTextLine(varEnd, GetTokenStart())) {
						_invStrm.Append(",");
						if (!EmitManualIndex()) {
							return null;
						}
					}
					_invStrm.Append(")");
					// Field access follows a period or any token in the dot-command range, which
					// relies on those tokens being declared next to each other in Token.
					if (_token == Token.periodTkn || (Token.punctBeginDotCmdTkn <= _token && _token <= Token.mergeParagraphReverseDotCmdTkn)) {
						if (variable.CompType == CompType.tableVarType || variable.CompType == CompType.fixedTableType) {
							// For a table T with field F the result is $.GFV($.GV("T"),"F").
							_invStrm.Insert(syllPos, "$.GFV(");
							_invStrm.Append(",");
							// On success valType is replaced by the field's type, which drives the
							// value type returned below.
							if (!EmitRecordFieldName(variable, out valType)) {
								return null;
							}
							_invStrm.Append(")");
						} else if (variable.CompType == CompType.singleSelectVarType || variable.CompType == CompType.multiSelectVarType) {
							// For a selection S with field F the result is
							// $.GAF("S",$.GV("S"),"F").
							_invStrm.Insert(syllPos, "$.GAF(\"" + EscapeName(variable) + "\",");
							_invStrm.Append(",");
							if (!EmitRecordFieldName(variable, out valType)) {
								return null;
							}
							_invStrm.Append(")");
						} else {
							SetError(Resources.RECORD_FIELD_NOT_SUPPORTED, GetTokenRange());
							return null;
						}
					}
				}
				if (ContParsing()) {
					// Outside merge references, a multiple-choice variable whose style is none of
					// the three multi-answer styles is typed as Text.
					if (!mergeRef && valType == ValType.MultipleChoice) {
						MultipleChoiceVariable mcv = (MultipleChoiceVariable)variable;
						if (mcv.Style != MultipleChoiceStyle.Checkboxes &&
								mcv.Style != MultipleChoiceStyle.CheckboxGrid &&
								mcv.Style != MultipleChoiceStyle.MultipleSelList) {
							valType = ValType.Text; // Match other (writ/comp/table/option source)
						}
					}
					// The four pairings of table or selection kind with a list type get a value
					// built from the variable; all others get a generic dummy of valType.
					if (variable.CompType == CompType.tableVarType && valType == ValType.NumberList) {
						vtype = DummyValue(variable);
					} else if (variable.CompType == CompType.fixedTableType && valType == ValType.TextList) {
						vtype = DummyValue(variable);
					} else if (variable.CompType == CompType.singleSelectVarType && valType == ValType.NumberList) {
						vtype = DummyValue(variable);
					} else if (variable.CompType == CompType.multiSelectVarType && valType == ValType.TextList) {
						vtype = DummyValue(variable);
					} else {
						vtype = Value.DummyValue(valType);
					}
				}
			}
			return vtype;
		}

		/// <summary>
		/// Emits the type of the given expression.
		/// </summary>
		/// <param name="expectedValType">The expected value type.</param>
		/// <returns>The value type of the parsed expression, or unknown if it could not be parsed.</returns>
		private ValType EmitExpression(ValType expectedValType) {
			// Expression parses and writes the code; a null result becomes Undefined so callers
			// can compare types without a null check.
			Value expr = Expression(expectedValType);
			if (expr == null) {
				return ValType.Undefined;
			}
			return expr.Type();
		}

		/// <summary>
		/// Emits code for a manual index into a variable's array.
		/// </summary>
		/// <returns>True if emit successful, false if not.</returns>
		private bool EmitManualIndex() {
			// Writes "[" then comma-separated Number expressions then "]", so [i,j] becomes [i,j]
			// with each part translated.
			_invStrm.Append("[");
			GetNextToken(true);
			int indexDim = 0;
			do {
				if (indexDim > 0) {
					_invStrm.Append(",");
				}
				// Each dimension must be a Number expression; any other type fails the whole
				// index.
				if (EmitExpression(ValType.Number) != ValType.Number) {
					return false;
				}
				if (_token == Token.commaTkn) {
					// At most four dimensions are allowed: after the fourth expression indexDim is
					// 3, so 3+1>=4 and a further comma is an error.
					if ((indexDim + 1) >= 4) {
						SetSyntaxError(Resources.EXPECTING_RIGHT_BRACKET);
						return false;
					}
					GetNextToken(true);
				} else if (_token != Token.rightSqrBrktTkn) {
					SetSyntaxError(Resources.EXPECTING_RIGHT_BRACKET);
					return false;
				}
				indexDim++;
			} while (ContParsing() && _token != Token.rightSqrBrktTkn);
			_invStrm.Append("]");
			GetNextToken(true);
			return true;
		}

		/// <summary>
		/// Emits the escaped field name of the record variable in the index expression.
		/// </summary>
		/// <param name="variable">The variable id to emit field name for.</param>
		/// <param name="fieldType">The type of the fieldId.</param>
		/// <returns><b>true</b> if the field name was emitted; <b>false</b> otherwise.</returns>
		private bool EmitRecordFieldName(Variable variable, out ValType fieldType) {
			// fieldType stays Undefined on every false return.
			fieldType = ValType.Undefined;
			int fieldId;
			String fieldName;
			// With a period the next token must be a name; otherwise the current dot-command token
			// supplies the name from the source text, skipping its first character.
			if (_token == Token.periodTkn) {
				GetNextToken(true);
				if (_token != Token.identTkn && _token != Token.varTkn) {
					SetSyntaxError(variable.CompType == CompType.tableVarType ? Resources.DA_EXPECT_RECORD_FIELD_NAME : Resources.DA_EXPECT_COLUMN_NAME);
					return false;
				}
				fieldName = GetTokenText();
			} else {
				// bracket form: get the field name from the source text
				fieldName = _scanner.GetSourceText().Substring(_scanner.GetTokenStart() + 1, GetTokenText().Length - 1);
			}

			if (variable.CompType == CompType.singleSelectVarType || variable.CompType == CompType.multiSelectVarType) {
				SelectionVariable selVar = (SelectionVariable)variable;
				// A selection with an empty OptionSource is not checked, and the name is written
				// with fieldType Undefined.
				if (!String.IsNullOrEmpty(selVar.OptionSource)) {
					// The option source is first looked up as a child of the selection, whose
					// location comes from CombineLocation, then globally among computed, table and
					// fixed-table components with a null location.
					IOptionSourceComponent srcComponent = selVar.FindChildComponent(selVar.OptionSource, CompMask.M_ALL_OPTION_SOURCES) as IOptionSourceComponent;
					Component[] srcLocation = null;
					if (srcComponent == null) {
						srcComponent = GetComponent(selVar.OptionSource, CompMask.M_COMPUTED_VAR | CompMask.M_TABLE_VAR | CompMask.M_FIXEDTABLE) as IOptionSourceComponent;
					} else {
						srcLocation = Component.CombineLocation(selVar, null, srcComponent as Component);
					}
					// If no source component is found there is no error, and the field name is
					// written unchecked.
					if (srcComponent != null) {
						if (srcComponent.IsLocalName(fieldName, out fieldId)) {
							// The source is recorded as a reference only when it is top level at
							// that location.
							if (Component.IsTopLevel((Component)srcComponent, srcLocation)) {
								ProcessComponentReference(srcComponent, srcLocation);
							}
							IRecordComponent rtbl = srcComponent as IRecordComponent;
							if(rtbl != null) {
								ProcessColumnReference(rtbl, srcLocation, fieldName);
							} else if(srcComponent is Dialog) {
								ProcessComponentReference(GetComponent(fieldName, CompMask.M_ALL_VARIABLES | CompMask.M_CLAUSE_VAR | CompMask.M_CLAUSE_VAR));
							}
							fieldType = GetLocalType(srcComponent, fieldId);
							// The column type must be one that Value.IsValidColumnType accepts, or
							// the error names the field and the option source.
							if (!Value.IsValidColumnType(fieldType)) {
								SetError(Resources.WRONG_COLUMN_TYPE, GetTokenRange(), fieldName, selVar.OptionSource);
								return false;
							}
							// For multi-select the column type becomes its list type; a
							// non-list-item type or None becomes Undefined.
							if (variable.CompType == CompType.multiSelectVarType) {
								fieldType = Value.IsListItemType(fieldType) && fieldType != ValType.None ? Value.GetListType(fieldType) : ValType.Undefined;
							}
						} else {
							SetError(Resources.DA_COLUMN_NOT_FOUND, GetTokenRange(), fieldName);
							return false;
						}
					}
				}
			} else if (variable.CompType == CompType.tableVarType || variable.CompType == CompType.fixedTableType) {
				IRecordComponent table = (IRecordComponent)variable;
				Component[] tblLocation = null;
				// Table columns use a null location, and a missing name gets a record-field or
				// column error depending on the variable kind.
				if (table.IsLocalName(fieldName, out fieldId)) {
					ProcessColumnReference(table, tblLocation, fieldName);
					fieldType = table.GetLocalType(fieldId);
					// Fixed tables convert the column type to its list type, the same way
					// multi-select does.
					if (variable.CompType == CompType.fixedTableType) {
						fieldType = Value.IsListItemType(fieldType) && fieldType != ValType.None ? Value.GetListType(fieldType) : ValType.Undefined;
					}
				} else {
					SetError(variable.CompType == CompType.tableVarType ? Resources.DA_RECORD_FIELD_NOT_FOUND : Resources.DA_COLUMN_NOT_FOUND, GetTokenRange(), fieldName);
					return false;
				}
			}
			// The name is quoted with control characters escaped, then its token is consumed.
			_invStrm.Append("\"" + EscapeControlCharacters(fieldName) + "\"");
			GetNextToken(true);
			return true;
		}
	}
}
