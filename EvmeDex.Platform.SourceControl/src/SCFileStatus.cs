/*
 * Per-file states from GetFileStatus; None, the first member, is the enum's default value.
 */
namespace EvmeDex.Platform.SourceControl
{
    public enum SCFileStatus
    {
        None,
        Normal,
        CheckedOut,
        Added,
        Modified,
        NotVersioned,
        Conflicted,
        CheckedIn,
        Missing,
        Deleted
    }
}
