namespace EvmeDex.Platform.Controls.LocalResources {
	using System;

	/// <summary>
	///   A strongly-typed resource class, for looking up localized strings, etc.
	/// </summary>
	public class ControlsResources {
		private static global::System.Resources.ResourceManager resourceMan;
		private static global::System.Globalization.CultureInfo resourceCulture;

		internal ControlsResources() {
		}

		public static global::System.Resources.ResourceManager ResourceManager {
			get {
				if (object.ReferenceEquals(resourceMan, null)) {
					resourceMan = new global::System.Resources.ResourceManager("EvmeDex.Platform.Controls.LocalResources.ControlsResources", typeof(ControlsResources).Assembly);
				}
				return resourceMan;
			}
		}

		public static global::System.Globalization.CultureInfo Culture {
			get { return resourceCulture; }
			set { resourceCulture = value; }
		}

		/// <summary>
		///   Looks up a localized string similar to Adds a record to a table variable..
		/// </summary>
		public static string AddRecordToTbl {
			get { return ResourceManager.GetString("AddRecordToTbl", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Adds text as an option of a multiple choice variable, or a record to a table variable..
		/// </summary>
		public static string AddTextToMCorRecordToTbl {
			get { return ResourceManager.GetString("AddTextToMCorRecordToTbl", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Sorts the records of a table in ascending order of a variable..
		/// </summary>
		public static string AscendVar {
			get { return ResourceManager.GetString("AscendVar", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Asks a dialog or variable..
		/// </summary>
		public static string AskDialog {
			get { return ResourceManager.GetString("AskDialog", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Queues a template for assembly..
		/// </summary>
		public static string Assemble {
			get { return ResourceManager.GetString("Assemble", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Clears the options of a multiple choice variable, or the records of a table variable..
		/// </summary>
		public static string ClearMCVarOrTblVar {
			get { return ResourceManager.GetString("ClearMCVarOrTblVar", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Clears the records of a table variable..
		/// </summary>
		public static string ClearTblVar {
			get { return ResourceManager.GetString("ClearTblVar", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to _Copy|Ctrl+C.
		/// </summary>
		public static string CopyCommand {
			get { return ResourceManager.GetString("CopyCommand", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to The number of the current repetition..
		/// </summary>
		public static string Counter {
			get { return ResourceManager.GetString("Counter", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Cu_t|Ctrl+X.
		/// </summary>
		public static string CutCommand {
			get { return ResourceManager.GetString("CutCommand", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to True when the dates are equal..
		/// </summary>
		public static string DateEqualDateTooltip {
			get { return ResourceManager.GetString("DateEqualDateTooltip", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to True when the first date is later than the second..
		/// </summary>
		public static string DateGreaterThanDateTooltip {
			get { return ResourceManager.GetString("DateGreaterThanDateTooltip", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to True when the first date is later than or equal to the second..
		/// </summary>
		public static string DateGreaterThanEqualDateTooltip {
			get { return ResourceManager.GetString("DateGreaterThanEqualDateTooltip", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to True when the first date is earlier than the second..
		/// </summary>
		public static string DateLessThanDateTooltip {
			get { return ResourceManager.GetString("DateLessThanDateTooltip", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to True when the first date is earlier than or equal to the second..
		/// </summary>
		public static string DateLessThanEqualDateTooltip {
			get { return ResourceManager.GetString("DateLessThanEqualDateTooltip", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Subtracts a number of days from a date..
		/// </summary>
		public static string DateMinusDays {
			get { return ResourceManager.GetString("DateMinusDays", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Subtracts a number of months from a date..
		/// </summary>
		public static string DateMinusMonths {
			get { return ResourceManager.GetString("DateMinusMonths", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Subtracts a number of years from a date..
		/// </summary>
		public static string DateMinusYears {
			get { return ResourceManager.GetString("DateMinusYears", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to True when the dates are not equal..
		/// </summary>
		public static string DateNotEqualDateTooltip {
			get { return ResourceManager.GetString("DateNotEqualDateTooltip", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Adds a number of days to a date..
		/// </summary>
		public static string DatePlusDays {
			get { return ResourceManager.GetString("DatePlusDays", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Adds a number of months to a date..
		/// </summary>
		public static string DatePlusMonths {
			get { return ResourceManager.GetString("DatePlusMonths", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Adds a number of years to a date..
		/// </summary>
		public static string DatePlusYears {
			get { return ResourceManager.GetString("DatePlusYears", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Decreases a number variable by a value..
		/// </summary>
		public static string DecrementNumVar {
			get { return ResourceManager.GetString("DecrementNumVar", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Sets the default answer of a variable..
		/// </summary>
		public static string DefaultVarTo {
			get { return ResourceManager.GetString("DefaultVarTo", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Sorts the records of a table in descending order of a variable..
		/// </summary>
		public static string DescendVar {
			get { return ResourceManager.GetString("DescendVar", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Begins the instructions used when no condition above is true..
		/// </summary>
		public static string Else {
			get { return ResourceManager.GetString("Else", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Begins instructions used when this condition is true and the ones above are not..
		/// </summary>
		public static string ElseIfExpr {
			get { return ResourceManager.GetString("ElseIfExpr", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Ends an IF instruction..
		/// </summary>
		public static string EndIf {
			get { return ResourceManager.GetString("EndIf", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Ends a REPEAT instruction..
		/// </summary>
		public static string EndRepeat {
			get { return ResourceManager.GetString("EndRepeat", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Ends a WHILE instruction..
		/// </summary>
		public static string EndWhile {
			get { return ResourceManager.GetString("EndWhile", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Erases the answers of a variable or dialog..
		/// </summary>
		public static string EraseVarOrDialog {
			get { return ResourceManager.GetString("EraseVarOrDialog", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Sets the message shown when an answer is not valid..
		/// </summary>
		public static string ErrorText {
			get { return ResourceManager.GetString("ErrorText", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to "file name".
		/// </summary>
		public static string FileName {
			get { return ResourceManager.GetString("FileName", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Filters the repeated records with a computation..
		/// </summary>
		public static string FilterCompVar {
			get { return ResourceManager.GetString("FilterCompVar", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Grays all variables of the dialog..
		/// </summary>
		public static string GrayAll {
			get { return ResourceManager.GetString("GrayAll", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Grays a variable of the dialog..
		/// </summary>
		public static string GrayVar {
			get { return ResourceManager.GetString("GrayVar", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Hides all variables of the dialog..
		/// </summary>
		public static string HideAll {
			get { return ResourceManager.GetString("HideAll", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Hides a variable of the dialog..
		/// </summary>
		public static string HideVar {
			get { return ResourceManager.GetString("HideVar", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Begins instructions used when the condition is true..
		/// </summary>
		public static string IfExpr {
			get { return ResourceManager.GetString("IfExpr", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Increases a number variable by a value..
		/// </summary>
		public static string IncementNumVar {
			get { return ResourceManager.GetString("IncementNumVar", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Inserts a template..
		/// </summary>
		public static string InsertFileName {
			get { return ResourceManager.GetString("InsertFileName", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Limits the number of repetitions..
		/// </summary>
		public static string LimitNum {
			get { return ResourceManager.GetString("LimitNum", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to True when the list contains the value..
		/// </summary>
		public static string ListContainsExpr {
			get { return ResourceManager.GetString("ListContainsExpr", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to True when the multiple choice answer is the text..
		/// </summary>
		public static string MCEqualTextTooltip {
			get { return ResourceManager.GetString("MCEqualTextTooltip", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to True when the multiple choice answer is not the text..
		/// </summary>
		public static string MCNotEqualTextTooltip {
			get { return ResourceManager.GetString("MCNotEqualTextTooltip", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Reverses a true/false value..
		/// </summary>
		public static string NotTrueFalse {
			get { return ResourceManager.GetString("NotTrueFalse", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Divides the first number by the second..
		/// </summary>
		public static string NumDivideNumTooltip {
			get { return ResourceManager.GetString("NumDivideNumTooltip", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to True when the numbers are equal..
		/// </summary>
		public static string NumEqualNumTooltip {
			get { return ResourceManager.GetString("NumEqualNumTooltip", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to True when the first number is greater than or equal to the second..
		/// </summary>
		public static string NumGreaterThanEqualNumTooltip {
			get { return ResourceManager.GetString("NumGreaterThanEqualNumTooltip", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to True when the first number is greater than the second..
		/// </summary>
		public static string NumGreaterThanNumTooltip {
			get { return ResourceManager.GetString("NumGreaterThanNumTooltip", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to True when the first number is less than or equal to the second..
		/// </summary>
		public static string NumLessThanEqualNumTooltip {
			get { return ResourceManager.GetString("NumLessThanEqualNumTooltip", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to True when the first number is less than the second..
		/// </summary>
		public static string NumLessThanNumTooltip {
			get { return ResourceManager.GetString("NumLessThanNumTooltip", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Subtracts the second number from the first..
		/// </summary>
		public static string NumMinusNumTooltip {
			get { return ResourceManager.GetString("NumMinusNumTooltip", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Multiplies the numbers..
		/// </summary>
		public static string NumMulitplyNumTooltip {
			get { return ResourceManager.GetString("NumMulitplyNumTooltip", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to True when the numbers are not equal..
		/// </summary>
		public static string NumNotEqualNumTooltip {
			get { return ResourceManager.GetString("NumNotEqualNumTooltip", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Adds the numbers..
		/// </summary>
		public static string NumPlusNumTooltip {
			get { return ResourceManager.GetString("NumPlusNumTooltip", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to _Paste|Ctrl+V.
		/// </summary>
		public static string PasteCommand {
			get { return ResourceManager.GetString("PasteCommand", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Stops the computation..
		/// </summary>
		public static string Quit {
			get { return ResourceManager.GetString("Quit", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Repeats a dialog..
		/// </summary>
		public static string RepeatDialog {
			get { return ResourceManager.GetString("RepeatDialog", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Requires answers to all variables of the dialog..
		/// </summary>
		public static string RequireAll {
			get { return ResourceManager.GetString("RequireAll", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Requires an answer to a variable of the dialog..
		/// </summary>
		public static string RequireVar {
			get { return ResourceManager.GetString("RequireVar", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Sets the result of the computation..
		/// </summary>
		public static string Result {
			get { return ResourceManager.GetString("Result", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Sets a variable to a value..
		/// </summary>
		public static string SetVarTo {
			get { return ResourceManager.GetString("SetVarTo", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Shows all variables of the dialog..
		/// </summary>
		public static string ShowAll {
			get { return ResourceManager.GetString("ShowAll", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Shows a variable of the dialog..
		/// </summary>
		public static string ShowVar {
			get { return ResourceManager.GetString("ShowVar", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to True when the first text contains the second..
		/// </summary>
		public static string TextContainsText {
			get { return ResourceManager.GetString("TextContainsText", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to True when the first text ends with the second..
		/// </summary>
		public static string TextEndsWithText {
			get { return ResourceManager.GetString("TextEndsWithText", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to True when the texts are equal..
		/// </summary>
		public static string TextEqualTextTooltip {
			get { return ResourceManager.GetString("TextEqualTextTooltip", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to True when the first text sorts after or equal to the second..
		/// </summary>
		public static string TextGreaterThanEqualTextTooltip {
			get { return ResourceManager.GetString("TextGreaterThanEqualTextTooltip", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to True when the first text sorts after the second..
		/// </summary>
		public static string TextGreaterThanTextTooltip {
			get { return ResourceManager.GetString("TextGreaterThanTextTooltip", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to True when the first text sorts before or equal to the second..
		/// </summary>
		public static string TextLessThanEqualTextTooltip {
			get { return ResourceManager.GetString("TextLessThanEqualTextTooltip", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to True when the first text sorts before the second..
		/// </summary>
		public static string TextLessThanTextTooltip {
			get { return ResourceManager.GetString("TextLessThanTextTooltip", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to True when the texts are not equal..
		/// </summary>
		public static string TextNotEqualTextTooltip {
			get { return ResourceManager.GetString("TextNotEqualTextTooltip", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Joins the texts..
		/// </summary>
		public static string TextPlusTextTooltip {
			get { return ResourceManager.GetString("TextPlusTextTooltip", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to True when the first text starts with the second..
		/// </summary>
		public static string TextStartsWithText {
			get { return ResourceManager.GetString("TextStartsWithText", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to True when both values are true..
		/// </summary>
		public static string TrueFalseAndTrueFalseTooltip {
			get { return ResourceManager.GetString("TrueFalseAndTrueFalseTooltip", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to True when the values are equal..
		/// </summary>
		public static string TrueFalseEqualTrueFalseTooltip {
			get { return ResourceManager.GetString("TrueFalseEqualTrueFalseTooltip", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to True when the values are not equal..
		/// </summary>
		public static string TrueFalseNotEqualTrueFalseTooltip {
			get { return ResourceManager.GetString("TrueFalseNotEqualTrueFalseTooltip", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to True when either value is true..
		/// </summary>
		public static string TrueFalseOrTrueFalseTooltip {
			get { return ResourceManager.GetString("TrueFalseOrTrueFalseTooltip", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to True when the variable has no answer..
		/// </summary>
		public static string Unanswered {
			get { return ResourceManager.GetString("Unanswered", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Unexpected parameter..
		/// </summary>
		public static string UnexpectedParameter {
			get { return ResourceManager.GetString("UnexpectedParameter", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Ungrays all variables of the dialog..
		/// </summary>
		public static string UngrayAll {
			get { return ResourceManager.GetString("UngrayAll", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Ungrays a variable of the dialog..
		/// </summary>
		public static string UngrayVar {
			get { return ResourceManager.GetString("UngrayVar", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Repeats instructions while the condition is true..
		/// </summary>
		public static string While {
			get { return ResourceManager.GetString("While", resourceCulture); }
		}
	}
}
