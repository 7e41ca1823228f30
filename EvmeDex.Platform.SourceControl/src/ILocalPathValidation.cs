/*
 * Result of checking a local workspace path: a validity flag plus an error message.
 */
namespace EvmeDex.Platform.SourceControl
{
    public interface ILocalPathValidation
    {
        bool IsLocalPathValid { get; }
        string ValidationErrorMessage { get; }
    }
}
