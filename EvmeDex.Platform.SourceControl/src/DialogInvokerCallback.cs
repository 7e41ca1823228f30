/*
 * Callback signature that receives a native window handle to own a dialog.
 */
namespace EvmeDex.Platform.SourceControl
{
    public delegate void DialogInvokerCallback(System.IntPtr dialogOwner);
}
