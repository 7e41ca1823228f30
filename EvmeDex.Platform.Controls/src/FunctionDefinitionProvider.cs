/*
 * Builds a catalog of intrinsic script functions on first use from the static IntrinsicFunctions
 * table. Each tuple becomes a FunctionDeclaration with category, result type, restriction flags,
 * parameters, paste text and a generated tooltip. Two fields share this state: a name-keyed
 * dictionary that keeps only the first declaration for each name, and a list that keeps every
 * declaration in the order it was added. Reading either public property, or calling
 * GetFunctionDeclarations, starts the build. AddFunctionInfo writes straight into both fields, so
 * the build must already have run. GetFunctionTooltip renders the signature text and sometimes a
 * second, alternate line.
 */
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Parser;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EvmeDex.Platform.Controls
{
    /// <summary>
    /// Provides a set of <see cref="IScriptItem"/>s that represent the intrinsic functions.
    /// </summary>
    public class FunctionDefinitionProvider : IFunctionDefinitionProvider
    {
        /// <summary>
        /// Lookup by function name, holding at most one declaration per name; null until the first
        /// build.
        /// </summary>
        private Dictionary<string, FunctionDeclaration> _functionDeclarations;
        /// <summary>
        /// Every declaration passed to AddFunctionInfo, duplicates included, in the order they were
        /// added.
        /// </summary>
        private List<IScriptItem> _scriptItemFunctions;

        /// <summary>
        /// Nothing is built here; both collections are created on first access.
        /// </summary>
        public FunctionDefinitionProvider()
        {
        }

        /// <summary>
        /// Gets the function declarations.
        /// </summary>
        /// <value>
        /// The function declarations.
        /// </value>
        public Dictionary<string, FunctionDeclaration> FunctionDeclarations
        {
            get
            {
                // Both fields are created together in the build method, so a null check on either
                // one tells whether the build has run.
                if (_functionDeclarations == null)
                {
                    // Runs only once per instance; after that the field is non-null and later
                    // table changes are not picked up.
                    CreateFunctionDeclarationDictionary();
                }
                return _functionDeclarations;
            }
        }

        /// <summary>
        /// Creates the function declaration dictionary.
        /// </summary>
        private void CreateFunctionDeclarationDictionary()
        {
            // Each call starts from empty collections, so anything added earlier through
            // AddFunctionInfo would be dropped if this ran again.
            _functionDeclarations = new Dictionary<string, FunctionDeclaration>();
            _scriptItemFunctions = new List<IScriptItem>();

            // Table order becomes the order of ScriptItemFunctions.
            foreach (var curDecl in IntrinsicFunctions)
            {
                // Both fields are already assigned at this point, which AddFunctionInfo relies on.
                AddFunctionInfo(curDecl);
            }
        }

        /// <summary>
        /// Adds the function information.
        /// </summary>
        /// <param name="declaration">The declaration. Item1 is the function name, Item2 is the IFunctionDef, Item3 is category Item4 is the restriction</param>
        public void AddFunctionInfo(Tuple<string, IFunctionDef, ScriptItemCategory, ScriptEditorListRestriction> declaration)
        {
            // The tuple order differs from the parameter order: Item2 (the definition) goes first
            // and Item1 (the name) second.
            var fd = CreateFunctionDeclaration(declaration.Item2, declaration.Item1, declaration.Item3, declaration.Item4);
            // Duplicate names are tolerated. For example, adding "AGE" twice leaves the first AGE
            // declaration in the dictionary, while the list ends up with both.
            if (!(_functionDeclarations.ContainsKey(fd.Name)))
            {
                _functionDeclarations.Add(fd.Name, fd);
            }
            // Added unconditionally, so the list can hold more entries than the dictionary.
            _scriptItemFunctions.Add(fd);
        }

        /// <summary>
        /// Gets the script item functions.
        /// </summary>
        public IEnumerable<IScriptItem> ScriptItemFunctions
        {
            get
            {
                // Same lazy build as FunctionDeclarations, whichever property is read first.
                if (_scriptItemFunctions == null)
                {
                    CreateFunctionDeclarationDictionary();
                }
                // Returns the live list, not a copy, so declarations added later through
                // AddFunctionInfo show up in existing enumerations.
                return _scriptItemFunctions;
            }
        }

        /// <summary>
        /// Gets the function declarations.
        /// </summary>
        /// <param name="category">The category.</param>
        public List<FunctionDeclaration> GetFunctionDeclarations(ScriptItemCategory category)
        {
            if (_functionDeclarations == null)
            {
                CreateFunctionDeclarationDictionary();
            }

            // Filters the dictionary rather than the list, so a duplicate name appears at most
            // once. A new list is returned on every call, and it is empty when no declaration has
            // the category.
            return _functionDeclarations.Values.Where(x => x.Category == category).ToList();
        }

        /// <summary>
        /// Creates the function declaration.
        /// </summary>
        /// <param name="functionDefinition">The function definition.</param>
        /// <param name="actualName">The actual name.</param>
        public static FunctionDeclaration CreateFunctionDeclaration(IFunctionDef functionDefinition, string actualName, ScriptItemCategory category, ScriptEditorListRestriction restriction)
        {
            // The tooltip is generated once here from the definition and the display name, not
            // from the declaration's later state.
            var function = new FunctionDeclaration
            {
                Category = category,
                Name = actualName,
                ValueResultType = functionDefinition.GetResType(),
                ToolTip = GetFunctionTooltip(actualName, functionDefinition),
                RestrictionFlags = restriction
            };

            // Parameters are copied in index order as name/definition pairs. A definition with
            // zero parameters leaves RawParameters empty.
            for (var i = 0; i < functionDefinition.GetNumParams(); i++)
            {
                var curParamName = functionDefinition.GetParamName(i);
                var curParamDef = functionDefinition.GetParamDef(i);
                function.RawParameters.Add(new Tuple<string, ParameterDef>(curParamName, curParamDef));
            }

            // The name is followed directly by ParametersString with no separator. This is set
            // only after RawParameters has been filled above.
            function.PasteText = String.Format("{0}{1}", function.Name, function.ParametersString);

            return function;
        }

        /// <summary>
        /// Gets the function tooltip.
        /// </summary>
        /// <param name="funcName">Name of the function.</param>
        /// <param name="funcDef">The function definition.</param>
        public static string GetFunctionTooltip(string funcName, IFunctionDef funcDef)
        {
            // Collects the main signature line; any alternate line is appended to it at the end.
            StringBuilder tooltipBuilder = new StringBuilder();

            // Stays null unless a reference parameter's mask has two readings. When created, it
            // copies the main text so far plus the alternate type name. From then on it receives
            // the closing bracket, separators, closing parenthesis and result type alongside the
            // main line. A later ambiguous parameter would replace it with a fresh copy.
            StringBuilder alternateDisplay = null;

            int paramCount = funcDef.GetNumParams();
            if (tooltipBuilder.Length > 0)
            {
                tooltipBuilder.AppendLine();
            }
            tooltipBuilder.Append(funcName);
            // Parameterless functions get no parentheses at all, so the text is just the name,
            // then " : ", then the result type.
            if (paramCount > 0)
            {
                tooltipBuilder.Append("(");
                for (var i = 0; i < paramCount; i++)
                {
                    // A parameter is optional only when passed by value and its ValueParamDef
                    // reports IsOptional. Because && short-circuits, the cast is reached only for
                    // pass-by-value parameters.
                    var optionalParam = funcDef.GetParamDef(i).GetPassType() ==
                                             ParameterDef.PassType.passByValue &&
                                             ((ValueParamDef)funcDef.GetParamDef(i)).IsOptional();
                    // Optional parameters are wrapped in square brackets, for example "[count:
                    // Number = 1]".
                    if (optionalParam) tooltipBuilder.Append("[");
                    string curParamName = funcDef.GetParamName(i);
                    // Unnamed parameters show only their type, with no "name: " prefix.
                    if (!(String.IsNullOrEmpty(curParamName)))
                    {
                        tooltipBuilder.Append(curParamName);
                        tooltipBuilder.Append(": ");
                    }
                    // Reference parameters are described by the kind of variable their mask
                    // accepts, not by a value type.
                    if (funcDef.GetParamDef(i).GetPassType() == ParameterDef.PassType.passByReference)
                    {
                        // The switch matches the whole mask exactly. A combination that is not
                        // listed, such as text plus number, writes no type name at all.
                        switch (((ReferenceParamDef)funcDef.GetParamDef(i)).ValidVarMask())
                        {
                            case CompMask.M_TEXT_VAR:
                                tooltipBuilder.Append("Text Variable");
                                break;
                            case CompMask.M_NUMBER_VAR:
                                tooltipBuilder.Append("Number Variable");
                                break;
                            case CompMask.M_DATE_VAR:
                                tooltipBuilder.Append("Date Variable");
                                break;
                            case CompMask.M_TRUE_FALSE_VAR:
                                tooltipBuilder.Append("True/False Variable");
                                break;
                            case CompMask.M_MULT_CHOICE_VAR:
                                tooltipBuilder.Append("Multiple Choice Variable");
                                break;
                            case CompMask.M_COMPUTED_VAR:
                                tooltipBuilder.Append("Computation Variable");
                                break;
                            case CompMask.M_VARIABLE_LIST:
                                tooltipBuilder.Append("Dialog");
                                break;
                            // Computed-or-number masks show "Number Variable" on the main line and
                            // "Computation Variable" on the alternate line.
                            case CompMask.M_COMPUTED_VAR | CompMask.M_NUMBER_VAR:
                                alternateDisplay = new StringBuilder().Append(tooltipBuilder).Append("Computation Variable");
                                tooltipBuilder.Append("Number Variable");
                                break;
                            // A plain table mask and the table/multi-select/multiple-choice
                            // combination both produce the same text.
                            case CompMask.M_TABLE_VAR:
                            case CompMask.M_TABLE_VAR | CompMask.M_MULTI_SELECT_VAR | CompMask.M_MULT_CHOICE_VAR:
                                tooltipBuilder.Append("Table Variable | Multi Select Variable");
                                break;
                            // The main line says "Dialog" and the alternate line lists the table
                            // and multi-select reading.
                            case CompMask.M_VARIABLE_LIST | CompMask.M_TABLE_VAR | CompMask.M_MULTI_SELECT_VAR | CompMask.M_MULT_CHOICE_VAR:
                                alternateDisplay = new StringBuilder().Append(tooltipBuilder).Append("Table Variable | Multi Select Variable");
                                tooltipBuilder.Append("Dialog");
                                break;
                            // This mask, covering nearly every variable kind, shows the generic
                            // "Variable" on the main line and "Dialog" on the alternate line.
                            case CompMask.M_VARIABLE_LIST | CompMask.M_TEXT_VAR | CompMask.M_NUMBER_VAR | CompMask.M_DATE_VAR | CompMask.M_TRUE_FALSE_VAR | CompMask.M_MULT_CHOICE_VAR | CompMask.M_CLAUSE_VAR | CompMask.M_RECORD_VAR | CompMask.M_TABLE_VAR | CompMask.M_SINGLE_SELECT_VAR | CompMask.M_MULTI_SELECT_VAR:
                                alternateDisplay = new StringBuilder().Append(tooltipBuilder).Append("Dialog");
                                tooltipBuilder.Append("Variable");
                                break;
                        }
                    }
                    else
                    {
                        // Every parameter that is not passed by reference is treated as a
                        // ValueParamDef.
                        ValueParamDef valParamDef = (ValueParamDef)funcDef.GetParamDef(i);
                        ValType paramType = valParamDef.GetParamType();
                        // Image and any kinds not listed fall through without writing a type
                        // name.
                        switch (paramType)
                        {
                            // The five named types use Value.ValueName for their display text.
                            case ValType.Date:
                                tooltipBuilder.Append(Value.ValueName(paramType));
                                break;
                            case ValType.Number:
                                tooltipBuilder.Append(Value.ValueName(paramType));
                                break;
                            case ValType.TrueFalse:
                                tooltipBuilder.Append(Value.ValueName(paramType));
                                break;
                            case ValType.Text:
                                tooltipBuilder.Append(Value.ValueName(paramType));
                                break;
                            case ValType.RecordList:
                                tooltipBuilder.Append(Value.ValueName(paramType));
                                break;
                            // Untyped parameters are shown with the generic word "Value".
                            case ValType.Undefined:
                            case ValType.None:
                                tooltipBuilder.Append("Value");
                                break;
                        }
                        // A default value is printed only for optional parameters whose type is
                        // ordered below Image.
                        if (optionalParam && paramType < ValType.Image)
                        {
                            // Only reached for optional value parameters, so a required parameter
                            // never shows a default.
                            tooltipBuilder.Append(" = ");
                            // The default comes back as a string for the given type, which is why
                            // it is compared with string literals below.
                            var defVal = valParamDef.GetDefValue(paramType);
                            // Text defaults are always quoted. An empty default is quoted for any
                            // type, so an optional Number with an empty default shows as = "".
                            if (paramType == ValType.Text || string.IsNullOrEmpty(defVal))
                            {
                                tooltipBuilder.Append("\"");
                                tooltipBuilder.Append(defVal);
                                tooltipBuilder.Append("\"");
                            }
                            else if (paramType == ValType.Number && defVal == "2147483647")
                            {
                                //Tooltip trigger for MATCH COUNT parameter
                                tooltipBuilder.Append("<all>");
                            }
                            else
                            {
                                // Any other non-empty default is written exactly as returned.
                                tooltipBuilder.Append(defVal);
                            }
                        }
                    }
                    // Closes the bracket opened before the parameter name.
                    if (optionalParam) tooltipBuilder.Append("]");
                    // The alternate line gets its own closing bracket. Its opening bracket was
                    // copied along with the main text when it was created.
                    if (alternateDisplay != null)
                    {
                        if (optionalParam)
                        {
                            alternateDisplay.Append("]");
                        }
                    }
                    // Separators go between parameters only, so the last one is followed directly
                    // by ")".
                    if (i < paramCount - 1)
                    {
                        tooltipBuilder.Append(", ");
                        if (alternateDisplay != null)
                        {
                            alternateDisplay.Append(", ");
                        }
                    }
                }
                // The closing parenthesis is written only when there were parameters, matching the
                // "(" above.
                tooltipBuilder.Append(")");
                if (alternateDisplay != null)
                {
                    alternateDisplay.Append(")");
                }
            }

            // The result part is always written, with or without parameters.
            tooltipBuilder.Append(" : ");
            if (alternateDisplay != null)
            {
                alternateDisplay.Append(" : ");
            }
            var resultType = funcDef.GetResType();
            // Result types outside the range Text through Image are shown with the generic
            // word "Value".
            if (resultType < ValType.Text || resultType > ValType.Image)
            {
                resultType = ValType.Undefined;
            }
            // This also catches out-of-range result types mapped to Undefined just above.
            if (resultType == ValType.Undefined)
            {
                tooltipBuilder.Append("Value");
                if (alternateDisplay != null)
                {
                    alternateDisplay.Append("Value");
                }
            }
            else
            {
                // For example, a Number result would produce "NAME(...) : " followed by
                // Value.ValueName(ValType.Number).
                tooltipBuilder.Append(Value.ValueName(resultType));
                if (alternateDisplay != null)
                {
                    alternateDisplay.Append(Value.ValueName(resultType));
                }
            }
            if (alternateDisplay != null)
            {
                // The alternate signature goes on a second line. For a computed-or-number
                // parameter x, the output is "F(x: Number Variable) : R" on one line and "F(x:
                // Computation Variable) : R" on the next.
                tooltipBuilder.AppendLine().Append(alternateDisplay);
            }
            return tooltipBuilder.ToString();
        }

        /// <summary>
        /// Each entry holds a display name, its definition, an editor category and restriction
        /// flags. Only COUNT and SUM are limited to Expression | Computation; every other entry
        /// allows Any. It is read only by the first build on each instance.
        /// </summary>
        public static Tuple<string, IFunctionDef, ScriptItemCategory, ScriptEditorListRestriction>[] IntrinsicFunctions = new[]
        {
            new Tuple<string, IFunctionDef, ScriptItemCategory, ScriptEditorListRestriction>("ABSOLUTE VALUE", Intrinsics.AbsoluteValueFuncDef, ScriptItemCategory.MathExpressions, ScriptEditorListRestriction.Any),
            new Tuple<string, IFunctionDef, ScriptItemCategory, ScriptEditorListRestriction>("AGE", Intrinsics.AgeFuncDef, ScriptItemCategory.DateExpressions, ScriptEditorListRestriction.Any),
            new Tuple<string, IFunctionDef, ScriptItemCategory, ScriptEditorListRestriction>("ANSWERED", Intrinsics.AnsweredFuncDef, ScriptItemCategory.AnswerExpressions, ScriptEditorListRestriction.Any),
            new Tuple<string, IFunctionDef, ScriptItemCategory, ScriptEditorListRestriction>("COUNT", Intrinsics.CountFuncDef, ScriptItemCategory.AnswerExpressions, ScriptEditorListRestriction.Expression | ScriptEditorListRestriction.Computation),
            new Tuple<string, IFunctionDef, ScriptItemCategory, ScriptEditorListRestriction>("DATE OF", Intrinsics.DateOfFuncDef, ScriptItemCategory.DateExpressions, ScriptEditorListRestriction.Any),
            new Tuple<string, IFunctionDef, ScriptItemCategory, ScriptEditorListRestriction>("DAY OF", Intrinsics.DayOfFuncDef, ScriptItemCategory.DateExpressions, ScriptEditorListRestriction.Any),
            new Tuple<string, IFunctionDef, ScriptItemCategory, ScriptEditorListRestriction>("DAY OF WEEK", Intrinsics.DayOfWeekFuncDef, ScriptItemCategory.DateExpressions, ScriptEditorListRestriction.Any),
            new Tuple<string, IFunctionDef, ScriptItemCategory, ScriptEditorListRestriction>("DAYS FROM", Intrinsics.DaysFromFuncDef, ScriptItemCategory.DateExpressions, ScriptEditorListRestriction.Any),
            new Tuple<string, IFunctionDef, ScriptItemCategory, ScriptEditorListRestriction>("FIRST", Intrinsics.FirstFuncDef, ScriptItemCategory.StringExpressions, ScriptEditorListRestriction.Any),
            new Tuple<string, IFunctionDef, ScriptItemCategory, ScriptEditorListRestriction>("FORMAT", Intrinsics.FormatFuncDef, ScriptItemCategory.StringExpressions, ScriptEditorListRestriction.Any),
            new Tuple<string, IFunctionDef, ScriptItemCategory, ScriptEditorListRestriction>("INTEGER", Intrinsics.IntegerFuncDef, ScriptItemCategory.StringExpressions, ScriptEditorListRestriction.Any),
            new Tuple<string, IFunctionDef, ScriptItemCategory, ScriptEditorListRestriction>("LAST", Intrinsics.LastFuncDef, ScriptItemCategory.StringExpressions, ScriptEditorListRestriction.Any),
            new Tuple<string, IFunctionDef, ScriptItemCategory, ScriptEditorListRestriction>("LENGTH", Intrinsics.LengthFuncDef, ScriptItemCategory.StringExpressions, ScriptEditorListRestriction.Any),
            new Tuple<string, IFunctionDef, ScriptItemCategory, ScriptEditorListRestriction>("MAX", Intrinsics.MaxFuncDef, ScriptItemCategory.MathExpressions, ScriptEditorListRestriction.Any),
            new Tuple<string, IFunctionDef, ScriptItemCategory, ScriptEditorListRestriction>("MID", Intrinsics.MidFuncDef, ScriptItemCategory.StringExpressions, ScriptEditorListRestriction.Any),
            new Tuple<string, IFunctionDef, ScriptItemCategory, ScriptEditorListRestriction>("MIN", Intrinsics.MinFuncDef, ScriptItemCategory.MathExpressions, ScriptEditorListRestriction.Any),
            new Tuple<string, IFunctionDef, ScriptItemCategory, ScriptEditorListRestriction>("MONTH OF", Intrinsics.MonthOfFuncDef, ScriptItemCategory.DateExpressions, ScriptEditorListRestriction.Any),
            new Tuple<string, IFunctionDef, ScriptItemCategory, ScriptEditorListRestriction>("MONTHS FROM", Intrinsics.MonthsFromFuncDef, ScriptItemCategory.DateExpressions, ScriptEditorListRestriction.Any),
            new Tuple<string, IFunctionDef, ScriptItemCategory, ScriptEditorListRestriction>("OTHER", Intrinsics.OtherFuncDef, ScriptItemCategory.AnswerExpressions, ScriptEditorListRestriction.Any),
            new Tuple<string, IFunctionDef, ScriptItemCategory, ScriptEditorListRestriction>("POSITION", Intrinsics.PositionFuncDef, ScriptItemCategory.StringExpressions, ScriptEditorListRestriction.Any),
            new Tuple<string, IFunctionDef, ScriptItemCategory, ScriptEditorListRestriction>("POWER", Intrinsics.PowerFuncDef, ScriptItemCategory.MathExpressions, ScriptEditorListRestriction.Any),
            new Tuple<string, IFunctionDef, ScriptItemCategory, ScriptEditorListRestriction>("EXPONENTIAL", Intrinsics.ExpFuncDef, ScriptItemCategory.MathExpressions, ScriptEditorListRestriction.Any),
            new Tuple<string, IFunctionDef, ScriptItemCategory, ScriptEditorListRestriction>("NATURAL LOGARITHM", Intrinsics.LnFuncDef, ScriptItemCategory.MathExpressions, ScriptEditorListRestriction.Any),
            new Tuple<string, IFunctionDef, ScriptItemCategory, ScriptEditorListRestriction>("LOGARITHM", Intrinsics.LogFuncDef, ScriptItemCategory.MathExpressions, ScriptEditorListRestriction.Any),
            new Tuple<string, IFunctionDef, ScriptItemCategory, ScriptEditorListRestriction>("SQUARE ROOT", Intrinsics.SqrtFuncDef, ScriptItemCategory.MathExpressions, ScriptEditorListRestriction.Any),
            new Tuple<string, IFunctionDef, ScriptItemCategory, ScriptEditorListRestriction>("FLOOR", Intrinsics.FloorFuncDef, ScriptItemCategory.MathExpressions, ScriptEditorListRestriction.Any),
            new Tuple<string, IFunctionDef, ScriptItemCategory, ScriptEditorListRestriction>("CEILING", Intrinsics.CeilingFuncDef, ScriptItemCategory.MathExpressions, ScriptEditorListRestriction.Any),
            new Tuple<string, IFunctionDef, ScriptItemCategory, ScriptEditorListRestriction>("FUTURE VALUE", Intrinsics.FutureValueFuncDef, ScriptItemCategory.FinanceExpressions, ScriptEditorListRestriction.Any),
            new Tuple<string, IFunctionDef, ScriptItemCategory, ScriptEditorListRestriction>("PRESENT VALUE", Intrinsics.PresentValueFuncDef, ScriptItemCategory.FinanceExpressions, ScriptEditorListRestriction.Any),
            new Tuple<string, IFunctionDef, ScriptItemCategory, ScriptEditorListRestriction>("RATE", Intrinsics.RateFuncDef, ScriptItemCategory.FinanceExpressions, ScriptEditorListRestriction.Any),
            new Tuple<string, IFunctionDef, ScriptItemCategory, ScriptEditorListRestriction>("TERM", Intrinsics.TermFuncDef, ScriptItemCategory.FinanceExpressions, ScriptEditorListRestriction.Any),
            new Tuple<string, IFunctionDef, ScriptItemCategory, ScriptEditorListRestriction>("PAYMENT", Intrinsics.PaymentFuncDef, ScriptItemCategory.FinanceExpressions, ScriptEditorListRestriction.Any),
            new Tuple<string, IFunctionDef, ScriptItemCategory, ScriptEditorListRestriction>("REMAINDER", Intrinsics.RemainderFuncDef, ScriptItemCategory.MathExpressions, ScriptEditorListRestriction.Any),
            new Tuple<string, IFunctionDef, ScriptItemCategory, ScriptEditorListRestriction>("REPLACE", Intrinsics.ReplaceFuncDef, ScriptItemCategory.StringExpressions, ScriptEditorListRestriction.Any),
            new Tuple<string, IFunctionDef, ScriptItemCategory, ScriptEditorListRestriction>("ROUND", Intrinsics.RoundFuncDef, ScriptItemCategory.MathExpressions, ScriptEditorListRestriction.Any),
            new Tuple<string, IFunctionDef, ScriptItemCategory, ScriptEditorListRestriction>("SELECTION", Intrinsics.SelectionFuncDef, ScriptItemCategory.AnswerExpressions, ScriptEditorListRestriction.Any),
            new Tuple<string, IFunctionDef, ScriptItemCategory, ScriptEditorListRestriction>("SPACE", Intrinsics.SpaceFuncDef, ScriptItemCategory.StringExpressions, ScriptEditorListRestriction.Any),
            new Tuple<string, IFunctionDef, ScriptItemCategory, ScriptEditorListRestriction>("STRIP", Intrinsics.StripFuncDef, ScriptItemCategory.StringExpressions, ScriptEditorListRestriction.Any),
            new Tuple<string, IFunctionDef, ScriptItemCategory, ScriptEditorListRestriction>("TRIM", Intrinsics.TrimFuncDef, ScriptItemCategory.StringExpressions, ScriptEditorListRestriction.Any),
            new Tuple<string, IFunctionDef, ScriptItemCategory, ScriptEditorListRestriction>("SUM", Intrinsics.SumNumFuncDef, ScriptItemCategory.AnswerExpressions, ScriptEditorListRestriction.Expression | ScriptEditorListRestriction.Computation),
            new Tuple<string, IFunctionDef, ScriptItemCategory, ScriptEditorListRestriction>("TODAY", Intrinsics.TodayFuncDef, ScriptItemCategory.DateExpressions, ScriptEditorListRestriction.Any),
            new Tuple<string, IFunctionDef, ScriptItemCategory, ScriptEditorListRestriction>("TRUNCATE", Intrinsics.TruncateFuncDef, ScriptItemCategory.MathExpressions, ScriptEditorListRestriction.Any),
            new Tuple<string, IFunctionDef, ScriptItemCategory, ScriptEditorListRestriction>("UNION", Intrinsics.UnionFuncDef, ScriptItemCategory.AnswerExpressions, ScriptEditorListRestriction.Any),
            new Tuple<string, IFunctionDef, ScriptItemCategory, ScriptEditorListRestriction>("VALUE", Intrinsics.ValueFuncDef, ScriptItemCategory.AnswerExpressions, ScriptEditorListRestriction.Any),
            new Tuple<string, IFunctionDef, ScriptItemCategory, ScriptEditorListRestriction>("YEAR OF", Intrinsics.YearOfFuncDef, ScriptItemCategory.DateExpressions, ScriptEditorListRestriction.Any),
            new Tuple<string, IFunctionDef, ScriptItemCategory, ScriptEditorListRestriction>("YEARS FROM", Intrinsics.YearsFromFuncDef, ScriptItemCategory.DateExpressions, ScriptEditorListRestriction.Any),
            new Tuple<string, IFunctionDef, ScriptItemCategory, ScriptEditorListRestriction>("ZERO", Intrinsics.ZeroFuncDef, ScriptItemCategory.AnswerExpressions, ScriptEditorListRestriction.Any),
    };
    }
}
