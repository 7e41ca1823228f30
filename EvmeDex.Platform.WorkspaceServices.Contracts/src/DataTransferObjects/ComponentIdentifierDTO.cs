using System;

namespace EvmeDex.Platform.WorkspaceServices.DataTransferObjects
{
	/// <summary>
	/// Identifies a component by file name and moniker name; the type is carried alongside as a
	/// plain integer.
	/// </summary>
	public class ComponentIdentifierDTO
	{
		/// <summary>
		/// Filename of the component file (expected to be case-insensitive)
		/// </summary>
		public string FileName { get; set; }


		/// <summary>
		/// Name of the component in the moniker (case-sensitive)
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Type of component (see WSComponentType for values)
		/// </summary>
		public int Type { get; set; }
	}
}
