/*
 * Pairs the old and new relative paths of one move or rename; the setters are private, so the
 * values stay fixed after construction.
 */
namespace EvmeDex.Platform.SourceControl
{
    public class MoveRenameArgs
    {
        public MoveRenameArgs(string oldTargetRelativePath, string newTargetRelativePath)
        {
            OldTargetRelativePath = oldTargetRelativePath;
            NewTargetRelativePath = newTargetRelativePath;
        }

        public string OldTargetRelativePath { get; private set; }
        public string NewTargetRelativePath { get; private set; }
    }
}
