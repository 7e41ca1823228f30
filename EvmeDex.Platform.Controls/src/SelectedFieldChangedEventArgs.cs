/*
 * Carries the previously and newly selected FieldTextContent for a selection-change event.
 */
using System;

namespace EvmeDex.Platform.Controls
{
    public class SelectedFieldChangedEventArgs : EventArgs
    {
        public SelectedFieldChangedEventArgs(FieldTextContent oldField, FieldTextContent newField)
        {
            OldField = oldField;
            NewField = newField;
        }
        public FieldTextContent OldField { get; }
        public FieldTextContent NewField { get; }
    }
}
