namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// A place in a template's content: its character offset, and a way to select it.
	/// </summary>
	public interface ITemplateContentLocation
	{
		int Start { get; }

		void Select();
	}
}
