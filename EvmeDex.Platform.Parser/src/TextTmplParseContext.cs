namespace EvmeDex.Platform.Parser
{
	/// <summary>
	/// Parse context for a template file in text format.
	/// </summary>
	public class TextTmplParseContext : TmplParseContext
	{
		public TextTmplParseContext(TextTmplParseItem textTmplParseItem, ParsePurposeType parsePurpose = ParsePurposeType.UndefinedPurpose)
			: base(textTmplParseItem, parsePurpose)
		{
		}

		public TextTmplParseContext(TextTmplParseContext textTmplParseContext, string newItemFilePath = null)
			: base(textTmplParseContext, newItemFilePath)
		{
		}

		public override ParseContextType ContextType => ParseContextType.TextTmpl;

		public override ParseContext DeepCopy(string newItemFilePath = null)
		{
			return new TextTmplParseContext(this, newItemFilePath);
		}
	}
}
