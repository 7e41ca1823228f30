using System;

namespace EvmeDex.Platform.Views.Triggers
{
    /// <summary>
    /// OpenFileDialogRequest trigger implementation - OpenFileDialog is a property on the view's owner to specify where you want the file copied
    /// </summary>
    public class OpenFileDialogEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="context">The context of the open file dialog.</param>
        public OpenFileDialogEventArgs(OpenFileDialogRequestContext context)
        {
            // A null context is rejected so handlers can always read it.
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            this.Context = context;
        }

        /// <summary>
        /// Gets the context related to this particular OpenFileDialog
        /// </summary>
        public OpenFileDialogRequestContext Context { get; private set; }
    }
}
