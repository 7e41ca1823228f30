using System;
using System.Windows;
using System.Windows.Threading;

namespace EvmeDex.Platform.SourceControl
{
    /// <summary>
    /// Implementation of IDialogInvoker that ensures the request is run
    /// on the UI thread.
    /// </summary>
    public class DialogInvoker : IDialogInvoker
    {
        private IntPtr _dialogOwner;
        private Dispatcher _dispatcher;

        public DialogInvoker(IntPtr dialogOwner)
        {
            // Application.Current is null when no WPF application exists; the dispatcher then
            // stays null and every callback runs on the calling thread.
            _dispatcher = Application.Current?.Dispatcher;
            _dialogOwner = dialogOwner;
        }

        // While this may not be needed now, the invoker ensures that
        // all requests are run on the UI thread to accomodate eventual
        // plugin commands that use UI for status indicators (like the busy indicator).
        public void ExecuteOnUIThread(DialogInvokerCallback executor)
        {
            // Marshals to the UI thread only when called from another thread; calling Invoke from
            // the UI thread itself would also work, but the direct call skips the dispatcher
            // queue.
            if (_dispatcher != null && !_dispatcher.CheckAccess())
            {
                // Invoke is synchronous, so the plugin's dialog has finished and any exception
                // from the callback surfaces here before this method returns.
                _dispatcher.Invoke(executor, _dialogOwner);
            }
            else
            {
                executor(_dialogOwner);
            }
        }
    }
}
