/*
 * Declares the handler type of IFieldComponentNameSelector.OnComponentSelectionValidated, taking a
 * sender and ComponentSelectionValidationEventArgs.
 */
using EvmeDex.Platform.Views.Developer.Common.EventArgs;

namespace EvmeDex.Platform.Views.Developer.Common.Interfaces
{
	public delegate void ComponentSelectionValidationEvent(object e, ComponentSelectionValidationEventArgs args);
}
