/*
 * Records a target component file path and the component ids referenced from it, converting to and
 * from a DTO that uses a concrete list. StringDump prints the path followed by each referenced id,
 * indented six spaces, which places the ids beneath the four-space entries that SourceComponent
 * writes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace EvmeDex.Platform.Parser
{
	public class TargetComponentLibrary
	{
		internal TargetComponentLibrary(string componentFilePath, IEnumerable<ComponentId> referencedComponents)
		{
			if (componentFilePath == null) { throw new ArgumentNullException(paramName: nameof(componentFilePath)); }
			// Empty paths throw, but whitespace-only paths are accepted.
			if (string.IsNullOrEmpty(componentFilePath)) { throw new ArgumentException(message: "Cannot be an empty string.", paramName: nameof(componentFilePath)); }

			this.FilePath            = componentFilePath;
			this.ReferencedComponents = referencedComponents ?? throw new ArgumentNullException(paramName: nameof(referencedComponents));
		}

		public string FilePath { get; }

		public IEnumerable<ComponentId> ReferencedComponents { get; }

		public string StringDump
		{
			get
			{
				var ret = new StringBuilder();
				ret.AppendLine(this.FilePath);
                foreach (ComponentId cid in ReferencedComponents)
                {
                    ret.AppendLine("      " + cid.StringDump);
                }
				return ret.ToString();
			}
		}

		/// <summary>
		/// ToList materializes the ids so the DTO does not depend on the original sequence.
		/// </summary>
		public TargetComponentLibraryDTO ToTargetComponentLibraryDTO() => new TargetComponentLibraryDTO
		{
			FilePath = this.FilePath,
			ReferencedComponents = this.ReferencedComponents.Select(cid => cid.ToComponentIdDTO()).ToList()
		};
	}

	[DebuggerDisplay("{FilePath}, {ReferencedComponents.Count}")]
	public class TargetComponentLibraryDTO
	{
		public TargetComponentLibraryDTO()
		{
			ReferencedComponents = new List<ComponentIdDTO>();
		}

		public string FilePath { get; set; }

		public List<ComponentIdDTO> ReferencedComponents { get; set; }

		/// <summary>
		/// Deferred Select: each enumeration of ReferencedComponents converts the DTO's current
		/// list again.
		/// </summary>
		public TargetComponentLibrary ToTargetComponentLibrary() => new TargetComponentLibrary(
			componentFilePath: FilePath,
			referencedComponents: ReferencedComponents.Select(cid => cid.ToComponentId()));
	}
}
