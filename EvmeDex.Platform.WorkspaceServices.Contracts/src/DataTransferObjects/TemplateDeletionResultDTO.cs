using System.Collections.Generic;

namespace EvmeDex.Platform.WorkspaceServices.DataTransferObjects
{
	/// <summary>
	/// Outcome of preparing a template deletion: what still depends on the removed items, and which
	/// components and files become orphaned.
	/// </summary>
	public class TemplateDeletionResultDTO
	{
		/// <summary>
		/// List of templates that still use any deleted templates, components or files.
		/// </summary>
		public List<string> TemplatesWithDependents { get; set; }

		/// <summary>
		/// List of components that were deleted
		/// and are no longer used by any remaining template.
		/// </summary>
		public List<string> OrphanedComponentFiles { get; set; }

		/// <summary>
		/// List of additional files that were deleted
		/// and are no longer used by any remaining template.
		/// </summary>
		public List<string> OrphanedAdditionalFiles { get; set; }
	}
}
