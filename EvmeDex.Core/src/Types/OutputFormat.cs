/*
 * Base numbering reused by FormatType and DocumentOutputFormat, which adds Docx as 2.
 */
namespace EvmeDex.Core.Types;

public enum OutputFormat {
	Preferred = 0,
	PDF = 1
}
