/*
 * Event data for a pending save. A handler may cancel it or ask for a save-as dialog.
 */
using EvmeDex.Platform.Views.Developer.Common.Interfaces;

namespace EvmeDex.Platform.Views.Developer.Common.EventArgs
{
    public class BeforeSaveEventArgs : IBeforeSaveEventArgs, IBeforeCloseEventArgs
    {
        public BeforeSaveEventArgs(bool cancel = false)
        {
            Cancel = cancel;
        }

        public bool Cancel { get; set; }

        public bool ShowSaveAsDialog { get; set; }
    }
}
