/*
 * Lists the output formats of an assembled document. Unknown is zero, the default value.
 */
namespace EvmeDex.Platform.Metrics
{
    public enum AssembledDocumentFormat
    {
        Unknown = 0,
        Word,
        PDF,
        Text
    }
}
