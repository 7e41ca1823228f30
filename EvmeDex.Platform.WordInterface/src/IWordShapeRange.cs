using System.Collections.Generic;

namespace EvmeDex.Platform.WordInterface {
	/// <summary>
	/// The shapes anchored in a range.
	/// </summary>
	public interface IWordShapeRange : IEnumerable<IWordShape> {
	}
}
