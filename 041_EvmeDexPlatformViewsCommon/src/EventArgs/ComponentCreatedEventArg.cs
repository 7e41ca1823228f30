using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Views.Common.EventArgs
{
	/// <summary>
	/// A component has been created: <see cref="Component"/> is the new component, <see cref="AutoOpen"/>
	/// whether it is to be opened for editing (taken from the <see cref="AddComponentEventArg"/> that asked for it).
	/// </summary>
	public class ComponentCreatedEventArg : System.EventArgs
	{
		public Component Component { get; set; }

		public bool AutoOpen { get; set; }
	}
}
