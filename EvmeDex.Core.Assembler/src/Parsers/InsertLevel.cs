using EvmeDex.Platform.FormProc;

namespace EvmeDex.Core.Assembler.Parsers
{
	/// <summary>
	/// Represents nodes (down to block elements) as they are added to an HDConstruct or EvmeDexConstruct,
	/// tracking the level within the object hierarchy.
	/// </summary>
	internal class InsertLevel
	{
		/// <summary>
		/// Null when the level was created without a marker.
		/// </summary>
		public IFormMarker _pMarker;

		public InsertLevel()
		{
			this._pMarker = null;
		}

		public InsertLevel(IFormMarker pMarker)
		{
			this._pMarker = pMarker;
		}
	}
}
