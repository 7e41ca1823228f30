/*
 * A field found by a converter, exposing only its text.
 */
namespace EvmeDex.Platform.FormProc
{
    public interface IConverterField
    {
        string FieldText { get; }
    }
}
