namespace EvmeDex.Core.Assembler
{
	/// <summary>
	/// Hook for decorating a variable title with markup when it is shown.
	/// </summary>
	public interface ITextMarkupBuilder
	{
		/// <summary>
		/// Markup the title of variable with special code (usually Markdown but could be RTF or HTML).
		/// Return true if you have any markup to add. Return false in default case (not setting psTitle).
		/// </summary>
		bool MarkupTitle(EvmeDex.Platform.Components.Variable pVar, ref string psTitle);
	}
}
