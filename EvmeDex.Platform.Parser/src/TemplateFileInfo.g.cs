using System.Collections.Generic;
using System.Xml.Serialization;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections;
using System.Collections.Immutable;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;
using System.Linq;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.FormProc;

namespace EvmeDex.Platform.Parser
{
	[Flags]
	public enum CompLibLoadFlags : uint {
       LoadPrimaryCompLib = 0x00000000,
       LoadSharedCompLib  = 0x00000001,
       LoadGlobalCompLib  = 0x00000002,
       LoadAllCompLibs    = LoadPrimaryCompLib | LoadSharedCompLib | LoadGlobalCompLib,
       FlushCacheBeforeLoad = 0x00000010,
       DoMultiCompLibLookup = 0x00000020
   }
	public enum CompPropID
	{
		/// <summary>
		///     The component property is not defined.
		/// </summary>
		Undefined = 0,

		/// <summary>
		///     The title text for a title component.
		/// </summary>
		TitleText = 1,

		/// <summary>
		///     The prompt text for a text variable component.
		/// </summary>
		PromptText = 2,

		/// <summary>
		///     The resource text for a text variable component.
		/// </summary>
		ResourceText = 3,

		/// <summary>
		///     The option prompt text for a multiple choice component.
		/// </summary>
		MCOptionPromptText = 4,

		/// <summary>
		///     The option resource text for a multiple choice component.
		/// </summary>
		MCOptionResourceText = 5,

		/// <summary>
		///     The format choice text for a multiple choice component.
		/// </summary>
		MCFormatChoiceText = 6,

		/// <summary>
		///     The default merge list text for a multiple choice or single or multi select component.
		/// </summary>
		MCDefaultMergeList = 7,

		/// <summary>
		///     The command text for a Database component.
		/// </summary>
		DBCommandText = 8,

		/// <summary>
		///     The repeat series title text for a Dialog component.
		/// </summary>
		DIRepeatTitleText = 9,

		/// <summary>
		///     The add iteration button title text for a Dialog component.
		/// </summary>
		DIAddIterationButtonText = 10,

		/// <summary>
		///     The item text for a Dialog component.
		/// </summary>
		DIItemText = 11,

		/// <summary>
		///     The item caption text for a Dialog component.
		/// </summary>
		DIItemCaptionText = 12,

		/// <summary>
		///     The image file path for a drawing or ellipse component.
		/// </summary>
		DEImageFile = 13,

		/// <summary>
		///     The variable text for a computed variable for a drawing or ellipse component.
		/// </summary>
		DEComputedVariableName = 14,

		/// <summary>
		///     The variable text for an interview event variable for a drawing or ellipse component.
		/// </summary>
		DEInterviewEventVariableName = 15,

		/// <summary>
		///     The URL for a hyperlink for a drawing or ellipse component.
		/// </summary>
		DEUrl = 16,

		/// <summary>
		///     The pre-translated template properties for a template component.
		/// </summary>
		PRTmplProp = 17,

		/// <summary>
		///     The component name for a component (the component name is only stored in the component properties). The component
		///     name is literal text.
		/// </summary>
		CompName = 18,

		/// <summary>
		///     The name of a parameter for a function component. The parameter name is literal text.
		/// </summary>
		ParamName = 19,

		/// <summary>
		///     The name of a local variable for a function component. The variable name is literal text.
		/// </summary>
		LocalVarName = 20,

		/// <summary>
		///     The database column names for a record variable for a database component.
		/// </summary>
		RecFldNames = 21,

		/// <summary>
		///     The database column name for a record field for a record variable for a database component.
		/// </summary>
		RecFldName = 22,

		/// <summary>
		///     The name of a column for a table component, an option series variable, or a text variable person list. The column
		///     name could be an expression.
		/// </summary>
		ColumnName = 23,

		/// <summary>
		///     The column definitions for a table component.
		/// </summary>
		TblColumns = 24,

		/// <summary>
		///     The column definitions for a fixed table component.
		/// </summary>
		FixTblColumns = 25,

		/// <summary>
		///     The cell data for a fixed table component.
		/// </summary>
		FixTblData = 26,

		/// <summary>
		///     The cell data for a cell within the cell data array of a fixed table component.
		/// </summary>
		FixTblDataCell = 27,

		/// <summary>
		///     The option source for an option series variable. The option source could be an expression.
		/// </summary>
		SVOptSrc = 28,

		/// <summary>
		///     The display column for an option series variable. The display column name could be an expression.
		/// </summary>
		SVDspCol = 29,

		/// <summary>
		///     The person list for a text variable.
		/// </summary>
		TVAnsSrc = 30,

		/// <summary>
		///     The column name for a person list.
		/// </summary>
		TVAnsSrcCol = 31
	}
	public delegate TranslatedComponent ComponentTranslator(Component component, IComponentContext componentContext, bool usePrettyFormatting);
}

namespace EvmeDex.Platform.Parser
{
	public enum FieldKind
	{
		Ask = 0,
		Assemble = 1,
		Decrement = 2,
		If = 3,
		ElseIf = 4,
		Else = 5,
		EndIf = 6,
		Increment = 7,
		Insert = 8,
		EndInsert = 9,
		Play = 10,
		Set = 11,
		Language = 12,
		Repeat = 13,
		Next = 14,
		EndRepeat = 15,
		Spellcheck = 16,
		ParaNum = 17,
		Debug = 18,
		DotCommand = 19,
		Span = 20,
		EndSpan = 21,
		BeginClauses = 22,
		EndClauses = 23,
		Merge = 24,
		Expression = 25
	}
	/// <summary>
	///     Interface that is used to report progress from a file operation.
	/// </summary>
	public interface IFileProgress {
		/// <summary>
		///     Indicate the beginning of an operation.
		/// </summary>
		void Start(string msg);

		/// <summary>
		///     Report general status on an operation.
		/// </summary>
		void Status(string msg);

		/// <summary>
		///     Report fatal error status on an operation. A fatal error is one that indicates the operation cannot continue.
		/// </summary>
		void Error(string msg);

		/// <summary>
		///     Report general status for a specific file being operated on.
		/// </summary>
		void FileStatus(string filePath, string msg);

		/// <summary>
		///     Report completion of the operation on a specific file.
		/// </summary>
		void FileDone(string filePath, string msg);

		/// <summary>
		///     Report an error that occurred while operating on a specific file. Operations should continue as much as possible,
		///     without risking damage to files being operated on.
		/// </summary>
		void FileError(string filePath, string msg);

		/// <summary>
		///     Adds <paramref name="n"/> to the running total of items that may be processed. For operations that process one or
		///     more files this will likely be a single file. For compilation operations you might want to add each language.
		/// </summary>
		/// <param name="n">
		///     The number to be ADDED to the running total.
		/// </param>
		void AddToTotalCount(int n);

		/// <summary>
		///     Indicate the completion of the operation.
		/// </summary>
		void Finished(string msg);
	}
	public interface ITemplateReferences<T> : IEquatable<T>
	{
		string TemplateFilePath { get; }
		ImmutableArray<string> ReferencedTemplateFilePaths { get; }
	}
	[Flags]
	public enum IncrementalTranslationOptions
	{
		NoTranslationOptions = 0x0,
		UsePrettyFormatting = 0x1,
		WriteInterview = 0x2
	}
	public delegate TranslationResult InterviewComposer(PartiallyTranslatedTemplate pt, IFormProcFactory formProcFactory = null, IEnumerable<string> emittedComponentsList = null);
	public struct LangDesc {
		public LanguageCode _languageCode;
		public LangInfo _langInfo;

		public char _chCustomThousandsSeparator;
		public char _chCustomDecimalSeparator;
	};
	public enum ParseContextType
	{
		/// <summary>
		///     Parse context type for scripts. Each field in a script represents a command and must contain valid command syntax.
		/// </summary>
		Script,

		/// <summary>
		///     Parse context type for text. Each field in a text string represents a field and must be parsable with each field
		///     type's syntax rules.
		/// </summary>
		Text,

		/// <summary>
		///     Parse context type for variable lists. Each field in a variable list is a variable name. The syntax rules only
		///     concern what constitutes a variable name.
		/// </summary>
		VariableList,

		/// <summary>
		///     Parse context type for component scripts. The entire textual component is parsed as a script, and any references to
		///     other components are stored.
		/// </summary>
		ComponentScript,

		/// <summary>
		///     Parse context type for component text. The entire textual component is parsed as text, and any references to other
		///     components are stored.
		/// </summary>
		ComponentText,

		/// <summary>
		///     Parse context type for template files in graphic format. The file is scanned, and any references to component are
		///     stored.
		/// </summary>
		GraphicTmpl,

		/// <summary>
		///     Parse context for template files in text format. The file is scanned for fields, and any references to components
		///     are stored.
		/// </summary>
		TextTmpl,

		/// <summary>
		///     Parse context for clause files. The file is scanned for references to other components.
		/// </summary>
		Clause
	}
	[Flags]
	public enum ParseItemFlags : uint
	{
		/// <summary>
		///     No flags specified.
		/// </summary>
		NoItemFlags = 0x00000000,

		/// <summary>
		///     The ParseItem should make a copy of the cached item. This is only supported for text and script parse types.
		/// </summary>
		TakeCacheOwnership = 0x00000100,

		/// <summary>
		///     The parse automation should look for a startup command.
		/// </summary>
		LookForStartupComputation = 0x00000200,

		/// <summary>
		///     Indicate the file came from an HDA file.
		/// </summary>
		CameFromHDA = 0x00000400
	}
	/// <summary>
	///     Values indicating the parse item type.
	/// </summary>
	public enum ParseItemType
	{
		/// <summary>
		///     Hot pointer to the item types
		/// </summary>
		FirstParseItem = CompLibItem,

		/// <summary>
		///     Hot pointer to the componenet or library file items.
		/// </summary>
		FirstCompLibItem = CompLibItem,

		/// <summary>
		///     A component library or shared library file item.
		/// </summary>
		CompLibItem = 0,

		/// <summary>
		///     A component item. A component is parsed as a script or as text depending on its component type.
		/// </summary>
		CompItem,

		/// <summary>
		///     A text item.
		/// </summary>
		TextItem,

		/// <summary>
		///     An expression item.
		/// </summary>
		ExpressionItem,

		/// <summary>
		///     A script item.
		/// </summary>
		ScriptItem,

		/// <summary>
		///     An interview item.
		/// </summary>
		InterviewItem,

		/// <summary>
		///     A text component item, such as a clause or phrase.
		/// </summary>
		CompTextItem,

		/// <summary>
		///     A library item.
		/// </summary>
		LibraryItem = 10,

		/// <summary>
		///     Hot pointer to the component or library file item.
		/// </summary>
		LastCompLibItem = CompTextItem,

		/// <summary>
		///     Hot pointer to the template item types.
		/// </summary>
		FirstTmplItem = 7,

		/// <summary>
		///     A text template file item.
		/// </summary>
		TextTmplItem = FirstTmplItem,

		/// <summary>
		///     A graphic template file item.
		/// </summary>
		GraphicTmplItem,

		/// <summary>
		///     A clause file item.
		/// </summary>
		ClauseItem,

		/// <summary>
		///     Hot pointer to the last template file item type.
		/// </summary>
		LastTmplItem = LibraryItem,

		/// <summary>
		///     Hot pointer to the last item type.
		/// </summary>
		LastParseItem = LibraryItem
	}
	/// <summary>
	///     Values indicating the type of location information to return.
	/// </summary>
	[Flags]
	public enum ParseLocationType
	{
		/// <summary>
		///     Request for file location information.
		/// </summary>
		FileLocInfo = 0x00000001,

		/// <summary>
		///     Request for component location information.
		/// </summary>
		ComponentLocInfo = 0x00000002,

		/// <summary>
		///     Request for component property location information.
		/// </summary>
		PropertyLocInfo = 0x00000004,

		/// <summary>
		///     Request for field location information.
		/// </summary>
		FieldLocInfo = 0x00000008
	}

	/// <summary>
	///     Values describing the purpose of the parse.
	/// </summary>
	public enum ParsePurposeType
	{
		/// <summary>
		///     Undefined purpose (for legacy clients).
		/// </summary>
		UndefinedPurpose,

		/// <summary>
		///     Assemble the output document.
		/// </summary>
		DocumentAssemble,

		/// <summary>
		///     Run form procedural logic.
		/// </summary>
		FormFill,

		/// <summary>
		///     Test the condition the IF is set to. Condition is either true or false.
		/// </summary>
		IfFieldEvaluate,

		/// <summary>
		///     Evaluate a simple template field.
		/// </summary>
		VariableEvaluate,

		/// <summary>
		///     Create the final interview.
		/// </summary>
		InterviewBuild,

		/// <summary>
		///     Create an interview for an @compute component.
		/// </summary>
		AtComputeInterviewBuild,

		/// <summary>
		///     Create an interview for an @editrow component.
		/// </summary>
		EditRowInterviewBuild,

		/// <summary>
		///     Create an interview for a field wizard component.
		/// </summary>
		FieldWizardInterviewBuild,

		/// <summary>
		///     Update the current dialog component.
		/// </summary>
		CurrentDialogUpdate,

		/// <summary>
		///     Update a series.
		/// </summary>
		RepeatSeriesUpdate,

		/// <summary>
		///     Collecting component usage information.
		/// </summary>
		UsageCollection,

		/// <summary>
		///     Merge text and clauses in an output document. Some merge fields are not evaluated at this time. ASSEMBLE is another
		///     common word for this.
		/// </summary>
		TextFieldMerge,

		/// <summary>
		///     Fill form field values.
		/// </summary>
		FormFieldMerge,

		/// <summary>
		///     Determine evaluation order of templates being inserted into one another.
		/// </summary>
		TemplateInsert,

		/// <summary>
		///     Determine evaluation order of clauses being inserted into one another.
		/// </summary>
		ClauseInsert,

		/// <summary>
		///     Evaluate an INSERT-IF field.
		/// </summary>
		InsertIfAsk,

		/// <summary>
		///     Ask a function component.
		/// </summary>
		FunctionAsk,

		/// <summary>
		///     Ask a script component.
		/// </summary>
		ScriptAsk,

		/// <summary>
		///     Ask a text component.
		/// </summary>
		TextAsk,

		/// <summary>
		///     Ask a script component used for an AUTOLINK, &#64;FILTER, or &#64;MERGEFILTER.
		/// </summary>
		FilterAsk,

		/// <summary>
		///     Ask a script component used to repeat over a dialog or database.
		/// </summary>
		RepeatAsk,

		/// <summary>
		///     Ask an instruction component.
		/// </summary>
		InstructionAsk,

		/// <summary>
		///     Ask an answered state dialog script component.
		/// </summary>
		AnsweredStateDialogScript,

		/// <summary>
		///     Ask a computation component, since it might generate statistical information.
		/// </summary>
		ComputationScript,

		/// <summary>
		///     Ask a computation component that is used for an &#64;FILTER. It may generate statistical information.
		/// </summary>
		FilterComputationScript,

		/// <summary>
		///     Evaluate multiple choice format text.
		/// </summary>
		MultipleChoiceFormat,

		/// <summary>
		///     Evaluate a variable component title.
		/// </summary>
		VariableTitle,

		/// <summary>
		///     Evaluate a variable component prompt.
		/// </summary>
		VariablePrompt,

		/// <summary>
		///     Evaluate a variable component resource.
		/// </summary>
		VariableResource,

		/// <summary>
		///     Evaluate a multiple choice option prompt.
		/// </summary>
		MultipleChoiceOptionPrompt,

		/// <summary>
		///     Evaluate a multiple choice option resource.
		/// </summary>
		MultipleChoiceOptionResource,

		/// <summary>
		///     Evaluate a multiple choice format example.
		/// </summary>
		MultipleChoiceFormatExample,

		/// <summary>
		///     Evaluate a database command.
		/// </summary>
		DatabaseCommand,

		/// <summary>
		///     Evaluate a repeat series title.
		/// </summary>
		DialogRepeatTitle,

		/// <summary>
		///     Evaluate an add iteration button title.
		/// </summary>
		DialogAddIterationButtonText,

		/// <summary>
		///     Determine the required dialogs.
		/// </summary>
		RequiredDialogProcess,

		/// <summary>
		///     Get a list of referenced child dialogs.
		/// </summary>
		ChildDialogProcess
	}
	public enum RefSiteType
	{
		/// <summary>
		///     Unknown reference site type.
		/// </summary>
		Unknown,

		/// <summary>
		///     Component text site.
		/// </summary>
		ComponentText,

		/// <summary>
		///     Component script site.
		/// </summary>
		ComponentScript,

		/// <summary>
		///     Template site.
		/// </summary>
		Template
	}
	public delegate IEnumerable<TemplateField> TemplateFieldExtractor(string templateFilePath, IFormProcFactory formProcFactory, IHotFormsSession session=null, ITemplateContext templateContext=null, Action<TemplateField> fieldAction=null);
	/// <summary>
	///     Callback to call to translate a single template field.
	/// </summary>
	public delegate TranslatedTemplateField TemplateFieldTranslator(string fieldText, ITemplateContext templateContext, bool usePrettyFormatting, int fieldNumber, string fieldLocation);
	/// <summary>
	///     Callback to call to translate the properties of a template type component.
	/// </summary>
	public delegate TranslatedTemplateProperties TemplatePropertiesTranslator(ITemplateContext templateContext, bool usePrettyFormatting);
	public enum TranslationMetadataSource
	{
		Undefined = 0,
		Parser = 1,
		Manifest = 2,
		Database = 3
	}
	[Flags]
	public enum TranslationOptions
	{
		NoTranslationOptions = 0x00000000,
		RecursiveTranslation = 0x00000001,
		TestInBrowserTranslation = 0x00000002,
		UsePrettyFormatting = 0x00000010
	}
}
namespace EvmeDex.Platform.Parser.Fields
{
	public enum FieldAskMode
	{
		None = 0,
		All = 1,
		Unanswered = 2,
		Default = 3
	}
	public enum FieldType
	{
		/// <summary>
		///     The field is not defined.
		/// </summary>
		None = 0,

		/// <summary>
		///     The field is unknown.
		/// </summary>
		Unknown = 1,

		/// <summary>
		///     The field is a variable.
		/// </summary>
		Variable = 2,

		/// <summary>
		///     The field is an image variable.
		/// </summary>
		ImageVariable = 3,

		/// <summary>
		///     The field is a multiple-choice variable.
		/// </summary>
		MultChoiceVariable = 4,

		/// <summary>
		///     The field is a simple expression.
		/// </summary>
		Expression = 5,

		/// <summary>
		///     The field is an IF in a template.
		/// </summary>
		IfExpression = 6,

		/// <summary>
		///     The field is an ELSEIF in a template.
		/// </summary>
		ElseIfExpression = 7,

		/// <summary>
		///     An ELSE in a template.
		/// </summary>
		Else = 8,

		/// <summary>
		///     An ENDIF in a template.
		/// </summary>
		EndIf = 9,

		/// <summary>
		///     The field is a repeat-field.
		/// </summary>
		Repeat = 10,

		/// <summary>
		///     The field is an end of a repeat-field.
		/// </summary>
		EndRepeat = 11,

		/// <summary>
		///     The field is an INSERT/PAGE/FIXED or INSERT/PAGE/HORZ image field.
		/// </summary>
		InsertFileImage = 12,

		/// <summary>
		///     The field is an INSERT/PAGE or INSERT/HORZ image field that uses a variable to specify the image.
		/// </summary>
		InsertVariableImage = 13,

		/// <summary>
		///     The field is a clause insert that uses clause library to specify the component file.
		/// </summary>
		InsertClauseLibrary = 14,

		/// <summary>
		///     The field is an INSERT-TEMPLATE field.
		/// </summary>
		InsertTemplate = 15,

		/// <summary>
		///     The field is an INSERT-TEMPLATE field that uses a variable to specify the template.
		/// </summary>
		InsertVariableTemplate = 16,

		/// <summary>
		///     The field is an INSERT-CLAUSE field.
		/// </summary>
		InsertClause = 17,

		/// <summary>
		///     The field is an ASSEMBLE TEMPLATE field.
		/// </summary>
		AssembleTemplate = 18,

		/// <summary>
		///     The field is an ASK field.
		/// </summary>
		Ask = 19,

		/// <summary>
		///     The field is an ASK WHEN field.
		/// </summary>
		AskMode = 20,

		/// <summary>
		///     The field is a SPAN field.
		/// </summary>
		Span = 21,

		/// <summary>
		///     The field is an END SPAN field.
		/// </summary>
		EndSpan = 22,

		/// <summary>
		///     The field is a PLAY field.
		/// </summary>
		Play = 23,

		/// <summary>
		///     The field is a LANGUAGE field.
		/// </summary>
		Language = 24,

		/// <summary>
		///     The field is a DEBUG field.
		/// </summary>
		Debug = 25,

		/// <summary>
		///     The field is a PERSONAL-INFO field.
		/// </summary>
		PersonalInfo = 26,

		/// <summary>
		///     The field is a PARAGRAPH-NUMBER field.
		/// </summary>
		ParagraphNumber = 27,

		/// <summary>
		///     The field is an AN field.
		/// </summary>
		An,

		/// <summary>
		///     The field is a BEGIN-LIST-PUNCTUATION field.
		/// </summary>
		BeginListPunctuation,

		/// <summary>
		///     The field is a LIST-PUNCTUATION-DELIMITER field.
		/// </summary>
		ListPunctuationDelimiter,

		/// <summary>
		///     The field is an END-LIST-PUNCTUATION field.
		/// </summary>
		EndListPunctuation,

		/// <summary>
		///     The field is a PERIOD field.
		/// </summary>
		Period,

		/// <summary>
		///     The field is an EXCLAMATION field.
		/// </summary>
		Exclamation,

		/// <summary>
		///     The field is a COMMA field.
		/// </summary>
		Comma,

		/// <summary>
		///     The field is a SEMICOLON field.
		/// </summary>
		Semicolon,

		/// <summary>
		///     The field is a COLON field.
		/// </summary>
		Colon,

		/// <summary>
		///     The field is a NOT field.
		/// </summary>
		Not,

		/// <summary>
		///     The field is a QUESTION-MARK field.
		/// </summary>
		QuestionMark,

		/// <summary>
		///     The field is a ALL-CAPS field.
		/// </summary>
		AllCapsBegin,

		/// <summary>
		///     The field is a END ALL-CAPS field.
		/// </summary>
		AllCapsEnd,

		/// <summary>
		///     The field is a BOLD field.
		/// </summary>
		BoldBegin,

		/// <summary>
		///     The field is an END BOLD field.
		/// </summary>
		BoldEnd,

		/// <summary>
		///     The field is a FONT-NAME field.
		/// </summary>
		FontNameBegin,

		/// <summary>
		///     The field is an END FONT-NAME field.
		/// </summary>
		FontNameEnd,

		/// <summary>
		///     The field is a HIDDEN-TEXT field.
		/// </summary>
		HiddenBegin,

		/// <summary>
		///     The field is an END HIDDEN-TEXT field.
		/// </summary>
		HiddenEnd,

		/// <summary>
		///     The field is an ITALICS field.
		/// </summary>
		ItalicsBegin,

		/// <summary>
		///     The field is an END ITALICS field.
		/// </summary>
		ItalicsEnd,

		/// <summary>
		///     The field is a SMALL-CAPS field.
		/// </summary>
		SmallCapsBegin,

		/// <summary>
		///     The field is an END SMALL-CAPS field.
		/// </summary>
		SmallCapsEnd,

		/// <summary>
		///     The field is an UNDERLINE field.
		/// </summary>
		UnderlineBegin,

		/// <summary>
		///     The field is an END UNDERLINE field.
		/// </summary>
		UnderlineEnd,

		/// <summary>
		///     The field is the beginning of a web link.
		/// </summary>
		WebLinkBegin,

		/// <summary>
		///     The field is the end of a web link.
		/// </summary>
		WebLinkEnd,

		/// <summary>
		///     The field is an STRIKE field.
		/// </summary>
		StrikeBegin,

		/// <summary>
		///     The field is an END STRIKE field.
		/// </summary>
		StrikeEnd,

		/// <summary>
		///     The field is an INCREASE-FONT-SIZE or DECREASE-FONT-SIZE field.
		/// </summary>
		FontSizeBegin,

		/// <summary>
		///     The field is an END-INCREASE-FONT-SIZE or END-DECREASE-FONT-SIZE field.
		/// </summary>
		FontSizeEnd,

		/// <summary>
		///     The field is an LEAD-CAPS field.
		/// </summary>
		LeadCapsBegin,

		/// <summary>
		///     The field is an END-LEAD-CAPS field.
		/// </summary>
		LeadCapsEnd,

		/// <summary>
		///     The field is an TITLE-CAPS field.
		/// </summary>
		TitleCapsBegin,

		/// <summary>
		///     The field is an END-TITLE-CAPS field.
		/// </summary>
		TitleCapsEnd,

		/// <summary>
		///     The field is a FIRST-CAP field.
		/// </summary>
		FirstCap,

		/// <summary>
		///     The field is a LEFT-APOST field.
		/// </summary>
		LeftApost,

		/// <summary>
		///     The field is a RIGHT-APOST field.
		/// </summary>
		RightApost,

		/// <summary>
		///     The field is a LEFT-QUOTE field.
		/// </summary>
		LeftQuote,

		/// <summary>
		///     The field is a RIGHT-QUOTE field.
		/// </summary>
		RightQuote,

		/// <summary>
		///     The field is a LINE-BREAK field.
		/// </summary>
		LineBreak,

		/// <summary>
		///     The field is a NONBREAK-HYPHEN field.
		/// </summary>
		NonBreakHyphen,

		/// <summary>
		///     The field is a NONBREAK-SPACE field.
		/// </summary>
		NonBreakSpace,

		/// <summary>
		///     The field is a PAGE-BREAK field.
		/// </summary>
		PageBreak,

		/// <summary>
		///     The field is an OPTIONAL-HYPHEN field.
		/// </summary>
		OptionalHyphen,

		/// <summary>
		///     The field is a PILCROW field.
		/// </summary>
		Pilcrow,

		/// <summary>
		///     The field is a NEW-PARAGRAPH field.
		/// </summary>
		NewParagraph,

		/// <summary>
		///     The field is a SECTION-CHAR field.
		/// </summary>
		SectionChar,

		/// <summary>
		///     The field is a TAB field.
		/// </summary>
		Tab,

		/// <summary>
		///     This field contains an inline image.
		/// </summary>
		Image,

		/// <summary>
		///     The field is a MERGE-PARAGRAPHS field.
		/// </summary>
		MergeParagraph,

		/// <summary>
		///     The field is a MERGE-PARAGRAPHS-REVERSE field.
		/// </summary>
		MergeParagraphReverse,

		/// <summary>
		///     The field is an INSTRUCTION field.
		/// </summary>
		Instruction,

		/// <summary>
		///     The field is a TOKEN field.
		/// </summary>
		Token
	}
	public enum FontSizeChangeDirection
	{
		Increase,
		Decrease
	}
	public interface IFieldComponentCollection {
		Component FindComponent(string name, CompMask componentTypes);
	}
	public interface IFieldIDGenerator {
		string NewFieldId();
	}
	public interface IFieldReader {
		bool TryParseField(string szField, string id, out Field field);
		void CopyField(Field source, Field destination);
	}
	public interface IVariableField {
		string VariableName {
			get;
			set;
		}
	}
}
namespace EvmeDex.Platform.Parser.Manifest
{
	[Flags]
	public enum ManifestReadFlags
	{
		ReadTemplateInfo = 0x00000001,
		ReadVariables = 0x00000002,
		ReadDependencies = 0x00000004,
		ReadAdditionalFiles = 0x00000008,
		ReadDataSources = 0x00000010,
		ReadAll = 0x0000001F
	}
}
