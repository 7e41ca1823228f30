/*
 * Compares additional files by FileName ignoring case, so "A.txt" equals "a.TXT"; the hash uses
 * the lowercased name so both of those hash alike.
 */
using System;
using System.Collections.Generic;

namespace EvmeDex.Platform.Database.Models
{
	public class AdditionalFileComparer : EqualityComparer<AdditionalFile>
	{
		public override bool Equals(AdditionalFile x, AdditionalFile y)
		{
			return x.FileName.Equals(y.FileName, StringComparison.OrdinalIgnoreCase);
		}

		public override int GetHashCode(AdditionalFile obj)
		{
			return obj.FileName.ToLower().GetHashCode();
		}
	}
}
