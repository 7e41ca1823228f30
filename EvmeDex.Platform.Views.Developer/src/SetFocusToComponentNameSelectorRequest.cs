/*
 * Lets code ask for focus on a component name selector: Raise fires the event with new arguments
 * and does nothing without subscribers.
 */
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using System;
using System.Windows;

namespace EvmeDex.Platform.Views.Developer
{
    public class SetFocusToComponentNameSelectorRequest
    {
        public event EventHandler<SetFocusToComponentNameSelectorEventArgs> SetFocusToComponentNameSelector;
        public void Raise()
        {
            SetFocusToComponentNameSelector?.Invoke(this, new SetFocusToComponentNameSelectorEventArgs());
        }
    }
}
