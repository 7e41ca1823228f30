/*
 * One document property whose name and value are both writable strings.
 */
namespace EvmeDex.Platform.WordInterface {
	public interface IWordDocumentProperty {
		string Name { get; set; }
		string Value { get; set; }
	}
}
