/*
 * Parse context for one clause that also carries the clause's identifier. The identifier is read
 * from the clause parse item when the context is built, and the copy constructor carries it over,
 * so a DeepCopy compares equal to its source through Equals.
 */
namespace EvmeDex.Platform.Parser
{
	/// <summary>
	/// Parse context for a clause of a clause library file.
	/// </summary>
	public class ClauseParseContext : TmplParseContext
	{
		private readonly string _clauseIdentifier;

		public ClauseParseContext(ClauseParseItem clauseParseItem, ParsePurposeType parsePurpose = ParsePurposeType.UndefinedPurpose)
			: base(clauseParseItem, parsePurpose)
		{
			_clauseIdentifier = clauseParseItem.GetClauseIdentifier();
		}

		public ClauseParseContext(ClauseParseContext clauseParseContext, string newItemFilePath = null)
			: base(clauseParseContext, newItemFilePath)
		{
			_clauseIdentifier = clauseParseContext._clauseIdentifier;
		}

		public override ParseContextType ContextType => ParseContextType.Clause;

		public override ParseContext DeepCopy(string newItemFilePath = null)
		{
			return new ClauseParseContext(this, newItemFilePath);
		}

		public string GetClauseIdentifier()
		{
			return _clauseIdentifier;
		}

		public override bool Equals(ParseContext other)
		{
			if (!base.Equals(other))
				return false;
			// The cast relies on base.Equals returning false for any context that isn't a
			// ClauseParseContext; otherwise it throws InvalidCastException. Identifiers are
			// compared ordinally.
			return _clauseIdentifier == ((ClauseParseContext)other)._clauseIdentifier;
		}
	}
}
