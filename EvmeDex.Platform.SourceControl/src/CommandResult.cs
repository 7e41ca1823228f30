/*
 * Outcome codes returned by the repository's command-executing methods.
 */
namespace EvmeDex.Platform.SourceControl
{
    public enum CommandResult
    {
        Success,
        Cancelled,
        Warning,
        Error,
        Failed
    }
}
