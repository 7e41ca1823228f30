using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;
using EvmeDex.Platform.WorkspaceServices.DataTransferObjects;
using EvmeDex.Platform.Parser;

namespace EvmeDex.Platform.WorkspaceServices.Contracts
{
	/// <summary>
	/// Service contract for template and component tracking, metadata, deletion checks and package
	/// jobs; every operation takes the workspace folder path first.
	/// </summary>
	[ServiceContract()]
	public interface ITemplateComponentTrackingService
	{
		/// <summary>
		/// Removes a file from the workspace
		/// </summary>
		/// <param name="workspaceFolderPath">Full path of workspace folder</param>
		/// <param name="fileName">File name</param>
		[OperationContract]
		Task RemoveFileAsync(
			string workspaceFolderPath,
			string fileName);

		/// <summary>
		/// Returns a list of template info objects.
		/// </summary>
		/// <param name="workspaceFolderPath">Full path of workspace folder</param>
		/// <returns>List of TemplateInfo objects</returns>
		[OperationContract]
		Task<IEnumerable<TemplateInfoDTO>> GetTemplateListAsync(string workspaceFolderPath);

		/// <summary>
		/// Returns template-specific info
		/// </summary>
		/// <param name="workspaceFolderPath">Full path of workspace folder</param>
		/// <param name="templateFileName">File name of template</param>
		/// <returns>TemplateError Info object containing info from the workspace builder about the template</returns>
		[OperationContract]
		Task<TemplateDetailsDTO> GetTemplateDetailsAsync(
			string workspaceFolderPath,
			string templateFileName);

		/// <summary>
		/// For a specific template, returns useful info that is used in the process of deleting the template
		/// </summary>
		/// <param name="workspaceFolderPath">Full path of workspace folder</param>
		/// <param name="templateFileNames">Array of filenames of templates being considered for deletion</param>
		/// <returns></returns>
		[OperationContract]
		[FaultContract(typeof(InvalidTemplateFault))]
		Task<TemplateDeletionResultDTO> GetTemplateDetailsFilteredForDeleteAsync(
			string workspaceFolderPath,
			string[] templateFileNames);

		/// <summary>
		/// Stores template (and external file) dependency info into the TranslationDatabaseCache in the workspace
		/// </summary>
		/// <param name="workspaceFolderPath">Full path of workspace folder</param>
		/// <param name="templateDependencies">Dependency object with all info filled in</param>
		/// <param name="waitForWrite">True to return only when write is complete, false to return immediately</param>
		/// <returns></returns>
		[OperationContract]
		[FaultContract(typeof(InvalidTemplateFault))]
		Task AddOrUpdateTemplateMetadataAsync(
			string workspaceFolderPath,
			TranslationMetadataDTO templateDependencies,
			bool waitForWrite);

		/// <summary>
		/// Retrieves template and external dependency info from the TranslationDatabaseCache in the workspace
		/// </summary>
		/// <param name="workspaceFolderPath">Full path of workspace folder</param>
		/// <param name="templateFileName">File name of template whose dependencies are being requested</param>
		/// <returns>TranslationMetadataDTO if template exists in cache, otherwise null</returns>
		[OperationContract]
		[FaultContract(typeof(InvalidTemplateFault))]
		Task<TranslationMetadataDTO> GetTemplateMetadataAsync(string workspaceFolderPath, string templateFileName);

		/// <summary>
		/// Changes the stored title and description of one template; an unusable template is
		/// reported through InvalidTemplateFault.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(InvalidTemplateFault))]
		Task UpdateTemplateTitleAndDescriptionAsync(
			string workspaceFolderPath,
			string templateFileName,
			string templateTitle,
			string templateDescription);

		/// <summary>
		/// Stops translation of a single template that is in progress.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(InvalidTemplateFault))]
		Task CancelTemplateTranslationAsync(
			string workspaceFolderPath,
			string templateFileName);

		/// <summary>
		/// Turns translation on for several templates at once; retranslate asks for templates to be
		/// translated again.
		/// </summary>
		[OperationContract]
		Task EnableTemplateTranslationAsync(string workspaceFolderPath, string[] templateFileNames, bool retranslate);

		/// <summary>
		/// Turns translation off for one template.
		/// </summary>
		[OperationContract]
		Task DisableTemplateTranslationAsync(string workspaceFolderPath, string templateFileName);

		/// <summary>
		/// Lists what the given template depends on; note this takes a file path while most
		/// operations take a file name.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(InvalidTemplateFault))]
		Task<IEnumerable<string>> GetDependenciesForTemplateAsync(string workspaceFolderPath, string templateFilepath);

		/// <summary>
		/// Lists what the given templates use.
		/// </summary>
		[OperationContract]
		Task<IEnumerable<string>> GetAllUsedInTemplatesAsync(
			string workspaceFolderPath,
			IEnumerable<string> templateFileNames);

		/// <summary>
		/// Finds templates and components that use any of the given components, as described by
		/// ComponentDependencyDTO.
		/// </summary>
		[OperationContract]
		Task<ComponentDependencyDTO> GetComponentDependenciesAsync(
			string workspaceFolderPath,
			List<ComponentIdentifierDTO> components);

		/// <summary>
		/// Find the templates (not transitive components) that depend upon a set of components
		/// </summary>
		/// <param name="workspaceFolderPath">The workspace containing the templates and components.</param>
		/// <param name="components">The components.</param>
		/// <param name="excludedTemplates">The templates to exclude from the results.</param>
		[OperationContract]
		Task<IEnumerable<string>> GetComponentTemplateDependenciesAsync(
			string workspaceFolderPath,
			List<ComponentIdentifierDTO> components,
			IEnumerable<string> excludedTemplates);

		/// <summary>
		/// Begin package creation for a set of templates. An empty template set results in creation
		/// of a package from all viewable templates in the workspace.
		/// </summary>
		/// <param name="workspaceFolderPath">Full path of workspace folder</param>
		/// <param name="templateFileNames">List of templates to package</param>
		/// <returns>Job id for the package creation job</returns>
		[OperationContract]
		[FaultContract(typeof(InvalidTemplateFault))]
		Task<PackageCreationStatus> BeginPackageCreationAsync(
			string workspaceFolderPath,
			List<string> templateFileNames);

		/// <summary>
		/// Gets the package creation status for the provided job
		/// </summary>
		/// <param name="workspaceFolderPath">Full path of workspace folder</param>
		/// <param name="jobId">Package creation job id</param>
		/// <returns>List of status strings sent by the job since the last call to this method</returns>
		[OperationContract]
		Task<PackageCreationStatus> GetPackageCreationStatusAsync(
			string workspaceFolderPath,
			string jobId);

		/// <summary>
		/// Cancels package creation for a job
		/// </summary>
		/// <param name="workspaceFolderPath">Full path of workspace folder</param>
		/// <param name="jobId">Package creation job id</param>
		[OperationContract]
		Task CancelPackageCreationAsync(string workspaceFolderPath, string jobId);

		/// <summary>
		/// Releases package creation resources for a job. This should always be called before
		/// abandoning a job, including when it has completed or been cancelled.
		/// </summary>
		[OperationContract]
		Task EndPackageCreationAsync(string workspaceFolderPath, string jobId);

		/// <summary>
		/// Refreshes the workspace database; the flag asks for a forced refresh.
		/// </summary>
		[OperationContract]
		Task RefreshWorkspaceDatabaseAsync(string workspaceFolderPath, bool forceDatabaseRefesh);
	}
}
