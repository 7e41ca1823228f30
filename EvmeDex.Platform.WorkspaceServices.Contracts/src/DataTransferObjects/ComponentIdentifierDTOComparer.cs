/*
 * Compares component identifiers by file name and component name, both ignoring case; Type is not
 * compared.
 */
using System.Collections.Generic;

namespace EvmeDex.Platform.WorkspaceServices.DataTransferObjects
{
	public class ComponentIdentifierDTOComparer : EqualityComparer<ComponentIdentifierDTO>
	{
		public override bool Equals(ComponentIdentifierDTO x, ComponentIdentifierDTO y)
		{
			return x.FileName.Equals(y.FileName, System.StringComparison.OrdinalIgnoreCase)
			   && x.Name.Equals(y.Name, System.StringComparison.OrdinalIgnoreCase);
		}

		public override int GetHashCode(ComponentIdentifierDTO obj)
		{
			// Both names are lowercased before hashing, so identifiers that differ only in case
			// get the same hash.
			return obj.FileName.ToLower().GetHashCode() ^ obj.Name.ToLower().GetHashCode();
		}
	}
}
