/*
 * Chooses whether reading stays in the current destination or crosses all destinations.
 */
namespace EvmeDex.Platform.FormProc
{
    public enum DestDepthOption
    {
        CurDestOnly,
        AllDest,
    }
}
