namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// Marks a field property whose choice changes a field specification observes.
	/// </summary>
	public interface IObservedFieldProperty
	{
	}
}
