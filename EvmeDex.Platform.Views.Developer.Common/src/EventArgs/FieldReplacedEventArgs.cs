/*
 * Event data holding the replaced field and its replacement. Neither value is checked for null.
 */
using EvmeDex.Platform.Parser.Fields;

namespace EvmeDex.Platform.Views.Developer.Common.EventArgs
{
    public class FieldReplacedEventArgs : System.EventArgs
    {
        public Field OldField { get; }
        public Field NewField { get; }

        public FieldReplacedEventArgs(Field oldField, Field newField)
        {
            OldField = oldField;
            NewField = newField;
        }
    }
}
