/*
 * Custom document properties that can be enumerated or indexed by integer, with new ones added as
 * name and value strings.
 */
using System.Collections;
using System.Collections.Generic;

namespace EvmeDex.Platform.WordInterface {
	public interface IWordDocumentProperties : IEnumerable<IWordDocumentProperty> {
		IWordDocumentProperty this[int index] { get; }
		void Add(string name, string value);
	}
}
