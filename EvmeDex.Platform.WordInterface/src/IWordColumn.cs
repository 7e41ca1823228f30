namespace EvmeDex.Platform.WordInterface {
	/// <summary>
	/// A table column; only enumerated and deleted through IWordColumns.
	/// </summary>
	public interface IWordColumn {
	}
}
