namespace EvmeDex.Platform.FormProc
{
    /// <summary>
    /// Position marker of a dot-command form processor; each processor casts it back to its own kind.
    /// </summary>
    public interface IDotCmdMkr
    {
    }
}
