namespace EvmeDex.Platform.WorkspaceServices.DataTransferObjects
{
	/// <summary>
	/// Summary row for one template in a workspace listing; the flags describe insert and assemble
	/// relationships in both directions.
	/// </summary>
	public class TemplateInfoDTO
	{
		/// <summary>
		/// Provides the filename of the template
		/// </summary>
		public string FileName { get; set; }

		/// <summary>
		/// Provides the title of the template
		/// </summary>
		public string Title { get; set; }

		/// <summary>
		/// Provides the description of the template
		/// </summary>
		public string Description { get; set; }

		/// <summary>
		/// Indicates whether the template had any errors or warnings when encountered
		/// </summary>
		public bool HasError { get; set; }

		/// <summary>
		/// Provides a value that indicates whether the template has templates inserted into it
		/// </summary>
		public bool HasInsertDependencies { get; set; }

		/// <summary>
		/// Provides a value that indicates whether the template has templates assembled into it
		/// </summary>
		public bool HasAssembleDependencies { get; set; }

		/// <summary>
		/// Provides a value that indicates whether the template is inserted into other templates
		/// </summary>
		public bool IsInserted { get; set; }

		/// <summary>
		/// Provides a value that indicates whether the template is assembled into other templates
		/// </summary>
		public bool IsAssembled { get; set; }

		/// <summary>
		/// Indicates whether or not the template is an auxiliary template only. An auxiliary template
		/// is not directly assembled or inserted, but rather is used by an assembled or inserted template.
		/// </summary>
		public bool IsAuxiliaryOnly { get; set; }
	}
}
