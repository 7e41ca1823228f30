namespace EvmeDex.Platform.WordInterface {
	/// <summary>
	/// An endnote: its reference mark in the body and its note text.
	/// </summary>
	public interface IWordEndnote : IWordNote {
	}
}
