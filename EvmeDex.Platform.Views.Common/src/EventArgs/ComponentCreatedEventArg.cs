using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Views.Common.EventArgs
{
	/// <summary>
	/// A component was created on request (<see cref="AddComponentEventArg"/>): the new component, and whether it is to be opened for editing.
	/// </summary>
	public class ComponentCreatedEventArg : System.EventArgs
	{
		public Component Component { get; set; }

		public bool AutoOpen { get; set; }
	}
}
