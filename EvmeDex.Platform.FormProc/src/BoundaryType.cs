/*
 * Tags what a character read stopped at: nothing, a field chevron, or a destination edge.
 */
namespace EvmeDex.Platform.FormProc
{
    public enum BoundaryType
    {
        NoBoundary,
        FieldBoundary,
        DestStart,
        DestEnd,
    }
}
