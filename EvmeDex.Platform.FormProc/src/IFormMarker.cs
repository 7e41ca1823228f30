/*
 * A saved position in a form that can be duplicated, compared and validated.
 */
namespace EvmeDex.Platform.FormProc
{
    public interface IFormMarker
    {
        IFormMarker Duplicate(IFormMarker mkr);

        bool Equals(IFormMarker mkr);

        bool IsValid();
    }
}
