/*
 * Format choice whose values equal the matching OutputFormat members.
 */
namespace EvmeDex.Core.Types;

public enum FormatType
{
	Preferred = OutputFormat.Preferred,
	Pdf = OutputFormat.PDF
}
