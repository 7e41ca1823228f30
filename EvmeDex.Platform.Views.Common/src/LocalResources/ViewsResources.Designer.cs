namespace EvmeDex.Platform.Views.Common.LocalResources {
	using System;

	/// <summary>
	///   A strongly-typed resource class, for looking up localized strings, etc.
	/// </summary>
	public class ViewsResources {
		private static global::System.Resources.ResourceManager resourceMan;
		private static global::System.Globalization.CultureInfo resourceCulture;

		internal ViewsResources() {
		}

		public static global::System.Resources.ResourceManager ResourceManager {
			get {
				if (object.ReferenceEquals(resourceMan, null)) {
					resourceMan = new global::System.Resources.ResourceManager("EvmeDex.Platform.Views.Common.LocalResources.ViewsResources", typeof(ViewsResources).Assembly);
				}
				return resourceMan;
			}
		}

		public static global::System.Globalization.CultureInfo Culture {
			get { return resourceCulture; }
			set { resourceCulture = value; }
		}

		/// <summary>
		///   Looks up a localized string similar to At least.
		/// </summary>
		public static string ColumnWidth_AtLeast {
			get { return ResourceManager.GetString("ColumnWidth_AtLeast", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Calculated.
		/// </summary>
		public static string ColumnWidth_Calculated {
			get { return ResourceManager.GetString("ColumnWidth_Calculated", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Computation.
		/// </summary>
		public static string Computation_Header {
			get { return ResourceManager.GetString("Computation_Header", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Date list.
		/// </summary>
		public static string DateListValType {
			get { return ResourceManager.GetString("DateListValType", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Date.
		/// </summary>
		public static string DateValType {
			get { return ResourceManager.GetString("DateValType", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Date.
		/// </summary>
		public static string Date_Header {
			get { return ResourceManager.GetString("Date_Header", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Dialog.
		/// </summary>
		public static string Dialog_Header {
			get { return ResourceManager.GetString("Dialog_Header", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Calculated.
		/// </summary>
		public static string FieldWidth_Calculated {
			get { return ResourceManager.GetString("FieldWidth_Calculated", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Default.
		/// </summary>
		public static string FieldWidth_Default {
			get { return ResourceManager.GetString("FieldWidth_Default", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Exact.
		/// </summary>
		public static string FieldWidth_Exact {
			get { return ResourceManager.GetString("FieldWidth_Exact", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Full.
		/// </summary>
		public static string FieldWidth_Full {
			get { return ResourceManager.GetString("FieldWidth_Full", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Horizontal divider.
		/// </summary>
		public static string HorizontalDividerDialogElement {
			get { return ResourceManager.GetString("HorizontalDividerDialogElement", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Image.
		/// </summary>
		public static string ImageDialogElement {
			get { return ResourceManager.GetString("ImageDialogElement", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Image.
		/// </summary>
		public static string ImageValType {
			get { return ResourceManager.GetString("ImageValType", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Left.
		/// </summary>
		public static string MergeAlignment_Left {
			get { return ResourceManager.GetString("MergeAlignment_Left", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Right.
		/// </summary>
		public static string MergeAlignment_Right {
			get { return ResourceManager.GetString("MergeAlignment_Right", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to OK.
		/// </summary>
		public static string MessageBoxOk {
			get { return ResourceManager.GetString("MessageBoxOk", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Yes.
		/// </summary>
		public static string MessageBoxYes {
			get { return ResourceManager.GetString("MessageBoxYes", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Check box grid.
		/// </summary>
		public static string MultiSelectStyle_CheckboxGrid {
			get { return ResourceManager.GetString("MultiSelectStyle_CheckboxGrid", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Check boxes.
		/// </summary>
		public static string MultiSelectStyle_Checkboxes {
			get { return ResourceManager.GetString("MultiSelectStyle_Checkboxes", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Multiple selection list.
		/// </summary>
		public static string MultiSelectStyle_MultipleSelList {
			get { return ResourceManager.GetString("MultiSelectStyle_MultipleSelList", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Multiple select.
		/// </summary>
		public static string MultiSelect_Header {
			get { return ResourceManager.GetString("MultiSelect_Header", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Multiple choice.
		/// </summary>
		public static string MultipleChoiceValType {
			get { return ResourceManager.GetString("MultipleChoiceValType", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Multiple choice.
		/// </summary>
		public static string MultipleChoice_Header {
			get { return ResourceManager.GetString("MultipleChoice_Header", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to None.
		/// </summary>
		public static string NoneValType {
			get { return ResourceManager.GetString("NoneValType", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Number list.
		/// </summary>
		public static string NumberListValType {
			get { return ResourceManager.GetString("NumberListValType", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Number.
		/// </summary>
		public static string NumberValType {
			get { return ResourceManager.GetString("NumberValType", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Number.
		/// </summary>
		public static string Number_Header {
			get { return ResourceManager.GetString("Number_Header", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Parameter: {0}.
		/// </summary>
		public static string ParameterToolTip {
			get { return ResourceManager.GetString("ParameterToolTip", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to {0} could not process the command line "{1}": {2}.
		/// </summary>
		public static string ProcessCommandLineError {
			get { return ResourceManager.GetString("ProcessCommandLineError", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Record list.
		/// </summary>
		public static string RecordListValType {
			get { return ResourceManager.GetString("RecordListValType", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Record.
		/// </summary>
		public static string RecordValType {
			get { return ResourceManager.GetString("RecordValType", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Record.
		/// </summary>
		public static string Record_Header {
			get { return ResourceManager.GetString("Record_Header", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Script link.
		/// </summary>
		public static string ScriptLinkDialogElement {
			get { return ResourceManager.GetString("ScriptLinkDialogElement", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Drop-down list.
		/// </summary>
		public static string SingleSelectStyle_Combobox {
			get { return ResourceManager.GetString("SingleSelectStyle_Combobox", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Option button grid.
		/// </summary>
		public static string SingleSelectStyle_RadioButtonGrid {
			get { return ResourceManager.GetString("SingleSelectStyle_RadioButtonGrid", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Option buttons.
		/// </summary>
		public static string SingleSelectStyle_RadioButtons {
			get { return ResourceManager.GetString("SingleSelectStyle_RadioButtons", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Single selection list.
		/// </summary>
		public static string SingleSelectStyle_SingleSelList {
			get { return ResourceManager.GetString("SingleSelectStyle_SingleSelList", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Single select.
		/// </summary>
		public static string SingleSelect_Header {
			get { return ResourceManager.GetString("SingleSelect_Header", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Table.
		/// </summary>
		public static string Table_Header {
			get { return ResourceManager.GetString("Table_Header", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Text.
		/// </summary>
		public static string TextDialogElement {
			get { return ResourceManager.GetString("TextDialogElement", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Text list.
		/// </summary>
		public static string TextListValType {
			get { return ResourceManager.GetString("TextListValType", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Text.
		/// </summary>
		public static string TextValType {
			get { return ResourceManager.GetString("TextValType", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Text.
		/// </summary>
		public static string Text_Header {
			get { return ResourceManager.GetString("Text_Header", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to True/False list.
		/// </summary>
		public static string TrueFalseListValType {
			get { return ResourceManager.GetString("TrueFalseListValType", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to True/False.
		/// </summary>
		public static string TrueFalseValType {
			get { return ResourceManager.GetString("TrueFalseValType", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to True/False.
		/// </summary>
		public static string TrueFalse_Header {
			get { return ResourceManager.GetString("TrueFalse_Header", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to The tutorial files can only be copied to a workspace folder..
		/// </summary>
		public static string Tutorial_CopyToNonWorkspaceError {
			get { return ResourceManager.GetString("Tutorial_CopyToNonWorkspaceError", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to The tutorial document {0} was copied..
		/// </summary>
		public static string Tutorial_Document_SuccessNotice {
			get { return ResourceManager.GetString("Tutorial_Document_SuccessNotice", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to 
		///    {0}.
		/// </summary>
		public static string Tutorial_FileListItem {
			get { return ResourceManager.GetString("Tutorial_FileListItem", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to The tutorial files could not be copied: {0}.
		/// </summary>
		public static string Tutorial_GeneralExceptionNotice {
			get { return ResourceManager.GetString("Tutorial_GeneralExceptionNotice", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to These files already exist. Do you want to overwrite them?.
		/// </summary>
		public static string Tutorial_OverwriteQuestion {
			get { return ResourceManager.GetString("Tutorial_OverwriteQuestion", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to The tutorial file {0} was copied to your workspace..
		/// </summary>
		public static string Tutorial_SuccessNotice {
			get { return ResourceManager.GetString("Tutorial_SuccessNotice", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to {0} encountered an unexpected error: {1}.
		/// </summary>
		public static string UnhandledExceptionMessage {
			get { return ResourceManager.GetString("UnhandledExceptionMessage", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Vertical spacing.
		/// </summary>
		public static string VerticalSpacingDialogElement {
			get { return ResourceManager.GetString("VerticalSpacingDialogElement", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Web link.
		/// </summary>
		public static string WebLinkDialogElement {
			get { return ResourceManager.GetString("WebLinkDialogElement", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Don't warn me again.
		/// </summary>
		public static string DontWarnAgain_Text {
			get { return ResourceManager.GetString("DontWarnAgain_Text", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to OK.
		/// </summary>
		public static string Ok_Text {
			get { return ResourceManager.GetString("Ok_Text", resourceCulture); }
		}
	}
}
