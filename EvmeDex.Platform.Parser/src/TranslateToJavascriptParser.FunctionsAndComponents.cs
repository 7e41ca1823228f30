/*
 * Translates a parsed interview into JavaScript text by appending to the shared output stream
 * _invStrm. The code is written as nested blocks, so calls must come in this order:
 * EmitBeginInterview, then EmitBeginComponents, then the per-component emitters (preferences,
 * variables, dialogs, computations), then EmitEndComponents and EmitEndInterview. Generated code
 * for each component builds an object in a scratch variable and stores it in compDict by name.
 * EmitDialog first emits everything its items depend on and only then writes its own block,
 * because that block reads those entries back out of compDict. The intrinsic-function overrides
 * pass a definition and a short name to EmitFunction.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;

using ParserProperties = EvmeDex.Platform.Parser.Properties.Resources;
using EvmeDex.Platform.Utility;

#endregion

namespace EvmeDex.Platform.Parser
{
    public partial class TranslateToJavascriptParser : TranslationParser 
    {
        #region Emit Literal Methods

        /// <summary>
        /// Raises the block indent by one level before opening the array, and EndListLiteral lowers
        /// it again. Each BeginListLiteral must be matched by one EndListLiteral, or the
        /// indentation of all later output drifts.
        /// </summary>
        protected override void BeginListLiteral()
        {
            _invStrm.SetBlockIndent(_invStrm.GetBlockIndent() + 1);
            _invStrm.Append(NEWL()); // to make the translated file easier to read
            _invStrm.Append(BeginJSONBlock("["));
        }

        /// <summary>
        /// Writes a list element as an inline function expression. The "result=" written at the end
        /// is left open so that the expression text emitted after this call becomes its right-hand
        /// side, and EndListLiteralExpression then terminates it.
        /// </summary>
        protected override void BeginListLiteralExpression()
        {
            _invStrm.Append("function()", NEWL());
            _invStrm.Append(BeginBlock("{"));

            // There may be an external item with the same name as the list literal being defined here.
            // Make sure the item is undefined before we enter and start emitting the data items
            // that make up the list literal so that we get a "RECURSION" error correctly and
            // don't end up generating code that uses the external item instead of its own local
            // results for defining itself.
            EmitLocalVariable(Result);

            // The runtime call written here is matched by the one EndListLiteralExpression writes
            // after the assignment, so the two calls always bracket the result computation in the
            // generated function.
            _invStrm.Append("$.PsU();", NEWL());
            _invStrm.Append("result=");
        }

        protected override void EndListLiteralExpression()
        {
            // Terminates the "result=" assignment left open by BeginListLiteralExpression.
            _invStrm.Append(";", NEWL());

            _invStrm.Append("$.PpU();", NEWL());

            _invStrm.Append("return result;", NEWL());
            _invStrm.Append(EndBlock("}"));
            // Separates this function-expression element from the next element of the array opened
            // by BeginListLiteral.
            _invStrm.Append(',');
        }

        /// <summary>
        /// Picks the closing helper by item count: itemCount 0 closes with EndBlock("]") and any
        /// positive count, such as 3, with EndJSONBlock("]"). The indent is then restored to its
        /// value before BeginListLiteral.
        /// </summary>
        protected override void EndListLiteral(int itemCount)
        {
            _invStrm.Append(itemCount > 0 ? EndJSONBlock("]") : EndBlock("]"));
            _invStrm.SetBlockIndent(_invStrm.GetBlockIndent() - 1);
        }
        #endregion

        #region Functions

        /// <summary>
        /// Every override in this region passes its intrinsic definition and a fixed short name to
        /// EmitFunction and returns that Value unchanged. None adds logic of its own, so argument
        /// parsing and code generation for these calls all live in EmitFunction.
        /// </summary>
        protected override Value AbsoluteValueFunction() 
        {
            return EmitFunction(Intrinsics.AbsoluteValueFuncDef, "Abs");
        }

        protected override Value AgeFunction() 
        {
            return EmitFunction(Intrinsics.AgeFuncDef, "Age");
        }

        protected override Value AnsweredFunction() {
            return EmitFunction(Intrinsics.AnsweredFuncDef, "Ans");
        }

        protected override Value CountFunction() 
        {
            return EmitFunction(Intrinsics.CountFuncDef, "Cnt");
        }

        protected override Value DateOfFunction() 
        {
            return EmitFunction(Intrinsics.DateOfFuncDef, "Dat");
        }

        protected override Value DayOfFunction()
        {
            return EmitFunction(Intrinsics.DayOfFuncDef, "Day");
        }

        protected override Value DayOfWeekFunction()
        {
            return EmitFunction(Intrinsics.DayOfWeekFuncDef, "DOW");
        }

        protected override Value DaysFromFunction() 
        {
            return EmitFunction(Intrinsics.DaysFromFuncDef, "DsF");
        }

        protected override Value FirstFunction() 
        {
            return EmitFunction(Intrinsics.FirstFuncDef, "Fst");
        }

        protected override Value FormatFunction()
        {
            return EmitFunction(Intrinsics.FormatFuncDef, "Fmt");
        }

        protected override Value IntegerFunction()
        {
            return EmitFunction(Intrinsics.IntegerFuncDef, "Int");
        }

        protected override Value LastFunction()
        {
            return EmitFunction(Intrinsics.LastFuncDef, "Lst");
        }

        protected override Value LengthFunction()
        {
            return EmitFunction(Intrinsics.LengthFuncDef, "Len");
        }

        protected override Value MaxFunction()
        {
            return EmitFunction(Intrinsics.MaxFuncDef, "Max");
        }

        protected override Value MidFunction()
        {
            return EmitFunction(Intrinsics.MidFuncDef, "Mid");
        }

        protected override Value MinFunction()
        {
            return EmitFunction(Intrinsics.MinFuncDef, "Min");
        }

        protected override Value MonthOfFunction() 
        {
            return EmitFunction(Intrinsics.MonthOfFuncDef, "Mon");
        }

        protected override Value MonthsFromFunction() 
        {
            return EmitFunction(Intrinsics.MonthsFromFuncDef, "MsF");
        }

        protected override Value OtherFunction() {
            return EmitFunction(Intrinsics.OtherFuncDef, "Oth");
        }

        protected override Value PositionFunction()
        {
            return EmitFunction(Intrinsics.PositionFuncDef, "Pos");
        }

        protected override Value PowerFunction()
        {
            return EmitFunction(Intrinsics.PowerFuncDef, "Pwr");
        }

        protected override Value ExpFunction()
        {
            return EmitFunction(Intrinsics.ExpFuncDef, "Exp");
        }

        protected override Value LnFunction()
        {
            return EmitFunction(Intrinsics.LnFuncDef, "Ln");
        }

        protected override Value LogFunction()
        {
            return EmitFunction(Intrinsics.LogFuncDef, "Log");
        }

        protected override Value SqrtFunction()
        {
            return EmitFunction(Intrinsics.SqrtFuncDef, "Sqt");
        }

        protected override Value FloorFunction()
        {
            return EmitFunction(Intrinsics.FloorFuncDef, "Flr");
        }

        protected override Value CeilingFunction()
        {
            return EmitFunction(Intrinsics.CeilingFuncDef, "Cel");
        }

        protected override Value FutureValueFunction()
        {
            return EmitFunction(Intrinsics.FutureValueFuncDef, "Fvl");
        }

        protected override Value PresentValueFunction()
        {
            return EmitFunction(Intrinsics.PresentValueFuncDef, "Pvl");
        }

        protected override Value RateFunction()
        {
            return EmitFunction(Intrinsics.RateFuncDef, "Rte");
        }
        protected override Value TermFunction()
        {
            return EmitFunction(Intrinsics.TermFuncDef, "Ter");
        }

        protected override Value PaymentFunction()
        {
            return EmitFunction(Intrinsics.PaymentFuncDef, "Pmt");
        }

        protected override Value RemainderFunction()
        {
            // The name passed for the remainder intrinsic is "Mod", not one derived from the
            // method name, so searches by method name will not find it in generated output.
            return EmitFunction(Intrinsics.RemainderFuncDef, "Mod");
        }

        protected override Value ReplaceFunction()
        {
            return EmitFunction(Intrinsics.ReplaceFuncDef, "Rep");
        }

        protected override Value RoundFunction()
        {
            return EmitFunction(Intrinsics.RoundFuncDef, "Rnd");
        }

        protected override Value SelectionFunction()
        {
            return EmitFunction(Intrinsics.SelectionFuncDef, "Sel");
        }

        protected override Value SpaceFunction()
        {
            return EmitFunction(Intrinsics.SpaceFuncDef, "Spc");
        }

        protected override Value StripFunction() {
            return EmitFunction(Intrinsics.StripFuncDef, "Stp");
        }

        protected override Value TrimFunction() {
            return EmitFunction(Intrinsics.TrimFuncDef, "Trm");
        }

        protected override Value SumNumFunction()
        {
            return EmitFunction(Intrinsics.SumNumFuncDef, "Sum");
        }

        protected override Value TodayFunction() 
        {
            return EmitFunction(Intrinsics.TodayFuncDef, "Tdy");
        }

        protected override Value TruncateFunction()
        {
            return EmitFunction(Intrinsics.TruncateFuncDef, "Trc");
        }

        protected override Value UnionFunction()
        {
            return EmitFunction(Intrinsics.UnionFuncDef, "Uni");
        }

        protected override Value ValueFunction()
        {
            return EmitFunction(Intrinsics.ValueFuncDef, "Val");
        }

        protected override Value YearOfFunction()
        {
            return EmitFunction(Intrinsics.YearOfFuncDef, "Yer");
        }

        protected override Value YearsFromFunction() 
        {
            return EmitFunction(Intrinsics.YearsFromFuncDef, "YsF");
        }

        protected override Value ZeroFunction() 
        {
            return EmitFunction(Intrinsics.ZeroFuncDef, "Zro");
        }

        #endregion

        /// <summary>
        /// Because of the `as` cast, this returns null when the parsed component is not a Variable,
        /// instead of throwing, so callers must check for null.
        /// </summary>
        protected virtual Variable ParseVariableName(CompMask compMask) 
        {
            return ParseComponent(compMask, null) as Variable;
        }

        /// <summary>
        /// Opens the outer function wrapper (taking $) and the template object literal. Both stay
        /// open until EmitEndInterview closes them, and the components section is emitted in
        /// between.
        /// </summary>
        protected override void EmitBeginInterview()
        {
            _invStrm.Append("(function($){", NEWL(), NEWL());
            // !is.Templates, this is helpful in situations where multiple templates are compiled togehter, outside of Server.
            _invStrm.Append("if(!$.Templates)", NEWL());
            _invStrm.Append(BeginBlock("{"));
            _invStrm.Append("$.Templates={};", NEWL());
            _invStrm.Append(EndBlock("}"));
            _invStrm.Append(NEWL());

            // The template's property name comes from the base item's file name, passed through
            // EscapeIdent so it can be joined to "Tmpl_" as an identifier.
            HDFileName hdFile = new HDFileName(_baseParseItem.ItemFilePath);
            _invStrm.Append("$.Templates.Tmpl_", EscapeIdent(hdFile.GetFileName()), "=", NEWL());
            _invStrm.Append(BeginBlock("{"));

            EmitStringProp("InterviewVersion", "6.5.0.0", true, true);
            _invStrm.Append(NEWL());
        }

        /// <summary>
        /// Closes the object opened in EmitBeginInterview with RB_SEMICOLON, then publishes $ as a
        /// window global. The wrapper is invoked with the existing global when it is defined, or
        /// with a new empty object otherwise, so templates loaded one after another share one $.
        /// </summary>
        protected override void EmitEndInterview()
        {
            _invStrm.Append(EndBlock(RB_SEMICOLON));
            _invStrm.Append("window['HOTDOC$'] = $;", NEWL());
            _invStrm.Append("})(typeof HOTDOC$ == 'undefined' ? {} : HOTDOC$);", EOL());
        }

        /// <summary>
        /// Writes the ComponentFileName property, then opens the DefineComponents function and
        /// declares the locals that later generated code relies on. compDict collects every
        /// component by name, stack holds the item arrays EmitDialog builds, and item and pref are
        /// scratch variables.
        /// </summary>
        protected override void EmitBeginComponents()
        {
            EmitStringProp("ComponentFileName", Path.GetFileName(_baseParseItem.EffectiveCmpFilePath), true, true);
            _invStrm.Append(NEWL());

            _invStrm.Append("DefineComponents:function()", NEWL());
            _invStrm.Append(BeginBlock("{"));
            // Captures the template object as tpl, because the script properties emitted by
            // EmitDialog and EmitComputation refer to functions as "tpl.<name>_Script".
            _invStrm.Append("var tpl=this;", NEWL());
            _invStrm.Append("var compDict={};", NEWL());
            _invStrm.Append("var stack=new $.Stack();", NEWL());
            _invStrm.Append("var item;", NEWL());
            _invStrm.Append("var pref;", NEWL());
            _invStrm.Append("var fmt;", NEWL(), NEWL());
        }

        /// <summary>
        /// Returns compDict from the generated DefineComponents function and closes the block
        /// opened in EmitBeginComponents.
        /// </summary>
        protected override void EmitEndComponents()
        {
            _invStrm.Append("return compDict;", NEWL());
            _invStrm.Append(EndBlock("}"));
        }

        /// <summary>
        /// Emits nothing for a separate data-sources section, because EmitDialog writes data-source
        /// details inline in each dialog's "ds" and "m" properties.
        /// </summary>
        protected override void EmitBeginDataSources()
        {
        }

        protected override void EmitEndDataSources()
        {
        }

        /// <summary>
        /// Builds a preference object whose "t" is always "PRF", then registers it in compDict
        /// under its own "n" value, just as variables are registered.
        /// </summary>
        protected override void EmitPreference(string name, string value)
        {
            _invStrm.Append("pref=");
            _invStrm.Append(BeginJSONBlock("{"));
            EmitStringProp("n", name, true, true);
            EmitStringProp("t", "PRF", true, true);
            EmitStringProp("s", value, true, true);
            _invStrm.Append(EndJSONBlock(RB_SEMICOLON));
            _invStrm.Append("compDict[pref.n]=pref;", NEWL(), NEWL());
        }

        /// <summary>
        /// Clause variables are rejected before any output is written. The early return also skips
        /// registration, ComponentEmitted and the variable collection, so no trace of the clause is
        /// emitted.
        /// </summary>
        protected override void EmitVariable(Component var, string useOnlyWithAskInstruction = null)
        {
            if(var.CompType == CompType.clauseVarType)
            {
                SetError(ParserProperties.CPT_NOT_ALLOWED_IN_SERVER, NO_SCANNER_POS, ParserProperties.CLAUSES_AND_LIBRARIES);
                return;
            }
        
            // answerTypeID stays NO_TYPE for static text and for any CompType the switch does not
            // list, since it has no default case, and that value is still passed to
            // AddToVariableCollection below.
            IVarCollection.AnswerTypeID answerTypeID = IVarCollection.AnswerTypeID.NO_TYPE;
            switch(var.CompType) 
            {
                case CompType.textVarType:
                    EmitTextVariable((TextVariable) var);
                    answerTypeID = IVarCollection.AnswerTypeID.TEXT_TYPE;
                    break;
                case CompType.numberVarType:
                    EmitNumberVariable((NumberVariable) var);
                    answerTypeID = IVarCollection.AnswerTypeID.NUMBER_TYPE;
                    break;
                case CompType.dateVarType:
                    EmitDateVariable((DateVariable) var);
                    answerTypeID = IVarCollection.AnswerTypeID.DATE_TYPE;
                    break;
                case CompType.imageVarType:
                    EmitImageVariable((ImageVariable) var);
                    answerTypeID = IVarCollection.AnswerTypeID.IMAGE_TYPE;
                    break;
                case CompType.trueFalseVarType:
                    EmitTrueFalseVariable((TrueFalseVariable) var);
                    answerTypeID = IVarCollection.AnswerTypeID.TRUE_FALSE_TYPE;
                    break;
                case CompType.multChoiceVarType:
                    EmitMultipleChoiceVariable((MultipleChoiceVariable) var);
                    answerTypeID = IVarCollection.AnswerTypeID.MULTCHOICE_TYPE;
                    break;
                case CompType.tableVarType:
                    EmitTableVariable((TableVariable) var);
                    answerTypeID = IVarCollection.AnswerTypeID.RECORD_LIST_TYPE;
                    break;
                case CompType.singleSelectVarType:
                    EmitSingleSelectVariable((SingleSelectVariable) var);
                    // Single- and multi-select variables take their answer type from their ValType
                    // through ValTypeToAnswerTypeID, not from a fixed constant.
                    answerTypeID = TranslationParser.ValTypeToAnswerTypeID(var.ValType);
                    break;
                case CompType.multiSelectVarType:
                    EmitMultiSelectVariable((MultiSelectVariable) var);
                    answerTypeID = TranslationParser.ValTypeToAnswerTypeID(var.ValType);
                    break;
                case CompType.staticTextType:
                    EmitDialogElement((Components.DialogElements.DialogElement) var);
                    break;
            }
            // The generated line registers whatever the generated item variable holds under
            // item.n, and it runs for every component that passed the clause check.
            _invStrm.Append("compDict[item.n]=item;", NEWL());

            // Marking the component as emitted is what makes the IsComponentEmitted checks in
            // EmitDialog skip it later, so it is not written twice.
            ComponentEmitted(var);

            // EmittedComponentsList is optional; when it is null, names are simply not recorded.
            if (EmittedComponentsList != null)
            {
                EmittedComponentsList.Add(var.Name);
            }

            AddToVariableCollection(var.Name, answerTypeID);
        }

        /// <summary>
        /// Works in two passes. The first resolves and validates each item and emits any item not
        /// yet emitted, recursing into nested or owning dialogs. The second writes this dialog's
        /// own block, which fetches the items back from compDict by name, so those entries must
        /// already exist.
        /// </summary>
        protected override void EmitDialog(Dialog varList) 
        {
            // Stays empty and is passed as the useOnlyWithAskInstruction argument of EmitVariable
            // for every item.
            string indices = string.Empty;

            // Marking the dialog before its items are processed means that if an item leads back
            // to this dialog, the IsComponentEmitted check at the recursion point stops EmitDialog
            // from being entered again for it.
            ComponentEmitted(varList);

            List<Component> dependentComps = new List<Component>(varList.ItemsCount);
            // The ContParsing check ends the loop at the first stopping error, so later items are
            // neither validated nor emitted.
            for(int i = 0; ContParsing() && i < varList.ItemsCount; i++) 
            {
                // A parse context is pushed for each item, carrying the dialog name and (after
                // SetListIndex) the item index. When the push fails, `continue` also skips
                // PopParseContext, which keeps pushes and pops balanced.
                VariableListParseContext pc = new VariableListParseContext(
                                                                           _parseItem.ItemFilePath,
                                                                           _parseItem.ComponentContext.GetFilePath(varList),
                                                                           varList.Name,
                                                                           ParsePurposeType.UndefinedPurpose);
                if(!PushParseContext(pc))
                    continue;
                pc.SetListIndex(i);

                // A list variable resolved as an item is set to null, so it takes the same error
                // path as an item that could not be found.
                Component var = GetVar(varList, i);
                ProcessComponentReference(varList, var);
                if(var != null && var.CompType == CompType.listVarType)
                    var = null;

                // A second lookup by name across all component types tells the two error cases
                // apart: a component that exists but has an unsupported type, and a name that
                // matches nothing.
                if(var == null) 
                {
                    var = GetComponent(varList.Items[i].Name, CompMask.M_ALL_COMPONENTS);
                    if(var != null)
                        SetError(ParserProperties.DLG_ITEM_UNSUPPORTED_TYPE, NO_SCANNER_POS, Component.CompTypeNameFull(var.CompType), var.Name);
                    else
                        SetError(ParserProperties.DLG_ITEM_NOT_FOUND, NO_SCANNER_POS, varList.Items[i].Name, varList.Name);
                } 
                else 
                {
                    // On spreadsheet dialogs, multi-select and image items are reported as
                    // unsupported, but they still count as resolved and are emitted below.
                    if(varList.RepeatType == RepeatType.Spreadsheet)
                    {
                        if (var.CompType == CompType.multiSelectVarType || var.CompType == CompType.imageVarType)
                        {
                            SetError(ParserProperties.DLG_ITEM_UNSUPPORTED_TYPE_ON_SPREADSHEET, NO_SCANNER_POS, Component.CompTypeNameFull(var.CompType), var.Name);
                        }
                    }
                    // A nested dialog is checked for a cycle back to this dialog through
                    // HasChildDialogCircle, and a cycle is reported as an error.
                    if(var.CompType == CompType.variableListType && HasChildDialogCircle(varList, (Dialog)var)) 
                        SetError(ParserProperties.DLG_ITEM_CIRCLE, NO_SCANNER_POS, var.Name, varList.Name);

                }

                // Only for dialogs that link their variables: any non-static-text item whose own
                // dialog is some other dialog is reported, naming both dialogs.
                if(var != null && ContParsing() && varList.LinkVariables) 
                {
                    // If the item has a dialog associated with it, see if it has been
                    // linked to a different dialog. (If so, we'll get an error.)
                    if(var.CompType != CompType.staticTextType) 
                    {
                        Dialog itemVarList = GetVarList(var);
                        if(itemVarList != null && itemVarList != varList)
                            SetError(ParserProperties.DLG_ITEM_LINKED_TO_OTHER_DIALOG, NO_SCANNER_POS, var.Name, varList.Name, itemVarList.Name);
                    }
                }

                // Every resolved item is collected in dialog order, including items reported
                // above. The second pass pushes them into the generated array in this same order.
                if(var != null)
                    dependentComps.Add(var);

                // Chooses what to emit for an item not yet emitted. Static text stays with this
                // dialog; any other item uses its own dialog from GetVarList. When translating a
                // part, that dialog is dropped so only the item is emitted; otherwise a different
                // dialog is replaced by GetTopParentDialog's result. If that dialog is another,
                // not-yet-emitted one, it is emitted whole; a nested dialog is emitted on its own;
                // anything else goes to EmitVariable.
                if(var != null && !IsComponentEmitted(var) && ContParsing()) 
                {
                    Dialog dependentVarList = varList;
                    if (var.CompType != CompType.staticTextType)
                    {
                        dependentVarList = GetVarList(var);
                    }
                        
                    if(dependentVarList != null) 
                    {
                        ProcessComponentReference(var, dependentVarList);
                        if(IsTranslatingPart())
                            dependentVarList = null;
                        else if(dependentVarList != varList)
                            dependentVarList = GetTopParentDialog(dependentVarList);
                    }
                    if(dependentVarList != null && dependentVarList != varList && !IsComponentEmitted(dependentVarList))
                        EmitDialog(dependentVarList);
                    else if(var.CompType == CompType.variableListType)
                        EmitDialog((Dialog)var);
                    else
                        EmitVariable(var, indices);
                }
                // Pops the context pushed for this item, then checks for errors once per item.
                PopParseContext();
                CheckIfError();
            }

            // The dialog block is written only when parsing can continue after all items. Any
            // nested dialogs were fully emitted in the first pass, so their own stack pushes and
            // pops have already completed in the generated code.
            if(ContParsing())
            {
                _invStrm.Append(BeginBlock("{"));

                if((_translationOptions & TranslationOptions.UsePrettyFormatting) != 0) 
                {
                    _invStrm.Append("// Dialog: ", varList.Name, NEWL());
                }

                // Pushes a fresh array onto the generated stack. The loop below fills it through
                // stack.Peek(), and the stack.Pop() at the end of this block removes it.
                _invStrm.Append("stack.Push([]);", NEWL(), NEWL());

                for(int i = 0; ContParsing() && i < dependentComps.Count; i++) 
                {
                    Component comp = dependentComps[i];
                    // Looks each item up in compDict by its escaped name, which works because the
                    // first pass registered every one of them.
                    _invStrm.Append("item=compDict[\"", EscapeName(comp), "\"];", NEWL());
                    _invStrm.Append("stack.Peek().push(item);", NEWL(), NEWL());
                }

                _invStrm.Append("item=");
                _invStrm.Append(BeginJSONBlock("{"));

                EmitVariableProps(varList, true);

                // Binds "l" to the expression stack.Peek(), the array of this dialog's items just
                // filled above.
                EmitFuncProp("l", "stack.Peek()");
                
                // The script property and its generated function body ("tpl.<name>_Script",
                // written by Script) exist only when the dialog has non-empty script text.
                if(!string.IsNullOrEmpty(varList.Script)) 
                {
                    string dotName = "tpl." + EscapeIdent(varList.Name) + "_Script";
                    EmitFuncProp("s", dotName);
                    Script(varList, ParsePurposeType.UndefinedPurpose);
                    CheckIfError();
                }

                // Series maps to "R" and Spreadsheet to "S". Any other repeat type leaves strVal
                // empty, so "rp" is omitted.
                string strVal = string.Empty;
                if(varList.RepeatType == RepeatType.Series)
                    strVal = "R";
                else if(varList.RepeatType == RepeatType.Spreadsheet)
                    strVal = "S";

                if(!string.IsNullOrEmpty(strVal)) 
                    EmitStringProp("rp", strVal, true, true);

                // Each flag from here on is written only in the case its condition tests: "op",
                // "al", "na", "hc" and "hs" only when true, and "lv", "pa", "hu" and "ti" only
                // when false. The other case leaves the key absent.
                if(varList.IsOnParent) 
                    EmitBoolProp("op", true, true, true);

                if(!varList.LinkVariables) 
                    EmitBoolProp("lv", false, true, true);

                if(varList.AlwaysStop) 
                    EmitBoolProp("al", true, true, true);

                EmitTextEvaluatorProp("rt", varList, null, CompPropID.DIRepeatTitleText, varList.RepeatTitle, 0);

                EmitTextEvaluatorProp("ac", varList, null, CompPropID.DIAddIterationButtonText, varList.AddIterationButtonText, 0);

                // "mr" is written only when the row count differs from 10, and "mp" further down
                // only when the width differs from 12.
                if(varList.MaxSpreadsheetRows != 10)
                    EmitIntProp("mr", varList.MaxSpreadsheetRows);

                strVal = "";
                // SingleSelect maps to "S" and MultipleSelect to "M"; any other group type omits
                // "g".
                if(varList.GroupType == TrueFalseGroupType.SingleSelect)
                    strVal = "S";
                else if(varList.GroupType == TrueFalseGroupType.MultipleSelect)
                    strVal = "M";

                if(!string.IsNullOrEmpty(strVal)) 
                    EmitStringProp("g", strVal, true, true);

                if(varList.NoneOfTheAbove) 
                    EmitBoolProp("na", true, true, true);
                
                // Left maps to "L" and Automatic emits nothing. Any other position maps to "A".
                strVal = string.Empty;
                if(varList.PromptPosition == PromptPosition.Left)
                    strVal = "L";
                else if(varList.PromptPosition != PromptPosition.Automatic) 
                    strVal = "A";

                if(!string.IsNullOrEmpty(strVal)) 
                    EmitStringProp("pp", strVal, true, true);

                if(!varList.PromptAlignLeft) 
                    EmitBoolProp("pa", false, true, true);

                if (varList.MaxPromptWidth != 12)
                    EmitIntProp("mp", varList.MaxPromptWidth);
                
                if(!varList.HideIfVarsUnused) 
                    EmitBoolProp("hu", false, true, true);
                
                if(varList.HideChildButtons) 
                    EmitBoolProp("hc", true, true, true);
                
                if(varList.HideSpreadsheetButtons) 
                    EmitBoolProp("hs", true, true, true);
                
                if(!varList.TrimEndmostIterations) 
                    EmitBoolProp("ti", false, true, true);

                // Builds one code per item from two placement flags: 0 for neither, 1 for above
                // only, 2 for below only and 3 for both. For example, items [above, none,
                // above+below] give "1,0,3,". Every item appends a code, so "pl" is written
                // whenever the dialog has at least one item.
                strVal = string.Empty;
                for(int i = 0; i < varList.ItemsCount; i++) 
                {
                    var itemInfo = varList.Items[i];
                    bool varAbove = ((int)itemInfo.Placement & (int)DialogItemFlags.VariableAbove) == (int)DialogItemFlags.VariableAbove;
                    bool varBelow = ((int)itemInfo.Placement & (int)DialogItemFlags.VariableBelow) == (int)DialogItemFlags.VariableBelow;
                    if(!varAbove && !varBelow)
                        strVal += "0,";
                    else if(varAbove) 
                    {
                        if(varBelow)
                            strVal += "3,";
                        else
                            strVal += "1,";
                    } 
                    else
                        strVal += "2,";
                };

                if(!string.IsNullOrEmpty(strVal)) 
                {
                    _invStrm.Append("pl:");
                    _invStrm.Append(BeginJSONBlock("["));
                    _invStrm.Append(strVal);
                    _invStrm.Append(EndJSONBlock(RS_COMMA));
                }

                // Key indices are joined and given a trailing comma, so indices 0 and 2 produce
                // "0,2,".
                if(varList.HasAnyKey) 
                {
                    _invStrm.Append("ki:");
                    _invStrm.Append(BeginJSONBlock("["));
                    _invStrm.Append(string.Join(",", varList.KeyIndices.Select(i => i.ToString())), ",");
                    _invStrm.Append(EndJSONBlock(RS_COMMA));
                }

                // memberMap is filled whenever the dialog has a data source, even if no fields
                // come back, so GetDataSourceFields still raises its backfill-related errors.
                List<DataSourceField> members = null;
                // We'll compute memberMap for all interviews to ensure errors are produced that are related
                // to backfill.
                Dictionary<EvmeDex.Platform.Components.Variable, DataSourceField> memberMap = new Dictionary<EvmeDex.Platform.Components.Variable, DataSourceField>();

                // The data-source name comes back through the out parameter and is used below for
                // both the id and the "n" property.
                DataSourceType dsType = GetDataSourceType(varList, out string dsName);
                if(dsType != DataSourceType.None) 
                {
                    members = new List<DataSourceField>();
                    GetDataSourceFields(dsType, varList, members, memberMap);
                }

                // The "ds" and "m" properties and the dependency record are written only when the
                // data source yields at least one field.
                if(members != null && members.Count > 0) 
                {
                    // Identify the datasource
                    // ds: { id: "5F7381", n: "Deposition", t: "CAF", m: [...] }
                    var dsId = GetDataSourceId(dsName, members);
                    _invStrm.Append("ds:{");
                    _invStrm.Append("id:\"", dsId, "\", ");
                    _invStrm.Append("n:\"", dsName, "\", ");
                    string dsTypeStr = string.Empty;
                    // Maps the data-source type to a short code. A type not listed here leaves the
                    // code as an empty string.
                    switch(dsType) 
                    {
                        case DataSourceType.DatabaseComponent:
                            dsTypeStr = "CAF";
                            break;

                        case DataSourceType.AnswerFile:
                            dsTypeStr = "AF";
                            break;

                        case DataSourceType.Custom:
                            dsTypeStr = "D";
                            break;

                        case DataSourceType.CurrentAnswerFile:
                            dsTypeStr = "C";
                            break;
                    }
                    _invStrm.Append("t:\"", dsTypeStr, "\"},", NEWL());
                    _invStrm.Append("m:");
                    _invStrm.Append(BeginJSONBlock("["));

                    // The "m" array has exactly one entry per dialog item, aligned by index. Items
                    // that are not Variables, or that have no mapped field, get null. For example,
                    // three items with only the second mapped give [null, {...}, null].
                    for(int i = 0; i < varList.ItemsCount; i++) 
                    {
                        Variable itemVar = GetVar(varList, i) as Variable;

                        DataSourceField member = null;
                        if(itemVar != null && !memberMap.TryGetValue(itemVar, out member))
                            member = null;

                        if(member == null)
                            _invStrm.Append("null,", NEWL());
                        else 
                        {
                            _invStrm.Append(BeginJSONBlock("{"));
                            EmitStringProp("n", member.Name, true, true);
                            EmitStringProp("t", HDToJSValueCode(member.ValType), true, true);
                            string backfillStr = string.Empty;
                            // Maps the backfill mode to a one-letter code; a mode not listed here
                            // gives an empty "b".
                            switch(member.BackfillType) 
                            {
                                case BackfillType.BackfillNever:
                                    backfillStr = "N";
                                    break;
                                case BackfillType.BackfillAlways:
                                    backfillStr = "A";
                                    break;
                                case BackfillType.BackfillPrompt:
                                    backfillStr = "P";
                                    break;
                                case BackfillType.BackfillDoNotAllow:
                                    backfillStr = "D";
                                    break;
                            }
                            EmitStringProp("b", backfillStr, true, true);
                            _invStrm.Append(EndJSONBlock(RB_COMMA));
                            // Only for database-component sources, records a reference from the
                            // dialog to the component named by the field. The lookup mask is
                            // derived from the field's value type.
                            if(dsType == DataSourceType.DatabaseComponent) 
                            {
                                ProcessComponentReference(varList, GetComponent(member.Name, Component.CompTypeToMask(Component.ValTypeToCompType(member.ValType))));
                            }
                        }
                    }

                    _invStrm.Append(EndJSONBlock(RS_COMMA));
                    // Registers the dependency using the same id that was written into the "ds"
                    // property above.
                    AddDataSourceDependency(dsId, dsName, dsType, members);
                }

                // Closes the dialog object and registers it in compDict, then pops the array
                // pushed at the start of the block, so the generated stack is balanced again
                // before the next component.
                _invStrm.Append(EndJSONBlock(RB_SEMICOLON));
                _invStrm.Append("compDict[item.n]=item;", NEWL());
                _invStrm.Append("stack.Pop();", NEWL());
                _invStrm.Append(EndBlock("}"));
                _invStrm.Append(NEWL());
                if (EmittedComponentsList != null)
                {
                    EmittedComponentsList.Add(varList.Name);
                }

                // The dialog itself is added to the variable collection with the true/false answer
                // type.
                AddToVariableCollection(varList.Name, IVarCollection.AnswerTypeID.TRUE_FALSE_TYPE);
            }
        }

        // parameters
        private void EmitParameter(CompParameterDef parameter, bool appendComma = true, bool appendNewLine = true)
        {
            // Writes one parameter as an inline object holding its name and value-type code. The
            // caller decides whether a comma and a line break follow.
            _invStrm.Append("{");

            EmitStringProp("n", parameter.Name, true, false);
            EmitStringProp("t", HDToJSValueCode(parameter.Type), false, false);

            _invStrm.Append("}");
            if (appendComma)
            {
                _invStrm.Append(',');
            }
            if (appendNewLine)
            {
                _invStrm.Append(NEWL());
            }
        }

        // parameters
        private void EmitParameters(CompParametersDef parameters, bool appendComma = true, bool appendNewLine = true)
        {
            // Puts a comma after every parameter except the last: with three parameters, commas
            // follow the first and second. Zero parameters give "[]".
            int paramCount = parameters.Count;
            _invStrm.Append("[");
            for (var i = 0; i < paramCount; i++)
            {
                EmitParameter(parameters[i], i < paramCount - 1, false);
            }

            _invStrm.Append("]");
            if (appendComma)
            {
                _invStrm.Append(',');
            }
            if (appendNewLine)
            {
                _invStrm.Append(NEWL());
            }
        }


        /// <summary>
        /// Builds the computation object in the same item/compDict pattern. "pm" is written only
        /// when there are parameters, "y" holds the value-type code and "s" names the generated
        /// script function. Record-typed computations also get "sd". Script then writes the
        /// function bodies before the object is closed and registered.
        /// </summary>
        protected override void EmitComputation(ComputedVariable compVar) 
        {
            _invStrm.Append("item=");
            _invStrm.Append(BeginJSONBlock("{"));
            EmitVariableProps(compVar, true);

            if (compVar.HasParameters())
            {
                _invStrm.Append("pm", ":");
                EmitParameters(compVar.Parameters);
            }

            EmitStringProp("y", HDToJSValueCode(compVar.ValType), true, true);

            string dotName = "tpl." + EscapeIdent(compVar.Name) + "_Script";
            EmitFuncProp("s", dotName);

            if(compVar.ValType == ValType.Record) 
            {
                dotName = "tpl." + EscapeIdent(compVar.Name) + "_Sum";
                EmitFuncProp("sd", dotName);
            }

            Script(compVar, ParsePurposeType.UndefinedPurpose);

            _invStrm.Append(EndJSONBlock(RB_SEMICOLON));
            _invStrm.Append("compDict[item.n]=item;", NEWL(), NEWL());

            // Marks the computation as emitted so that later IsComponentEmitted checks skip it.
            ComponentEmitted(compVar);

            if (EmittedComponentsList != null)
            {
                EmittedComponentsList.Add(compVar.Name);
            }
        }

        /// <summary>
        /// Writes one record field as an inline object holding its name, type code, key flag and
        /// optional flag. As in EmitParameter, the third argument is true for every property except
        /// the last one in the object.
        /// </summary>
        private void EmitRecordField(RecordFieldDef field, bool appendComma = true, bool appendNewLine = true)
        {
            _invStrm.Append("{");
            EmitStringProp("n", field.Name, true, false);
            EmitStringProp("t", HDToJSValueCode(field.Type), true, false);
            EmitBoolProp("k", field.IsKey, true, false);
            EmitBoolProp("o", field.IsOptional, false, false);
            _invStrm.Append("}");
            if (appendComma)
            {
                _invStrm.Append(',');
            }
            if (appendNewLine)
            {
                _invStrm.Append(NEWL());
            }
        }


    }
}
