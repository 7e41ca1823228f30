/*
 * Exposes the localized strings of the component manager views as static read-only properties,
 * each reading one entry by a literal key from an embedded resource set. The ResourceManager
 * property creates one System.Resources.ResourceManager on first use and keeps it in a static
 * field, and every string property reads through it. The Culture property, when set, picks the
 * culture for all of these lookups; when it is null, the ResourceManager uses the current UI
 * culture at the moment of each read. No string is cached here, so each property read performs a
 * fresh lookup.
 */
namespace EvmeDex.Platform.Views.Developer.LocalResources
{
	/// <summary>
	/// Strings of the component manager views (Component Studio, the components list and their
	/// dialogs), read from ComponentManagerViewResources.resx.
	/// </summary>
	public class ComponentManagerViewResources
	{
		/// <summary>
		/// Holds the one ResourceManager shared by every property of this class; it stays null
		/// until ResourceManager is first read, so nothing is loaded until a string is actually
		/// needed.
		/// </summary>
		private static global::System.Resources.ResourceManager resourceMan;

		/// <summary>
		/// Public, so callers can also look up keys that have no property here, through the same
		/// manager and with the same culture fallback.
		/// </summary>
		public static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				// Creates the manager only on the first read and returns the stored one after
				// that. The base name must equal the manifest name of the embedded resources
				// (namespace, folder and class). If it doesn't, the constructor still succeeds and
				// the MissingManifestResourceException comes from the first GetString call
				// instead.
				if (resourceMan == null)
					resourceMan = new global::System.Resources.ResourceManager("EvmeDex.Platform.Views.Developer.LocalResources.ComponentManagerViewResources", typeof(ComponentManagerViewResources).Assembly);
				// Every later read returns the same instance, so resource sets already loaded for
				// a culture stay in its cache.
				return resourceMan;
			}
		}

		/// <summary>
		/// Static and private to this class: setting it changes the language of every string read
		/// from here afterwards, in every view, but not the strings of the other resource classes.
		/// Null means each lookup uses the thread's current UI culture.
		/// </summary>
		public static global::System.Globalization.CultureInfo Culture { get; set; }

		/// <summary>
		/// Every string property follows this shape: a literal key and Culture are passed to
		/// GetString, which tries that culture, then its parent cultures, then the neutral
		/// resources. It returns null only when no level has the key. With Culture set to fr-CA,
		/// for example, the order is fr-CA, then fr, then neutral.
		/// </summary>
		public static string AdditionalFilesDialogTitle => ResourceManager.GetString("AdditionalFilesDialogTitle", Culture);

		/// <summary>
		/// The key is a string literal, not nameof, so renaming the property leaves the lookup
		/// unchanged. Renaming the .resx entry without editing this literal makes the property
		/// return null.
		/// </summary>
		public static string AdditionalTemplates => ResourceManager.GetString("AdditionalTemplates", Culture);

		/// <summary>
		/// AlwaysStopOff and AlwaysStopOn are separate keys, each resolved on its own. A culture
		/// that lacks one of them falls back to the neutral text for that key only, while the other
		/// may still come from the culture.
		/// </summary>
		public static string AlwaysStopOff => ResourceManager.GetString("AlwaysStopOff", Culture);

		public static string AlwaysStopOn => ResourceManager.GetString("AlwaysStopOn", Culture);

		public static string ApplicationName => ResourceManager.GetString("ApplicationName", Culture);

		/// <summary>
		/// Lookups are case-sensitive because the manager's IgnoreCase is left at its default of
		/// false, so the key must match the .resx entry letter for letter.
		/// </summary>
		public static string Author => ResourceManager.GetString("Author", Culture);

		public static string Behavior => ResourceManager.GetString("Behavior", Culture);

		public static string BuiltIn => ResourceManager.GetString("BuiltIn", Culture);

		public static string CheckBoxes => ResourceManager.GetString("CheckBoxes", Culture);

		public static string CloseAllTabs => ResourceManager.GetString("CloseAllTabs", Culture);

		public static string CloseOtherTabs => ResourceManager.GetString("CloseOtherTabs", Culture);

		public static string CloseTab => ResourceManager.GetString("CloseTab", Culture);

		/// <summary>
		/// No value is stored per property. Two reads of ComponentErrors with a change of Culture,
		/// or of the UI culture, between them can return different text.
		/// </summary>
		public static string ComponentErrors => ResourceManager.GetString("ComponentErrors", Culture);

		public static string ComponentFileOpenedReadOnly => ResourceManager.GetString("ComponentFileOpenedReadOnly", Culture);

		public static string ComponentFileOptions => ResourceManager.GetString("ComponentFileOptions", Culture);

		public static string ComponentNameClash => ResourceManager.GetString("ComponentNameClash", Culture);

		public static string ComponentNameRequired => ResourceManager.GetString("ComponentNameRequired", Culture);

		public static string ComponentNameSameAsExisting => ResourceManager.GetString("ComponentNameSameAsExisting", Culture);

		public static string Components => ResourceManager.GetString("Components", Culture);

		public static string ComponentsFound => ResourceManager.GetString("ComponentsFound", Culture);

		public static string Computation => ResourceManager.GetString("Computation", Culture);

		/// <summary>
		/// The underscore is part of the key: Contents_Header and a key spelled ContentsHeader
		/// would be two unrelated entries.
		/// </summary>
		public static string Contents_Header => ResourceManager.GetString("Contents_Header", Culture);

		public static string ConvertComponentComplete => ResourceManager.GetString("ConvertComponentComplete", Culture);

		public static string ConvertComponentInitialMessage => ResourceManager.GetString("ConvertComponentInitialMessage", Culture);

		public static string ConvertExplain => ResourceManager.GetString("ConvertExplain", Culture);

		public static string ConvertExplainOther => ResourceManager.GetString("ConvertExplainOther", Culture);

		public static string ConvertInComponentFileComplete => ResourceManager.GetString("ConvertInComponentFileComplete", Culture);

		public static string ConvertTitle => ResourceManager.GetString("ConvertTitle", Culture);

		public static string CopyComponentsError => ResourceManager.GetString("CopyComponentsError", Culture);

		public static string CreateTableFixedColumnTitle => ResourceManager.GetString("CreateTableFixedColumnTitle", Culture);

		/// <summary>
		/// The text is returned exactly as stored. Nothing here parses or formats it, so any
		/// placeholders it contains are filled in by the caller.
		/// </summary>
		public static string DateFormat => ResourceManager.GetString("DateFormat", Culture);

		public static string DateVariable => ResourceManager.GetString("DateVariable", Culture);

		public static string DefaultFormat_WatermarkCO => ResourceManager.GetString("DefaultFormat_WatermarkCO", Culture);

		public static string DefaultMergeText => ResourceManager.GetString("DefaultMergeText", Culture);

		public static string DefaultMergeTextPrompt => ResourceManager.GetString("DefaultMergeTextPrompt", Culture);

		public static string DeleteComponents => ResourceManager.GetString("DeleteComponents", Culture);

		public static string DeleteComponentsError => ResourceManager.GetString("DeleteComponentsError", Culture);

		public static string Dialog => ResourceManager.GetString("Dialog", Culture);

		public static string DialogElement => ResourceManager.GetString("DialogElement", Culture);

		/// <summary>
		/// The three DisplayColError_ keys share a prefix in name only; the ResourceManager treats
		/// each as an unrelated entry with its own culture fallback.
		/// </summary>
		public static string DisplayColError_ColumnDoesNotExist => ResourceManager.GetString("DisplayColError_ColumnDoesNotExist", Culture);

		public static string DisplayColError_ColumnOfTypeText => ResourceManager.GetString("DisplayColError_ColumnOfTypeText", Culture);

		public static string DisplayColError_NoOptionSource => ResourceManager.GetString("DisplayColError_NoOptionSource", Culture);

		public static string DisplayTabHeader => ResourceManager.GetString("DisplayTabHeader", Culture);

		public static string DuplicateButton_Label => ResourceManager.GetString("DuplicateButton_Label", Culture);

		public static string DuplicateComponents => ResourceManager.GetString("DuplicateComponents", Culture);

		public static string DuplicateComponentsError => ResourceManager.GetString("DuplicateComponentsError", Culture);

		public static string DuplicateSingleComponent => ResourceManager.GetString("DuplicateSingleComponent", Culture);

		public static string EditTemplateError => ResourceManager.GetString("EditTemplateError", Culture);

		public static string Error_DlgNotInitialized => ResourceManager.GetString("Error_DlgNotInitialized", Culture);

		/// <summary>
		/// This key and the three Error_ keys after it are distinct entries. Callers choose which
		/// one to read, and this class holds no logic for picking between them.
		/// </summary>
		public static string Error_LocalVarNameInUseAsLocalVar => ResourceManager.GetString("Error_LocalVarNameInUseAsLocalVar", Culture);

		public static string Error_LocalVarNameInUseAsParameter => ResourceManager.GetString("Error_LocalVarNameInUseAsParameter", Culture);

		public static string Error_ParameterNameInUseAsLocalVar => ResourceManager.GetString("Error_ParameterNameInUseAsLocalVar", Culture);

		public static string Error_ParameterNameInUseAsParameter => ResourceManager.GetString("Error_ParameterNameInUseAsParameter", Culture);

		/// <summary>
		/// A wrong base name first surfaces on a read like this one. The exception is thrown inside
		/// GetString, so it appears at the caller's property access, not in the ResourceManager
		/// getter.
		/// </summary>
		public static string Errors => ResourceManager.GetString("Errors", Culture);

		public static string EvmeDex => ResourceManager.GetString("EvmeDex", Culture);

		public static string Expression => ResourceManager.GetString("Expression", Culture);

		public static string FieldEditor => ResourceManager.GetString("FieldEditor", Culture);

		public static string FindInBusyText => ResourceManager.GetString("FindInBusyText", Culture);

		public static string FindInComponentsWindowTitle => ResourceManager.GetString("FindInComponentsWindowTitle", Culture);

		public static string FindInScriptResult_NotFoundMessage => ResourceManager.GetString("FindInScriptResult_NotFoundMessage", Culture);

		public static string FindResults => ResourceManager.GetString("FindResults", Culture);

		public static string FixedTableColumns => ResourceManager.GetString("FixedTableColumns", Culture);

		/// <summary>
		/// Once the resource file has been found, a key missing from it gives null, not an
		/// exception. This holds for each of the FixedTableError_ entries independently.
		/// </summary>
		public static string FixedTableError_KeyValueDuplicate => ResourceManager.GetString("FixedTableError_KeyValueDuplicate", Culture);

		public static string FixedTableError_KeyValueMissing => ResourceManager.GetString("FixedTableError_KeyValueMissing", Culture);

		public static string FixedTableError_KeyValueNoFields => ResourceManager.GetString("FixedTableError_KeyValueNoFields", Culture);

		public static string FixedTableValues => ResourceManager.GetString("FixedTableValues", Culture);

		public static string Float => ResourceManager.GetString("Float", Culture);

		public static string GoTo => ResourceManager.GetString("GoTo", Culture);

		public static string GroupTypeHelpText => ResourceManager.GetString("GroupTypeHelpText", Culture);

		public static string GroupedRadioButtons => ResourceManager.GetString("GroupedRadioButtons", Culture);

		public static string Hide => ResourceManager.GetString("Hide", Culture);

		/// <summary>
		/// The first lookup in a culture loads that culture's resource set, from a satellite
		/// assembly for a specific culture. The manager keeps that set, so later properties read in
		/// the same culture don't load it again.
		/// </summary>
		public static string HorizontalDividerDialogElement => ResourceManager.GetString("HorizontalDividerDialogElement", Culture);

		public static string ImageDialogElement => ResourceManager.GetString("ImageDialogElement", Culture);

		public static string ImageVariable => ResourceManager.GetString("ImageVariable", Culture);

		public static string InfoHeader => ResourceManager.GetString("InfoHeader", Culture);

		public static string InterviewEventDialogElement => ResourceManager.GetString("InterviewEventDialogElement", Culture);

		public static string InterviewVersionDefaultName => ResourceManager.GetString("InterviewVersionDefaultName", Culture);

		public static string InterviewVersionOneName => ResourceManager.GetString("InterviewVersionOneName", Culture);

		public static string InterviewVersionTwoName => ResourceManager.GetString("InterviewVersionTwoName", Culture);

		/// <summary>
		/// Adding a property for a new key also needs a matching entry in
		/// ComponentManagerViewResources.resx. Without it, the new property returns null in every
		/// culture.
		/// </summary>
		public static string InvalidName_AlreadyExists => ResourceManager.GetString("InvalidName_AlreadyExists", Culture);

		public static string InvalidName_GenericComponentExists => ResourceManager.GetString("InvalidName_GenericComponentExists", Culture);

		public static string KeepTabOpen => ResourceManager.GetString("KeepTabOpen", Culture);

		public static string Layout => ResourceManager.GetString("Layout", Culture);

		public static string LinkChange_Intro => ResourceManager.GetString("LinkChange_Intro", Culture);

		/// <summary>
		/// Callers that switch between LinkVariablesOff and LinkVariablesOn read one key per state.
		/// Nothing here ties the pair together, so a missing translation of one shows neutral text
		/// only in that state.
		/// </summary>
		public static string LinkVariablesOff => ResourceManager.GetString("LinkVariablesOff", Culture);

		public static string LinkVariablesOn => ResourceManager.GetString("LinkVariablesOn", Culture);

		public static string ListFormat => ResourceManager.GetString("ListFormat", Culture);

		public static string Local => ResourceManager.GetString("Local", Culture);

		public static string LocalParameterAlreadyExists => ResourceManager.GetString("LocalParameterAlreadyExists", Culture);

		public static string LookInDisplayText => ResourceManager.GetString("LookInDisplayText", Culture);

		public static string LookInMergeText => ResourceManager.GetString("LookInMergeText", Culture);

		public static string LookInName => ResourceManager.GetString("LookInName", Culture);

		public static string LookInNotes => ResourceManager.GetString("LookInNotes", Culture);

		public static string LookInResources => ResourceManager.GetString("LookInResources", Culture);

		public static string LookInScripts => ResourceManager.GetString("LookInScripts", Culture);

		public static string MatchCase => ResourceManager.GetString("MatchCase", Culture);

		/// <summary>
		/// Because Culture is static and shared, setting it while one view is open changes what
		/// MergeText and every other property return for all views that read them later.
		/// </summary>
		public static string MergeText => ResourceManager.GetString("MergeText", Culture);

		public static string MergeTextsWithOptions => ResourceManager.GetString("MergeTextsWithOptions", Culture);

		public static string Models => ResourceManager.GetString("Models", Culture);

		public static string MoveToMainWindow => ResourceManager.GetString("MoveToMainWindow", Culture);

		public static string MoveToNextTabGroup => ResourceManager.GetString("MoveToNextTabGroup", Culture);

		public static string MoveToPreviousTabGroup => ResourceManager.GetString("MoveToPreviousTabGroup", Culture);

		/// <summary>
		/// The properties have no setters. The only ways to change what MultiLineHelpText returns
		/// at run time are the Culture property, the thread's UI culture, or different resource
		/// files.
		/// </summary>
		public static string MultiLineHelpText => ResourceManager.GetString("MultiLineHelpText", Culture);

		public static string MultiParagraphHelpText => ResourceManager.GetString("MultiParagraphHelpText", Culture);

		public static string MultiSelectVariable => ResourceManager.GetString("MultiSelectVariable", Culture);

		public static string MultipleChoiceVariable => ResourceManager.GetString("MultipleChoiceVariable", Culture);

		public static string MultipleComponentsModified => ResourceManager.GetString("MultipleComponentsModified", Culture);

		public static string MultipleComponentsRenamed => ResourceManager.GetString("MultipleComponentsRenamed", Culture);

		public static string MultiplePropertiesModified => ResourceManager.GetString("MultiplePropertiesModified", Culture);

		public static string NewDialogItem => ResourceManager.GetString("NewDialogItem", Culture);

		public static string NewHorizontalTabGroup => ResourceManager.GetString("NewHorizontalTabGroup", Culture);

		public static string NewName => ResourceManager.GetString("NewName", Culture);

		public static string NewNames => ResourceManager.GetString("NewNames", Culture);

		public static string NewVerticalTabGroup => ResourceManager.GetString("NewVerticalTabGroup", Culture);

		public static string Notes => ResourceManager.GetString("Notes", Culture);

		public static string NumberFormat => ResourceManager.GetString("NumberFormat", Culture);

		public static string NumberVariable => ResourceManager.GetString("NumberVariable", Culture);

		public static string OpenComponents => ResourceManager.GetString("OpenComponents", Culture);

		public static string OpenSharedComponentFile => ResourceManager.GetString("OpenSharedComponentFile", Culture);

		/// <summary>
		/// A null result reaches callers unchanged. Code that concatenates, measures or compares
		/// this text must allow for a missing key.
		/// </summary>
		public static string Option_DefaultName => ResourceManager.GetString("Option_DefaultName", Culture);

		public static string Options => ResourceManager.GetString("Options", Culture);

		public static string OtherAdditionalFiles => ResourceManager.GetString("OtherAdditionalFiles", Culture);

		public static string OutputAsPDFDecisionCondition => ResourceManager.GetString("OutputAsPDFDecisionCondition", Culture);

		public static string OutputAsPDFDecisionConvert => ResourceManager.GetString("OutputAsPDFDecisionConvert", Culture);

		public static string OutputAsPDFDecisionNoConvert => ResourceManager.GetString("OutputAsPDFDecisionNoConvert", Culture);

		public static string Parameter => ResourceManager.GetString("Parameter", Culture);

		/// <summary>
		/// GetString throws InvalidOperationException when an entry exists but is not a string, so
		/// ParenTextParen and every other key here must be stored as a string resource.
		/// </summary>
		public static string ParenTextParen => ResourceManager.GetString("ParenTextParen", Culture);

		public static string PasteComponentsError => ResourceManager.GetString("PasteComponentsError", Culture);

		public static string PinTab => ResourceManager.GetString("PinTab", Culture);

		public static string RecordDefinition => ResourceManager.GetString("RecordDefinition", Culture);

		public static string RecordVariable => ResourceManager.GetString("RecordVariable", Culture);

		/// <summary>
		/// The three RecordVariable error keys are resolved in the culture current at each read.
		/// After a culture switch, messages built later appear in the new language, while ones
		/// already shown keep their text.
		/// </summary>
		public static string RecordVariableAllOptionalKeysError => ResourceManager.GetString("RecordVariableAllOptionalKeysError", Culture);

		public static string RecordVariableDuplicateNameError => ResourceManager.GetString("RecordVariableDuplicateNameError", Culture);

		public static string RecordVariableInvalidTypeError => ResourceManager.GetString("RecordVariableInvalidTypeError", Culture);

		public static string ReferencedBy => ResourceManager.GetString("ReferencedBy", Culture);

		public static string RenameButton_Label => ResourceManager.GetString("RenameButton_Label", Culture);

		public static string RenameComponents => ResourceManager.GetString("RenameComponents", Culture);

		public static string RenameComponentsComplete => ResourceManager.GetString("RenameComponentsComplete", Culture);

		public static string RenameComponentsDuplicateToName => ResourceManager.GetString("RenameComponentsDuplicateToName", Culture);

		/// <summary>
		/// The property name and the key literal must stay identical, as written, for this entry
		/// and the Rename entries around it. Changing either one alone breaks the lookup.
		/// </summary>
		public static string RenameComponentsGeneralExecptionHeader => ResourceManager.GetString("RenameComponentsGeneralExecptionHeader", Culture);

		public static string RenameComponentsGeneralExecptionMessage => ResourceManager.GetString("RenameComponentsGeneralExecptionMessage", Culture);

		public static string RenameComponentsGenericExceptionInTemplates => ResourceManager.GetString("RenameComponentsGenericExceptionInTemplates", Culture);

		public static string RenameComponentsInitialMessage => ResourceManager.GetString("RenameComponentsInitialMessage", Culture);

		public static string RenameComponentsInvalidNames => ResourceManager.GetString("RenameComponentsInvalidNames", Culture);

		public static string RenameComponentsOneMoreError => ResourceManager.GetString("RenameComponentsOneMoreError", Culture);

		public static string RenameComponentsStartScanning => ResourceManager.GetString("RenameComponentsStartScanning", Culture);

		public static string RenameComponentsStartUpdating => ResourceManager.GetString("RenameComponentsStartUpdating", Culture);

		public static string RenameComponentsStartedTemplate => ResourceManager.GetString("RenameComponentsStartedTemplate", Culture);

		public static string RenameComponentsSuccssfullyProcessedTemplate => ResourceManager.GetString("RenameComponentsSuccssfullyProcessedTemplate", Culture);

		public static string RenameComponentsTemplateError => ResourceManager.GetString("RenameComponentsTemplateError", Culture);

		public static string RenameInComponentFileComplete => ResourceManager.GetString("RenameInComponentFileComplete", Culture);

		/// <summary>
		/// These two RenameLocalsDlgTitle_ keys differ only after the underscore. Each is looked up
		/// in full, with no prefix matching.
		/// </summary>
		public static string RenameLocalsDlgTitle_RenameLocalVariable => ResourceManager.GetString("RenameLocalsDlgTitle_RenameLocalVariable", Culture);

		public static string RenameLocalsDlgTitle_RenameParameters => ResourceManager.GetString("RenameLocalsDlgTitle_RenameParameters", Culture);

		public static string RenameSingleComponent => ResourceManager.GetString("RenameSingleComponent", Culture);

		public static string ReplaceComponentPrompt => ResourceManager.GetString("ReplaceComponentPrompt", Culture);

		public static string SaveChangesPrompt => ResourceManager.GetString("SaveChangesPrompt", Culture);

		public static string SaveComponentsError => ResourceManager.GetString("SaveComponentsError", Culture);

		public static string SaveComponentsErrorWithRecovery => ResourceManager.GetString("SaveComponentsErrorWithRecovery", Culture);

		public static string Script => ResourceManager.GetString("Script", Culture);

		public static string ScriptLinkDialogElement => ResourceManager.GetString("ScriptLinkDialogElement", Culture);

		public static string SearchedFor => ResourceManager.GetString("SearchedFor", Culture);

		public static string SelectNewOptionSourceTypeTitle => ResourceManager.GetString("SelectNewOptionSourceTypeTitle", Culture);

		public static string SelectedComponent => ResourceManager.GetString("SelectedComponent", Culture);

		public static string SelectedComponents => ResourceManager.GetString("SelectedComponents", Culture);

		public static string SelectedComponentsTabTitle => ResourceManager.GetString("SelectedComponentsTabTitle", Culture);

		/// <summary>
		/// The text is returned without trimming or splitting, so any separators it holds pass
		/// unchanged to whatever consumes it.
		/// </summary>
		public static string SharedComponentFilesFilter => ResourceManager.GetString("SharedComponentFilesFilter", Culture);

		public static string Show => ResourceManager.GetString("Show", Culture);

		public static string SidebarHide => ResourceManager.GetString("SidebarHide", Culture);

		public static string SidebarShow => ResourceManager.GetString("SidebarShow", Culture);

		public static string SidebarToggleToolTipTemplate => ResourceManager.GetString("SidebarToggleToolTipTemplate", Culture);

		public static string SingleSelectVariable => ResourceManager.GetString("SingleSelectVariable", Culture);

		/// <summary>
		/// Each property goes through the ResourceManager getter, so whichever string is read
		/// first, this one or any other, is the read that creates the shared manager.
		/// </summary>
		public static string SuppressIrrelevantOff => ResourceManager.GetString("SuppressIrrelevantOff", Culture);

		public static string SuppressIrrelevantOn => ResourceManager.GetString("SuppressIrrelevantOn", Culture);

		public static string TableVarColumns => ResourceManager.GetString("TableVarColumns", Culture);

		public static string TableVariable => ResourceManager.GetString("TableVariable", Culture);

		public static string TestInterviewError => ResourceManager.GetString("TestInterviewError", Culture);

		public static string TextDialogElement => ResourceManager.GetString("TextDialogElement", Culture);

		public static string TextFormat => ResourceManager.GetString("TextFormat", Culture);

		public static string TextPattern => ResourceManager.GetString("TextPattern", Culture);

		public static string TextVariable => ResourceManager.GetString("TextVariable", Culture);

		/// <summary>
		/// Six TextVariable_ keys follow: three without Style and three with it. The class returns
		/// each one separately, and which one a view shows is decided by the caller.
		/// </summary>
		public static string TextVariable_AnswerSuggestionDropDown => ResourceManager.GetString("TextVariable_AnswerSuggestionDropDown", Culture);

		public static string TextVariable_AnswerSuggestionMulti => ResourceManager.GetString("TextVariable_AnswerSuggestionMulti", Culture);

		public static string TextVariable_AnswerSuggestionSingle => ResourceManager.GetString("TextVariable_AnswerSuggestionSingle", Culture);

		public static string TextVariable_AnswerSuggestionStyleDropDown => ResourceManager.GetString("TextVariable_AnswerSuggestionStyleDropDown", Culture);

		public static string TextVariable_AnswerSuggestionStyleMulti => ResourceManager.GetString("TextVariable_AnswerSuggestionStyleMulti", Culture);

		public static string TextVariable_AnswerSuggestionStyleSingle => ResourceManager.GetString("TextVariable_AnswerSuggestionStyleSingle", Culture);

		public static string TrueFalseFormat => ResourceManager.GetString("TrueFalseFormat", Culture);

		public static string TrueFalseVariable => ResourceManager.GetString("TrueFalseVariable", Culture);

		public static string UnpinTab => ResourceManager.GetString("UnpinTab", Culture);

		public static string UnreferencedMultipleComponents => ResourceManager.GetString("UnreferencedMultipleComponents", Culture);

		public static string UnreferencedSingleComponent => ResourceManager.GetString("UnreferencedSingleComponent", Culture);

		public static string UpdateReferencesMultipleComponents => ResourceManager.GetString("UpdateReferencesMultipleComponents", Culture);

		public static string UpdateReferencesSingleComponent => ResourceManager.GetString("UpdateReferencesSingleComponent", Culture);

		/// <summary>
		/// Each of the four ValidationError_ keys needs its own .resx entry. A translation that
		/// lacks one still serves the other three from that culture.
		/// </summary>
		public static string ValidationError_MCOptionNamesAreSame => ResourceManager.GetString("ValidationError_MCOptionNamesAreSame", Culture);

		public static string ValidationError_MCOptionNamesMustBeUnique => ResourceManager.GetString("ValidationError_MCOptionNamesMustBeUnique", Culture);

		public static string ValidationError_TooFewMergeTextValues => ResourceManager.GetString("ValidationError_TooFewMergeTextValues", Culture);

		public static string ValidationError_TooManyMergeTextValues => ResourceManager.GetString("ValidationError_TooManyMergeTextValues", Culture);

		/// <summary>
		/// As everywhere in this class, the key literal matches the property name exactly as
		/// written, and code reading this string must use that property name.
		/// </summary>
		public static string VertialSpacingDialogElement => ResourceManager.GetString("VertialSpacingDialogElement", Culture);

		public static string WebLinkDialogElement => ResourceManager.GetString("WebLinkDialogElement", Culture);

		public static string WholeWords => ResourceManager.GetString("WholeWords", Culture);

		public static string WindowOptions => ResourceManager.GetString("WindowOptions", Culture);

		/// <summary>
		/// The order of the members has no effect on the lookups: each property finds its entry by
		/// key, whatever the order of properties here or of entries in the .resx file.
		/// </summary>
		public static string WrongMergeTextComponentType => ResourceManager.GetString("WrongMergeTextComponentType", Culture);
	}
}
