/*
 * Is the result type of IComparisonParser.ParseExpression; none is listed last, so the zero
 * default is textVarType, not none.
 */
namespace EvmeDex.Platform.Views.Developer.Common
{
	public enum ExpressionValueFieldType
	{
		textVarType,
		numberVarType,
		dateVarType,
		trueFalseVarType,
		multChoiceVarType,
		imageVarType,
		compVarType,
		singleSelectVarType,
		multiSelectVarType,
		expressionType,
		insertTemplateType,
		insertImageType,
		none
	}
}
