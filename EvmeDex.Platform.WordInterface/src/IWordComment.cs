namespace EvmeDex.Platform.WordInterface {
	/// <summary>
	/// A comment: the commented text (ReferenceRange) and the comment text (Range).
	/// </summary>
	public interface IWordComment : IWordNote {
	}
}
