/*
 * Forwards template, component-dependency, package-creation and workspace-database requests to a
 * service on the same machine over a named pipe, and returns each call's task unchanged. Every
 * method passes its arguments straight to Channel, so all logic, validation and state live in the
 * service, and this class holds nothing beyond the WCF channel. The package-creation calls are
 * linked only by the jobId string, so the caller must keep that value between the begin, status,
 * cancel and end calls.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using EvmeDex.Platform.WorkspaceServices.Contracts;
using EvmeDex.Platform.WorkspaceServices.DataTransferObjects;
using EvmeDex.Platform.Parser;

namespace EvmeDex.Platform.WorkspaceServices.Client.Proxies
{
	/// <summary>
	/// Implements the contract it proxies, so callers can hold an ITemplateComponentTrackingService
	/// and swap this proxy for another implementation without changes.
	/// </summary>
	public class TemplateComponentTrackingClient : ClientBase<ITemplateComponentTrackingService>, ITemplateComponentTrackingService
	{
		/// <summary>
		/// The address is localhost with a fixed pipe name, so the service must be hosted on this
		/// machine under that exact name; replies up to 100 * 1024 * 1024 = 104,857,600 bytes are
		/// accepted, and a larger reply makes the call fail.
		/// </summary>
		public TemplateComponentTrackingClient() : base(new NetNamedPipeBinding { MaxReceivedMessageSize = 100 * 1024 * 1024 }, new EndpointAddress("net.pipe://localhost/TemplateComponentTrackingService")) { }

		public Task RemoveFileAsync(string workspaceFolderPath, string fileName)
		{
			// There is no try/catch here, so a fault or broken pipe surfaces when the caller
			// awaits the returned task; the same holds for every forwarding method below.
			return Channel.RemoveFileAsync(workspaceFolderPath, fileName);
		}

		public Task<IEnumerable<TemplateInfoDTO>> GetTemplateListAsync(string workspaceFolderPath)
		{
			return Channel.GetTemplateListAsync(workspaceFolderPath);
		}

		public Task<TemplateDetailsDTO> GetTemplateDetailsAsync(string workspaceFolderPath, string templateFileName)
		{
			return Channel.GetTemplateDetailsAsync(workspaceFolderPath, templateFileName);
		}

		public Task<TemplateDeletionResultDTO> GetTemplateDetailsFilteredForDeleteAsync(string workspaceFolderPath, string[] templateFileNames)
		{
			return Channel.GetTemplateDetailsFilteredForDeleteAsync(workspaceFolderPath, templateFileNames);
		}

		/// <summary>
		/// waitForWrite is handed to the service as is, and the service alone decides what it
		/// changes about when the returned task completes.
		/// </summary>
		public Task AddOrUpdateTemplateMetadataAsync(string workspaceFolderPath, TranslationMetadataDTO templateDependencies, bool waitForWrite)
		{
			return Channel.AddOrUpdateTemplateMetadataAsync(workspaceFolderPath, templateDependencies, waitForWrite);
		}

		public Task<TranslationMetadataDTO> GetTemplateMetadataAsync(string workspaceFolderPath, string templateFileName)
		{
			return Channel.GetTemplateMetadataAsync(workspaceFolderPath, templateFileName);
		}

		public Task UpdateTemplateTitleAndDescriptionAsync(string workspaceFolderPath, string templateFileName, string templateTitle, string templateDescription)
		{
			return Channel.UpdateTemplateTitleAndDescriptionAsync(workspaceFolderPath, templateFileName, templateTitle, templateDescription);
		}

		public Task CancelTemplateTranslationAsync(string workspaceFolderPath, string templateFileName)
		{
			return Channel.CancelTemplateTranslationAsync(workspaceFolderPath, templateFileName);
		}

		public Task EnableTemplateTranslationAsync(string workspaceFolderPath, string[] templateFileNames, bool retranslate)
		{
			return Channel.EnableTemplateTranslationAsync(workspaceFolderPath, templateFileNames, retranslate);
		}

		public Task DisableTemplateTranslationAsync(string workspaceFolderPath, string templateFileName)
		{
			return Channel.DisableTemplateTranslationAsync(workspaceFolderPath, templateFileName);
		}

		public Task<IEnumerable<string>> GetDependenciesForTemplateAsync(string workspaceFolderPath, string templateFileName)
		{
			return Channel.GetDependenciesForTemplateAsync(workspaceFolderPath, templateFileName);
		}

		public Task<IEnumerable<string>> GetAllUsedInTemplatesAsync(string workspaceFolderPath, IEnumerable<string> templateFileNames)
		{
			return Channel.GetAllUsedInTemplatesAsync(workspaceFolderPath, templateFileNames);
		}

		public Task<ComponentDependencyDTO> GetComponentDependenciesAsync(string workspaceFolderPath, List<ComponentIdentifierDTO> components)
		{
			return Channel.GetComponentDependenciesAsync(workspaceFolderPath, components);
		}

		public Task<IEnumerable<string>> GetComponentTemplateDependenciesAsync(string workspaceFolderPath, List<ComponentIdentifierDTO> components, IEnumerable<string> excludedTemplates)
		{
			return Channel.GetComponentTemplateDependenciesAsync(workspaceFolderPath, components, excludedTemplates);
		}

		public Task<PackageCreationStatus> BeginPackageCreationAsync(string workspaceFolderPath, List<string> templateFileNames)
		{
			// Only the returned PackageCreationStatus comes back, and no job id is stored here, so
			// the caller must supply the jobId for the status, cancel and end calls itself.
			return Channel.BeginPackageCreationAsync(workspaceFolderPath, templateFileNames);
		}

		public Task<PackageCreationStatus> GetPackageCreationStatusAsync(string workspaceFolderPath, string jobId)
		{
			return Channel.GetPackageCreationStatusAsync(workspaceFolderPath, jobId);
		}

		public Task CancelPackageCreationAsync(string workspaceFolderPath, string jobId)
		{
			return Channel.CancelPackageCreationAsync(workspaceFolderPath, jobId);
		}

		public Task EndPackageCreationAsync(string workspaceFolderPath, string jobId)
		{
			return Channel.EndPackageCreationAsync(workspaceFolderPath, jobId);
		}

		public Task RefreshWorkspaceDatabaseAsync(string workspaceFolderPath, bool forceDatabaseRebuild)
		{
			return Channel.RefreshWorkspaceDatabaseAsync(workspaceFolderPath, forceDatabaseRebuild);
		}

	}
}
