using System.Collections.Generic;
using EvmeDex.Platform.Parser;

namespace EvmeDex.Platform.WorkspaceServices.DataTransferObjects
{
	/// <summary>
	/// Full detail for one template; the constructor starts every list empty so callers can add to
	/// them without null checks.
	/// </summary>
	public class TemplateDetailsDTO
	{
		public TemplateDetailsDTO()
		{
			// The dependency lists are filled only when the call requested them, so an empty list
			// may mean they were not asked for rather than that none exist.
			AdditionalFiles = new List<FileDependencyDTO>();
			DependentFiles = new List<TemplateDependencyInfoDTO>();
			ParserErrors = new List<ParserErrorInfoDTO>();
			HaveDependencyOnFiles = new List<TemplateDependencyInfoDTO>();
		}

		/// <summary>
		/// Writable HDUrl for the template file
		/// </summary>
		public string TemplateFilePath { get; set; }

		/// <summary>
		/// Title of the template from the translation database
		/// </summary>
		public string Title { get; set; }

		/// <summary>
		/// Description of the template from the translation database
		/// </summary>
		public string Description { get; set; }

		/// <summary>
		/// Name of the component file that replaces this FOM if this is an older component that has a replacement. May be null.
		/// </summary>
		public string EffectiveCmpFileName { get; set; }

		/// <summary>
		/// Provides list of parser errors for the template encountered by WorkspaceBuilder, if any
		/// </summary>
		public List<ParserErrorInfoDTO> ParserErrors { get; set; }

		/// <summary>
		/// Provides parser info item that might indicate an error ocurred while trying to translate the template
		/// </summary>
		public string TranslationError { get; set; }

		/// <summary>
		/// List of templates that are used by the template through assembling, inserting text or inserting conditional blocks.
		/// </summary>
		/// <remarks>
		/// Only returned if asked for via a service method at onset of the call.
		/// </remarks>
		public virtual List<TemplateDependencyInfoDTO> DependentFiles { get; set; }

		/// <summary>
		/// List of static files used by this template.
		/// </summary>
		/// <remarks>
		/// Only returned if asked for via a service method at onset of the call.
		/// </remarks>
		public virtual List<FileDependencyDTO> AdditionalFiles { get; set; }

		/// <summary>
		/// List of templates that the template is used by through assembling, inserting text or inserting conditional blocks.
		/// </summary>
		/// <remarks>
		/// Only returned if asked for via a service method at onset of the call.
		/// </remarks>
		public virtual List<TemplateDependencyInfoDTO> HaveDependencyOnFiles { get; set; }

		/// <summary>
		/// Indicates whether or not the template is an auxiliary template only.
		/// </summary>
		public bool IsAuxiliaryOnly { get; set; }
	}
}
