namespace EvmeDex.Core.Assembler.Parsers
{
	/// <summary>
	/// Immutable outcome of parsing a document, set once through the constructor.
	/// </summary>
	public class ParserResult
	{
		public ParserResult(bool succeeded, string documentTitle, bool outputAsPDF)
		{
			Succeeded = succeeded;
			DocumentTitle = documentTitle;
			OutputAsPDF = outputAsPDF;
		}

		public bool Succeeded { get; }
		public string DocumentTitle { get; }

        /// <summary>
        /// Gets a value indicating whether the requested output format was indicated to be PDF.
        /// Not all output formats or parsers may determine this.
        /// </summary>
		public bool OutputAsPDF { get; }
	}
}
