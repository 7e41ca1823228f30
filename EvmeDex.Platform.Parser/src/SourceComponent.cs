/*
 * Pairs a component's id with the target component libraries it draws on, and converts to and from
 * a DTO that has settable properties and concrete lists for serialization. StringDump renders the
 * id and each target library as indented text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace EvmeDex.Platform.Parser
{
	public class SourceComponent
	{
		internal SourceComponent(ComponentId componentId, IEnumerable<TargetComponentLibrary> targetComponentLibraries)
		{
			ComponentId           = componentId           ?? throw new ArgumentNullException(paramName: nameof(componentId));
			TargetComponentLibraries = targetComponentLibraries ?? throw new ArgumentNullException(paramName: nameof(targetComponentLibraries));
		}

		public ComponentId ComponentId { get; }

		public IEnumerable<TargetComponentLibrary> TargetComponentLibraries { get; }

		public string StringDump
		{
			get
			{
				var ret = new StringBuilder();
				ret.AppendLine(string.Format("{0}:{1}", this.ComponentId.Name, this.ComponentId.Type));
                foreach (TargetComponentLibrary tcl in TargetComponentLibraries)
                {
                    // Uses Append rather than AppendLine because each target library dump already
                    // ends with a line break.
                    ret.Append("    " + tcl.StringDump);
                }
				return ret.ToString();
			}
		}

		/// <summary>
		/// ToList copies the targets into the DTO, so later edits to the DTO list leave this object
		/// untouched.
		/// </summary>
		public SourceComponentDTO ToSourceComponentDTO() => new SourceComponentDTO
		{
			ComponentId = ComponentId.ToComponentIdDTO(),
			TargetComponentLibraries = TargetComponentLibraries.Select(tcl => tcl.ToTargetComponentLibraryDTO()).ToList()
		};
	}

	[DebuggerDisplay("{ComponentId.Name}, {ComponentId.Type}, {TargetComponentLibraries.Count}")]
	public class SourceComponentDTO
	{
		public SourceComponentDTO()
		{
			TargetComponentLibraries = new List<TargetComponentLibraryDTO>();
		}

		public ComponentIdDTO ComponentId { get; set; }

		public List<TargetComponentLibraryDTO> TargetComponentLibraries { get; set; }

		/// <summary>
		/// The Select is not materialized, so the returned object re-reads the DTO list and builds
		/// new TargetComponentLibrary objects each time it is enumerated.
		/// </summary>
		public SourceComponent ToSourceComponent() => new SourceComponent(
			componentId: ComponentId.ToComponentId(),
			targetComponentLibraries: TargetComponentLibraries.Select(tcl => tcl.ToTargetComponentLibrary()));
	}
}
