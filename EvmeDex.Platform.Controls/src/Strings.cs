/*
 * Holds fixed text for building expressions: single characters and keywords, and pairs of operator
 * templates and display names. Each template writes its operands as placeholders in ⟦ ⟧ brackets
 * naming the accepted kind, and its matching Name field gives the same expression with bare kind
 * names. Operator symbols come from Keyword.GetTokenString, while word operators such as CONTAINS
 * are literals. The static readonly values are built once, in declaration order, when the class is
 * first used, so each may rely only on consts or on fields declared above it.
 */
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Controls {
  public class Strings {
    /// <summary>
    /// Backing field for ExtendedPlaceHolders; stays null until the getter first runs.
    /// </summary>
    private static char[] s_extendedPlaceHolders;
    /// <summary>
    /// Single characters and keywords kept as consts, so their values are inlined at compile time
    /// into any code that uses them.
    /// </summary>
    public const char SpaceChar = ' ';
    public const string TabCharString = "\t";
    public const char CommaChar = ',';
    public const string FormatExampleString = "FormatExample";
    public const string ListFormat = "List_Format";
    public const string Var = "VAR";

    /// <summary>
    /// Returns the opening and closing bracket characters used around every placeholder below,
    /// created on first read; every caller gets the same array, so writing to an element changes it
    /// for later callers.
    /// </summary>
    public static char[] ExtendedPlaceHolders {
      get {
        if (s_extendedPlaceHolders == null) {
          s_extendedPlaceHolders = new char[] { '⟦', '⟧' };
        }
        return s_extendedPlaceHolders;
      }
    }

    public static readonly string NameSpacer = "   ";
    /// <summary>
    /// Var is a const, so its value is fixed at compile time and this field's position does not
    /// matter; the result is ⟦VAR⟧.
    /// </summary>
    public static readonly string VarPlaceholder = "⟦" + Strings.Var + "⟧";
    /// <summary>
    /// A placeholder may list several accepted kinds, comma-separated without spaces, as in
    /// ⟦NUM_VAR,COMPUTATION_VAR⟧ built just below.
    /// </summary>
    public static readonly string NumericOrComputedVar = "NUM_VAR,COMPUTATION_VAR";
    public static readonly string NumericOrComputedVarPlaceholder = "⟦" + Strings.NumericOrComputedVar + "⟧";
    public static readonly string NumericVarPlaceHolder = "⟦NUM_VAR⟧";
    /// <summary>
    /// Comma-joined kind lists; fields ending in String stay bare, and a Placeholder field wraps
    /// one in brackets.
    /// </summary>
    public static readonly string DialogString = "DIALOG";
    public static readonly string MCOrDialogString = "DIALOG,MULT_CHOICE_VAR";
    /// <summary>
    /// TextPlaceholder further down reads this field, so it must stay declared above it to yield
    /// ⟦TEXT⟧.
    /// </summary>
    public static readonly string TextString = "TEXT";
    public static readonly string TextOrMCString = "TEXT,MULT_CHOICE_VAR";
    public static readonly string MCOrDialogStringPlaceholder= "⟦" + Strings.MCOrDialogString + "⟧";
    public static readonly string TblOrMSString = "TABLE_VAR,MULT_SELECT_VAR";
    public static readonly string TblOrMSOrMCString = "TABLE_VAR,MULT_SELECT_VAR,MULT_CHOICE_VAR";
    public static readonly string DialogOrTblOrMSString = "DIALOG,TABLE_VAR,MULT_SELECT_VAR";
    public static readonly string DialogOrTblOrMSOrMCString = "DIALOG,TABLE_VAR,MULT_SELECT_VAR,MULT_CHOICE_VAR";
    /// <summary>
    /// Wraps all four kinds of DialogOrTblOrMSOrMCString, including TABLE_VAR:
    /// ⟦DIALOG,TABLE_VAR,MULT_SELECT_VAR,MULT_CHOICE_VAR⟧.
    /// </summary>
    public static readonly string MCOrMSOrDialogStringPlaceholder = "⟦" + Strings.DialogOrTblOrMSOrMCString + "⟧";
    /// <summary>
    /// These placeholders are literals rather than built from the kind lists above.
    /// </summary>
    public static readonly string MCVarOrTblVarPlaceholder = "⟦MULT_CHOICE_VAR,TABLE_VAR⟧";
    public static readonly string TblVarPlaceholder = "⟦TABLE_VAR⟧";
    /// <summary>
    /// MULT_CHOICE here differs from the MULT_CHOICE_VAR kind in the lists above; the MC comparison
    /// pairs at the end use this one.
    /// </summary>
    public static readonly string MCPlaceholder = "⟦MULT_CHOICE⟧";
    public static readonly string VarOrDialog = "VAR,DIALOG";
    public static readonly string VarOrDialogPlaceholder = "⟦" + Strings.VarOrDialog + "⟧";
    public static readonly string ComputedVarPlaceholder = "⟦COMPUTATION_VAR⟧";
    public static readonly string TextPlaceholder = "⟦" + TextString + "⟧";
    public static readonly string ListPlaceholder = "⟦LIST⟧";
    public static readonly string TextOrRecordPlaceholder = "⟦TEXT,RECORD⟧";
    public static readonly string RecordPlaceholder = "⟦RECORD⟧";
    public static readonly string ExpressionPlaceholder = "⟦EXPRESSION⟧";
    public static readonly string NumberPlaceholder = "⟦NUM⟧";
    public static readonly string DialogPlaceholder = "⟦" + Strings.DialogString + "⟧";
    public static readonly string TrueFalsePlaceholder = "⟦TRUE_FALSE⟧";
    public static readonly string DatePlaceholder = "⟦DATE⟧";
    /// <summary>
    /// Display name and template for negation: NotTrueFalse is NOT, a space and ⟦TRUE_FALSE⟧,
    /// declared after TrueFalsePlaceholder because it reads it.
    /// </summary>
    public static readonly string NotTrueFalseName = "NOT TRUE_FALSE";
    public static readonly string NotTrueFalse = "NOT " + TrueFalsePlaceholder;

    /// <summary>
    /// Date shift templates take a date, the plus or minus token's text and a number, then a unit
    /// word: DatePlusDays is ⟦DATE⟧, space, token text, space, ⟦NUM⟧, space, DAYS. The Name forms
    /// drop the number, as in DATE, token text, DAYS.
    /// </summary>
    public static readonly string DatePlusDays = DatePlaceholder + " " + Keyword.GetTokenString(Token.plusTkn) + " " + NumberPlaceholder + " DAYS";
    public static readonly string DatePlusDaysName = "DATE " + Keyword.GetTokenString(Token.plusTkn) + " DAYS";
    public static readonly string DateMinusDays = DatePlaceholder + " " + Keyword.GetTokenString(Token.minusTkn) + " " + NumberPlaceholder + " DAYS";
    public static readonly string DateMinusDaysName = "DATE " + Keyword.GetTokenString(Token.minusTkn) + " DAYS";

    /// <summary>
    /// Same pattern with MONTHS as the unit.
    /// </summary>
    public static readonly string DatePlusMonths = DatePlaceholder + " " + Keyword.GetTokenString(Token.plusTkn) + " " + NumberPlaceholder + " MONTHS";
    public static readonly string DatePlusMonthsName = "DATE " + Keyword.GetTokenString(Token.plusTkn) + " MONTHS";
    public static readonly string DateMinusMonths = DatePlaceholder + " " + Keyword.GetTokenString(Token.minusTkn) + " " + NumberPlaceholder + " MONTHS";
    public static readonly string DateMinusMonthsName = "DATE " + Keyword.GetTokenString(Token.minusTkn) + " MONTHS";

    /// <summary>
    /// Same pattern with YEARS as the unit.
    /// </summary>
    public static readonly string DatePlusYears = DatePlaceholder + " " + Keyword.GetTokenString(Token.plusTkn) + " " + NumberPlaceholder + " YEARS";
    public static readonly string DatePlusYearsName = "DATE " + Keyword.GetTokenString(Token.plusTkn) + " YEARS";
    public static readonly string DateMinusYears = DatePlaceholder + " " + Keyword.GetTokenString(Token.minusTkn) + " " + NumberPlaceholder + " YEARS";
    public static readonly string DateMinusYearsName = "DATE " + Keyword.GetTokenString(Token.minusTkn) + " YEARS";

    /// <summary>
    /// Shared comparison template where {0} takes the operator text: ⟦DATE⟧ {0} ⟦DATE⟧. Moved below
    /// the fields that format it, it would still be null when they run and string.Format would
    /// throw ArgumentNullException.
    /// </summary>
    private static readonly string s_dateOpDate = DatePlaceholder + " {0} " + DatePlaceholder;
    private static readonly string s_dateOpDateName = "DATE {0} DATE";
    /// <summary>
    /// Each comparison yields a template and a name from the same token, so the pair always shows
    /// the same operator.
    /// </summary>
    public static readonly string DateEqualDate = string.Format(s_dateOpDate, Keyword.GetTokenString(Token.equalTkn));
    public static readonly string DateEqualDateName = string.Format(s_dateOpDateName, Keyword.GetTokenString(Token.equalTkn));
    public static readonly string DateNotEqualDate = string.Format(s_dateOpDate, Keyword.GetTokenString(Token.notEqualTkn));
    public static readonly string DateNotEqualDateName = string.Format(s_dateOpDateName, Keyword.GetTokenString(Token.notEqualTkn));
    public static readonly string DateLessThanEqualDate = string.Format(s_dateOpDate, Keyword.GetTokenString(Token.lessThanEquTkn));
    public static readonly string DateLessThanEqualDateName = string.Format(s_dateOpDateName, Keyword.GetTokenString(Token.lessThanEquTkn));
    public static readonly string DateLessThanDate = string.Format(s_dateOpDate, Keyword.GetTokenString(Token.lessThanTkn));
    public static readonly string DateLessThanDateName = string.Format(s_dateOpDateName, Keyword.GetTokenString(Token.lessThanTkn));
    public static readonly string DateGreaterThanEqualDate = string.Format(s_dateOpDate, Keyword.GetTokenString(Token.greaterThanEquTkn));
    public static readonly string DateGreaterThanEqualDateName = string.Format(s_dateOpDateName, Keyword.GetTokenString(Token.greaterThanEquTkn));
    public static readonly string DateGreaterThanDate = string.Format(s_dateOpDate, Keyword.GetTokenString(Token.greaterThanTkn));
    public static readonly string DateGreaterThanDateName = string.Format(s_dateOpDateName, Keyword.GetTokenString(Token.greaterThanTkn));

    /// <summary>
    /// AND and OR are literal words here, while equality and inequality take their text from the
    /// token table.
    /// </summary>
    public static readonly string TrueFalseAndTrueFalse = TrueFalsePlaceholder + " AND " + TrueFalsePlaceholder;
    public static readonly string TrueFalseAndTrueFalseName = "TRUE_FALSE AND TRUE_FALSE";
    public static readonly string TrueFalseOrTrueFalse = TrueFalsePlaceholder + " OR " + TrueFalsePlaceholder;
    public static readonly string TrueFalseOrTrueFalseName = "TRUE_FALSE OR TRUE_FALSE";
    public static readonly string TrueFalseEqualTrueFalse = TrueFalsePlaceholder + " " + Keyword.GetTokenString(Token.equalTkn) + " " + TrueFalsePlaceholder;
    public static readonly string TrueFalseEqualTrueFalseName = "TRUE_FALSE " + Keyword.GetTokenString(Token.equalTkn) + " TRUE_FALSE";
    public static readonly string TrueFalseNotEqualTrueFalse = TrueFalsePlaceholder + " " + Keyword.GetTokenString(Token.notEqualTkn) + " " + TrueFalsePlaceholder;
    public static readonly string TrueFalseNotEqualTrueFalseName = "TRUE_FALSE " + Keyword.GetTokenString(Token.notEqualTkn) + " TRUE_FALSE";

    /// <summary>
    /// Numeric template and name; for the plus token this gives ⟦NUM⟧, space, token text, space,
    /// ⟦NUM⟧ and NUM, token text, NUM.
    /// </summary>
    private static readonly string s_numOpNum = NumberPlaceholder + " {0} " + NumberPlaceholder;
    private static readonly string s_numOpNumName = "NUM {0} NUM";
    public static readonly string NumEqualNum = string.Format(s_numOpNum, Keyword.GetTokenString(Token.equalTkn));
    public static readonly string NumEqualNumName = string.Format(s_numOpNumName, Keyword.GetTokenString(Token.equalTkn));
    public static readonly string NumNotEqualNum = string.Format(s_numOpNum, Keyword.GetTokenString(Token.notEqualTkn));
    public static readonly string NumNotEqualNumName = string.Format(s_numOpNumName, Keyword.GetTokenString(Token.notEqualTkn));
    public static readonly string NumLessThanEqualNum = string.Format(s_numOpNum, Keyword.GetTokenString(Token.lessThanEquTkn));
    public static readonly string NumLessThanEqualNumName = string.Format(s_numOpNumName, Keyword.GetTokenString(Token.lessThanEquTkn));
    public static readonly string NumLessThanNum = string.Format(s_numOpNum, Keyword.GetTokenString(Token.lessThanTkn));
    public static readonly string NumLessThanNumName = string.Format(s_numOpNumName, Keyword.GetTokenString(Token.lessThanTkn));
    public static readonly string NumGreaterThanEqualNum = string.Format(s_numOpNum, Keyword.GetTokenString(Token.greaterThanEquTkn));
    public static readonly string NumGreaterThanEqualNumName = string.Format(s_numOpNumName, Keyword.GetTokenString(Token.greaterThanEquTkn));
    public static readonly string NumGreaterThanNum = string.Format(s_numOpNum, Keyword.GetTokenString(Token.greaterThanTkn));
    public static readonly string NumGreaterThanNumName = string.Format(s_numOpNumName, Keyword.GetTokenString(Token.greaterThanTkn));
    /// <summary>
    /// Arithmetic operators reuse the comparison template, so each produces the same three-part
    /// shape.
    /// </summary>
    public static readonly string NumPlusNum = string.Format(s_numOpNum, Keyword.GetTokenString(Token.plusTkn));
    public static readonly string NumPlusNumName = string.Format(s_numOpNumName, Keyword.GetTokenString(Token.plusTkn));
    public static readonly string NumMinusNum = string.Format(s_numOpNum, Keyword.GetTokenString(Token.minusTkn));
    public static readonly string NumMinusNumName = string.Format(s_numOpNumName, Keyword.GetTokenString(Token.minusTkn));
    public static readonly string NumMultiplyNum = string.Format(s_numOpNum, Keyword.GetTokenString(Token.multiplyTkn));
    public static readonly string NumMultiplyNumName = string.Format(s_numOpNumName, Keyword.GetTokenString(Token.multiplyTkn));
    public static readonly string NumDivideNum = string.Format(s_numOpNum, Keyword.GetTokenString(Token.divideTkn));
    public static readonly string NumDivideNumName = string.Format(s_numOpNumName, Keyword.GetTokenString(Token.divideTkn));

    /// <summary>
    /// Text templates; TextPlaceholder resolves to ⟦TEXT⟧ because TextString sits above it.
    /// </summary>
    private static readonly string s_textOpText = TextPlaceholder + " {0} " + TextPlaceholder;
    private static readonly string s_textOpTextName = "TEXT {0} TEXT";
    /// <summary>
    /// List test template: the right side is any expression, not a list, giving ⟦LIST⟧ {0}
    /// ⟦EXPRESSION⟧.
    /// </summary>
    private static readonly string s_listOpExpr = ListPlaceholder + " {0} " + ExpressionPlaceholder;
    private static readonly string s_listOpExprName = "LIST {0} EXPRESSION";

    /// <summary>
    /// TextPlusText joins two text values with the plus token; the rest are comparisons in the same
    /// order as the date and number groups.
    /// </summary>
    public static readonly string TextPlusText = string.Format(s_textOpText, Keyword.GetTokenString(Token.plusTkn));
    public static readonly string TextPlusTextName = string.Format(s_textOpTextName, Keyword.GetTokenString(Token.plusTkn));
    public static readonly string TextEqualText = string.Format(s_textOpText, Keyword.GetTokenString(Token.equalTkn));
    public static readonly string TextEqualTextName = string.Format(s_textOpTextName, Keyword.GetTokenString(Token.equalTkn));
    public static readonly string TextNotEqualText = string.Format(s_textOpText, Keyword.GetTokenString(Token.notEqualTkn));
    public static readonly string TextNotEqualTextName = string.Format(s_textOpTextName, Keyword.GetTokenString(Token.notEqualTkn));
    public static readonly string TextLessThanEqualText = string.Format(s_textOpText, Keyword.GetTokenString(Token.lessThanEquTkn));
    public static readonly string TextLessThanEqualTextName = string.Format(s_textOpTextName, Keyword.GetTokenString(Token.lessThanEquTkn));
    public static readonly string TextLessThanText = string.Format(s_textOpText, Keyword.GetTokenString(Token.lessThanTkn));
    public static readonly string TextLessThanTextName = string.Format(s_textOpTextName, Keyword.GetTokenString(Token.lessThanTkn));
    public static readonly string TextGreaterThanEqualText = string.Format(s_textOpText, Keyword.GetTokenString(Token.greaterThanEquTkn));
    public static readonly string TextGreaterThanEqualTextName = string.Format(s_textOpTextName, Keyword.GetTokenString(Token.greaterThanEquTkn));
    public static readonly string TextGreaterThanText = string.Format(s_textOpText, Keyword.GetTokenString(Token.greaterThanTkn));
    public static readonly string TextGreaterThanTextName = string.Format(s_textOpTextName, Keyword.GetTokenString(Token.greaterThanTkn));

    /// <summary>
    /// Word operators are passed straight into {0}: TextContainsText becomes ⟦TEXT⟧ CONTAINS
    /// ⟦TEXT⟧, its name TEXT CONTAINS TEXT, and ListContainsExpr becomes ⟦LIST⟧ CONTAINS
    /// ⟦EXPRESSION⟧.
    /// </summary>
    public static readonly string TextContainsText = string.Format(s_textOpText, "CONTAINS");
    public static readonly string TextContainsTextName = string.Format(s_textOpTextName, "CONTAINS");
    public static readonly string ListContainsExpr = string.Format(s_listOpExpr, "CONTAINS");
    public static readonly string ListContainsExprName = string.Format(s_listOpExprName, "CONTAINS");
    /// <summary>
    /// Two-word operators keep their inner space: ⟦TEXT⟧ STARTS WITH ⟦TEXT⟧.
    /// </summary>
    public static readonly string TextStartsWithText = string.Format(s_textOpText, "STARTS WITH");
    public static readonly string TextStartsWithTextName = string.Format(s_textOpTextName, "STARTS WITH");
    public static readonly string TextEndsWithText = string.Format(s_textOpText, "ENDS WITH");
    public static readonly string TextEndsWithTextName = string.Format(s_textOpTextName, "ENDS WITH");

    /// <summary>
    /// Multiple-choice comparisons mix kinds: ⟦MULT_CHOICE⟧ on the left and ⟦TEXT⟧ on the right,
    /// with names MULT_CHOICE, token text, TEXT.
    /// </summary>
    public static readonly string MCEqualText = MCPlaceholder + " " + Keyword.GetTokenString(Token.equalTkn) + " " + TextPlaceholder;
    public static readonly string MCEqualTextName = "MULT_CHOICE " + Keyword.GetTokenString(Token.equalTkn) + " TEXT";
    public static readonly string MCNotEqualText = MCPlaceholder + " " + Keyword.GetTokenString(Token.notEqualTkn) + " " + TextPlaceholder;
    public static readonly string MCNotEqualTextName = "MULT_CHOICE " + Keyword.GetTokenString(Token.notEqualTkn) + " TEXT";
  }
}
