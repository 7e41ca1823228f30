using System.Collections.Generic;

namespace EvmeDex.Platform.WordInterface {
	/// <summary>
	/// The shapes inside a group shape.
	/// </summary>
	public interface IWordGroupShapes : IEnumerable<IWordShape> {
	}
}
