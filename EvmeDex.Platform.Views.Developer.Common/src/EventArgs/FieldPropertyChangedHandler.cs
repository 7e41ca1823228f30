/*
 * Declares an event handler type taking a sender and plain System.EventArgs, with no extra data.
 */
namespace EvmeDex.Platform.Views.Developer.Common.EventArgs
{
	public delegate void FieldPropertyChangedHandler(object sender, System.EventArgs args);
}
