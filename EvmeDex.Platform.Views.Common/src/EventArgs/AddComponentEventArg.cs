namespace EvmeDex.Platform.Views.Common.EventArgs
{
	/// <summary>
	/// A request to create a new component: <see cref="Type"/> is the CompType or DialogItemType to create,
	/// <see cref="AutoOpen"/> whether the new component is opened for editing once created.
	/// </summary>
	public class AddComponentEventArg : System.EventArgs
	{
		public object Type { get; set; }

		public bool AutoOpen { get; set; }
	}
}
