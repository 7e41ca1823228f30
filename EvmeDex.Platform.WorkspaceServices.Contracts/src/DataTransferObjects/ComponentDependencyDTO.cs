using System.Collections.Generic;

namespace EvmeDex.Platform.WorkspaceServices.DataTransferObjects
{
	/// <summary>
	/// Result of a component dependency query, split into the templates and the components that use
	/// any of the queried components.
	/// </summary>
	public class ComponentDependencyDTO
	{
		/// <summary>
		/// List of templates that are dependent on the specified components.
		/// Any component in a provided list which is used by a template will have a corresponding entry in this list.
		/// </summary>
		public List<string> TemplateDependencies { get; set; }
		/// <summary>
		/// List of components that rely on at least one of the components provided.
		/// Any component in the provided list which is used by another component (styles or other included components) 
		/// will have a corresponding entry in this list.
		/// </summary>
		public List<ComponentIdentifierDTO> ComponentDependencies { get; set; }
	}
}
