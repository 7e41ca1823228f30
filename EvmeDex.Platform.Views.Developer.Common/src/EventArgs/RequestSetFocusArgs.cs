/*
 * Holder for the property that should receive focus, settable after creation.
 */
namespace EvmeDex.Platform.Views.Developer.Common.EventArgs
{
    public class RequestSetFocusArgs
    {
        public FocusedProperty FocusProperty { get; set; }
    }
}
