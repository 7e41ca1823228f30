/*
 * Event data for a pending close. Cancel is false by default and a handler may set it.
 */
using EvmeDex.Platform.Views.Developer.Common.Interfaces;

namespace EvmeDex.Platform.Views.Developer.Common.EventArgs
{
    public class BeforeCloseEventArgs : IBeforeCloseEventArgs
    {
        public BeforeCloseEventArgs(bool cancel = false)
        {
            Cancel = cancel;
        }

        public bool Cancel { get; set; }
    }

}
