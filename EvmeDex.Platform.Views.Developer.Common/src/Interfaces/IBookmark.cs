/*
 * Describes a named ITextRange that can be removed through Delete.
 */
namespace EvmeDex.Platform.Views.Developer.Common.Interfaces
{
	public interface IBookmark
	{
		string Name { get; }
		ITextRange Range { get; }

		void Delete();
	}
}
