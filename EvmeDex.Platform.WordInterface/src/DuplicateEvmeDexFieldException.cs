using System;
using System.Collections.Generic;

namespace EvmeDex.Platform.WordInterface {
	/// <summary>
	/// Thrown when reading a template finds the same field ID on more than one content control.
	/// </summary>
	public class DuplicateEvmeDexFieldException : Exception {
		public DuplicateEvmeDexFieldException(string message, IList<string> duplicateFieldIDs) : base(message) {
			DuplicateFieldIDs = duplicateFieldIDs;
		}

		public IList<string> DuplicateFieldIDs { get; }
	}
}
