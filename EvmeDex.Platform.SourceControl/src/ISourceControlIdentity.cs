/*
 * Identifies a source control plugin by an identifier and a specifier.
 */
namespace EvmeDex.Platform.SourceControl
{
    public interface ISourceControlIdentity
    {
        string Identifier { get; }
        string Specifier { get; }
    }
}
