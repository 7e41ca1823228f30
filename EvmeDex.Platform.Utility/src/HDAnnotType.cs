/*
 * Two annotation types; AnnotTypeCnt, equal to 2, counts the real members.
 */
namespace EvmeDex.Platform.Utility
{
    public enum HDAnnotType
    {
        FootnoteType,
        EndnoteType,
        AnnotTypeCnt
    }
}
