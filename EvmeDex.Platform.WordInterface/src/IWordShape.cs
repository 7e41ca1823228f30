/*
 * Shape with its kind, text frame, anchoring range and group items.
 */
using System;

namespace EvmeDex.Platform.WordInterface {
	public interface IWordShape {
		WordShapeType Type { get; }
		IWordTextFrame TextFrame { get; }
		IWordRange Anchor { get; }
		IWordGroupShapes GroupItems { get; }
	}
}
