/*
 * Translates the variable, prompt, resource, image and format properties of template components,
 * and the ASK and SET statements of scripts, into Javascript text appended to the shared output
 * stream `_invStrm`. The property emitters write `name:value` pairs inside JSON-like blocks
 * through small wrappers that put the key and colon before delegating to value-writing overloads.
 * Prompt or resource text containing '»' is not emitted inline: it becomes a reference to a
 * generated `tpl.` function whose body is written into `_methodStrm` by temporarily swapping the
 * streams. `EmitAsk` and `EmitSet` read tokens from the scanner, report errors through `SetError`,
 * and emit runtime calls such as `$.Ask`, `$.SV`, `$.Def` and `$.SPN`. `EmitSet` also checks that
 * the assigned expression's type is compatible with the target and tracks the result type of
 * calculated variables in `_compVarType`.
 */
using System;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Utility;

using HDFormat = EvmeDex.Platform.Utility.HDStringTable;

namespace EvmeDex.Platform.Parser
{
    /// <summary>
    /// Parses EvmeDex script to its Javascript equivalent for Cloud.
    /// </summary>
    public partial class TranslateToJavascriptParser : TranslationParser
    {
        #region Script emitting code

        /// <summary>
        /// Emits the "ai" property only when the variable's auto-interview action, resolved against
        /// the template's irrelevant-variable default, differs from Default. Hide is written as "H"
        /// and every other non-default action as "I".
        /// </summary>
        protected virtual void EmitAutoInterviewAction(Variable variable)
        {
            AutoInterviewAction aia = variable.GetAutoIntvwVarType(_baseParseItem.TemplateProperties.IrrelevantVariableDefault);
            if (aia != AutoInterviewAction.Default)
                EmitStringProp("ai", (aia == AutoInterviewAction.Hide) ? "H" : "I", true, true);
        }

        /// <summary>
        /// Emits the property list for a variable: the common component properties, then prompt,
        /// resource, field and column widths, the ask/save/warn flags, the auto-answer behaviour
        /// and the default merge format settings. Flags and defaults are written only when they
        /// differ from their implied defaults, so a plain variable produces a short list. The same
        /// `fmt` local is reused first for the field width code and later for the default format
        /// text.
        /// </summary>
        private void EmitVariableProps(Variable variable, bool appendComma = true)
        {
            string fmt;
            // Read once up front; it decides below whether the default format name is also
            // registered as a reference to a multiple choice format component.
            bool fmtComp = UseFormatComponents();

            EmitComponentProps(variable, null);

            //Prompt/Child Prompt.  Calculation type variables don't have any prompt text.  This must come through only as result text.
            if (variable.CompType == CompType.variableListType)
            {
                // Variables of variableListType are handled as dialogs, and their child prompt
                // stands in for the normal prompt text.
                Dialog dialog = (Dialog)variable;
                string diPrompt = dialog.ChildPrompt;
                EmitTextEvaluatorProp("p", variable, null, CompPropID.PromptText, diPrompt, 0);
            }
            else if (variable.CompType != CompType.compVarType)
                EmitTextEvaluatorProp("p", variable, null, CompPropID.PromptText, variable.Prompt, 0);
            //Visual Resource
            if (variable.CompType != CompType.compVarType)
                EmitResourceProp("r", variable, CompPropID.ResourceText, variable.Resource);

            //Field Width
            int fw = variable.FieldWidthValue;
            // A field width of 0 means the width is implied by the type. Text, number and date
            // variables map to "F", true/false to "C", and every other type to "D". "D" is never
            // emitted, so the property is omitted for those types.
            if (fw == 0)
                switch (variable.CompType)
                {
                    case CompType.textVarType:
                    case CompType.numberVarType:
                    case CompType.dateVarType:
                        fmt = "F";
                        break;
                    case CompType.trueFalseVarType:
                        fmt = "C";
                        break;
                    default:
                        fmt = "D";
                        break;
                }
            else if (fw == -1 || fw == -2)
                switch (variable.CompType) //Visual Width
                {
                    case CompType.textVarType:
                    case CompType.numberVarType:
                    case CompType.dateVarType:
                        fmt = "C";
                        break;
                    case CompType.trueFalseVarType:
                        fmt = "F";
                        break;
                    case CompType.singleSelectVarType:
                    case CompType.multChoiceVarType:
                    case CompType.multiSelectVarType:
                        fmt = (fw == -1) ? "F" : "C"; //Longest Item
                        break;
                    default:
                        fmt = "D";
                        break;
                }
            else
                fmt = "E";
            // Example: a field width of 12 yields fw "E" and then fx 12. A text variable with
            // width 0 yields only fw "F".
            if (fmt != "D") //Field Width
                EmitStringProp("fw", fmt, true);
            if (fmt == "E")
                EmitIntProp("fx", fw); //Field Width Explicit

            //Column Width
            int cw = variable.ColumnWidthValue;
            // A column width of 0 emits nothing. Any other value is always written as explicit: cw
            // "E" followed by cx with the number.
            if (cw != 0)
            {
                EmitStringProp("cw", "E", true, true);
                EmitIntProp("cx", cw);
            }

            // The three flags are written only when false, since true is their unstated default.
            if (!variable.AskAutomatically) //Ask Always
                EmitBoolProp("aa", false);
            if (!variable.SaveAnswer) //Save Answer
                EmitBoolProp("sa", false);
            if (!variable.WarnIfUnanswered) //Warn if Unanswered
                EmitBoolProp("wu", false);
            EmitAutoInterviewAction(variable); //Autoanswer Behavior

            // Reuses `fmt` for the default format name. When format components are enabled, the
            // name is also looked up as a multiple choice format component so that it is recorded
            // as a reference.
            fmt = variable.DefFormat; //Default Format
            if (!string.IsNullOrEmpty(fmt))
            {
                EmitStringProp("df", fmt);
                if (fmtComp)
                    ProcessComponentReference(variable, GetComponent(fmt, CompMask.M_MULT_CHOICE_FORMAT));
            }
            fmt = variable.DefUnansText; //Default Unanswered Format
            if (!string.IsNullOrEmpty(fmt))
                EmitStringProp("du", fmt);
            // A fill character of '\0' means none is set, so it is skipped.
            if (variable.DefFillChar > (char)0) //Default Fill Character
                EmitCharProp("dc", variable.DefFillChar);
            if (variable.DefFieldWidth > 0) //Default Field Width
                EmitIntProp("dw", variable.DefFieldWidth);
            // Any alignment other than Left is written as "R". Left is the unstated default.
            if (variable.DefAlignment != MergeAlignment.Left) //Default Alignment
                EmitStringProp("da", "R");
        }

        /// <summary>
        /// Chooses how prompt-like text is emitted. Null or empty text emits nothing. Text without
        /// the '»' marker is written as a plain string property. Text containing '»' is compiled
        /// into a generated function that the property refers to.
        /// </summary>
        private void EmitTextEvaluatorProp(string propName, Component comp, Component[] location, CompPropID propID, string s, int index = 0)
        {
            if (string.IsNullOrEmpty(s))
                return;
            int pos = s.IndexOf('»');
            if (pos < 0)
                EmitStaticTextEvaluatorProp(propName, s);
            else
                EmitDynamicTextEvaluatorProp(propName, comp, location, propID, s, index);
        }

        private void EmitStaticTextEvaluatorProp(string propName, string s)
        {
            EmitStringProp(propName, s, true);
        }

        /// <summary>
        /// Builds a function named after the escaped full component name plus a suffix for the
        /// property kind. For example, a component whose escaped name is X yields "X_Prompt". For
        /// an option prompt with index 2 it yields "X_Prompt_3", because the suffix is one-based.
        /// The property itself becomes `propName:tpl.&lt;name&gt;`, and the function body goes to
        /// the method stream.
        /// </summary>
        private void EmitDynamicTextEvaluatorProp(string propName, Component comp, Component[] location, CompPropID propID, string s, int index = 0)
        {
            string name = EscapeIdent(Component.GetFullName(comp, location)) + "_";

            //Generate function name
            switch (propID)
            {
                case CompPropID.TitleText:
                    name += "Title";
                    break;
                case CompPropID.DIRepeatTitleText:
                    name += "RepeatTitle";
                    break;
                case CompPropID.DIAddIterationButtonText:
                    name += "AddIterationButtonText";
                    break;
                case CompPropID.PromptText:
                    name += "Prompt";
                    break;
                case CompPropID.ResourceText:
                    name += "Resource";
                    break;
                case CompPropID.DIItemText:
                    name += "DlgItemText";
                    break;
                case CompPropID.DIItemCaptionText:
                    name += "DlgItemCaption";
                    break;
                case CompPropID.MCOptionPromptText:
                    name += "Prompt_";
                    name += (index + 1).ToString();
                    break;
                case CompPropID.MCOptionResourceText:
                    name += "Resource_";
                    name += (index + 1).ToString();
                    break;
                case CompPropID.MCFormatChoiceText:
                    name += "MergeText_";
                    name += (index + 1).ToString();
                    break;
            }

            //Emit prop code
            EmitFuncProp(propName, "tpl." + name); //f:tpl.XXXX,
            // Saves the current stream and redirects `_invStrm` to `_methodStrm`, so that the
            // Parse* calls below, which write to `_invStrm`, emit into the function body. The
            // saved stream must be restored afterwards, or every later property would end up in
            // the method stream.
            SourceCodeStream tmp = _invStrm;
            _invStrm = _methodStrm;
            _invStrm.Append(name, new string[] { ":function()", NEWL() }); //XXXX:function()
            _invStrm.Append(BeginBlock("{")); //{
            EmitLocalVariables();
            _invStrm.Append("var sb=[];", new string[] { NEWL(), NEWL() }); //var sb=[];--NEWL----NEWL--
            // The second argument of `$.PsS` is "N" for resource kinds (ResourceText and
            // MCOptionResourceText) and "A" for all others. The escaped component name is the
            // first argument.
            _invStrm.Append("$.PsS(\"", new string[] { EscapeName(comp, location), "\",\"", //$.PsS("::CountryOfBirth","
                     (propID == CompPropID.ResourceText || propID == CompPropID.MCOptionResourceText) ? "N" : "A", "\");", NEWL() }); //N or A");--NEWL

            // Dispatches to the parser for the text kind. The Dialog, MultipleChoiceVariable and
            // MultipleChoiceFormat casts assume the caller passed a component of that type for
            // those property IDs. Any propID not listed generates no body text between `$.PsS` and
            // `$.PpS`.
            switch (propID)
            {
                case CompPropID.TitleText:
                    ParseTitleText(comp, s);
                    break;
                case CompPropID.DIRepeatTitleText:
                    ParseRepeatTitleText((Dialog)comp, s);
                    break;
                case CompPropID.DIAddIterationButtonText:
                    ParseAddIterationButtonText((Dialog)comp, s);
                    break;
                case CompPropID.PromptText: //Or other parsable components
                case CompPropID.DIItemText:
                case CompPropID.DIItemCaptionText:
                    ParsePromptText(comp, s);
                    break;
                case CompPropID.ResourceText:
                    ParseResourceText(comp, s);
                    break;
                case CompPropID.MCOptionPromptText:
                    ParseMCOptionPromptText((MultipleChoiceVariable)comp, index, s);
                    break;
                case CompPropID.MCOptionResourceText:
                    ParseMCOptionResourceText((MultipleChoiceVariable)comp, index, s);
                    break;
                case CompPropID.MCFormatChoiceText:
                    ParseMCFormatChoiceText((MultipleChoiceFormat)comp, index, s);
                    break;
            }

            // Closes the body: `$.PpS` follows the earlier `$.PsS`, and the function returns the
            // pieces collected in `sb` joined into one string.
            _invStrm.Append("$.PpS();", new string[] { NEWL() });//$.PpS();--NEWL--
            _invStrm.Append("return sb.join(\"\");", new string[] { NEWL() });//return sb.join("");--NEWL--
            _invStrm.Append(EndBlock(RB_COMMA));//},--NEWL--
            _invStrm.Append(NEWL()); //We add an extra DSNL
            // Restores the stream saved above, so the caller continues writing properties where it
            // left off.
            _invStrm = tmp;
            CheckIfError(); //We only check for errors once so that the majority of script compiles. 
        }

        /// <summary>
        /// Emits a resource as a nested block, `propName:{...}`. Only Text and Url resources
        /// produce output; a null or empty resource, or any other resource type, emits nothing.
        /// </summary>
        private void EmitResourceProp(string propName, Component comp, CompPropID propID, Resource resource, int index = 0)
        {
            if (Resource.IsNullOrEmpty(resource))
                return;

            ResourceType rt = resource.ResourceType;
            if (rt == ResourceType.Text || rt == ResourceType.Url)
            {
                _invStrm.Append(propName);
                _invStrm.Append(":");

                _invStrm.Append(BeginJSONBlock());

                // Url resources are marked with t "U". Text resources carry no type key.
                if (rt == ResourceType.Url)
                    EmitStringProp("t", "U");

                // A location is written only when it is not the resource pane: "P" for text
                // resources and "W" for URL resources.
                if (resource.ResourceLocation != ResourceLocation.ResourcePane)
                    EmitStringProp("l", rt == ResourceType.Text ? "P" : "W", true, true);

                // Text resources go through the static/dynamic text evaluator, so text containing
                // '»' becomes a generated `tpl.` function.
                if (rt == ResourceType.Text)
                    EmitTextEvaluatorProp("r", comp, null, propID, resource.Text, index);
                else //Text with embedded URL
                {
                    // The URL and its anchor are escaped separately and joined with '#'. For
                    // example, URL "a.htm" with anchor "sec" is written as "a.htm#sec". With no
                    // anchor, no '#' is added.
                    string url = TranslationParser.EscapeControlCharacters(resource.Url);
                    if (!string.IsNullOrEmpty(resource.AnchorTag))
                    {
                        url += "#";
                        url += TranslationParser.EscapeControlCharacters(resource.AnchorTag);
                    }

                    EmitStringProp("r", url, true, true);
                }

                _invStrm.Append(EndJSONBlock(RB_COMMA));
            }
        }

        /// <summary>
        /// Validates an image file reference and emits only its file name as the property. The full
        /// path is recorded as a template dependency. An empty name emits nothing. Every failure
        /// sets an error and returns without emitting.
        /// </summary>
        private void EmitImageFileProp(string propName, string imageFileName)
        {
            if (!string.IsNullOrEmpty(imageFileName))
            {
                string imagePath, switches, errMsg;
                if (!Util.IsValidFileReference(imageFileName, out imagePath, out switches, out errMsg))
                {
                    SetError(errMsg, NO_SCANNER_POS);
                    return;
                }
                // Command-line switches after the file reference are rejected for images.
                if (!string.IsNullOrEmpty(switches))
                {
                    SetError(Properties.Resources.NO_SWITCHES, NO_SCANNER_POS);
                    return;
                }
                // A relative image path is resolved against the directory of the item being
                // parsed.
                HDFileName parseFile = new HDFileName(_parseItem.ItemFilePath);
                HDCmdLine imageFile = new HDCmdLine(Util.MakeFullPath(imagePath, parseFile.GetPath()));
                if (!imageFile.Exists())
                {
                    // When `HDCmdLine.Exists` fails, `File.Exists` picks the message: a file that
                    // is absent on disk reports "does not exist", and one that is present reports
                    // a permission problem. The full path is added to `MissingFiles` when that
                    // list is set.
                    string msg = (!(System.IO.File.Exists(imageFile.GetPathAndFileName()))) ? Properties.Resources.ASM_INSERT_FILE_NOT_EXIST
                                                        : Properties.Resources.ASM_INSERT_FILE_NO_PERMISSION;
                    SetError(msg, NO_SCANNER_POS, imageFile.GetFileName());
                    MissingFiles?.Add(imageFile.GetPathAndFileName());
                    return;
                }

                EmitStringProp(propName, imageFile.GetFileName(), true);
                AddTemplateDependency(FileDependencyType.InterviewImage, imageFile.GetPathAndFileName());
            }
        }

        /// <summary>
        /// Each of these wrappers writes the key and colon, then delegates to the value-only
        /// overload of the same name, which writes the value and any trailing separator.
        /// </summary>
        private void EmitStringProp(string propName, string s, bool appendComma = true, bool appendNewLine = true)
        {
            _invStrm.Append(propName);
            _invStrm.Append(":");
            EmitStringProp(s, appendComma, appendNewLine);
        }

        private void EmitCharProp(string propName, char c)
        {
            _invStrm.Append(propName);
            _invStrm.Append(":");
            EmitCharProp(c);
        }

        private void EmitIntProp(string propName, int i)
        {
            _invStrm.Append(propName);
            _invStrm.Append(":");
            EmitIntProp(i);
        }

        private void EmitDoubleProp(string propName, double d)
        {
            _invStrm.Append(propName);
            _invStrm.Append(":");
            EmitDoubleProp(d);
        }

        private void EmitBoolProp(string propName, bool b, bool appendComma = true, bool appendNewLine = true)
        {
            _invStrm.Append(propName);
            _invStrm.Append(":");
            EmitBoolProp(b, appendComma, appendNewLine);
        }

        /// <summary>
        /// Writes the value verbatim, with no quoting, so it can name a function such as
        /// `tpl.X_Prompt`. It always appends a comma and a new line.
        /// </summary>
        private void EmitFuncProp(string propName, string f)
        {
            _invStrm.Append(propName);
            _invStrm.Append(":");
            _invStrm.Append(f);
            _invStrm.Append(",");
            _invStrm.Append(NEWL());
        }

        /// <summary>
        /// Emits the argument list for a merge field call: the quoted variable name, then the field
        /// text, then optionally a `new $.MrgFmt(...)` object. The field text is also written when
        /// empty if a merge format follows, so that the format object stays in its third argument
        /// position.
        /// </summary>
        private void EmitFormatParameters(string varName, string fieldText, bool emitMergeFormat, int padLen, char padChar, bool padLeft, string unansStr, string fontNameStr, HDFormat format)
        {
            _invStrm.Append("\"");
            _invStrm.Append(TranslationParser.EscapeControlCharacters(varName));
            _invStrm.Append("\"");

            if (!string.IsNullOrEmpty(fieldText) || emitMergeFormat)
            {
                _invStrm.Append(",\"");
                _invStrm.Append(TranslationParser.EscapeControlCharacters(fieldText));
                _invStrm.Append("\"");
            }

            if (emitMergeFormat)
            {
                // The `MrgFmt` arguments are, in order: pad length, pad character, "L" or "R" for
                // `padLeft`, unanswered text and font name. Example: padLen 5, padChar '0',
                // padLeft true gives `new $.MrgFmt(5,"0","L","<unans>","<font>")`.
                _invStrm.Append(",new $.MrgFmt(");
                _invStrm.Append(padLen.ToString());
                _invStrm.Append(",");

                _invStrm.Append("\"");
                _invStrm.Append(padChar.ToString());
                _invStrm.Append("\",");

                _invStrm.Append("\"");
                _invStrm.Append(padLeft ? "L" : "R");
                _invStrm.Append("\",");

                _invStrm.Append("\"");
                _invStrm.Append(TranslationParser.EscapeControlCharacters(unansStr));
                _invStrm.Append("\",");

                _invStrm.Append("\"");
                _invStrm.Append(TranslationParser.EscapeControlCharacters(fontNameStr));
                _invStrm.Append("\"");

                // When the format table has entries, they are appended as a sixth argument: a
                // Javascript array of escaped strings, comma-separated with no trailing comma. An
                // empty table omits the argument entirely.
                if (format.NumEntries() > 0)
                {
                    _invStrm.Append(",[");
                    for (int i = 0; i < format.NumEntries(); i++)
                    {
                        if (i > 0)
                            _invStrm.Append(",");

                        _invStrm.Append("\"");
                        _invStrm.Append(TranslationParser.EscapeControlCharacters(format[i]));
                        _invStrm.Append("\"");
                    }
                    _invStrm.Append("]");
                }

                _invStrm.Append(")");
            }
        }

        /// <summary>
        /// Emits local variable names if scriptComp is a script or calculated component
        /// </summary>
        /// <param name="scriptComp"></param>
        private void EmitLocalVariables(IScriptComponent scriptComp = null)
        {
            // `CondResult` is declared in every generated function, including the text evaluator
            // functions, which call this method with no script component.
            EmitLocalVariable(CondResult);
            if (scriptComp != null)
            {
                // Parameters are bound positionally from the Javascript `arguments` object, so
                // parameter i is read from `arguments[i]`. With pretty formatting enabled, each
                // binding is followed by a comment giving the script's own parameter name.
                int count = scriptComp.GetParamsCount();
                for (int i = 0; i < count; i++)
                {
                    _invStrm.Append("var ", new string[] { GetLocalIdent(true, i), "=arguments[", i.ToString(), "];" });
                    if ((_translationOptions & TranslationOptions.UsePrettyFormatting) != 0)
                        _invStrm.Append(" // ", new string[] { scriptComp.GetParam(i).Name });
                    _invStrm.Append(NEWL());
                }
                // Local variables are then declared after the parameters, each initialised to null
                // by `EmitLocalVariable`.
                count = scriptComp.GetLocalVarsCount();
                for (int i = 0; i < count; i++)
                    EmitLocalVariable(GetLocalIdent(false, i));
            }
        }

        private void EmitLocalVariable(string name)
        {
            _invStrm.Append("var ", new string[] { name, "=null;" });
            _invStrm.Append(NEWL());
        }

        /// <summary>
        /// Translates an ASK statement into `$.Ask("&lt;name&gt;",false);`. Several targets are
        /// rejected with an error and no output: anything inside a dialog script, script parameters
        /// and locals, option-source columns, clauses, database components, and the ASK FROM form.
        /// </summary>
        private void EmitAsk()
        {
            GetNextToken(true);
            // ADD, CLEAR, SET or DEFAULT right after ASK is reported as an error. A `$.SAN(...)`
            // call is still emitted, with the argument indicating whether the token was CLEAR, and
            // the keyword is consumed so parsing can continue.
            if (_token == Token.addTkn || _token == Token.clearTkn || _token == Token.setTkn ||_token == Token.defaultTkn)
            {
                SetError(Properties.Resources.DA_EXPECT_VAR_OR_DIALOG, GetTokenRange(), GetTokenText());
                _invStrm.Append("$.SAN(");
                _invStrm.Append(_token == Token.clearTkn);
                _invStrm.Append(");", new string[] { NEWL() });
                GetNextToken(true);
                return;
            }

            if (ParsingDialogScript())
            {
                SetError(Properties.Resources.NO_ASK_IN_DLG, GetTokenRange());
                return;
            }

            // A name that is a parameter or local variable of the current script cannot be asked.
            // The error message says which of the two it is.
            if (_scriptComp != null && _token == Token.identTkn && InScriptParseContext() && _scriptComp.IsLocalName(GetTokenText(), out bool isParameter, out int _))
            {
                SetError(isParameter ? Properties.Resources.DA_NO_PARAMS_EXPECTED : Properties.Resources.DA_NO_LOCALVARS_EXPECTED, GetTokenRange());
                return;
            }

            if (_optSrcComp != null && _token == Token.identTkn && InScriptParseContext() && _optSrcComp.IsLocalName(GetTokenText(), out int _))
            {
                SetError(Properties.Resources.DA_NO_COLUMN_EXPECTED, GetTokenRange());
                return;
            }

            Component comp = ParseComponent(CompMask.M_ALL_COMPONENTS);
            if (comp == null)
                return;
            ProcessComponentReference(comp);
            if (comp.CompType == CompType.clauseVarType)
            {
                SetError(Properties.Resources.CPT_NOT_ALLOWED_IN_SERVER, GetTokenRange(), Properties.Resources.CLAUSES_AND_LIBRARIES);
                return;
            }
            if (comp.CompType == CompType.dataBaseType)
            {
                SetError(Properties.Resources.CPT_NOT_ALLOWED_IN_SERVER, GetTokenRange(), Properties.Resources.DATABASE_COMPONENTS);
                return;
            }
            // Skips past the component name. An optional NO token is consumed, so that a following
            // FROM is still detected.
            GetNextToken(true);
            if (_token == Token.noTkn)
                GetNextToken(true);
            if (_token == Token.fromTkn)
            {
                SetError(Properties.Resources.CPT_NOT_ALLOWED_IN_SERVER, GetTokenRange(), Properties.Resources.ASK_FROM);
                return;
            }
            _invStrm.Append("$.Ask(\"", new string[] { EscapeName(comp), "\",false);", NEWL() });
        }

        /// <summary>
        /// Translates SET (and DEFAULT, when the current token is `defaultTkn`) into Javascript.
        /// The target decides the shape: a subtype gives `$.SPN(n,expr)`, Result or Error gives
        /// `name=expr`, a script local gives `local=expr`, and a variable gives
        /// `$.SV("name",expr[,index])` or `$.Def(...)`. In each case the output is wrapped between
        /// `$.PsU();` and `$.PpU();`. DEFAULT on a local, Result or Error is guarded with
        /// `if(x===null)`, so the value is assigned only when nothing was set before.
        /// </summary>
        private void EmitSet()
        {
            bool def= (_token == Token.defaultTkn);
            Value rhs;
            ValType lhsType;
            int prevTokenEndPos;
            string manualIndex = String.Empty;
            string local;
            bool scriptLocalVar = false;
            RecordVariable gridVariableDataRecord = null;
            TableVariable gridVariableDataTable = null;
            SingleSelectVariable gridVariableSingleChoice = null;
            MultiSelectVariable gridVariableMultipleChoice = null;

            GetNextToken(true);  // Get ident, SUBTYPE, SELFROW, or RESULT; if it's local, check to see if it's a call

            // A quoted text literal cannot be an assignment target. This check runs before any
            // output is written.
            if (_token == Token.textTkn)
            {
                SetSyntaxError(Properties.Resources.EXPECTING_VARIABLE);
                return;
            }

            _invStrm.Append("$.PsU();", new string[] { NEWL() });

            // The range check runs from `yearsTkn` to `yearsTkn` itself. The `$.SPN` argument
            // below is the token's offset from `yearsTkn`, and subtype targets are always assigned
            // as numbers.
            bool isSubType = (_token >= Token.yearsTkn) && (_token <= Token.yearsTkn);
            bool isResult = _token == Token.resultTkn;
            bool isError = _token == Token.errTkn;

            if (isSubType)
            {
                _invStrm.Append("$.SPN(", new string[] { ((int)_token - (int)Token.yearsTkn).ToString(), "," });
                lhsType = ValType.Number;
                GetNextToken(true);
            }
            else if (isResult)
            {
                // Result may only be set in a computed-variable script. When the script component
                // is a computation, its declared value type is the target type. Otherwise the type
                // tracked so far in `_compVarType` is used.
                if (!ParsingCompVarScript())
                {
                    SetError(Properties.Resources.KEYWORD_IN_COMPVAR_ONLY, GetTokenRange(), GetTokenText());
                    return;
                }
                if (_scriptComp != null && _scriptComp.CompType == CompType.compVarType)
                {
                    // Do not allow 'Result' assignment when defining a value-specific calculation, so that the calculation value is obvious
                    lhsType = _scriptComp.ValType;
                    if (lhsType == ValType.RecordList)
                    {
                        SetError(Properties.Resources.KEYWORD_IN_COMPVAR_WITH_RESULTTYPE_ONLY, GetTokenRange(), GetTokenText());
                        return;
                    }
                }
                else
                    lhsType = _compVarType;
                local = Result;
                if (def)
                    _invStrm.Append("if(", new string[] { local, "===null) " });
                _invStrm.Append(local, new string[] { "=" });
                GetNextToken(true);
            }
            else if (isError)
            {
                // Error may only be set in dialog scripts, and it always holds text.
                if (!ParsingDialogScript())
                {
                    SetError(Properties.Resources.KEYWORD_IN_DIALOG_ONLY, GetTokenRange(), GetTokenText());
                    return;
                }
                local = ErrorText;
                lhsType = ValType.Text;
                if (def)
                    _invStrm.Append("if(", new string[] { local, "===null) " });
                _invStrm.Append(local, new string[] { "=" });
                GetNextToken(true);
            }
            else
            {
                // Names that resolve to a parameter or local of the current script are assigned
                // directly as Javascript locals. Their type comes from the script's declaration.
                if (_scriptComp != null && _token == Token.identTkn && InScriptParseContext() && _scriptComp.IsLocalName(GetTokenText(), out bool isParameter, out int localIndex)) // check to see if it's a local variable
                {
                    local = GetLocalIdent(isParameter, localIndex);
                    scriptLocalVar = true;
                    lhsType = _scriptComp.GetLocalType(isParameter, localIndex);
                    if (def)
                        _invStrm.Append("if(", new string[] { local, "===null) " });
                    _invStrm.Append(local, new string[] { "=" });
                    GetNextToken(true);
                }
                else
                {
                    if (_optSrcComp != null && _token == Token.identTkn && InScriptParseContext() && _optSrcComp.IsLocalName(GetTokenText(), out int _))
                    {
                        SetError(Properties.Resources.DA_NO_COLUMN_EXPECTED, GetTokenRange());
                        return;
                    }
                    // Any other target must resolve to a variable or record variable. Non-computed
                    // variables of Undefined or RecordList type are rejected as assignment
                    // targets.
                    Variable variable = (Variable)ParseComponent(CompMask.M_ALL_VARIABLES | CompMask.M_RECORD_VAR);
                    if (variable == null)
                        return;
                    ProcessComponentReference(variable);
                    lhsType = variable.ValType;


                    if (variable.CompType != CompType.compVarType && lhsType == ValType.Undefined)
                    {
                        SetError(Properties.Resources.UNDEFINED_LVALUE_TYPE, GetTokenRange());
                        return;
                    }

                    if (variable.CompType != CompType.compVarType && lhsType == ValType.RecordList)
                    {
                        SetError(Properties.Resources.WRONG_LVALUE_TYPE, GetTokenRange(), Value.ValueName(lhsType));
                        return;
                    }

                    // Remembers grid-style targets, meaning record, table, single-select with
                    // Record type, or multi-select with RecordList type. This lets the assigned
                    // value's fields or columns be checked against the target's structure once the
                    // expression is parsed.
                    if (variable.CompType == CompType.recordVarType)
                        gridVariableDataRecord = (RecordVariable)variable;
                    else if (variable.CompType == CompType.tableVarType)
                        gridVariableDataTable = (TableVariable)variable;
                    else if (variable.CompType == CompType.singleSelectVarType && lhsType == ValType.Record)
                        gridVariableSingleChoice = (SingleSelectVariable)variable;
                    else if (variable.CompType == CompType.multiSelectVarType && lhsType == ValType.RecordList)
                        gridVariableMultipleChoice = (MultiSelectVariable)variable;

                    // DEFAULT on a variable becomes `$.Def` and SET becomes `$.SV`. Both take the
                    // escaped variable name first.
                    if (def)
                        _invStrm.Append("$.Def");
                    else
                        _invStrm.Append("$.SV");
                    _invStrm.Append("(\"", new string[] { EscapeName(variable), "\"," });

                    prevTokenEndPos = GetTokenEnd();
                    GetNextToken(true);
                    // A '/' on the same source line as the name introduces a manual index. It is
                    // parsed now but must appear after the value, so it is emitted into a
                    // temporary stream and held as a string until the expression has been written.
                    if (_token == Token.divideTkn && IsOnSameTextLine(prevTokenEndPos, GetTokenStart()))
                    {
                        // Emit ValIndex code as manualIndex.  It is the first argument but we have to emit it out of order
                        SourceCodeStream curInvStrm = _invStrm;
                        _invStrm = new SourceCodeStream();
                        EmitManualIndex();
                        manualIndex = _invStrm.ToString();
                        _invStrm = curInvStrm;
                    }
                    // A period, or a dotted keyword token (punctBeginDotCmdTkn through
                    // mergeParagraphReverseDotCmdTkn), after the name indicates a field or column
                    // access, which grid-style variables do not support.
                    if (_token == Token.periodTkn || (_token >= Token.punctBeginDotCmdTkn && _token <= Token.mergeParagraphReverseDotCmdTkn))
                    {
                        if (variable.CompType == CompType.recordVarType || variable.CompType == CompType.tableVarType || variable.CompType == CompType.singleSelectVarType || variable.CompType == CompType.multiSelectVarType)
                            SetError(variable.CompType == CompType.recordVarType ? Properties.Resources.RECORD_FIELD_NOT_SUPPORTED : Properties.Resources.COLUMN_NOT_SUPPORTED, GetTokenRange());
                    }
                }
            }
            // After the target, TO is required and the right-hand side is parsed with the target
            // type as its expected type. When the expression fails to parse (`rhs` is null), no
            // closing text is emitted.
            if (ContParsing())
            {
                if (_token != Token.toTkn)
                {
                    SetSyntaxError(Token.toTkn, "TO");
                    return;
                }
                GetNextToken(true);
                prevTokenEndPos = GetTokenStart();

                rhs = OrExpression(lhsType);

                if (rhs != null)
                {
                    ValType rhsType = rhs.Type();

                    // Certain types are intercompatible, so allow them here
                    // otherwise the types must match
                    bool typesMatch;
                    // Date and Text are accepted in either direction. An Undefined right-hand side
                    // matches any target. A generic List matches any list-typed target. All other
                    // types must be equal.
                    if (lhsType == ValType.Date && rhsType == ValType.Text)
                        typesMatch = true;
                    else if (lhsType == ValType.Text && rhsType == ValType.Date)
                        typesMatch = true;
                    else
                    {
                        typesMatch = rhsType == ValType.Undefined || rhsType == lhsType;

                        // They could also be of matching list types
                        if (!typesMatch && Value.IsListType(lhsType) && rhsType == ValType.List)
                            typesMatch = true;
                    }

                    if (!typesMatch)
                    {
                        SetError(Properties.Resources.WRONG_EXPR_TYPE1, ScriptRange.Create(prevTokenEndPos, GetPrevTokenEnd()), Value.ValueName(rhsType), Value.ValueName(lhsType));
                        return;
                    }

                    // For grid-style targets, the record or record list value is checked for
                    // assignability against the target's fields or columns. A failure sets an
                    // error, but emission still continues.
                    if (gridVariableDataRecord != null && rhs.Type() == ValType.Record)
                    {
                        if (!CParser.CanAssignRecordValue(gridVariableDataRecord, (RecordValue)rhs, out string errMsg))
                            SetError(errMsg, ScriptRange.Create(prevTokenEndPos, GetPrevTokenEnd()));
                    }
                    else if (gridVariableDataTable != null && rhs.Type() == ValType.RecordList)
                    {
                        if (!CParser.CanAssignRecordListValue(gridVariableDataTable, (RecordListValue)rhs, out string errMsg))
                            SetError(errMsg, ScriptRange.Create(prevTokenEndPos, GetPrevTokenEnd()));
                    }
                    else if (gridVariableSingleChoice != null && rhs.Type() == ValType.Record)
                    {
                        // Single Choice / Record Variable
                        if (!CanAssignKeyRecordValue(gridVariableSingleChoice, (RecordValue)rhs, out string errMsg))
                            SetError(errMsg, ScriptRange.Create(prevTokenEndPos, GetPrevTokenEnd()));
                    }
                    else if (gridVariableMultipleChoice != null && rhs.Type() == ValType.RecordList)
                    {

                        // Multi Select / Record List Variable
                        if (!CanAssignKeyRecordListValue(gridVariableMultipleChoice, (RecordListValue)rhs, out string errMsg))
                            SetError(errMsg, ScriptRange.Create(prevTokenEndPos, GetPrevTokenEnd()));
                    }

                    // The manual index is appended only for plain variable targets, as the
                    // trailing argument of `$.SV` or `$.Def`.
                    if (!isSubType && !isResult && !isError && !scriptLocalVar)
                    {
                        if (!string.IsNullOrEmpty(manualIndex))
                            _invStrm.Append(",", new string[] { manualIndex });
                    }
                    // Closes the call opened for subtype and variable targets. Result, Error and
                    // local targets are plain assignments and have no call to close.
                    if (!isResult && !isError && !scriptLocalVar)
                        _invStrm.Append(")");
                    _invStrm.Append(";", new string[] { NEWL() });
                    _invStrm.Append("$.PpU();", new string[] { NEWL() });

                    // For Result, the value must be Undefined, Number, DMY, Text, TrueFalse or
                    // Date, and Date counts as Text. The first typed assignment fixes
                    // `_compVarType` while it is still Unanswered or Undefined. For example, `SET
                    // Result TO 5` fixes it as Number, and a later assignment of a different
                    // defined type is reported as a mismatch.
                    if (isResult)
                    {
                        ValType expectedType = lhsType;
                        // Since we can't check types at server put time, and some type checking compile errors were causing complaints, we'll do the check here
                        if (rhsType != ValType.Undefined && rhsType != ValType.Number && rhsType != ValType.DMY && rhsType != ValType.Text && rhsType != ValType.TrueFalse && rhsType != ValType.Date)
                        {
                            SetError(Properties.Resources.WRONG_TYPE, ScriptRange.Create(prevTokenEndPos, GetPrevTokenEnd()));
                            return;
                        }
                        if (rhsType == ValType.Date)
                            rhsType = ValType.Text;

                        if (rhsType != ValType.Undefined && rhsType != expectedType)
                        {
                            SetError(Properties.Resources.SCR_EXPECTING_OTHER_TYPE, ScriptRange.Create(prevTokenEndPos, GetPrevTokenEnd()), Value.ValueName(rhsType), Value.ValueName(expectedType));
                            return;
                        }
                        if (_compVarType == ValType.Unanswered || _compVarType == ValType.Undefined)
                            _compVarType = rhsType;
                        else if (rhsType != ValType.Undefined && rhsType != _compVarType)
                            SetError(Properties.Resources.SCR_EXPECTING_OTHER_TYPE, ScriptRange.Create(prevTokenEndPos, GetPrevTokenEnd()), Value.ValueName(rhsType), Value.ValueName(_compVarType));
                    }
                }
            }
        }
        #endregion
    }
}
