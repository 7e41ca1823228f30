/*
 * Event data with no payload; raising the event is the whole signal.
 */
namespace EvmeDex.Platform.Views.Developer.Common.EventArgs
{
    public class HasKeyboardActivatedFocusChangedEventArgs : System.EventArgs
    {
        public HasKeyboardActivatedFocusChangedEventArgs()
        {
        }
    }
}
