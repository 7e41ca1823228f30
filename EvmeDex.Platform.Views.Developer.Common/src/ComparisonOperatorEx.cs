/*
 * Pairs a ComparisonOperator token with the text shown for it. None is one shared instance with
 * the none token and empty text.
 */
namespace EvmeDex.Platform.Views.Developer.Common
{
	public class ComparisonOperatorEx
	{
		public readonly static ComparisonOperatorEx None = new ComparisonOperatorEx(ComparisonOperator.none, "");

		public ComparisonOperator Token { get; }

		public string PrettyText { get; }

		public ComparisonOperatorEx(ComparisonOperator token, string prettyText)
		{
			Token = token;
			PrettyText = prettyText;
		}
	}
}
