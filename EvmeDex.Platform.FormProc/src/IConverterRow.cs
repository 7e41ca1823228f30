namespace EvmeDex.Platform.FormProc
{
    /// <summary>
    /// The table row that holds a converter field.
    /// </summary>
    public interface IConverterRow
    {
    }
}
