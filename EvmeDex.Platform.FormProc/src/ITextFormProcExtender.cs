/*
 * Internal access to a processor's character buffer; CTXTDotCmdFormProc implements it explicitly.
 */
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.FormProc
{
    internal interface ITextFormProcExtender
    {
        TCharVFile GetVFile();
    }
}
