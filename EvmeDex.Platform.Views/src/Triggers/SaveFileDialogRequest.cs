/*
 * Raise calls every SaveDialogOpened subscriber with the context, then passes that same context to
 * the callback; if nothing is subscribed, the callback is not called.
 */
using System;

namespace EvmeDex.Platform.Views.Triggers
{
    public class SaveFileDialogRequest
    {
        public event EventHandler<SaveFileDialogEventArgs> SaveDialogOpened;

        public void Raise(SaveFileDialogRequestContext context, Action<SaveFileDialogRequestContext> callback = null)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            // The event is read once, so the null check and the call use the same delegate.
            var handler = SaveDialogOpened;
            if (handler != null)
            {
                handler(this, new SaveFileDialogEventArgs(context));

                if (callback != null)
                    callback(context);
            }
        }
    }
}
