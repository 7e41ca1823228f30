/*
 * Event data holding the newly chosen CompType in a public field.
 */
using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Views.Developer.Common.EventArgs
{
    public class VariableTypeChangedEventArgs : System.EventArgs
    {
        public CompType NewValue;
    }
}
