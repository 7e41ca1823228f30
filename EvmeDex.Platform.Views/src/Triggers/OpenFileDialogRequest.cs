using System;

namespace EvmeDex.Platform.Views.Triggers
{
    /// <summary>
    /// OpenFileDialogRequest trigger implementation - OpenFileDialog is a property on the view's owner to specify where you want the file copied
    /// </summary>
    public class OpenFileDialogRequest
    {
        public EventHandler<OpenFileDialogEventArgs> _myHandler;

        public event EventHandler<OpenFileDialogEventArgs> FileDialogOpened
        {
            // Each add replaces the previous handler, so only the most recent subscriber is
            // called, and removal does nothing.
            add { _myHandler = value; }
            remove { }
        }

        /// <summary>
        /// Runs the trigger for the OpenFileDialogRequest event
        /// </summary>
        /// <param name="context">The OpenFileDialogRequestContext for this open file dialog</param>
        /// <param name="callback">The callback that will be invoked after the handler completes the open file dialog interaction</param>
        public void Raise(OpenFileDialogRequestContext context, Action<OpenFileDialogRequestContext> callback = null)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            EventHandler<OpenFileDialogEventArgs> handler = this._myHandler;
            if (handler != null)
            {
                var eventArgs = new OpenFileDialogEventArgs(context);
                handler(this, eventArgs);

                // The callback runs only when a handler is attached, after it has filled in the
                // context.
                if (callback != null)
                {
                    callback(context);
                }
            }
        }
    }
}
