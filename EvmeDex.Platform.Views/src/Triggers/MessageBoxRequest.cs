using System;

namespace EvmeDex.Platform.Views.Triggers
{
    /// <summary>
    /// Helper for creating a messagebox.
    /// </summary>
    public class MessageBoxRequest
    {
        /// <summary>
        /// Raises the DisplayMessageBox event with the specified messageBoxSpecification and optionally invokes the callback.
        /// </summary>
        /// <param name="messageBoxSpecification">The message box specification to raise the event with.</param>
        /// <param name="callback">Optional callback that is invoked after the event is raised.</param>
        public void Raise(MessageBoxRequestContext messageBoxSpecification, Action<MessageBoxRequestContext> callback = null)
        {
            if (messageBoxSpecification == null)
            {
                throw new ArgumentNullException("messageBoxSpecification");
            }

            // The delegate is copied once so a handler removed during the call cannot cause a null
            // call.
            var displayMessageBox = this.DisplayMessageBox;
            if (displayMessageBox != null)
            {
                displayMessageBox(this, new MessageBoxEventArgs(messageBoxSpecification));
                // The callback runs only when a handler is attached, and only after it returns, so
                // it can read the Result the handler set.
                if (callback != null)
                {
                    callback(messageBoxSpecification);
                }
            }
        }

        /// <summary>
        /// Occurs to cause a message box to be displayed.
        /// </summary>
        public event EventHandler<MessageBoxEventArgs> DisplayMessageBox;
    }
}
