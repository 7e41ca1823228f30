/*
 * Lets callers run dialog-presenting code on the UI thread.
 */
namespace EvmeDex.Platform.SourceControl
{
    public interface IDialogInvoker
    {
        void ExecuteOnUIThread(DialogInvokerCallback executor);
    }
}
