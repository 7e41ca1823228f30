namespace EvmeDex.Platform.Controls.Properties {
	using System;

	/// <summary>
	///   A strongly-typed resource class, for looking up localized strings, etc.
	/// </summary>
	public class Resources {
		private static global::System.Resources.ResourceManager resourceMan;
		private static global::System.Globalization.CultureInfo resourceCulture;

		internal Resources() {
		}

		public static global::System.Resources.ResourceManager ResourceManager {
			get {
				if (object.ReferenceEquals(resourceMan, null)) {
					resourceMan = new global::System.Resources.ResourceManager("EvmeDex.Platform.Controls.Properties.Resources", typeof(Resources).Assembly);
				}
				return resourceMan;
			}
		}

		public static global::System.Globalization.CultureInfo Culture {
			get { return resourceCulture; }
			set { resourceCulture = value; }
		}

		/// <summary>
		///   Looks up a localized string similar to Align....
		/// </summary>
		public static string FV_Align {
			get { return ResourceManager.GetString("FV_Align", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Ask....
		/// </summary>
		public static string FV_Ask {
			get { return ResourceManager.GetString("FV_Ask", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Automator.
		/// </summary>
		public static string FV_Automator {
			get { return ResourceManager.GetString("FV_Automator", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Check Fillable Fields.
		/// </summary>
		public static string FV_CheckFillableFields {
			get { return ResourceManager.GetString("FV_CheckFillableFields", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Check Overflow.
		/// </summary>
		public static string FV_CheckOverflow {
			get { return ResourceManager.GetString("FV_CheckOverflow", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Check Spelling.
		/// </summary>
		public static string FV_CheckSpelling {
			get { return ResourceManager.GetString("FV_CheckSpelling", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Clear Variable.
		/// </summary>
		public static string FV_ClearVariable {
			get { return ResourceManager.GetString("FV_ClearVariable", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Close.
		/// </summary>
		public static string FV_Close {
			get { return ResourceManager.GetString("FV_Close", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Close All.
		/// </summary>
		public static string FV_CloseAll {
			get { return ResourceManager.GetString("FV_CloseAll", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Component Studio.
		/// </summary>
		public static string FV_ComponentStudio {
			get { return ResourceManager.GetString("FV_ComponentStudio", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Copy.
		/// </summary>
		public static string FV_Copy {
			get { return ResourceManager.GetString("FV_Copy", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Copy Addendum.
		/// </summary>
		public static string FV_CopyAddendum {
			get { return ResourceManager.GetString("FV_CopyAddendum", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Create Variable.
		/// </summary>
		public static string FV_CreateVariable {
			get { return ResourceManager.GetString("FV_CreateVariable", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Cut.
		/// </summary>
		public static string FV_Cut {
			get { return ResourceManager.GetString("FV_Cut", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Delete.
		/// </summary>
		public static string FV_Delete {
			get { return ResourceManager.GetString("FV_Delete", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Delete Pages....
		/// </summary>
		public static string FV_DeletePages {
			get { return ResourceManager.GetString("FV_DeletePages", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Detect Fields.
		/// </summary>
		public static string FV_Detect {
			get { return ResourceManager.GetString("FV_Detect", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Edit Component.
		/// </summary>
		public static string FV_EditComponent {
			get { return ResourceManager.GetString("FV_EditComponent", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Exit.
		/// </summary>
		public static string FV_Exit {
			get { return ResourceManager.GetString("FV_Exit", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Fill In Answers.
		/// </summary>
		public static string FV_FillInAnswers {
			get { return ResourceManager.GetString("FV_FillInAnswers", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Filler.
		/// </summary>
		public static string FV_Filler {
			get { return ResourceManager.GetString("FV_Filler", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Find....
		/// </summary>
		public static string FV_Find {
			get { return ResourceManager.GetString("FV_Find", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Find Next.
		/// </summary>
		public static string FV_FindNext {
			get { return ResourceManager.GetString("FV_FindNext", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Find Previous.
		/// </summary>
		public static string FV_FindPrevious {
			get { return ResourceManager.GetString("FV_FindPrevious", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Font....
		/// </summary>
		public static string FV_Font {
			get { return ResourceManager.GetString("FV_Font", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Go To Page....
		/// </summary>
		public static string FV_GoTo {
			get { return ResourceManager.GetString("FV_GoTo", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Group.
		/// </summary>
		public static string FV_Group {
			get { return ResourceManager.GetString("FV_Group", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Group as Table.
		/// </summary>
		public static string FV_GroupAsTable {
			get { return ResourceManager.GetString("FV_GroupAsTable", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Help Contents.
		/// </summary>
		public static string FV_HelpContents {
			get { return ResourceManager.GetString("FV_HelpContents", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Highlight Fields.
		/// </summary>
		public static string FV_HighlightFields {
			get { return ResourceManager.GetString("FV_HighlightFields", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Insert.
		/// </summary>
		public static string FV_Insert {
			get { return ResourceManager.GetString("FV_Insert", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Insert Pages....
		/// </summary>
		public static string FV_InsertPages {
			get { return ResourceManager.GetString("FV_InsertPages", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to New.
		/// </summary>
		public static string FV_New {
			get { return ResourceManager.GetString("FV_New", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to New Window.
		/// </summary>
		public static string FV_NewWindow {
			get { return ResourceManager.GetString("FV_NewWindow", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Next Page.
		/// </summary>
		public static string FV_NextPage {
			get { return ResourceManager.GetString("FV_NextPage", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Open....
		/// </summary>
		public static string FV_Open {
			get { return ResourceManager.GetString("FV_Open", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Options....
		/// </summary>
		public static string FV_Options {
			get { return ResourceManager.GetString("FV_Options", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Overflow Status.
		/// </summary>
		public static string FV_OverflowStatus {
			get { return ResourceManager.GetString("FV_OverflowStatus", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Paste.
		/// </summary>
		public static string FV_Paste {
			get { return ResourceManager.GetString("FV_Paste", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Previous Page.
		/// </summary>
		public static string FV_PrevPage {
			get { return ResourceManager.GetString("FV_PrevPage", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Print....
		/// </summary>
		public static string FV_Print {
			get { return ResourceManager.GetString("FV_Print", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Print Setup....
		/// </summary>
		public static string FV_PrintSetup {
			get { return ResourceManager.GetString("FV_PrintSetup", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Properties....
		/// </summary>
		public static string FV_Properties {
			get { return ResourceManager.GetString("FV_Properties", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Property Replicator.
		/// </summary>
		public static string FV_PropertyReplicator {
			get { return ResourceManager.GetString("FV_PropertyReplicator", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Redo.
		/// </summary>
		public static string FV_Redo {
			get { return ResourceManager.GetString("FV_Redo", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Repeat.
		/// </summary>
		public static string FV_Repeat {
			get { return ResourceManager.GetString("FV_Repeat", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Replace Static Content....
		/// </summary>
		public static string FV_ReplaceStaticContent {
			get { return ResourceManager.GetString("FV_ReplaceStaticContent", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Resize/Move....
		/// </summary>
		public static string FV_ResizeMove {
			get { return ResourceManager.GetString("FV_ResizeMove", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Save.
		/// </summary>
		public static string FV_Save {
			get { return ResourceManager.GetString("FV_Save", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Save As....
		/// </summary>
		public static string FV_SaveAs {
			get { return ResourceManager.GetString("FV_SaveAs", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Select All.
		/// </summary>
		public static string FV_SelectAll {
			get { return ResourceManager.GetString("FV_SelectAll", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Send Addendum to Clipboard.
		/// </summary>
		public static string FV_SendAddmToClipboard {
			get { return ResourceManager.GetString("FV_SendAddmToClipboard", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Send Addendum to Word Processor.
		/// </summary>
		public static string FV_SendAddmToWordProcessor {
			get { return ResourceManager.GetString("FV_SendAddmToWordProcessor", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Send Document to Mail Recipient....
		/// </summary>
		public static string FV_SendDocToMail {
			get { return ResourceManager.GetString("FV_SendDocToMail", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Fill Tool.
		/// </summary>
		public static string FV_SetFillTool {
			get { return ResourceManager.GetString("FV_SetFillTool", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Hand Tool.
		/// </summary>
		public static string FV_SetHandTool {
			get { return ResourceManager.GetString("FV_SetHandTool", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Select Tool.
		/// </summary>
		public static string FV_SetSelectTool {
			get { return ResourceManager.GetString("FV_SetSelectTool", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Text Tool.
		/// </summary>
		public static string FV_SetTextTool {
			get { return ResourceManager.GetString("FV_SetTextTool", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Zoom In Tool.
		/// </summary>
		public static string FV_SetZoomInTool {
			get { return ResourceManager.GetString("FV_SetZoomInTool", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Zoom Out Tool.
		/// </summary>
		public static string FV_SetZoomOutTool {
			get { return ResourceManager.GetString("FV_SetZoomOutTool", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Show Fillable Fields.
		/// </summary>
		public static string FV_ShowFillableFields {
			get { return ResourceManager.GetString("FV_ShowFillableFields", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Show Thumbnails.
		/// </summary>
		public static string FV_ShowThumbnails {
			get { return ResourceManager.GetString("FV_ShowThumbnails", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Show Variables.
		/// </summary>
		public static string FV_ShowVariables {
			get { return ResourceManager.GetString("FV_ShowVariables", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Status Bar.
		/// </summary>
		public static string FV_StatusBar {
			get { return ResourceManager.GetString("FV_StatusBar", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Template Properties....
		/// </summary>
		public static string FV_TemplateProperties {
			get { return ResourceManager.GetString("FV_TemplateProperties", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Toolbar.
		/// </summary>
		public static string FV_Toolbar {
			get { return ResourceManager.GetString("FV_Toolbar", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Addendum Properties....
		/// </summary>
		public static string FV_TplProps_Addendum {
			get { return ResourceManager.GetString("FV_TplProps_Addendum", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Interview Properties....
		/// </summary>
		public static string FV_TplProps_Interview {
			get { return ResourceManager.GetString("FV_TplProps_Interview", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Printing Properties....
		/// </summary>
		public static string FV_TplProps_Printing {
			get { return ResourceManager.GetString("FV_TplProps_Printing", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Undo.
		/// </summary>
		public static string FV_Undo {
			get { return ResourceManager.GetString("FV_Undo", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Ungroup.
		/// </summary>
		public static string FV_Ungroup {
			get { return ResourceManager.GetString("FV_Ungroup", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Variable.
		/// </summary>
		public static string FV_Variable {
			get { return ResourceManager.GetString("FV_Variable", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to 100%.
		/// </summary>
		public static string FV_Zoom100 {
			get { return ResourceManager.GetString("FV_Zoom100", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to 200%.
		/// </summary>
		public static string FV_Zoom200 {
			get { return ResourceManager.GetString("FV_Zoom200", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to 25%.
		/// </summary>
		public static string FV_Zoom25 {
			get { return ResourceManager.GetString("FV_Zoom25", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to 400%.
		/// </summary>
		public static string FV_Zoom400 {
			get { return ResourceManager.GetString("FV_Zoom400", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to 50%.
		/// </summary>
		public static string FV_Zoom50 {
			get { return ResourceManager.GetString("FV_Zoom50", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to 75%.
		/// </summary>
		public static string FV_Zoom75 {
			get { return ResourceManager.GetString("FV_Zoom75", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Zoom Full Page.
		/// </summary>
		public static string FV_ZoomFullPage {
			get { return ResourceManager.GetString("FV_ZoomFullPage", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Zoom In.
		/// </summary>
		public static string FV_ZoomIn {
			get { return ResourceManager.GetString("FV_ZoomIn", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Zoom Out.
		/// </summary>
		public static string FV_ZoomOut {
			get { return ResourceManager.GetString("FV_ZoomOut", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Zoom Page Width.
		/// </summary>
		public static string FV_ZoomPageWidth {
			get { return ResourceManager.GetString("FV_ZoomPageWidth", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Zoom To....
		/// </summary>
		public static string FV_ZoomSpecify {
			get { return ResourceManager.GetString("FV_ZoomSpecify", resourceCulture); }
		}
	}
}
