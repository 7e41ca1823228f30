using System.Linq;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Controls
{
	/// <summary>
	/// The script editor's validating parser: it parses the editor's text of a component script
	/// (<see cref="ScriptParseItem"/>) or of an expression (<see cref="ExpressionParseItem"/>) with strict
	/// error checking, and reports the first error with its place in the script.
	/// </summary>
	public class ValidationScanParser : ScanParser
	{
		private ValType _resultType = ValType.Undefined;

		/// <summary>
		/// Parses the item; false when it has an error (<see cref="CParser.GetParseErrorText"/>,
		/// <see cref="GetErrorLocation"/>). <paramref name="valType"/> is the script's or expression's result type.
		/// </summary>
		public bool Validate(CompLibParseItem parseItem, out ValType valType)
		{
			_resultType = ValType.Undefined;
			bool ok = ParseItem(parseItem);
			valType = ok ? _resultType : ValType.Undefined;
			return ok;
		}

		/// <summary>
		/// The error's place as <see cref="CParser.DetermineScriptPosition"/> takes it: the scan position
		/// in the script, the number of the text field the error is in (0: none) and the position in that field.
		/// </summary>
		public void GetErrorLocation(out int scriptPosition, out int fieldNumber, out int fieldPosition)
		{
			var context = new int[3];
			// The innermost script context holds the error's place.
			var scriptContext = GetParseErrorContext().OfType<ScriptParseContext>().LastOrDefault();
			scriptContext?.GetScriptContextArray(context, 3);
			scriptPosition = scriptContext != null ? context[0] : ParseErrorStart;
			fieldNumber = context[1];
			fieldPosition = context[2];
		}

		protected override bool UseStrictErrorChecking()
		{
			return true;
		}

		protected override void OnParseScriptItem(string script, CompType compType)
		{
			// The editor's text is parsed, not the script stored in the component.
			_scanner = ScannerFactory.CreateTextScanner(script ?? string.Empty);
			int condDepth = GetCondStackDepth();
			int repeatDepth = GetRepeatStackDepth();
			int whileDepth = GetWhileStackDepth();
			GetNextToken();
			if (compType == CompType.compVarType && _scriptComp is ComputedVariable compVar)
			{
				_compVarType = ValType.Unanswered;
				_compVarResult = null;
				CompVarScript(compVar);
				_resultType = _compVarType;
			}
			else
			{
				Statements();
				_resultType = ValType.None;
			}

			if (!ContParsing())
				return;
			if (condDepth != GetCondStackDepth())
				SetSyntaxError(EvmeDex.Platform.Parser.Properties.Resources.DA_EXPECT_ENDIF);
			else if (repeatDepth != GetRepeatStackDepth())
				SetSyntaxError(EvmeDex.Platform.Parser.Properties.Resources.DA_EXPECT_ENDREPEAT);
			else if (whileDepth != GetWhileStackDepth())
				SetSyntaxError(EvmeDex.Platform.Parser.Properties.Resources.DA_EXPECT_ENDWHILE);
		}

		protected override void OnParseExpressionItem(string expression, ValType expectedType)
		{
			_scanner = ScannerFactory.CreateTextScanner(expression ?? string.Empty);
			GetNextToken();
			Value result = Expression(expectedType);
			if (result != null)
				_resultType = result.Type();
			// Only the end of the expression or a comment may follow it.
			if (ContParsing() && _token != Token.endOfSrcTkn && _token != Token.commentTkn)
				SetSyntaxError(Token.endOfSrcTkn, string.Empty);
		}
	}
}
