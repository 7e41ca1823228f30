/*
 * Lists four template kinds, each pinned to an explicit integer value.
 */
namespace EvmeDex.Core.Assembler
{
	public enum TemplateType
	{
		Intake = 0,
		PlainText = 1,
		Pdf = 2,
		Docx = 3
	}
}
