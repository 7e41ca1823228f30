using System;

namespace EvmeDex.Platform.Views.Triggers
{
    /// <summary>
    /// Indicates using the msg trigger whether user pressed ok or cancel
    /// </summary>
    public class MessageBoxEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="messageBoxSpecification">Specifies the message box to display.</param>
        public MessageBoxEventArgs(MessageBoxRequestContext messageBoxSpecification)
        {
            // A null specification is rejected so handlers can always read it.
            if (messageBoxSpecification == null)
            {
                throw new ArgumentNullException("messageBoxSpecification");
            }

            this.MessageBoxSpecification = messageBoxSpecification;
        }

        /// <summary>
        /// Specifies the message box to display.
        /// </summary>
        public MessageBoxRequestContext MessageBoxSpecification { get; private set; }
    }
}
