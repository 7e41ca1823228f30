/*
 * Holds a component file path and the source components it defines, with a DTO form for
 * serialization and StringDump for a readable listing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace EvmeDex.Platform.Parser
{
	public class SourceComponentLibrary
	{
		internal SourceComponentLibrary(string componentFilePath, IEnumerable<SourceComponent> sourceComponents)
		{
			if (componentFilePath == null) { throw new ArgumentNullException(paramName: nameof(componentFilePath)); }
			// Only an empty string is rejected here; a path made of spaces passes.
			if (string.IsNullOrEmpty(componentFilePath)) { throw new ArgumentException(message: "Cannot be an empty string.", paramName: nameof(componentFilePath)); }

			this.FilePath = componentFilePath;
			this.SourceComponents = sourceComponents ?? throw new ArgumentNullException(paramName: nameof(sourceComponents));
		}

		public string FilePath { get; }
		public IEnumerable<SourceComponent> SourceComponents { get; }

		public string StringDump
		{
			get
			{
				var ret = new StringBuilder();
				ret.AppendLine(this.FilePath);
                foreach (var sc in this.SourceComponents)
                {
                    // The prefix indents only the first line of each component dump, because its
                    // target library lines carry their own indentation.
                    ret.AppendLine("  " + sc.StringDump);
                }
				return ret.ToString();
			}
		}

		/// <summary>
		/// Converts each component to its DTO and materializes the list, so the DTO holds its own
		/// copy of the structure.
		/// </summary>
		public SourceComponentLibraryDTO ToSourceComponentLibraryDTO() => new SourceComponentLibraryDTO
		{
			FilePath = FilePath,
			SourceComponents = SourceComponents.Select(sc => sc.ToSourceComponentDTO()).ToList()
		};
	}

	[DebuggerDisplay("{FilePath}, {SourceComponents.Count}")]
	public class SourceComponentLibraryDTO
	{
		public SourceComponentLibraryDTO()
		{
			SourceComponents = new List<SourceComponentDTO>();
		}

		public string FilePath { get; set; }

		public List<SourceComponentDTO> SourceComponents { get; set; }

		/// <summary>
		/// The library keeps a deferred Select over the DTO list, so the components are rebuilt on
		/// every enumeration.
		/// </summary>
		public SourceComponentLibrary ToSourceComponentLibrary() => new SourceComponentLibrary(
			componentFilePath: FilePath,
			sourceComponents: SourceComponents.Select(sc => sc.ToSourceComponent()));
	}
}
