/*
 * Event data with a message text that starts as an empty string, never null.
 */
namespace EvmeDex.Platform.Views.Developer.Common.EventArgs
{
    public class NotificationEventArgs : System.EventArgs
    {
        public string Message { get; set; } = string.Empty;
    }
}
