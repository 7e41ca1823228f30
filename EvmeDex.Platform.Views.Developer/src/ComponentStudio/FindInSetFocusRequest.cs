/*
 * Raises SetFocusEvent with itself as sender; nothing happens while no handler is subscribed.
 */
using System;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
    public class FindInSetFocusRequest : IFindInSetFocusRequest
    {
        public event EventHandler SetFocusEvent;

        public void Raise()
        {
            SetFocusEvent?.Invoke(this, EventArgs.Empty);
        }
    }
}
