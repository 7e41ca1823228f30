namespace EvmeDex.Platform.WordInterface {
	/// <summary>
	/// A footnote: its reference mark in the body and its note text.
	/// </summary>
	public interface IWordFootnote : IWordNote {
	}
}
