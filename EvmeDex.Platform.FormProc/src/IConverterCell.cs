namespace EvmeDex.Platform.FormProc
{
    /// <summary>
    /// The table cell that holds a converter field; cells compare equal when they are the same cell.
    /// </summary>
    public interface IConverterCell
    {
    }
}
