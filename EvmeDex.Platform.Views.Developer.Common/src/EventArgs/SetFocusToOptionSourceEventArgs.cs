/*
 * Event data with no payload; raising the event alone asks for focus.
 */
namespace EvmeDex.Platform.Views.Developer.Common.EventArgs
{
    public class SetFocusToOptionSourceEventArgs : System.EventArgs
    {
    }
}
