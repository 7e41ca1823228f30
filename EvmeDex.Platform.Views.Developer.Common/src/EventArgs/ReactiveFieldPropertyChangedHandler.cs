/*
 * Declares a handler type that receives only ReactiveFieldPropertyChangedEventArgs, with no sender
 * parameter.
 */
namespace EvmeDex.Platform.Views.Developer.Common.EventArgs
{
	public delegate void ReactiveFieldPropertyChangedHandler(ReactiveFieldPropertyChangedEventArgs args);
}
