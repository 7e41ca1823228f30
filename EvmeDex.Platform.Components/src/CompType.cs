namespace EvmeDex.Platform.Components
{
	/// <summary>
	/// Used to specify the type of a component.
	/// </summary>
	public enum CompType
	{
		/// <summary>
		/// Text Variable
		/// </summary>
		textVarType = 0,
		/// <summary>
		/// Number Variable
		/// </summary>
		numberVarType = 1,
		/// <summary>
		/// Date Variable
		/// </summary>
		dateVarType = 2,
		/// <summary>
		/// True/False Variable
		/// </summary>
		trueFalseVarType = 3,
		/// <summary>
		/// Multiple Choice Variable
		/// </summary>
		multChoiceVarType = 4,
		/// <summary>
		/// Computed Variable--can only be passed to the server via the /CMPVARS options
		/// </summary>
		compVarType = 5,
		/// <summary>
		/// List variable
		/// </summary>
		listVarType = 6,

		/// <summary>
		/// No question attached--static text in interview UI and instructions in HBE.
		/// </summary>
		staticTextType = 7,

		/// <summary>
		/// Clause variable--can only be passed to the server via the /CMPVARS options
		/// </summary>
		clauseVarType = 8,
		/// <summary>
		/// Record variable
		/// </summary>
		recordVarType = 9,
		/// <summary>
		/// Table variable
		/// </summary>
		tableVarType = 10,
		/// <summary>
		/// Single Select Variable
		/// </summary>
		singleSelectVarType = 11,
		/// <summary>
		/// Multi Select Variable
		/// </summary>
		multiSelectVarType = 12,
		/// <summary>
		/// Image variable
		/// </summary>
		imageVarType = 13,

		/// <summary>
		/// MUST ALWAYS BE LAST
		/// </summary>
		lastVarType = 14,

		/// <summary>
		/// Text format
		/// </summary>
		textFormatType = 20,
		/// <summary>
		/// Number format
		/// </summary>
		numberFormatType = 21,
		/// <summary>
		/// Date format
		/// </summary>
		dateFormatType = 22,
		/// <summary>
		/// True/False format
		/// </summary>
		trueFalseFormatType = 23,
		/// <summary>
		/// Multiple Choice format
		/// </summary>
		multChoiceFormatType = 24,
		/// <summary>
		/// Group format
		/// </summary>
		groupFormatType = 25,
		/// <summary>
		/// Row format
		/// </summary>
		rowFormatType = 26,
		/// <summary>
		/// Table format
		/// </summary>
		tableFormatType = 27,
		/// <summary>
		/// MUST ALWAYS BE LAST
		/// </summary>
		lastFormatType = 28,

		/// <summary>
		/// Text Validation
		/// </summary>
		textValidationType = 30,
		/// <summary>
		/// Variable List
		/// </summary>
		variableListType = 31,
		/// <summary>
		/// Personal Info
		/// </summary>
		personalInfoType = 32,
		/// <summary>
		/// Expression
		/// </summary>
		expressionType = 33,
		/// <summary>
		/// Preference
		/// </summary>
		preferenceType = 34,
		/// <summary>
		/// Database
		/// </summary>
		dataBaseType = 35,
		/// <summary>
		/// Span
		/// </summary>
		spanType = 36,
		/// <summary>
		/// Fixed Table
		/// </summary>
		fixedTableType = 37,
		/// <summary>
		/// MUST ALWAYS BE LAST
		/// </summary>
		lastType = 38
	}
}
