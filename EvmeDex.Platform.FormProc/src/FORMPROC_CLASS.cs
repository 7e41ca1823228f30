/*
 * Distinguishes text form processors from graphic ones, as IFormProc.GetClass reports.
 */
namespace EvmeDex.Platform.FormProc
{
    public enum FORMPROC_CLASS
    {
        FC_TEXT,
        FC_GRAPHIC,
    }
}
