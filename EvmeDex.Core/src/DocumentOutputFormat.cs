using EvmeDex.Core.Types;

namespace EvmeDex.Core {
	/// <summary>
	/// These are the available output formats for an assembled document.
	/// </summary>
	public enum DocumentOutputFormat {
		Preferred = OutputFormat.Preferred,
		PDF = OutputFormat.PDF,
		/// <summary>
		/// Docx has no OutputFormat counterpart, so it is given the next free value after PDF.
		/// </summary>
		Docx = 2,
	}
}
