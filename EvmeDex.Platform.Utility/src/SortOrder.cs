/*
 * Sort direction, with None as zero and no Flags attribute.
 */
namespace EvmeDex.Platform.Utility
{
    public enum SortOrder
    {
        None = 0x00,
        Forward = 0x01,
        Backward = 0x02
    }
}
