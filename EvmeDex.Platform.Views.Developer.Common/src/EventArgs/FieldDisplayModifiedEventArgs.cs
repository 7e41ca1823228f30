using EvmeDex.Platform.Parser.Fields;

namespace EvmeDex.Platform.Views.Developer.Common.EventArgs
{
    /// <summary>
    /// Event args for a field display modified event.
    /// </summary>
    public class FieldDisplayModifiedEventArgs : System.EventArgs
    {
        /// <summary>
        /// Constructs a new FieldDisplayModifiedEventArgs.
        /// </summary>
        /// <param name="fieldEvent">The field event arguments.</param>
        public FieldDisplayModifiedEventArgs(FieldEvent fieldEvent)
        {
            // The FieldEvent is stored as given, without a null check.
            FieldEvent = fieldEvent;
        }

        /// <summary>
        /// The field event arguments.
        /// </summary>
        public FieldEvent FieldEvent { get; private set; }
    }
}
