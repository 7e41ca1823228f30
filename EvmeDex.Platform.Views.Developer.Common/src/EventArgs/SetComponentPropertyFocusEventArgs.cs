/*
 * Event data naming the component property to focus, which cannot be null.
 */
using System;

namespace EvmeDex.Platform.Views.Developer.Common.EventArgs
{
    public class SetComponentPropertyFocusEventArgs : System.EventArgs
    {
        private readonly FocusedProperty _focusedProperty;

        public SetComponentPropertyFocusEventArgs(FocusedProperty focusedProperty)
        {
            // Rejecting null here lets handlers read FocusedProperty without checking it.
            if(focusedProperty == null)
                throw new ArgumentNullException("focusedProperty");

            _focusedProperty = focusedProperty;
        }

        public FocusedProperty FocusedProperty => _focusedProperty;
    }
}
