using System;

namespace EvmeDex.Platform.Composer
{
    /// <summary>
    /// Raises its GotoFieldEditor event.
    /// </summary>
    public class GotoFieldEditorRequest
    {
        /// <summary>
        /// Raises GotoFieldEditor.
        /// </summary>
        public void Raise()
        {
            // With no subscribers, raising the event is a no-op.
            GotoFieldEditor?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Occurs when focus should be set to the field editor.
        /// </summary>
        public event EventHandler GotoFieldEditor;
    }
}
