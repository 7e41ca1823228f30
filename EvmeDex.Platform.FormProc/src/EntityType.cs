/*
 * Kinds of entity a read can report: none, other, character, paragraph.
 */
namespace EvmeDex.Platform.FormProc
{
    public enum EntityType
    {
        ET_NONE,
        ET_OTHER,
        ET_CHAR,
        ET_PAR,
    }
}
