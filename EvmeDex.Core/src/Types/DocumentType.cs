/*
 * Document kinds with explicit numeric values, used by IPostAssemblyWorker as conversion input and
 * output types.
 */
namespace EvmeDex.Core.Types;

/// <summary>
/// Corresponds to RTConvert.Interop.Native.RTConvInputType.
/// </summary>
public enum DocumentType {
	Undefined = 0,
	PlainText = 1,
	WordPerfect = 2,
	RTF = 3,
	Docx = 4,
	Envoy = 5,
	PDF = 6,
	HTML = 7,
	MHTML = 8,
	HTMLwDataURIs = 9,
	Intake = 10,
	FlatOpc = 11,
	OpenDocument = 12,
}
