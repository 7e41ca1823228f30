/*
 * Keeps one table of comparison operators for each answer value type, linking each operator to
 * localized display text and to the parser token pair that stands for it. The static constructor
 * indexes that table into three lookups, so callers can go from a token pair to an operator, from
 * an operator to its token text or label, or from a type to its allowed tokens. For
 * multiple-choice values, the operators offered depend on whether the named component allows
 * multiple selection. The file also holds helpers for creating, finding and validating components,
 * for putting a field in place of the editor selection, and small list-box item and notification
 * types.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvmeDex.Platform.Views.Developer
{
    public static class ComparisonOperatorInfo
    {
        /// <summary>
        /// This must stay declared above _listEx, because static field initializers run in textual
        /// order and the table calls this accessor while it is being built.
        /// </summary>
        private static Views.Common.ResourceAccessor s_resourceAccessor = new Views.Common.ResourceAccessor("FieldEditorLocResources");

        /// <summary>
        /// Each row links an operator and value type to a localized label and a token plus paired
        /// token. The static constructor adds every row to two dictionaries with Add, so each
        /// Operator:ValType pair and each ValType:Token:PairedToken triple must be unique, or type
        /// initialization throws. NotContains differs from Contains only by its paired notTkn. Date
        /// rows reuse the text equal and not-equal labels.
        /// </summary>
        private static OperatorTextToken[] _listEx = new OperatorTextToken[] {
                                                     new OperatorTextToken() { Operator = Common.ComparisonOperator.none, ValType = Answers.ValType.Undefined, Text = string.Empty, Token = Utility.Token.equalTkn, PairedToken = Utility.Token.errTkn},
                                                     new OperatorTextToken() { Operator = Common.ComparisonOperator.Equal, ValType = Answers.ValType.Text, Text = s_resourceAccessor.GetLocalizedString("comp_textEqual"), Token = Utility.Token.equalTkn, PairedToken = Utility.Token.noTkn },
                                                     new OperatorTextToken() { Operator = Common.ComparisonOperator.NotEqual, ValType = Answers.ValType.Text, Text = s_resourceAccessor.GetLocalizedString("comp_textNotEqual"), Token = Utility.Token.notEqualTkn, PairedToken = Utility.Token.noTkn },
                                                     new OperatorTextToken() { Operator = Common.ComparisonOperator.StartsWith, ValType = Answers.ValType.Text, Text = s_resourceAccessor.GetLocalizedString("comp_textStartsWith"), Token = Utility.Token.startsWithTkn, PairedToken = Utility.Token.noTkn },
                                                     new OperatorTextToken() { Operator = Common.ComparisonOperator.Contains, ValType = Answers.ValType.Text, Text = s_resourceAccessor.GetLocalizedString("comp_textContains"), Token = Utility.Token.containsTkn, PairedToken = Utility.Token.noTkn },
                                                     new OperatorTextToken() { Operator = Common.ComparisonOperator.EndsWith, ValType = Answers.ValType.Text, Text = s_resourceAccessor.GetLocalizedString("comp_textEndsWith"), Token = Utility.Token.endsWithTkn, PairedToken = Utility.Token.noTkn },
                                                     new OperatorTextToken() { Operator = Common.ComparisonOperator.Equal, ValType = Answers.ValType.Number, Text = s_resourceAccessor.GetLocalizedString("comp_numberEqual"), Token = Utility.Token.equalTkn, PairedToken = Utility.Token.noTkn},
                                                     new OperatorTextToken() { Operator = Common.ComparisonOperator.NotEqual, ValType = Answers.ValType.Number, Text = s_resourceAccessor.GetLocalizedString("comp_numberNotEqual"), Token = Utility.Token.notEqualTkn, PairedToken = Utility.Token.noTkn},
                                                     new OperatorTextToken() { Operator = Common.ComparisonOperator.GreaterThan, ValType = Answers.ValType.Number, Text = s_resourceAccessor.GetLocalizedString("comp_numberGreaterThan"), Token = Utility.Token.greaterThanTkn, PairedToken = Utility.Token.noTkn},
                                                     new OperatorTextToken() { Operator = Common.ComparisonOperator.GreaterThanOrEqual, ValType = Answers.ValType.Number, Text = s_resourceAccessor.GetLocalizedString("comp_numberGreaterThanOrEqual"), Token = Utility.Token.greaterThanEquTkn, PairedToken = Utility.Token.noTkn},
                                                     new OperatorTextToken() { Operator = Common.ComparisonOperator.LessThan, ValType = Answers.ValType.Number, Text = s_resourceAccessor.GetLocalizedString("comp_numberLessThan"), Token = Utility.Token.lessThanTkn, PairedToken = Utility.Token.noTkn},
                                                     new OperatorTextToken() { Operator = Common.ComparisonOperator.LessThanOrEqual, ValType = Answers.ValType.Number, Text = s_resourceAccessor.GetLocalizedString("comp_numberLessThanOrEqual"), Token = Utility.Token.lessThanEquTkn, PairedToken = Utility.Token.noTkn},
                                                     new OperatorTextToken() { Operator = Common.ComparisonOperator.Equal, ValType = Answers.ValType.Date, Text = s_resourceAccessor.GetLocalizedString("comp_textEqual"), Token = Utility.Token.equalTkn, PairedToken = Utility.Token.noTkn},
                                                     new OperatorTextToken() { Operator = Common.ComparisonOperator.NotEqual, ValType = Answers.ValType.Date, Text = s_resourceAccessor.GetLocalizedString("comp_textNotEqual"), Token = Utility.Token.notEqualTkn, PairedToken = Utility.Token.noTkn},
                                                     new OperatorTextToken() { Operator = Common.ComparisonOperator.GreaterThan, ValType = Answers.ValType.Date, Text = s_resourceAccessor.GetLocalizedString("comp_dateAfter"), Token = Utility.Token.greaterThanTkn, PairedToken = Utility.Token.noTkn},
                                                     new OperatorTextToken() { Operator = Common.ComparisonOperator.GreaterThanOrEqual, ValType = Answers.ValType.Date, Text = s_resourceAccessor.GetLocalizedString("comp_dateOnOrAfter"), Token = Utility.Token.greaterThanEquTkn, PairedToken = Utility.Token.noTkn},
                                                     new OperatorTextToken() { Operator = Common.ComparisonOperator.LessThan, ValType = Answers.ValType.Date, Text = s_resourceAccessor.GetLocalizedString("comp_dateBefore"), Token = Utility.Token.lessThanTkn, PairedToken = Utility.Token.noTkn},
                                                     new OperatorTextToken() { Operator = Common.ComparisonOperator.LessThanOrEqual, ValType = Answers.ValType.Date, Text = s_resourceAccessor.GetLocalizedString("comp_dateOnOrBefore"), Token = Utility.Token.lessThanEquTkn, PairedToken = Utility.Token.noTkn},
                                                     new OperatorTextToken() { Operator = Common.ComparisonOperator.IsTrue, ValType = Answers.ValType.TrueFalse, Text = s_resourceAccessor.GetLocalizedString("comp_IsTrue"), Token = Utility.Token.noTkn, PairedToken = Utility.Token.noTkn},
                                                     new OperatorTextToken() { Operator = Common.ComparisonOperator.IsNotTrue, ValType = Answers.ValType.TrueFalse, Text = s_resourceAccessor.GetLocalizedString("comp_IsNotTrue"), Token = Utility.Token.notTkn, PairedToken = Utility.Token.noTkn},
                                                     new OperatorTextToken() { Operator = Common.ComparisonOperator.Equal, ValType = Answers.ValType.MultipleChoice, Text = s_resourceAccessor.GetLocalizedString("comp_textEqual"), Token = Utility.Token.equalTkn, PairedToken = Utility.Token.noTkn},
                                                     new OperatorTextToken() { Operator = Common.ComparisonOperator.NotEqual, ValType = Answers.ValType.MultipleChoice, Text = s_resourceAccessor.GetLocalizedString("comp_textNotEqual"), Token = Utility.Token.notEqualTkn, PairedToken = Utility.Token.noTkn},
                                                     new OperatorTextToken() { Operator = Common.ComparisonOperator.Contains, ValType = Answers.ValType.MultipleChoice, Text = s_resourceAccessor.GetLocalizedString("comp_msContain"), Token = Utility.Token.containsTkn, PairedToken = Utility.Token.noTkn},
                                                     new OperatorTextToken() { Operator = Common.ComparisonOperator.NotContains, ValType = Answers.ValType.MultipleChoice, Text = s_resourceAccessor.GetLocalizedString("comp_msDoNotContain"), Token = Utility.Token.containsTkn, PairedToken = Utility.Token.notTkn},
                                                     new OperatorTextToken() { Operator = Common.ComparisonOperator.Contains, ValType = Answers.ValType.TextList, Text = s_resourceAccessor.GetLocalizedString("comp_msContain"), Token = Utility.Token.containsTkn, PairedToken = Utility.Token.noTkn},
                                                     new OperatorTextToken() { Operator = Common.ComparisonOperator.NotContains, ValType = Answers.ValType.TextList, Text = s_resourceAccessor.GetLocalizedString("comp_msDoNotContain"), Token = Utility.Token.containsTkn, PairedToken = Utility.Token.notTkn},
                                                     new OperatorTextToken() { Operator = Common.ComparisonOperator.Contains, ValType = Answers.ValType.List, Text = s_resourceAccessor.GetLocalizedString("comp_msContain"), Token = Utility.Token.containsTkn, PairedToken = Utility.Token.noTkn},
                                                     new OperatorTextToken() { Operator = Common.ComparisonOperator.NotContains, ValType = Answers.ValType.List, Text = s_resourceAccessor.GetLocalizedString("comp_msDoNotContain"), Token = Utility.Token.containsTkn, PairedToken = Utility.Token.notTkn},
                                                     new OperatorTextToken() { Operator = Common.ComparisonOperator.Contains, ValType = Answers.ValType.RecordList, Text = s_resourceAccessor.GetLocalizedString("comp_msContain"), Token = Utility.Token.containsTkn, PairedToken = Utility.Token.noTkn},
                                                     new OperatorTextToken() { Operator = Common.ComparisonOperator.NotContains, ValType = Answers.ValType.RecordList, Text = s_resourceAccessor.GetLocalizedString("comp_msDoNotContain"), Token = Utility.Token.containsTkn, PairedToken = Utility.Token.notTkn},
                                                     new OperatorTextToken() { Operator = Common.ComparisonOperator.Contains, ValType = Answers.ValType.DataBase, Text = s_resourceAccessor.GetLocalizedString("comp_msContain"), Token = Utility.Token.containsTkn, PairedToken = Utility.Token.noTkn},
                                                     new OperatorTextToken() { Operator = Common.ComparisonOperator.NotContains, ValType = Answers.ValType.DataBase, Text = s_resourceAccessor.GetLocalizedString("comp_msDoNotContain"), Token = Utility.Token.containsTkn, PairedToken = Utility.Token.notTkn}                                                
        };


        /// <summary>
        /// Single-token form; the paired token is taken as noTkn, so it only finds rows with no
        /// paired token.
        /// </summary>
        public static Common.ComparisonOperator GetOperator(Utility.Token token, Answers.ValType valType)
        {
            return GetOperator(token, Utility.Token.noTkn, valType);
        }

        /// <summary>
        /// Builds the same key the static constructor built for each row. For example, containsTkn,
        /// notTkn and List give "List:containsTkn:notTkn", which resolves to NotContains. A
        /// combination not in the table yields none.
        /// </summary>
        public static Common.ComparisonOperator GetOperator(Utility.Token token, Utility.Token pairedToken, Answers.ValType valType)
        {
            string tokKey = CreateTokenKey(valType, token, pairedToken);

            OperatorTextToken op;
            if (Tokens.TryGetValue(tokKey, out op))
                return op.Operator;

            return Common.ComparisonOperator.none;
        }

        /// <summary>
        /// Returns an empty string when the operator is none, the type is Undefined, or the pair
        /// has no row; otherwise Keyword.GetTokenString turns the row's primary token into its
        /// string.
        /// </summary>
        public static string GetTokenText(Common.ComparisonOperator op, Answers.ValType valType)
        {
            string key = CreateOperatorKey(op, valType);
            if (string.IsNullOrWhiteSpace(key))
                return "";

            if (!Operators.TryGetValue(key, out OperatorTextToken value))
                return "";

            return Platform.Utility.Keyword.GetTokenString(Operators[key].Token);
        }

        /// <summary>
        /// Uses the same key and fallbacks as GetTokenText but returns the row's localized label
        /// instead of token text.
        /// </summary>
        public static string GetOperatorPrettyText(Common.ComparisonOperator op, Answers.ValType valType)
        {
            string key = CreateOperatorKey(op, valType);
            if (string.IsNullOrWhiteSpace(key))
                return "";

            if (!Operators.TryGetValue(key, out OperatorTextToken value))
                return "";

            return value.Text;
        }
        /// <summary>
        /// Splits the multiple-choice operators: Equal and NotEqual serve single-select variables,
        /// and Contains and NotContains serve multi-select variables. GetOperators joins on
        /// Operator, so each multiple-choice operator in _listEx needs an entry here to be offered.
        /// </summary>
        private static Common.MultChoiceOperator[] _mcOps = new Common.MultChoiceOperator[]{
        new Common.MultChoiceOperator() {
            Operator = Common.ComparisonOperator.Equal,
            IsMultSelectOp = false},
        new Common.MultChoiceOperator()
        {
             Operator = Common.ComparisonOperator.NotEqual,
            IsMultSelectOp = false
        },
        new Common.MultChoiceOperator()
        {
            Operator = Common.ComparisonOperator.Contains,
            IsMultSelectOp = true
        },
        new Common.MultChoiceOperator()
        {
            Operator = Common.ComparisonOperator.NotContains,
            IsMultSelectOp = true
        }};
        /// <summary>
        /// Results of the Where and Join calls are deferred LINQ queries over the static table,
        /// evaluated when the caller enumerates them.
        /// </summary>
        public static IEnumerable<OperatorTextToken> GetOperators(Answers.ValType valType, string compName, Common.Interfaces.IFieldEditorComponentContext repository)
        {
            if (valType == Answers.ValType.MultipleChoice)
            {
                bool isMultiSelectable = false;
                // An invalid multiple-choice name yields an empty list, so the repository is never
                // queried with a bad name.
                if (Platform.Components.Component.IsValidName(compName, Platform.Components.CompType.multChoiceVarType, out string validationError))
                {
                    var component = repository.FindComponent(compName, Platform.Components.CompType.multChoiceVarType);
                    var msComponent = component as Platform.Components.MultipleChoiceVariable;
                    // If the component is missing or is not a MultipleChoiceVariable,
                    // isMultiSelectable stays false and the single-select operators are offered.
                    if (msComponent != null)
                        isMultiSelectable = msComponent.MultipleSelect;
                    // Keeps multiple-choice rows whose matching _mcOps entry has the same
                    // selection mode. A multi-select variable gets Contains and NotContains; any
                    // other gets Equal and NotEqual.
                    return _listEx.Where(info => info.ValType == Answers.ValType.MultipleChoice).Join(_mcOps, info => info.Operator, mcOp => mcOp.Operator, (OperatorTextToken info, Common.MultChoiceOperator mcOp) => new { info, mcOp }).Where(a => a.mcOp.IsMultSelectOp == isMultiSelectable).Select(a => a.info);                   
                }
                else
                {
                    return new List<OperatorTextToken>();
                }
            }
            else
            {
                // For Undefined this yields the single none row with its empty label; a type with
                // no rows yields an empty sequence.
                return _listEx.Where(info => info.ValType == valType);
            }
        }

        public static IEnumerable<OperatorTextToken> GetMultipleSelectOperators()
        {
            // Both Contains and NotContains use containsTkn as their main token, so this returns
            // both multiple-choice containment rows.
            return _listEx.Where(info => info.ValType == Answers.ValType.MultipleChoice && info.Token == Utility.Token.containsTkn);
        }

        private static string CreateTokenKey(Answers.ValType valType, Utility.Token token, Utility.Token pairedToken)
        {
            // Enum names joined by colons, for example "Number:greaterThanTkn:noTkn".
            return valType.ToString() + ":" + token.ToString() + ":" + pairedToken.ToString();
        }

        private static string CreateOperatorKey(Common.ComparisonOperator op, Answers.ValType valType)
        {
            // Returns an empty key for none or Undefined. The none row is therefore stored under
            // the empty key in Operators, and the public lookups reject that key before searching.
            if (op == Common.ComparisonOperator.none || valType == Answers.ValType.Undefined)
                return "";

            return op.ToString() + ":" + valType.ToString();
        }

        /// <summary>
        /// Operators is keyed by CreateOperatorKey and Tokens by CreateTokenKey. Both are filled
        /// only in the static constructor, and their initializers run before its body.
        /// </summary>
        private static Dictionary<string, OperatorTextToken> Operators = new Dictionary<string, OperatorTextToken>();
        private static Dictionary<string, OperatorTextToken> Tokens = new Dictionary<string, OperatorTextToken>();

        static ComparisonOperatorInfo()
        {
            foreach (OperatorTextToken opToken in _listEx)
            {
                string key = CreateOperatorKey(opToken.Operator, opToken.ValType);
                // Dictionary.Add throws on a repeated key, so a duplicate row fails here rather
                // than being silently overwritten.
                Operators.Add(key, opToken);
                key = CreateTokenKey(opToken.ValType, opToken.Token, opToken.PairedToken);
                Tokens.Add(key, opToken);
            }
            // Groups every row's primary token by value type. Paired tokens are not included, so
            // notTkn counts as valid for TrueFalse (IsNotTrue) but not for the list types.
            _typeTokenMap = _listEx.ToLookup(x => x.ValType, x => x.Token);
        }

        private static ILookup<Answers.ValType, Platform.Utility.Token> _typeTokenMap = null;
        /// <summary>
        /// Gets if token is a valid token for the given validation type
        /// </summary>
        /// <param name="type">validation type</param>
        /// <param name="tkn">token to check</param>
        /// <returns>true if tkn is valid for type otherwise false</returns>
        public static bool IsTokenValidForType(Answers.ValType type, Platform.Utility.Token tkn)
        {
            if (type == Answers.ValType.Undefined)
                return true;

            // The lookup indexer returns an empty sequence for a type with no rows, so such a type
            // gives false. For example, Number with containsTkn is false, while TrueFalse with
            // noTkn is true through the IsTrue row.
            var tVals = _typeTokenMap[type];
            if (tVals == null)
                return false;

            return tVals.Contains(tkn);
        }
    }
}

namespace EvmeDex.Platform.Views.Developer{
    /// <summary>
    /// Passes false and an empty string to the base constructor and adds nothing of its own.
    /// </summary>
    public class EndMarkerFieldTypeOptionListBoxItem : OptionListBoxItem<Parser.Fields.FieldType>
    {
        public EndMarkerFieldTypeOptionListBoxItem()
            : base(false, string.Empty) { }
    }
}

namespace EvmeDex.Platform.Views.Developer{
    using EvmeDex.Platform.Views.Common;

    /// <summary>
    /// Carries the title, message and details of an exception so they can be presented as a request
    /// context.
    /// </summary>
    public class ExceptionNotification : RequestContextBase
    {
        public ExceptionNotification(string title, string content, string details)
        {
            Title = title;
            Content = content;
            Details = details;
        }

        /// <summary>
        /// Title overrides a base member and is get-only, so it can be set only here in the
        /// constructor, while Content and Details stay writable.
        /// </summary>
        public override string Title { get; }
        public string Content { get; set; }
        public string Details { get; set; }
    }
}

namespace EvmeDex.Platform.Views.Developer {
    using EvmeDex.Platform.Components;
    using EvmeDex.Platform.Content;
    using EvmeDex.Platform.Views.Developer.Common;
    using EvmeDex.Platform.Views.Developer.FieldEditor.LocalResources;

    public static class FieldEditorUtil
    {
        public static void CreateMissingComponent(string cmpName, CompType cmpType, IComponentRepositoryContext repository)
        {
            // The query may return more than exact matches, so an ordinal exact-name match is
            // picked. If a component with that name already exists, nothing is done, whatever its
            // type.
            IComponentDescriptor cmpDesc = repository.QueryComponents(cmpName).Items.FirstOrDefault(cd => cd.Name == cmpName);
            if (cmpDesc == null)
            {
                // A name that fails validation throws before anything is created, with the
                // validator's message appended.
                if (!Component.IsValidName(cmpName, out string s))
                    throw new Exception("Invalid name for the variable.\n\n" + s);
                Component cmp = ComponentCollection.MakeComponent(cmpName, cmpType);
                // The new component is added straight to the underlying repository; nothing is
                // returned to the caller.
                repository.Repository.Add(cmp);
            }
        }

        public static IComponentDescriptor GetComponentDescriptor(string name, IComponentRepositoryContext context)
        {
            // A null or empty name returns null without a lookup, and an unknown name also returns
            // null.
            var comp = !string.IsNullOrEmpty(name) ? context.FindComponent(name) : null;
            return comp == null ? null : context.GetDescriptor(comp);
        }

        /// <summary>
        /// The name must be non-null, because Trim is called on it directly.
        /// </summary>
        public static bool FilterBadComponentName(string name, out string errMsg, string componentTypeText, bool allowEmpty)
        {
            // foundName records whether the name holds any non-whitespace text and is passed on to
            // the shared validation rule.
            bool foundName = name.Trim() != "";
            errMsg = "";
            // A blank name is rejected here only when blanks are not allowed. The localized
            // message is filled in with componentTypeText, for example the kind of variable being
            // named.
            if (!allowEmpty && name.Trim() == "")
            {
                //Empty name, report an error and return false;
                errMsg = string.Format(FieldEditorLocResources.ValidComponentNameNotProvided, componentTypeText);
                return false;
            }
            // Any other name goes to the shared rule, which sets errMsg through its out parameter
            // and replaces the empty default.
            return Views.Common.Validation.IsValidComponentNameRule.IsValidComponentName(name, foundName, allowEmpty, out errMsg);
        }

        /// <summary>
        /// Replace selection with field directive
        /// </summary>
        /// <param name="field">field to insert</param>
        /// <param name="model">text book model</param>
        public static void ReplaceSelectionWithField(Parser.Fields.Field field, ITextTemplateModel model)
        {
            var range = model.Selection;
            // A non-empty selection is deleted first so the field takes the place of the selected
            // text; an empty selection inserts the field at the caret.
            if (range.Start != range.End)
                model.Delete(range);

            // range will be updated with new fld length
            model.InsertField(field, range);
        }
    }
}

namespace EvmeDex.Platform.Views.Developer{
    using EvmeDex.Platform.Views.Developer.Common;

    /// <summary>
    /// Item used for the list of Field Types
    /// </summary>
    public class FieldTypeOptionListBoxItem : OptionsItem
    {
        /// <summary>
        /// Wraps a top-level field type for the type list, with optional advanced flag and group
        /// name passed to the base item.
        /// </summary>
        public FieldTypeOptionListBoxItem(TopFieldType fieldType, bool advanced = false, string groupName = "")
            : base(advanced, groupName)
        {
            Option = fieldType;
        }

        /// <summary>
        /// Copy constructor: the base copies its own state, and the field type is copied here.
        /// </summary>
        public FieldTypeOptionListBoxItem(FieldTypeOptionListBoxItem item)
            : base(item)
        {
            Option = item.Option;
        }

        public TopFieldType Option { get; private set; }

        /// <summary>
        /// Base equality is tried first; failing that, two items of this class count as equal when
        /// they hold the same field type.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (base.Equals(obj))
                return true;

            var ft = obj as FieldTypeOptionListBoxItem;
            if (ft == null)
                return false;

            return Option == ft.Option;
        }

        /// <summary>
        /// Uses the enum value, so items that compare equal through Option also share a hash code.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)Option;
        }
    }
}

namespace EvmeDex.Platform.Views.Developer
{
    using EvmeDex.Platform.Views.Developer.Common;

    /// <summary>
    /// List-box item for format marker field types, built with false and an empty string for the
    /// base, as the end-marker item is.
    /// </summary>
    public class FormatMarkerFieldTypeOptionListBoxItem : OptionListBoxItem<FormatMarkerFieldType>
    {
        public FormatMarkerFieldTypeOptionListBoxItem() 
            : base(false, "")
        {
        }

        /// <summary>
        /// Plain settable flag with no logic here; callers set and read it.
        /// </summary>
        public bool IsRichFormat { get; set; }
    }
}
