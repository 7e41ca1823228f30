namespace EvmeDex.Core.Types;

/// <summary>
/// Specifies which preview formats are supported and persisted in the database.
/// </summary>
public enum PreviewFormatType {
	/// <summary>
	/// Members are persisted, so reordering changes the meaning of stored values.
	/// </summary>
	Html,
	Mhtml,
	Pdf,
	Helper,
	OASIS,
	OOXML
}
