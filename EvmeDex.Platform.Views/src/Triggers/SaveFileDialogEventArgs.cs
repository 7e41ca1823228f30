/*
 * Hands SaveDialogOpened handlers the non-null context, which is the same instance the raiser
 * holds.
 */
using System;

namespace EvmeDex.Platform.Views.Triggers
{
    public class SaveFileDialogEventArgs : System.EventArgs
    {
        public SaveFileDialogEventArgs(SaveFileDialogRequestContext context)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            Context = context;
        }

        public SaveFileDialogRequestContext Context { get; private set; }
    }
}
