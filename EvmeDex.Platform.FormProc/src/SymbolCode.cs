/*
 * Special symbols a dot-command processor inserts; the text processor maps most of them to
 * characters.
 */
namespace EvmeDex.Platform.FormProc
{
    public enum SymbolCode
    {
        SC_LA,
        SC_LB,
        SC_LQ,
        SC_NH,
        SC_NS,
        SC_OH,
        SC_PB,
        SC_PC,
        SC_PM,
        SC_RA,
        SC_RQ,
        SC_SC,
        SC_TC,
    }
}
