/*
 * Three colour schemes numbered 0 to 2; ClrSchemeCnt, equal to 3, counts them.
 */
namespace EvmeDex.Platform.Utility
{
    public enum HDClrScheme
    {
        RegularClrScheme,
        NestedClrScheme,
        SequentialClrScheme,
        ClrSchemeCnt
    }
}
