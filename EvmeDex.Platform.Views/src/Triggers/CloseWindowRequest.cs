using System;

namespace EvmeDex.Platform.Views.Triggers
{
    /// <summary>
    /// Request to close a window from the view-model
    /// </summary>
    public class CloseWindowRequest
    {
        /// <summary>
        /// Raises the trigger
        /// </summary>
        public void Raise()
        {
            // Doing nothing when no trigger is attached is allowed.
            this.Closed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Occurs when this window is being closed
        /// </summary>
        public event EventHandler Closed;
    }
}
