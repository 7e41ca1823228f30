using System;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Developer.Common;

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// Used when If field specifications are defined and the user is selecting a condition type from a list of possible options.
	/// This list dictates which fields are presented to the user when defining an If condition.
	/// </summary>
	[Flags]
	public enum IfFieldTypes
	{
		/// <summary>
		/// No type or not set.
		/// </summary>
		None = 0,
		/// <summary>
		/// An If field.
		/// </summary>
		If = 1,
		/// <summary>
		/// An ElseIf field.
		/// </summary>
		ElseIf = 2,
		/// <summary>
		/// An Else field.
		/// </summary>
		Else = 4,
		/// <summary>
		/// An EndIf field.
		/// </summary>
		EndIf = 16,
		/// <summary>
		/// All If field types are considered valid at present (useful initial combo box value).
		/// </summary>
		All = If + ElseIf + Else + EndIf
	}

	/// <summary>
	/// Provides a text token to reprsent all representative values in an operator text token.
	/// </summary>
	public struct OperatorTextToken
	{
		/// <summary>
		/// The enumeration value for a <see cref="ComparisonOperator"/>.
		/// </summary>
		public ComparisonOperator Operator;

		/// <summary>
		/// The <see cref="ComparisonOperator"/> based <see cref="ValType"/> value.
		/// </summary>
		public ValType ValType;

		/// <summary>
		/// The text token.
		/// </summary>
		public string Text;

		/// <summary>
		/// The token of the operator.
		/// </summary>
		public Token Token;

		/// <summary>
		/// The token paired with <see cref="Token"/>.
		/// </summary>
		public Token PairedToken;
	}
}
