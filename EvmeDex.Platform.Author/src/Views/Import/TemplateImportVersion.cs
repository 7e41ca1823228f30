/*
 * Import version choices; Undefined is the zero default, and the import dialog's validation
 * rejects it as no choice made.
 */
namespace EvmeDex.Platform.Author.Views.Import
{
    internal enum TemplateImportVersion
    {
        Undefined,
        Author,
        EvmeDex11,
        PreEvmeDex11
    }
}
