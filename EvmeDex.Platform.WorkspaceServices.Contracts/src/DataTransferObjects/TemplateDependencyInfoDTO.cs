using EvmeDex.Platform.Parser;

namespace EvmeDex.Platform.WorkspaceServices.DataTransferObjects
{
	/// <summary>
	/// DTO used as a result set item for <see cref="ITemplateComponentTrackingService.GetTemplateDetailsAsync(string, string)">
	/// ITemplateComponentTrackingService.GetTemplateDetails</see> when the service has been asked to return info on 
	/// dependent templates
	/// </summary>
	public class TemplateDependencyInfoDTO : TemplateInfoDTO
	{
		/// <summary>
		/// Indicates how the subject template uses the dependent (requested) template, 
		/// whether for assembly, insertion or both
		/// </summary>
		public FileDependencyType DependencyType { get; set; }
	}
}
