/*
 * Supplies the script editor's pick list, filtered for one kind of script. A provider is built
 * with one ScriptEditorListRestriction value, and each read of ScriptItemCollection keeps only the
 * items whose RestrictionFlags contain that value. The items come from StaticScriptItems. On every
 * read it copies the function items from a single static FunctionDefinitionProvider into a new
 * list, then appends a fixed set of instruction, date, logical, math and text items. That fixed
 * set is built on the first read and kept in the static s_items, so every provider shares it. A
 * setting read through Util.GetHDRegBool decides, at that first build, some tooltips and paste
 * texts and whether two extra comparison items are added.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Controls.LocalResources;
using EvmeDex.Platform.Utility;
using Util = EvmeDex.Platform.Utility.Util;

namespace EvmeDex.Platform.Controls {
    /// <summary>
    /// Класс-поставщик элементов скриптовой выборки
    /// </summary>
    public class ScriptItemProvider : IScriptItemProvider {
        /// <summary>
        /// Список результатов выборки
        /// </summary>
        public ObservableCollection<IScriptItem> ScriptItemCollection {
            // Builds a new ObservableCollection on every read, so a caller holding an earlier
            // instance sees nothing from later reads, and items added to or removed from it are
            // gone on the next read. HasFlag passes an item only when every bit set in _restrictTo
            // is also set in the item's RestrictionFlags. With Computation, ADD (Computation) and
            // DECREMENT (Computation | Dialog) pass, but GRAY (Dialog) does not. With Dialog,
            // DECREMENT and GRAY pass, but ADD does not. A zero restriction passes every item,
            // because HasFlag of zero is always true. Order follows StaticScriptItems: function
            // items first.
            get { return
                new ObservableCollection<IScriptItem>(
                    StaticScriptItems.Where(x => x.RestrictionFlags.HasFlag(_restrictTo)).Select(i => i));
            }
        }
        /// <summary>
        /// Statically define all script items so we don't have to parse them each time the script editor is opened.
        /// </summary>
        private static List<IScriptItem> StaticScriptItems {
            // Each read runs the whole path: copy the function items, read the setting, build
            // s_items if it is still null, then append s_items. Only the fixed items are cached,
            // so each read still costs a new list, a call into the function provider and a read of
            // the setting. Instruction entries carry RestrictionFlags of Computation, Dialog or
            // both; Category tells general instructions from dialog-only ones. Date, logical, math
            // and text expressions carry a ValueResultType (Date, TrueFalse, Number or Text) and
            // no RestrictionFlags. PasteText joins a keyword with placeholder strings, e.g. "SET "
            // + VarPlaceholder + " TO " + ExpressionPlaceholder.
            get {
                // Starting from the function definitions puts every function item ahead of the
                // fixed items in the returned list. ToList gives each read its own new list. That
                // is why repeated reads do not pile up items: the AddRange below appends into this
                // copy, so s_items and the provider's own sequence are left as they were. Because
                // the function items are fetched again on every read, any change in what
                // ScriptItemFunctions yields shows up on the next read, while the fixed items stay
                // as first built.
                List<IScriptItem> items = s_functionProvider.ScriptItemFunctions.ToList();
                // The setting is read on every call, with false passed as the default, but it only
                // shapes the items on the call that finds s_items null. s_items is private and is
                // assigned only in that branch, so the variant chosen then lasts for the rest of
                // the program's run. When the setting is true, ADD and CLEAR get tooltips and
                // paste text that offer MC variables alongside table variables. The FORMAT tooltip
                // switches resource too, and two MC comparison items are appended after the list.
                bool useMC = Util.GetHDRegBool("Internal", "Use MC variables", false);
                // Lazy, one-time build. The static field stays null until the first read through
                // any instance. After that, providers with any restriction append the same s_items
                // contents, and the large initializer below is never run again. Setting s_items
                // back to null is the only way to rebuild it here, and the class never does so.
                if (s_items == null) {
                    // PrimarySort keys encode an order that differs from the order in which
                    // entries are listed here. The keys "IFA", "IFB" and "IFC" order ELSE IF,
                    // ELSE, END IF, and all three sort after the string "IF". "REPEATA" through
                    // "REPEATE" order ASCEND, DESCEND, FILTER, FORMAT, END REPEAT after "REPEAT".
                    // Each such entry's Name starts with Strings.NameSpacer. The numeric
                    // comparisons are listed C1, C2, C4, C3, C6, C5. Ordered by key, that becomes
                    // equal, not equal, less than, less or equal, greater than, greater or equal.
                    // The D prefixes work the same way for dates, and B06U falls before B07.
                    s_items = new List<SimpleScriptItem> {
                        // Instructions
                        new SimpleScriptItem {Name = "ADD", ToolTip = useMC ? ControlsResources.AddTextToMCorRecordToTbl :
                                                                                ControlsResources.AddRecordToTbl,
                            PasteText = "ADD " + (useMC ? Strings.TextOrRecordPlaceholder : Strings.RecordPlaceholder) +
                                        " TO " + (useMC ? Strings.MCVarOrTblVarPlaceholder : Strings.TblVarPlaceholder),
                            Category = ScriptItemCategory.Instructions, RestrictionFlags = ScriptEditorListRestriction.Computation},
                        new SimpleScriptItem {PrimarySort = "REPEATA", Name = Strings.NameSpacer + "ASCEND",
                            ToolTip = ControlsResources.AscendVar, PasteText = "ASCEND " + Strings.VarPlaceholder, Category = ScriptItemCategory.Instructions,
                            RestrictionFlags = ScriptEditorListRestriction.Computation},
                        new SimpleScriptItem {Name = "ASK", ToolTip = ControlsResources.AskDialog, PasteText = "ASK " + Strings.VarOrDialogPlaceholder, Category = ScriptItemCategory.Instructions,
                            RestrictionFlags = ScriptEditorListRestriction.Computation},
                        new SimpleScriptItem {Name = "ASSEMBLE", ToolTip = ControlsResources.Assemble, PasteText = "ASSEMBLE " + ControlsResources.FileName,
                            Category = ScriptItemCategory.Instructions, RestrictionFlags = ScriptEditorListRestriction.Computation},
                        new SimpleScriptItem {Name = "CLEAR", ToolTip = useMC ? ControlsResources.ClearMCVarOrTblVar : ControlsResources.ClearTblVar,
                            PasteText = "CLEAR " + (useMC ? Strings.MCVarOrTblVarPlaceholder : Strings.TblVarPlaceholder), Category = ScriptItemCategory.Instructions,
                            RestrictionFlags = ScriptEditorListRestriction.Computation},
                        new SimpleScriptItem {Name = "DECREMENT", ToolTip = ControlsResources.DecrementNumVar,
                            PasteText = "DECREMENT " + Strings.NumericVarPlaceHolder, Category = ScriptItemCategory.Instructions,
                            RestrictionFlags = ScriptEditorListRestriction.Computation | ScriptEditorListRestriction.Dialog},
                        new SimpleScriptItem {Name = "DEFAULT", ToolTip = ControlsResources.DefaultVarTo,
                            PasteText = "DEFAULT " + Strings.VarPlaceholder + " TO " + Strings.ExpressionPlaceholder, Category = ScriptItemCategory.Instructions,
                            RestrictionFlags = ScriptEditorListRestriction.Computation | ScriptEditorListRestriction.Dialog},
                        new SimpleScriptItem {PrimarySort = "REPEATB", Name = Strings.NameSpacer + "DESCEND",
                            ToolTip = ControlsResources.DescendVar, PasteText = "DESCEND " + Strings.VarPlaceholder, Category = ScriptItemCategory.Instructions,
                            RestrictionFlags = ScriptEditorListRestriction.Computation},
                        new SimpleScriptItem {Name = "ERASE", ToolTip = ControlsResources.EraseVarOrDialog, PasteText = "ERASE " + Strings.VarOrDialogPlaceholder,
                            Category = ScriptItemCategory.Instructions, RestrictionFlags = ScriptEditorListRestriction.Computation | ScriptEditorListRestriction.Dialog},
                        new SimpleScriptItem {Name = "ERRORTEXT", ToolTip = ControlsResources.ErrorText, PasteText = "ERRORTEXT ",
                            Category = ScriptItemCategory.DialogValidationExpressions, RestrictionFlags = ScriptEditorListRestriction.Dialog},
                        new SimpleScriptItem {PrimarySort = "REPEATC", Name = Strings.NameSpacer + "FILTER",
                            ToolTip = ControlsResources.FilterCompVar, PasteText = "FILTER " + Strings.ComputedVarPlaceholder, Category = ScriptItemCategory.Instructions,
                            RestrictionFlags = ScriptEditorListRestriction.Computation},
                        new SimpleScriptItem {Name = "GRAY ALL", ToolTip = ControlsResources.GrayAll, PasteText = "GRAY ALL", Category = ScriptItemCategory.DialogInstructions,
                            RestrictionFlags = ScriptEditorListRestriction.Dialog},
                        new SimpleScriptItem {Name = "GRAY", ToolTip = ControlsResources.GrayVar, PasteText = "GRAY " + Strings.VarPlaceholder,
                            Category = ScriptItemCategory.DialogInstructions, RestrictionFlags = ScriptEditorListRestriction.Dialog},
                        new SimpleScriptItem {Name = "HIDE ALL", ToolTip = ControlsResources.HideAll, PasteText = "HIDE ALL", Category = ScriptItemCategory.DialogInstructions,
                            RestrictionFlags = ScriptEditorListRestriction.Dialog},
                        new SimpleScriptItem {Name = "HIDE", ToolTip = ControlsResources.HideVar, PasteText = "HIDE " + Strings.VarPlaceholder, Category = ScriptItemCategory.DialogInstructions,
                            RestrictionFlags = ScriptEditorListRestriction.Dialog},
                        new SimpleScriptItem {Name = "IF", ToolTip = ControlsResources.IfExpr, PasteText = "IF " + Strings.ExpressionPlaceholder,
                            Category = ScriptItemCategory.Instructions, RestrictionFlags = ScriptEditorListRestriction.Computation | ScriptEditorListRestriction.Dialog},
                        new SimpleScriptItem {PrimarySort = "IFA", Name = Strings.NameSpacer + "ELSE IF", ToolTip = ControlsResources.ElseIfExpr,
                            PasteText = "ELSE IF " + Strings.ExpressionPlaceholder, Category = ScriptItemCategory.Instructions,
                            RestrictionFlags = ScriptEditorListRestriction.Computation | ScriptEditorListRestriction.Dialog},
                        new SimpleScriptItem {PrimarySort = "IFB", Name = Strings.NameSpacer + "ELSE", ToolTip = ControlsResources.Else,
                            PasteText = "ELSE", Category = ScriptItemCategory.Instructions, RestrictionFlags = ScriptEditorListRestriction.Computation | ScriptEditorListRestriction.Dialog},
                        new SimpleScriptItem {PrimarySort = "IFC", Name = Strings.NameSpacer + "END IF",
                            ToolTip = ControlsResources.EndIf, PasteText = "END IF", Category = ScriptItemCategory.Instructions,
                            RestrictionFlags = ScriptEditorListRestriction.Computation | ScriptEditorListRestriction.Dialog},
                        new SimpleScriptItem {Name = "INCREMENT", ToolTip = ControlsResources.IncementNumVar,
                            PasteText = "INCREMENT " + Strings.NumericVarPlaceHolder, Category = ScriptItemCategory.Instructions,
                            RestrictionFlags = ScriptEditorListRestriction.Computation | ScriptEditorListRestriction.Dialog},
                        new SimpleScriptItem {PrimarySort = "REPEATD", Name = Strings.NameSpacer + "FORMAT",
                            ToolTip = useMC ? ControlsResources.MCNotEqualTextTooltip : ControlsResources.TextNotEqualTextTooltip,
                            PasteText = "FORMAT \"List_Format\"", Category = ScriptItemCategory.Instructions, RestrictionFlags =
                            ScriptEditorListRestriction.Computation},
                        new SimpleScriptItem {Name = "INSERT", ToolTip = ControlsResources.InsertFileName,
                            PasteText = "INSERT " + ControlsResources.FileName, Category = ScriptItemCategory.Instructions,
                            RestrictionFlags = ScriptEditorListRestriction.Computation},
                        new SimpleScriptItem {Name = "LIMIT", ToolTip = ControlsResources.LimitNum, PasteText = "LIMIT " + Strings.NumberPlaceholder,
                            Category = ScriptItemCategory.DialogInstructions, RestrictionFlags = ScriptEditorListRestriction.Dialog},
                        new SimpleScriptItem {Name = "QUIT", ToolTip = ControlsResources.Quit, PasteText = "QUIT", Category = ScriptItemCategory.Instructions,
                            RestrictionFlags = ScriptEditorListRestriction.Computation | ScriptEditorListRestriction.Dialog},
                        new SimpleScriptItem {Name = "REQUIRE ALL", ToolTip = ControlsResources.RequireAll, PasteText = "REQUIRE ALL", Category = ScriptItemCategory.DialogInstructions,
                            RestrictionFlags = ScriptEditorListRestriction.Dialog},
                        new SimpleScriptItem {Name = "REQUIRE", ToolTip = ControlsResources.RequireVar, PasteText = "REQUIRE " + Strings.VarPlaceholder,
                            Category = ScriptItemCategory.DialogInstructions, RestrictionFlags = ScriptEditorListRestriction.Dialog},
                        new SimpleScriptItem {Name = "REPEAT", ToolTip = ControlsResources.RepeatDialog, PasteText = "REPEAT " + Strings.DialogPlaceholder,
                            Category = ScriptItemCategory.Instructions, RestrictionFlags = ScriptEditorListRestriction.Computation},
                        new SimpleScriptItem {PrimarySort = "REPEATE", Name = Strings.NameSpacer + "END REPEAT", ToolTip = ControlsResources.EndRepeat,
                            PasteText = "END REPEAT", Category = ScriptItemCategory.Instructions, RestrictionFlags = ScriptEditorListRestriction.Computation},
                        new SimpleScriptItem {Name = "SET", ToolTip = ControlsResources.SetVarTo,
                            PasteText = "SET " + Strings.VarPlaceholder + " TO " + Strings.ExpressionPlaceholder, Category = ScriptItemCategory.Instructions,
                            RestrictionFlags = ScriptEditorListRestriction.Computation | ScriptEditorListRestriction.Dialog},
                        new SimpleScriptItem {Name = "UNGRAY ALL", ToolTip = ControlsResources.UngrayAll, PasteText = "UNGRAY ALL",
                            Category = ScriptItemCategory.DialogInstructions, RestrictionFlags = ScriptEditorListRestriction.Dialog},
                        new SimpleScriptItem {Name = "UNGRAY", ToolTip = ControlsResources.UngrayVar, PasteText = "UNGRAY " + Strings.VarPlaceholder,
                            Category = ScriptItemCategory.DialogInstructions, RestrictionFlags = ScriptEditorListRestriction.Dialog},
                        new SimpleScriptItem {Name = "SHOW ALL", ToolTip = ControlsResources.ShowAll, PasteText = "SHOW ALL", Category = ScriptItemCategory.DialogInstructions,
                            RestrictionFlags = ScriptEditorListRestriction.Dialog},
                        new SimpleScriptItem {Name = "SHOW", ToolTip = ControlsResources.ShowVar, PasteText = "SHOW " + Strings.VarPlaceholder,
                            Category = ScriptItemCategory.DialogInstructions, RestrictionFlags = ScriptEditorListRestriction.Dialog},
                        new SimpleScriptItem {Name = "WHILE", ToolTip = ControlsResources.While, PasteText = "WHILE " + Strings.ExpressionPlaceholder,
                            Category = ScriptItemCategory.Instructions, RestrictionFlags = ScriptEditorListRestriction.Computation | ScriptEditorListRestriction.Dialog},
                        new SimpleScriptItem {PrimarySort = "WHILEA", Name = Strings.NameSpacer + "END WHILE", ToolTip = ControlsResources.EndWhile,
                            PasteText = "END WHILE", Category = ScriptItemCategory.Instructions, RestrictionFlags = ScriptEditorListRestriction.Computation | ScriptEditorListRestriction.Dialog},
                        new SimpleScriptItem {Name = "COUNTER", ToolTip = ControlsResources.Counter,
                            PasteText = "COUNTER", Category = ScriptItemCategory.AnswerExpressions},
                        new SimpleScriptItem {Name = "RESULT", ToolTip = ControlsResources.Result, PasteText = "RESULT", Category = ScriptItemCategory.ComputationResultExpressions,
                            RestrictionFlags = ScriptEditorListRestriction.Computation},
                        new SimpleScriptItem {Name = "UNANSWERED", ToolTip = ControlsResources.Unanswered,
                            PasteText = "UNANSWERED", Category = ScriptItemCategory.AnswerExpressions},
                        // Date Expressions
                        new SimpleScriptItem {PrimarySort = "Z1" + Strings.DatePlusDaysName, Name = Strings.DatePlusDaysName, ToolTip = ControlsResources.DatePlusDays,
                            PasteText = Strings.DatePlusDays, Category = ScriptItemCategory.DateExpressions, ValueResultType = ValType.Date},
                        new SimpleScriptItem {PrimarySort = "Z2" + Strings.DateMinusDaysName, Name = Strings.DateMinusDaysName, ToolTip = ControlsResources.DateMinusDays, 
                            PasteText = Strings.DateMinusDays, Category = ScriptItemCategory.DateExpressions, ValueResultType = ValType.Date},
                        new SimpleScriptItem {PrimarySort = "Z3" + Strings.DatePlusMonthsName, Name = Strings.DatePlusMonthsName, ToolTip = ControlsResources.DatePlusMonths, 
                            PasteText = Strings.DatePlusMonths, Category = ScriptItemCategory.DateExpressions, ValueResultType = ValType.Date},
                        new SimpleScriptItem {PrimarySort = "Z4" + Strings.DateMinusMonthsName, Name = Strings.DateMinusMonthsName, ToolTip = ControlsResources.DateMinusMonths, 
                            PasteText = Strings.DateMinusMonths, Category = ScriptItemCategory.DateExpressions, ValueResultType = ValType.Date},
                        new SimpleScriptItem {PrimarySort = "Z5" + Strings.DatePlusYearsName, Name = Strings.DatePlusYearsName, ToolTip = ControlsResources.DatePlusYears, 
                            PasteText = Strings.DatePlusYears, Category = ScriptItemCategory.DateExpressions, ValueResultType = ValType.Date},
                        new SimpleScriptItem {PrimarySort = "Z6" + Strings.DateMinusYearsName, Name = Strings.DateMinusYearsName, ToolTip = ControlsResources.DateMinusYears, 
                            PasteText = Strings.DateMinusYears, Category = ScriptItemCategory.DateExpressions, ValueResultType = ValType.Date},
                        // LOGICAL EXPRESSIONS
                        new SimpleScriptItem {PrimarySort = "A1" + Strings.NotTrueFalseName, Name = Strings.NotTrueFalseName, ToolTip = ControlsResources.NotTrueFalse,
                            PasteText = Strings.NotTrueFalse, Category = ScriptItemCategory.LogicalExpressions, ValueResultType = ValType.TrueFalse},
                        new SimpleScriptItem {PrimarySort = "A2" + Strings.TrueFalseAndTrueFalseName, Name = Strings.TrueFalseAndTrueFalseName,
                            ToolTip = ControlsResources.TrueFalseAndTrueFalseTooltip, PasteText = Strings.TrueFalseAndTrueFalse,
                            Category = ScriptItemCategory.LogicalExpressions, ValueResultType = ValType.TrueFalse},
                        new SimpleScriptItem {PrimarySort = "A3" + Strings.TrueFalseOrTrueFalseName, Name = Strings.TrueFalseOrTrueFalseName,
                            ToolTip = ControlsResources.TrueFalseOrTrueFalseTooltip,
                            PasteText = Strings.TrueFalseOrTrueFalse, Category = ScriptItemCategory.LogicalExpressions, ValueResultType = ValType.TrueFalse},
                        new SimpleScriptItem {PrimarySort = "A4" + Strings.TrueFalseEqualTrueFalseName,
                            Name = Strings.TrueFalseEqualTrueFalseName, ToolTip = ControlsResources.TrueFalseEqualTrueFalseTooltip,
                            PasteText = Strings.TrueFalseEqualTrueFalse, Category = ScriptItemCategory.LogicalExpressions, ValueResultType = ValType.TrueFalse},
                        new SimpleScriptItem {PrimarySort = "A5" + Strings.TrueFalseNotEqualTrueFalseName,
                            Name = Strings.TrueFalseNotEqualTrueFalseName, ToolTip = ControlsResources.TrueFalseNotEqualTrueFalseTooltip,
                            PasteText = Strings.TrueFalseNotEqualTrueFalse, Category = ScriptItemCategory.LogicalExpressions, ValueResultType = ValType.TrueFalse},
                        new SimpleScriptItem {PrimarySort = "C1" + Strings.NumEqualNumName, Name = Strings.NumEqualNumName, ToolTip = ControlsResources.NumEqualNumTooltip,
                            PasteText = Strings.NumEqualNum, Category = ScriptItemCategory.LogicalExpressions, ValueResultType = ValType.TrueFalse},
                        new SimpleScriptItem {PrimarySort = "C2" + Strings.NumNotEqualNumName, Name = Strings.NumNotEqualNumName,
                            ToolTip = ControlsResources.NumNotEqualNumTooltip, PasteText = Strings.NumNotEqualNum, Category = ScriptItemCategory.LogicalExpressions, ValueResultType = ValType.TrueFalse},
                        new SimpleScriptItem {PrimarySort = "C4" + Strings.NumLessThanEqualNumName, Name = Strings.NumLessThanEqualNumName,
                            ToolTip = ControlsResources.NumLessThanEqualNumTooltip, PasteText = Strings.NumLessThanEqualNum, Category = ScriptItemCategory.LogicalExpressions,
                            ValueResultType = ValType.TrueFalse},
                        new SimpleScriptItem {PrimarySort = "C3" + Strings.NumLessThanNumName, Name = Strings.NumLessThanNumName, ToolTip = ControlsResources.NumLessThanNumTooltip,
                            PasteText = Strings.NumLessThanNum, Category = ScriptItemCategory.LogicalExpressions, ValueResultType = ValType.TrueFalse},
                        new SimpleScriptItem {PrimarySort = "C6" + Strings.NumGreaterThanEqualNumName, Name = Strings.NumGreaterThanEqualNumName,
                            ToolTip = ControlsResources.NumGreaterThanEqualNumTooltip, PasteText = Strings.NumGreaterThanEqualNum, Category = ScriptItemCategory.LogicalExpressions,
                            ValueResultType = ValType.TrueFalse},
                        new SimpleScriptItem {PrimarySort = "C5" + Strings.NumGreaterThanNumName, Name = Strings.NumGreaterThanNumName,
                            ToolTip = ControlsResources.NumGreaterThanNumTooltip, PasteText = Strings.NumGreaterThanNum, Category = ScriptItemCategory.LogicalExpressions,
                            ValueResultType = ValType.TrueFalse},
                        new SimpleScriptItem {PrimarySort = "D1" + Strings.DateEqualDateName, Name = Strings.DateEqualDateName, ToolTip = ControlsResources.DateEqualDateTooltip,
                            PasteText = Strings.DateEqualDate, Category = ScriptItemCategory.LogicalExpressions, ValueResultType = ValType.TrueFalse},
                        new SimpleScriptItem {PrimarySort = "D2" + Strings.DateNotEqualDateName, Name = Strings.DateNotEqualDateName, ToolTip = ControlsResources.DateNotEqualDateTooltip,
                            PasteText = Strings.DateNotEqualDate, Category = ScriptItemCategory.LogicalExpressions, ValueResultType = ValType.TrueFalse},
                        new SimpleScriptItem {PrimarySort = "D4" + Strings.DateLessThanEqualDateName, Name = Strings.DateLessThanEqualDateName,
                            ToolTip = ControlsResources.DateLessThanEqualDateTooltip, PasteText = Strings.DateLessThanEqualDate, Category = ScriptItemCategory.LogicalExpressions,
                            ValueResultType = ValType.TrueFalse},
                        new SimpleScriptItem {PrimarySort = "D3" + Strings.DateLessThanDateName, Name = Strings.DateLessThanDateName, ToolTip = ControlsResources.DateLessThanDateTooltip,
                            PasteText = Strings.DateLessThanDate, Category = ScriptItemCategory.LogicalExpressions, ValueResultType = ValType.TrueFalse},
                        new SimpleScriptItem {PrimarySort = "D6" + Strings.DateGreaterThanEqualDateName, Name = Strings.DateGreaterThanEqualDateName,
                            ToolTip = ControlsResources.DateGreaterThanEqualDateTooltip, PasteText = Strings.DateGreaterThanEqualDate, Category = ScriptItemCategory.LogicalExpressions,
                            ValueResultType = ValType.TrueFalse},
                        new SimpleScriptItem {PrimarySort = "D5" + Strings.DateGreaterThanDateName, Name = Strings.DateGreaterThanDateName,
                            ToolTip = ControlsResources.DateGreaterThanDateTooltip, PasteText = Strings.DateGreaterThanDate,
                            Category = ScriptItemCategory.LogicalExpressions, ValueResultType = ValType.TrueFalse},
                        // MATH EXPRESSIONS
                        new SimpleScriptItem {PrimarySort = "Z1" + Strings.NumPlusNumName, Name = Strings.NumPlusNumName,
                            ToolTip = ControlsResources.NumPlusNumTooltip, PasteText = Strings.NumPlusNum, Category = ScriptItemCategory.MathExpressions, ValueResultType = ValType.Number},
                        new SimpleScriptItem {PrimarySort = "Z2" + Strings.NumMinusNumName, Name = Strings.NumMinusNumName,
                            ToolTip = ControlsResources.NumMinusNumTooltip, PasteText = Strings.NumMinusNum,
                            Category = ScriptItemCategory.MathExpressions, ValueResultType = ValType.Number},
                        new SimpleScriptItem {PrimarySort = "Z3" + Strings.NumMultiplyNumName, Name = Strings.NumMultiplyNumName,
                            ToolTip = ControlsResources.NumMulitplyNumTooltip, PasteText = Strings.NumMultiplyNum,
                            Category = ScriptItemCategory.MathExpressions, ValueResultType = ValType.Number},
                        new SimpleScriptItem {PrimarySort = "Z4" + Strings.NumDivideNumName, Name = Strings.NumDivideNumName,
                            ToolTip = ControlsResources.NumDivideNumTooltip, PasteText = Strings.NumDivideNum, Category = ScriptItemCategory.MathExpressions,
                            ValueResultType = ValType.Number},
                        // STRING EXPRESSIONS
                        new SimpleScriptItem {PrimarySort = "Z" + Strings.TextPlusTextName, Name = Strings.TextPlusTextName, ToolTip = ControlsResources.TextPlusTextTooltip,
                            PasteText = Strings.TextPlusText, Category = ScriptItemCategory.StringExpressions, ValueResultType = ValType.Text},
                        new SimpleScriptItem {PrimarySort = "B06" + Strings.TextContainsTextName, Name = Strings.TextContainsTextName,
                            ToolTip = ControlsResources.TextContainsText, PasteText = Strings.TextContainsText,
                            Category = ScriptItemCategory.LogicalExpressions, ValueResultType = ValType.TrueFalse},
                        new SimpleScriptItem {PrimarySort = "B06U" + Strings.ListContainsExprName, Name = Strings.ListContainsExprName,
                            ToolTip = ControlsResources.ListContainsExpr, PasteText = Strings.ListContainsExpr,
                            Category = ScriptItemCategory.LogicalExpressions, ValueResultType = ValType.TrueFalse},
                        new SimpleScriptItem {PrimarySort = "B05" + Strings.TextStartsWithTextName, Name = Strings.TextStartsWithTextName,
                            ToolTip = ControlsResources.TextStartsWithText, PasteText = Strings.TextStartsWithText, Category = ScriptItemCategory.LogicalExpressions,
                            ValueResultType = ValType.TrueFalse},
                        new SimpleScriptItem {PrimarySort = "B07" + Strings.TextEndsWithTextName, Name = Strings.TextEndsWithTextName, ToolTip = ControlsResources.TextEndsWithText,
                            PasteText = Strings.TextEndsWithText, Category = ScriptItemCategory.LogicalExpressions, ValueResultType = ValType.TrueFalse},
                        new SimpleScriptItem {PrimarySort = "B01" + Strings.TextEqualTextName, Name = Strings.TextEqualTextName, ToolTip = ControlsResources.TextEqualTextTooltip,
                            PasteText = Strings.TextEqualText, Category = ScriptItemCategory.LogicalExpressions, ValueResultType = ValType.TrueFalse},
                        new SimpleScriptItem {PrimarySort = "B03" + Strings.TextNotEqualTextName, Name = Strings.TextNotEqualTextName,
                            ToolTip = ControlsResources.TextNotEqualTextTooltip, PasteText = Strings.TextNotEqualText, Category = ScriptItemCategory.LogicalExpressions,
                            ValueResultType = ValType.TrueFalse},
                        new SimpleScriptItem {PrimarySort = "B09" + Strings.TextLessThanEqualTextName, Name = Strings.TextLessThanEqualTextName,
                            ToolTip = ControlsResources.TextLessThanEqualTextTooltip, PasteText = Strings.TextLessThanEqualText, Category = ScriptItemCategory.LogicalExpressions,
                            ValueResultType = ValType.TrueFalse},
                        new SimpleScriptItem {PrimarySort = "B08" + Strings.TextLessThanTextName, Name = Strings.TextLessThanTextName, ToolTip = ControlsResources.TextLessThanTextTooltip,
                            PasteText = Strings.TextLessThanText, Category = ScriptItemCategory.LogicalExpressions, ValueResultType = ValType.TrueFalse},
                        new SimpleScriptItem {PrimarySort = "B11" + Strings.TextGreaterThanEqualTextName, Name = Strings.TextGreaterThanEqualTextName,
                            ToolTip = ControlsResources.TextGreaterThanEqualTextTooltip, PasteText = Strings.TextGreaterThanEqualText,
                            Category = ScriptItemCategory.LogicalExpressions, ValueResultType = ValType.TrueFalse},
                        new SimpleScriptItem {PrimarySort = "B10" + Strings.TextGreaterThanTextName, Name = Strings.TextGreaterThanTextName,
                            ToolTip = ControlsResources.TextGreaterThanTextTooltip, PasteText = Strings.TextGreaterThanText, Category = ScriptItemCategory.LogicalExpressions,
                            ValueResultType = ValType.TrueFalse}
                    };
                    // This branch runs only in the MC variant and only on the first build. It
                    // appends two comparisons for MC values after the last text comparison. Their
                    // keys put them elsewhere: B02 falls between B01 (text equal) and B03 (text
                    // not equal), and B04 falls between B03 and B05 (starts with). Sorted by
                    // PrimarySort, they interleave with the text comparisons, even though they sit
                    // at the end of the list. Without the setting, the B02 and B04 slots are
                    // simply empty.
                    if (useMC) {
                        // This is the equality form for MC values. Like the text comparisons, it
                        // is filed under LogicalExpressions with a TrueFalse result. Its key B02
                        // places it right after B01, the plain text equality, when ordered by
                        // PrimarySort. Like the other expression items, it sets no
                        // RestrictionFlags.
                        s_items.Add(new SimpleScriptItem {PrimarySort = "B02" + Strings.MCEqualTextName, Name = Strings.MCEqualTextName, ToolTip = ControlsResources.MCEqualTextTooltip,
                            PasteText = Strings.MCEqualText, Category = ScriptItemCategory.LogicalExpressions, ValueResultType = ValType.TrueFalse});
                        // This is the not-equal form for MC values. Its key B04 follows B03, the
                        // plain text not-equal, so each MC comparison sits right behind its text
                        // counterpart when ordered by PrimarySort. Its tooltip resource is the
                        // same one the FORMAT instruction uses in the MC variant.
                        s_items.Add(new SimpleScriptItem {PrimarySort = "B04" + Strings.MCNotEqualTextName, Name = Strings.MCNotEqualTextName,
                            ToolTip = ControlsResources.MCNotEqualTextTooltip, PasteText = Strings.MCNotEqualText, Category = ScriptItemCategory.LogicalExpressions,
                            ValueResultType = ValType.TrueFalse});
                    }
                }
                // Appends the cached fixed items after the function items in this read's own list.
                // s_items itself is never returned, so callers cannot add items to the cache or
                // remove them through the list they receive. The order appended is the listing
                // order of the initializer, with the two MC items last when present.
                items.AddRange(s_items);
                // The result is the function items followed by the fixed items, with no sorting or
                // duplicate check. If a function item shares a Name with a fixed item, both
                // appear. Ordering for display has to come from PrimarySort or Category, not from
                // the position in this list.
                return items;
            } 
        }
        /// <summary>
        /// Флаг, по которому фильтруются элементы выборки
        /// </summary>
        private ScriptEditorListRestriction _restrictTo;
        /// <summary>
        /// Список элементов выборки
        /// </summary>
        private static List<SimpleScriptItem> s_items;
        /// <summary>
        /// Поставщик определения функций
        /// </summary>
        private static IFunctionDefinitionProvider s_functionProvider = new FunctionDefinitionProvider();
        /// <summary>
        /// Конструктор задаёт флаг, по которому фильтруются элементы выборки
        /// </summary>
        public ScriptItemProvider(ScriptEditorListRestriction restriction) {
            // The restriction is kept for the provider's whole lifetime and applied on every
            // ScriptItemCollection read. It is the only per-instance state; the items, the cache
            // and the function provider are static and shared across providers. A combined value
            // such as Computation | Dialog narrows the list rather than widening it. It passes
            // only items carrying both bits, e.g. DECREMENT, IF or SET, and drops ADD (Computation
            // only) and GRAY (Dialog only).
            _restrictTo = restriction;
        }
    }
}
