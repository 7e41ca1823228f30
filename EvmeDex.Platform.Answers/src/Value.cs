using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using EvmeDex.Platform.Answers.Properties;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Language;

namespace EvmeDex.Platform.Answers
{
    /// <summary>
    /// Summary description for Value.
    /// </summary>
    [DebuggerDisplay("{DebuggerDisplay,nq}")]
    public abstract class Value
    {
        #region Static Members

        #region Field Declarations
        /// <summary>
        /// Name strings for the possible value types.
        /// </summary>
        private static readonly string[] s_valueTypeNames = Resources.VAL_TYPE_NAMES.Split(new char[] { '~' });

        /// <summary>
        /// Type character codes (used by linear-format data stream).
        /// </summary>
        private static readonly ValueMask[] s_valueMasks =
			{
			ValueMask.Unanswered,			// VAL_UNANSWERED			0
			ValueMask.Text,					// VAL_TEXT				1
			ValueMask.Number,				// VAL_NUMBER				2
			ValueMask.Date,					// VAL_DATE				3
			ValueMask.DMY,					// VAL_DMY					4
			ValueMask.TrueFalse,			// VAL_TRUEFALSE			5
			ValueMask.MultipleChoice,		// VAL_MULT_CHOICE			6
			ValueMask.List,					// VAL_LIST				7
			ValueMask.DataBase,				// VAL_DB					8
			ValueMask.Undefined,			// VAL_UNDEFINED			9
			ValueMask.FileHeader,			// VAL_FILEHEADER			10
			ValueMask.Formattable,			// VAL_FORMATTABLE			11
			ValueMask.Repeat,				// VAL_REPEAT				12
			ValueMask.ClauseLibrary,		// VAL_PROCEDURE			13
			ValueMask.DocText,				// VAL_DOC_TEXT			14
			ValueMask.None,					// VAL_NONE				15
			ValueMask.Record,				// VAL_RECORD				16
			ValueMask.TextList,				// VAL_TEXT_LIST			17
			ValueMask.NumberList,			// VAL_NUMBER_LIST			18
			ValueMask.DateList,				// VAL_DATE_LIST			19
			ValueMask.TrueFalseList,		// VAL_TRUEFALSE_LIST		20
			ValueMask.RecordList,			// VAL_RECORD_LIST			21
			ValueMask.UntypedList,			// VAL_UNTYPED_LIST			22
            ValueMask.Image,                // VAL_IMAGE                23
        };

        /// <summary>
        /// ValTypeCode struct for the possible value types (goes to/from enum).
        /// </summary>
        private static readonly char[] s_valTypeCode =
			{
                'U',			// VAL_UNANSWERED			0
                'T',			// VAL_TEXT					1
                'N',			// VAL_NUMBER				2
                'D',			// VAL_DATE					3
                'Y',			// VAL_DMY					4
                'B',			// VAL_TRUEFALSE			5
                'M',			// VAL_MULT_CHOICE			6
                'L',			// VAL_LIST					7
                'A',			// VAL_DB					8
                'X',			// VAL_UNDEFINED			9
                'H',			// VAL_FILEHEADER			10
                'F',			// VAL_FORMATTABLE			11
                'R',			// VAL_REPEAT				12
                'C',			// VAL_PROCEDURE			13
                'W',			// VAL_DOC_TEXT				14
                'n',			// VAL_NONE					15
                'r',			// VAL_RECORD				16
                'E',			// VAL_TEXT_LIST			17
                'G',			// VAL_NUMBER_LIST			18
                'I',			// VAL_DATE_LIST			19
                'J',			// VAL_TRUEFALSE_LIST		20
                'K',			// VAL_RECORD_LIST			21
                'P',			// 22
                'Q',			// 23
                '\0',
			};
        #endregion

        #region Static Methods

        public static ValueMask ValueTypeToMask(ValType valueType) => s_valueMasks[(int)valueType];

        public static bool IsValueFlagSet(ValueMask valueMask, ValType valueType) => valueMask.HasFlag(ValueTypeToMask(valueType));

        public static bool AreValuesDifferent(Value currentVal, Value newValue)
        {
            // A missing or unanswered new value counts as a change unless the current value is
            // also unanswered and the new one is either null or user-modifiable.
            if (newValue == null || newValue.Type() == ValType.Unanswered)
            {
                return currentVal == null || currentVal.Type() != ValType.Unanswered || (newValue != null && !newValue.IsUserModifiable);
            }

            if (currentVal == null || currentVal.Type() != newValue.Type())
            {
                return true;
            }
            else
            {
                if (currentVal.Type() == ValType.Text)
                {
                    // Text is compared ordinally and case-sensitively here, unlike
                    // TextValue.Equal, so a case-only change still counts as different.
                    if (((TextValue)currentVal).GetText() != ((TextValue)newValue).GetText())
                    {
                        return true;
                    }
                    return false;
                }
                else
                {
                    return currentVal.IsValueDifferent(newValue);
                }
            }
        }
        #endregion
        #endregion

        #region Attributes
        private bool _bUserModifiable;
        #endregion

        #region Construction
        public Value() =>
            _bUserModifiable = true;

        public Value(Value other)
        {
            if (other == null) { throw new ArgumentNullException(nameof(other)); }
            _bUserModifiable = other.IsUserModifiable;
        }
        #endregion

        #region Methods
        public virtual ValType Type() => ValType.Undefined;

        public virtual string TypeName() => string.Empty;

        public virtual void ToString(out string outStr, int maxLen)
            => outStr = string.Empty;

        public override string ToString() => string.Empty;

        public virtual string Format(ValueFormat pValFmt, LangInfo pLangInfo, FORMPROC_SPECIFIC_TYPE fst = FORMPROC_SPECIFIC_TYPE.FST_RTF, string betweenTextValue = null) => string.Empty;

        public virtual Value ValueCopy() => null;

        public virtual Value Minus() => TypesCompatible(this);

        public virtual Value Not() => TypesCompatible(this);

        public virtual Value Plus(Value operand) => TypesCompatible(operand);

        public virtual Value Minus(Value operand) => TypesCompatible(operand);

        public virtual Value Multiply(Value operand) => TypesCompatible(operand);

        public virtual Value Divide(Value operand) => TypesCompatible(operand);

        public virtual Value And(Value operand) => TypesCompatible(operand);

        public virtual Value Or(Value operand) => TypesCompatible(operand);

        public virtual Value LessThan(Value operand) => TypesCompatible(operand);

        public virtual Value GreaterThan(Value operand) => TypesCompatible(operand);

        public virtual Value LessThanEqual(Value operand) => TypesCompatible(operand);

        public virtual Value GreaterThanEqual(Value operand) => TypesCompatible(operand);

        public virtual Value Equal(Value operand) => TypesCompatible(operand);

        public virtual Value NotEqual(Value operand) => TypesCompatible(operand);

        public virtual bool IsValueDifferent(Value newValue)
        {
            if (newValue == null || Type() != newValue.Type())
                return true;
            // Relies on NotEqual returning a TrueFalseValue for same-typed operands; the base
            // returns null, so a subtype reaching this line must override NotEqual.
            return ((TrueFalseValue)NotEqual(newValue)).GetBool();
        }

        public virtual Value Contains(Value operand) => TypesCompatible(operand);

        public virtual Value StartsWith(Value operand) => TypesCompatible(operand);

        public virtual Value EndsWith(Value operand) => TypesCompatible(operand);

        /// <summary>
        /// Returns null when both sides are answered, or when either side is None; only an
        /// unanswered operand paired with a non-None side gives an unanswered result, so unanswered
        /// spreads through expressions.
        /// </summary>
        public Value TypesCompatible(Value operand)
        {
            return ((Type() != ValType.Unanswered && operand.Type() != ValType.Unanswered) ||
                (Type() == ValType.None || operand.Type() == ValType.None))
                ? null : new UnansweredValue();
        }

        public static Value DummyValue(ValType type)
        {
            switch (type)
            {
                case ValType.Unanswered:
                case ValType.Undefined:
                    return new UnansweredValue();
                case ValType.Text:
                    return new TextValue();
                case ValType.Number:
                    return new NumberValue();
                case ValType.Date:
                    return new DateValue();
                case ValType.Image:
                    return new ImageValue();
                case ValType.DMY:
                    // A DMY dummy uses -1e+101 days.
                    return new DMYValue(-1e+101, DateUnit.dateDays);
                case ValType.TrueFalse:
                    return new TrueFalseValue();
                case ValType.MultipleChoice:
                    return new MultipleChoiceValue(string.Empty, new HDStringTable());
                case ValType.DocText:
                    return new DocTextValue();
                case ValType.None:
                    return new NoneValue();
                case ValType.Record:
                    return new RecordValue();
                case ValType.TextList:
                    return new TextListValue();
                case ValType.NumberList:
                    return new NumberListValue();
                case ValType.DateList:
                    return new DateListValue();
                case ValType.TrueFalseList:
                    return new TrueFalseListValue();
                case ValType.RecordList:
                    return new RecordListValue();
                case ValType.UntypedList:
                    return new UntypedListValue();
            }
            return null;
        }
        #endregion

        #region Properties
        public bool IsUserModifiable
        {
            get => _bUserModifiable;
            set => _bUserModifiable = value;
        }
        #endregion

        #region Conversion
        /// <summary>
        /// Indexes the resource list split on '~' by (int)ValType, so the resource entries must
        /// keep the enum order and count.
        /// </summary>
        public static string ValueName(ValType valType) => s_valueTypeNames[(int)valType];

        public static char ValueCode(ValType valType) => s_valTypeCode[(int)valType];

        public static ValType ValTypeFromCode(char code)
        {
            // Unknown codes and the zero character both give Undefined.
            int i = code == 0 ? -1 : Array.IndexOf(s_valTypeCode, code);

            if (i < 0)
                return ValType.Undefined;

            return (ValType)i;
        }
        #endregion

        #region FormatString Handling

        /// <summary>
        /// A trailing '*' after trailing spaces marks a non-breaking format; the '*' is removed,
        /// and a bare type name such as "T*" or "TF*" leaves an empty format so the default output
        /// is used. The format is rewritten only when true is returned.
        /// </summary>
        public static bool IsDontBreakFormat(ref string format)
        {
            string s = format;
            if (!string.IsNullOrEmpty(s))
                s = s.TrimEnd(' ');

            if (!string.IsNullOrEmpty(s) && s[s.Length - 1] == '*')
            {
                s = s.Substring(0, s.Length - 1);
                if (s == "T" || s == "N" || s == "D" || s == "TF" || s == "MC")
                    s = string.Empty;
                format = s;
                return true;
            }
            return false;
        }

        public static void MakeDontBreakValue(ref string value, FORMPROC_SPECIFIC_TYPE fst)
        {
            if (string.IsNullOrEmpty(value))
                return;

            // Replace hyphens with nonbreaking hyphens, except in DOCX (no form processor type stands for ODT).
            if (fst != FORMPROC_SPECIFIC_TYPE.FST_DOCX)
                value = value.Replace('-', '\u00AD');

            // Replace spaces with nonbreaking spaces.
            value = value.Replace(' ', '\u00A0');
        }

        public static void MakeDontBreakValue(System.Text.StringBuilder value, FORMPROC_SPECIFIC_TYPE fst)
        {
            if (value == null || value.Length == 0)
                return;

            // Replace hyphens with nonbreaking hyphens, except in DOCX (no form processor type stands for ODT).
            if (fst != FORMPROC_SPECIFIC_TYPE.FST_DOCX)
                value = value.Replace('-', '\u00AD');

            // Replace spaces with nonbreaking spaces.
            value = value.Replace(' ', '\u00A0');
        }

        #endregion

        #region Convert Between Value Types
        public static MultipleChoiceValue TextToMultipleChoice(TextValue textVal, string mcVarName)
        {
            MultipleChoiceValue mcVal = new MultipleChoiceValue();
            if (textVal != null)
            {
                mcVal.SetVarName(mcVarName);
                int pos = 0, idx = 0;
                // Splits on both "|" and "<^>", taking whichever comes first; "a|b<^>a" gives
                // choices a and b, with duplicates dropped and an empty piece kept once.
                while (idx != -1)
                {
                    int carat = textVal.GetText().IndexOf("<^>", pos);
                    int pipe = textVal.GetText().IndexOf("|", pos);
                    if (carat > -1 && pipe > -1)
                        idx = Math.Min(carat, pipe);
                    else
                        idx = Math.Max(carat, pipe);
                    string choice = textVal.GetText().Substring(pos, (idx == -1 ? textVal.GetText().Length - pos : idx - pos));
                    if (!mcVal.HasChoice(choice))
                        mcVal.AddChoice(choice, false);
                    if (idx != -1)
                        pos = textVal.GetText()[idx] == '|' ? idx + 1 : idx + 3;
                }
            }
            return mcVal;
        }

        public static TextValue MultipleChoiceToText(MultipleChoiceValue mcVal)
        {
            if (mcVal == null) { throw new ArgumentNullException(nameof(mcVal)); }
            // Trailing pipes are trimmed, so empty trailing choices vanish from the text.
            return new TextValue(mcVal.ToString('|').TrimEnd('|'));
        }

        public static TrueFalseValue NumberToTrueFalse(NumberValue numVal)
            => new TrueFalseValue(numVal != null && numVal.GetNumber().GetDouble() != 0);

        public static NumberValue TrueFalseToNumber(TrueFalseValue tfVal) => new NumberValue(tfVal != null && tfVal.GetBool() ? 1 : 0);
        #endregion

        #region List Handling

        /// <summary>
        /// Gets a value indicating whether the specified value type is a valid type for a list column.
        /// </summary>
        /// <remarks>
        /// Columns may not contain other lists.
        /// </remarks>
        /// <example>
        /// <code>bool b = Value.IsValidColumnType(ValType.Text); // b == true</code>
        /// <code>bool b = Value.IsValidColumnType(ValType.Record); // b == false</code>
        /// </example>
        /// <param name="valType">A <see cref="ValType"/> to validate.</param>
        /// <returns><b>true</b> if the value type is valid for list columns, otherwise <b>false</b>.</returns>
        public static bool IsValidColumnType(ValType valType) => valType == ValType.Text || valType == ValType.Number || valType == ValType.Date || valType == ValType.TrueFalse;

        /// <summary>
        /// Gets a value indicating whether the specified value type is a valid key type for a database value.
        /// </summary>
        /// <param name="valType">A <see cref="ValType"/> to validate.</param>
        /// <returns><b>true</b> if the value type is a valid key value type, otherwise <b>false</b>.</returns>
        public static bool IsValidKeyType(ValType valType) => IsValidColumnType(valType) || valType == ValType.Record;

        /// <summary>
        /// Gets a value indicating whether the specified value type is a list type.
        /// </summary>
        /// <param name="valType">A <see cref="ValType"/> to validate.</param>
        /// <returns><b>true</b> if the value type is a list type, otherwise <b>false</b>.</returns>
        public static bool IsListType(ValType valType)
            => valType == ValType.TextList || valType == ValType.NumberList || valType == ValType.DateList || valType == ValType.TrueFalseList || valType == ValType.RecordList || valType == ValType.UntypedList;

        /// <summary>
        /// Gets a value indicating whether the specified value type is a valid type for a list item.
        /// </summary>
        /// <remarks>
        /// List items cannot themselves be lists.
        /// </remarks>
        /// <param name="valType">A <see cref="ValType"/> to validate.</param>
        /// <returns><b>true</b> if the value type is valid for list items, otherwise <b>false</b>.</returns>
        public static bool IsListItemType(ValType valType)
            => valType == ValType.Text || valType == ValType.Number || valType == ValType.Date || valType == ValType.TrueFalse || valType == ValType.Record || valType == ValType.Unanswered;

        /// <summary>
        /// Gets the type of a list that can contain items of the specified value type.
        /// </summary>
        /// <param name="listItemType">The item value type for which to get the corresponding list type.</param>
        /// <returns>The <see cref="ValType"/> of a list that can contain items of the specified <paramref name="listItemType"/>.</returns>
        /// <example>
        /// <code>ValType t = Value.GetListType(ValType.Text); // t = ValType.TextList</code>
        /// </example>
        public static ValType GetListType(ValType listItemType)
        {
            // Types without a list form come back unchanged, so callers must check IsListItemType
            // first.
            switch (listItemType)
            {
                case ValType.Text:
                    return ValType.TextList;
                case ValType.Number:
                    return ValType.NumberList;
                case ValType.Date:
                    return ValType.DateList;
                case ValType.TrueFalse:
                    return ValType.TrueFalseList;
                case ValType.Record:
                    return ValType.RecordList;
                case ValType.Unanswered:
                    return ValType.UntypedList;
                default:
                    return listItemType;
            }
        }

        /// <summary>
        /// Gets the item type of list of the specified list value type.
        /// </summary>
        /// <param name="listType">The list type for which to get the item value type.</param>
        /// <returns>The <see cref="ValType"/> of an item in a list of the specified <paramref name="listType"/>.</returns>
        /// <example>
        /// <code>ValType t = Value.GetListItemType(ValType.TextList); // t = ValType.Text</code>
        /// </example>
        public static ValType GetListItemType(ValType listType)
        {
            switch (listType)
            {
                case ValType.TextList:
                    return ValType.Text;
                case ValType.NumberList:
                    return ValType.Number;
                case ValType.DateList:
                    return ValType.Date;
                case ValType.TrueFalseList:
                    return ValType.TrueFalse;
                case ValType.RecordList:
                    return ValType.Record;
                case ValType.UntypedList:
                    return ValType.Unanswered;
                default:
                    return listType;
            }
        }
        #endregion

        /// <summary>
        /// Gets a value indicating whether the specified value type is formattable or can appear in a formattable list.
        /// </summary>
        /// <param name="valType">A <see cref="ValType"/> to validate.</param>
        /// <returns><b>true</b> if the value type is formattable, otherwise <b>false</b>.</returns>
        public static bool IsFormattableType(ValType valType)
            => valType == ValType.Unanswered ||
                valType == ValType.Text ||
                valType == ValType.Number ||
                valType == ValType.Date ||
                valType == ValType.TrueFalse ||
                valType == ValType.MultipleChoice ||
                valType == ValType.None ||
                valType == ValType.TextList ||
                valType == ValType.NumberList ||
                valType == ValType.DateList ||
                valType == ValType.TrueFalseList ||
                valType == ValType.UntypedList;

        /// <summary>
        /// This string is shown in the Debugger QuickWatch Watch and Memory Windows
        /// </summary>
        internal virtual string DebuggerDisplay { get { return GetType().Name; } }
    }


    public class ValueFormat
    {
        public ValueFormat() => FormatString = string.Empty;

        public ValueFormat(string sFormat) => FormatString = sFormat;

        public virtual string FormatString { get; }

        public virtual VALUE_FORMAT_TYPE Type() => VALUE_FORMAT_TYPE.VALFORMAT_GENERIC;

        public enum VALUE_FORMAT_TYPE
        {
            VALFORMAT_GENERIC = 0,
            VALFORMAT_MULTCHOICE = 1,
            VALFORMAT_NUMBER = 2,
            VALFORMAT_LIST = 3
        }
    }
}
