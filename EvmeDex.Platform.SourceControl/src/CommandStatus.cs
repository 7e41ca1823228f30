/*
 * Availability states the repository reports before a command may run.
 */
namespace EvmeDex.Platform.SourceControl
{
    public enum CommandStatus
    {
        Enabled,
        Disabled,
        Unavailable
    }
}
