/*
 * Called with a candidate workspace path; returns its validation result.
 */
namespace EvmeDex.Platform.SourceControl
{
    public delegate ILocalPathValidation ValidateLocalPathCallback(string localWorkspacePath);
}
