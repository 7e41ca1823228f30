using System.Collections.Generic;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Views.Developer.Common.Interfaces
{
	/// <summary>
	/// The IComparisonParser interface provides contextual parsing and access to a
	/// comparison expression.
	/// </summary>
	/// <remarks>
	/// The comparison expression mini-language is used in If/ElseIf and If/ElseIf/Else
	/// fields to compare the value of the dialog item with a literal value or the
	/// value of another variable.</remarks>
	public interface IComparisonParser
	{
		/// <summary>
		/// Error holds the parse failure text; HasError tells whether the last ParseExpression
		/// failed.
		/// </summary>
		string Error { get; }
		bool HasError { get; }
		/// <summary>
		/// Keys are the option names picked when the compared variable allows several selections.
		/// </summary>
		Dictionary<string, object> MultipleSelectedOptions { get; }
		ComparisonOperator Operator { get; }
		/// <summary>
		/// Parses the expression and fills the properties below; it returns the kind of value
		/// found.
		/// </summary>
		ExpressionValueFieldType ParseExpression(string expression);
		string Value { get; }
		Variable Variable { get; }
		string VariableName { get; }
		string SelVarColumn { get; }
		CompType VariableType { get; }
		ValType ValType { get; }
		List<ComputationParmValue> Parameters { get; }
	}
}
