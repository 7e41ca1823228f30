/*
 * Exposes, as a WCF service, the tracking operations for templates in a workspace folder and test
 * assembly sessions for them. Each workspace operation first checks the folder path, usually the
 * template file names too, and that LocalDB is installed. It then takes a started WorkspaceManager
 * from WorkspaceLocator and hands the work to it or to its TrackingDatabase. The class is also an
 * IServiceBehavior that adds itself as an error handler on every channel dispatcher, so unhandled
 * exceptions are logged. Assembly sessions go through the injected session manager, and interview
 * links are built from the local web service URL.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using EvmeDex.Platform;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EvmeDex.Core;
using EvmeDex.Core.Models;
using EvmeDex.Core.Types;
using EvmeDex.Platform.Database;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.WorkspaceServices.Contracts;
using EvmeDex.Platform.WorkspaceServices.DataTransferObjects;

namespace EvmeDex.Platform.WorkspaceServices
{
    /// <summary>
    /// Single instance with Multiple concurrency means one object serves every call at the same
    /// time, so fields must hold only what the constructor sets. IncludeExceptionDetailInFaults
    /// sends exception details to clients in faults.
    /// </summary>
    [ServiceBehavior(
        InstanceContextMode = InstanceContextMode.Single,
        ConcurrencyMode = ConcurrencyMode.Multiple,
        IncludeExceptionDetailInFaults = true)]
    public class TemplateService : ITemplateComponentTrackingService, IServiceBehavior, IErrorHandler , ITestAssemblyManagementService
    {
        /// <summary>
        /// Set only in the constructor, which rejects null; every assembly-session method depends
        /// on it.
        /// </summary>
        private IAssemblySessionManager<TestMainTemplatePath> _assemblySessionManager;
        /// <summary>
        /// Base URI that the relative interview path in CreateAssemblySessionAsync is resolved
        /// against.
        /// </summary>
        private readonly Uri _localWebServiceUrl;

        public async Task RemoveFileAsync(string workspaceFolderPath, string fileName)
        {
            ValidateWorkspaceFolderPath(workspaceFolderPath);
            CheckIfDBInstalled();
            // Both null and empty names raise ArgumentNullException. The name is not passed
            // through ValidateTemplateFileName, unlike the template-specific methods.
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }
            // GetWorkspaceManagerAsync creates the manager on first use and awaits its StartAsync
            // on every lookup, so any call here can start the workspace.
            var workspaceManager = await WorkspaceLocator.GetWorkspaceManagerAsync(workspaceFolderPath);
            await workspaceManager.RemoveFileAsync(fileName);
        }

        public async Task AddOrUpdateTemplateMetadataAsync(
            string workspaceFolderPath,
            EvmeDex.Platform.Parser.TranslationMetadataDTO templateDTO,
            bool waitForWrite)
        {
            // The null check comes before path validation because the file name to validate is
            // read from this DTO.
            if (templateDTO == null)
            {
                throw new ArgumentNullException(nameof(templateDTO));
            }
            ValidateWorkspaceFolderPath(workspaceFolderPath);
            // Only the file-name part of TemplateFilePath is checked against the workspace folder;
            // any directory part of the DTO path is ignored by this check.
            ValidateTemplateFileName(
                workspaceFolderPath,
                Path.GetFileName(templateDTO.TemplateFilePath));
            CheckIfDBInstalled();

            var workspace = await WorkspaceLocator.GetWorkspaceManagerAsync(workspaceFolderPath);
            // Without waitForWrite the metadata is only queued, and the call returns before
            // anything reaches the database.
            if (!waitForWrite)
            {
                await workspace.QueueTemplateMetadataWriteAsync(templateDTO);
                return;
            }

            // The disposable from WaitForDBWriteAsync is held for the whole write, and the using
            // block releases it even if the write throws.
            using (await workspace.WaitForDBWriteAsync())
            {
                await workspace.TrackingDatabase.AddOrUpdateTemplateMetadataAsync(templateDTO, WorkspaceManager.EvmeDexVersion, CancellationToken.None);
            }
        }

        public async Task<EvmeDex.Platform.Parser.TranslationMetadataDTO> GetTemplateMetadataAsync(
            string workspaceFolderPath,
            string templateFileName)
        {
            ValidateWorkspaceFolderPath(workspaceFolderPath);
            ValidateTemplateFileName(workspaceFolderPath, templateFileName);
            CheckIfDBInstalled();

            var workspace = await WorkspaceLocator.GetWorkspaceManagerAsync(workspaceFolderPath);

            // Asks for full metadata including translation completeness and gives no cancellation
            // token.
            return await workspace.GetTemplateMetadataAsync(templateFileName, skipTranslationCompleteness:false, default(CancellationToken));
        }

        public async Task CancelTemplateTranslationAsync(
            string workspaceFolderPath,
            string templateFileName)
        {
            ValidateWorkspaceFolderPath(workspaceFolderPath);
            ValidateTemplateFileName(workspaceFolderPath, templateFileName);
            CheckIfDBInstalled();

            var workspace = await WorkspaceLocator.GetWorkspaceManagerAsync(workspaceFolderPath);

            // A cancellation raised while cancelling the translation is swallowed, so the caller
            // sees normal completion. Any other exception still reaches the client.
            try
            {
                await workspace.CancelTemplateTranslationAsync(templateFileName);
            }
            catch (OperationCanceledException)
            {
            }
        }

        public async Task EnableTemplateTranslationAsync(
            string workspaceFolderPath,
            string[] templateFileNames,
            bool retranslate)
        {
            ValidateWorkspaceFolderPath(workspaceFolderPath);
            CheckIfDBInstalled();

            var workspace = await WorkspaceLocator.GetWorkspaceManagerAsync(workspaceFolderPath);

            // The call is synchronous. The file names are not validated in this method; the array
            // is handed to the workspace as given.
            workspace.EnableTemplateTranslations(templateFileNames, retranslate);
        }

        public async Task DisableTemplateTranslationAsync(
            string workspaceFolderPath,
            string templateFileName)
        {
            ValidateWorkspaceFolderPath(workspaceFolderPath);
            CheckIfDBInstalled();

            var workspace = await WorkspaceLocator.GetWorkspaceManagerAsync(workspaceFolderPath);
            // As in CancelTemplateTranslationAsync, OperationCanceledException is treated as
            // success.
            try
            {
                await workspace.DisableTemplateTranslationAsync(templateFileName);
            }
            catch (OperationCanceledException)
            {
            }
        }



        public async Task<IEnumerable<string>> GetDependenciesForTemplateAsync(
            string workspaceFolderPath,
            string templateFileName)
        {
            ValidateWorkspaceFolderPath(workspaceFolderPath);
            ValidateTemplateFileName(workspaceFolderPath, templateFileName);
            CheckIfDBInstalled();

            var workspace = await WorkspaceLocator.GetWorkspaceManagerAsync(workspaceFolderPath);
            
            // The query runs synchronously; only the workspace lookup is awaited.
            return workspace.TrackingDatabase.GetDependenciesForTemplate(templateFileName);
        }
        public async Task<IEnumerable<string>> GetAllUsedInTemplatesAsync(
            string workspaceFolderPath,
            IEnumerable<string> templateFileNames)
        {
            ValidateWorkspaceFolderPath(workspaceFolderPath);
            CheckIfDBInstalled();

            var workspace = await WorkspaceLocator.GetWorkspaceManagerAsync(workspaceFolderPath);

            // Passes the whole list in one query rather than one query per name.
            return await workspace.TrackingDatabase.GetAllDependentTemplatesAsync(templateFileNames, CancellationToken.None);
        }

        public async Task<IEnumerable<TemplateInfoDTO>> GetTemplateListAsync(
            string workspaceFolderPath)
        {
            ValidateWorkspaceFolderPath(workspaceFolderPath);
            CheckIfDBInstalled();

            var workspace = await WorkspaceLocator.GetWorkspaceManagerAsync(workspaceFolderPath);
            return await workspace.TrackingDatabase.GetTemplateListAsync();
        }

        public async Task<TemplateDetailsDTO> GetTemplateDetailsAsync(
            string workspaceFolderPath,
            string templateFileName)
        {
            ValidateWorkspaceFolderPath(workspaceFolderPath);

            // An invalid file name yields null instead of an InvalidTemplateFault. Any exception
            // from the check is caught, but path and LocalDB failures still throw.
            try
            {
                ValidateTemplateFileName(workspaceFolderPath, templateFileName);
            }
            catch(Exception)
            {
                return null;
            }

            CheckIfDBInstalled();

            var workspace = await WorkspaceLocator.GetWorkspaceManagerAsync(workspaceFolderPath);
            
            return await workspace.TrackingDatabase.GetTemplateDetailsAsync(templateFileName);
        }

        public async Task<TemplateDeletionResultDTO> GetTemplateDetailsFilteredForDeleteAsync(
            string workspaceFolderPath,
            string[] templateFileNames)
        {
            if (templateFileNames == null)
            {
                throw new ArgumentNullException(nameof(templateFileNames));
            }

            ValidateWorkspaceFolderPath(workspaceFolderPath);

            // Every name is validated before the database is touched. The first invalid name
            // throws and aborts the whole request.
            foreach (string templateFileName in templateFileNames)
            {
                ValidateTemplateFileName(workspaceFolderPath, templateFileName);
            }
                
            CheckIfDBInstalled();

            var workspace = await WorkspaceLocator.GetWorkspaceManagerAsync(workspaceFolderPath);

            return await workspace.TrackingDatabase.GetTemplateDetailsFilteredForDeleteAsync(templateFileNames);
        }

        public async Task UpdateTemplateTitleAndDescriptionAsync(
            string workspaceFolderPath,
            string templateFileName,
            string templateTitle,
            string templateDescription)
        {
            ValidateWorkspaceFolderPath(workspaceFolderPath);
            ValidateTemplateFileName(workspaceFolderPath, templateFileName);
            CheckIfDBInstalled();
            // The title and description are checked after the workspace checks, so a bad path is
            // reported before a null title.
            if (templateTitle == null)
            {
                throw new ArgumentNullException(nameof(templateTitle));
            }
            if (templateDescription == null)
            {
                throw new ArgumentNullException(nameof(templateDescription));
            }
            var workspace = await WorkspaceLocator.GetWorkspaceManagerAsync(workspaceFolderPath);
            await workspace.TrackingDatabase.UpdateTemplateTitleAndDescriptionAsync(templateFileName, templateTitle, templateDescription);
        }

        public async Task<ComponentDependencyDTO> GetComponentDependenciesAsync(
            string workspaceFolderPath,
            List<ComponentIdentifierDTO> components)
        {
            ValidateWorkspaceFolderPath(workspaceFolderPath);
            CheckIfDBInstalled();

            if (components == null)
            {
                throw new ArgumentNullException(paramName: nameof(components));
            }

            var workspace = await WorkspaceLocator.GetWorkspaceManagerAsync(workspaceFolderPath);

            // Both lists start empty, so an empty component list returns two empty lists rather
            // than nulls.
            var results = new ComponentDependencyDTO
            {
                TemplateDependencies = new List<string>(),
                ComponentDependencies = new List<ComponentIdentifierDTO>()
            };

            // Runs one database query per component, in sequence, and merges the results.
            foreach (var component in components)
            {
                var dependencies = await workspace.TrackingDatabase.GetComponentDependenciesAsync(component);
                results.TemplateDependencies.AddRange(dependencies.TemplateDependencies);
                results.ComponentDependencies.AddRange(dependencies.ComponentDependencies);
            }

            // Distinct keeps the first occurrence in order. If two components yield "A.docx" and
            // "a.DOCX", only "A.docx" remains.
            results.TemplateDependencies =
                results.TemplateDependencies.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            // Duplicate components are removed using ComponentIdentifierDTOComparer's definition
            // of equality.
            results.ComponentDependencies =
                results.ComponentDependencies.Distinct(new ComponentIdentifierDTOComparer()).ToList();

            return results;
        }

        public async Task<IEnumerable<string>> GetComponentTemplateDependenciesAsync(
            string workspaceFolderPath,
            List<ComponentIdentifierDTO> components,
            IEnumerable<string> excludedTemplates)
        {
            ValidateWorkspaceFolderPath(workspaceFolderPath);
            CheckIfDBInstalled();

            if (components == null)
            {
                throw new ArgumentNullException(paramName: nameof(components));
            }

            var workspace = await WorkspaceLocator.GetWorkspaceManagerAsync(workspaceFolderPath);

            var results = new List<string>();

            // The same excludedTemplates are applied to each per-component query. The merged names
            // are then de-duplicated case-insensitively, in first-seen order.
            foreach (var component in components)
            {
                var dependencies = await workspace.TrackingDatabase
                    .GetComponentTemplateDependenciesAsync(component, excludedTemplates);
                results.AddRange(dependencies);
            }

            return results.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        public async Task<PackageCreationStatus> BeginPackageCreationAsync(
            string workspaceFolderPath,
            List<string> templateFileNames)
        {
            if (templateFileNames == null)
            {
                throw new ArgumentNullException(nameof(templateFileNames));
            }
            ValidateWorkspaceFolderPath(workspaceFolderPath);
            // Every name must pass validation before the job starts. The returned status is what
            // later Get, Cancel and End calls are paired with through a job id.
            foreach (string templateFileName in templateFileNames)
            {
                ValidateTemplateFileName(workspaceFolderPath, templateFileName);
            }
            CheckIfDBInstalled();

            var workspace = await WorkspaceLocator.GetWorkspaceManagerAsync(workspaceFolderPath);
            return workspace.BeginPackageCreation(templateFileNames);
        }

        public async Task<PackageCreationStatus> GetPackageCreationStatusAsync(
            string workspaceFolderPath,
            string jobId)
        {
            ValidateWorkspaceFolderPath(workspaceFolderPath);

            CheckIfDBInstalled();

            var workspace = await WorkspaceLocator.GetWorkspaceManagerAsync(workspaceFolderPath);
            // The jobId is passed to the workspace unchecked; only the workspace path is validated
            // here.
            return workspace.GetPackageCreationStatus(jobId);
        }

        public async Task CancelPackageCreationAsync(
            string workspaceFolderPath,
            string jobId)
        {
            ValidateWorkspaceFolderPath(workspaceFolderPath);
            CheckIfDBInstalled();

            var workspaceManager = await WorkspaceLocator.GetWorkspaceManagerAsync(workspaceFolderPath);
            workspaceManager.CancelPackageCreation(jobId);
        }

        public async Task EndPackageCreationAsync(
            string workspaceFolderPath,
            string jobId)
        {
            ValidateWorkspaceFolderPath(workspaceFolderPath);
            CheckIfDBInstalled();

            var workspace = await WorkspaceLocator.GetWorkspaceManagerAsync(workspaceFolderPath);
            // Unlike CancelPackageCreation, ending a job is awaited, so faults from finishing it
            // reach the caller.
            await workspace.EndPackageCreation(jobId);
        }

        public async Task RefreshWorkspaceDatabaseAsync(
            string workspaceFolderPath,
            bool forceDatabaseRebuild)
        {
            ValidateWorkspaceFolderPath(workspaceFolderPath);
            CheckIfDBInstalled();

            var workspace = await WorkspaceLocator.GetWorkspaceManagerAsync(workspaceFolderPath);
            // forceDatabaseRebuild is passed straight to the workspace's reconcile step.
            await workspace.ReconcileWorkspaceAsync(forceDatabaseRebuild);
        }

        /// <summary>
        /// The checks run in order: path length, then existence, then workspace config. Each
        /// failure throws a different exception type or message, and a too-long path is rejected
        /// before the file system is touched.
        /// </summary>
        private void ValidateWorkspaceFolderPath(string workspaceFolderPath)
        {
            if (!AuthorWorkspaceUtilities.IsWorkspaceFolderPathLengthValid(workspaceFolderPath, out var errorMessage))
            {
                throw new ArgumentException(errorMessage, paramName: nameof(workspaceFolderPath));
            }

            if (!Directory.Exists(workspaceFolderPath))
            {
                throw new Exception($"Workspace folder '{workspaceFolderPath}' does not exist.");
            }

            if (!AuthorWorkspaceUtilities.WorkspaceConfigExists(workspaceFolderPath))
            {
                // The message comes from the resource template formatted with the path.
                throw new Exception(string.Format(Properties.Resources.InvalidWorkspaceMessage, workspaceFolderPath));
            }
        }

        /// <summary>
        /// Path.Combine throws ArgumentNullException for a null name. If the name is a rooted path,
        /// Path.Combine returns it alone, so the check then applies to that path instead of one
        /// inside the workspace.
        /// </summary>
        private void ValidateTemplateFileName(string workspaceFolderPath, string templateFileName)
        {
            var filePath = Path.Combine(workspaceFolderPath, templateFileName);
            if (!AuthorWorkspaceUtilities.IsTemplateFilePathValid(filePath, out var invalidFileFolderMessage))
            {
                // A typed FaultException<InvalidTemplateFault> reaches WCF clients as a declared
                // fault carrying the file name and the reason.
                throw new FaultException<InvalidTemplateFault>(new InvalidTemplateFault
                {
                    FileName = templateFileName,
                    Message = invalidFileFolderMessage
                });
            }
        }

        private void CheckIfDBInstalled()
        {
            // Every workspace operation calls this before getting the workspace manager, so a
            // missing LocalDB fails before any workspace is started.
            if (!Database.Database.IsLocalDBInstalled())
            {
                throw new Exception("Microsoft LocalDB is not installed.");
            }
        }

        #region ITestAssemblyManagementService
        public TemplateService(
            IAssemblySessionManager<TestMainTemplatePath> assemblySessionManager,
            Uri localWebServiceUrl)
        {
            // Both dependencies are required. Null throws here rather than failing later inside a
            // session call.
            _assemblySessionManager = assemblySessionManager ?? throw new ArgumentNullException(nameof(assemblySessionManager));
            _localWebServiceUrl = localWebServiceUrl ?? throw new ArgumentNullException(nameof(localWebServiceUrl));
        }

        /// <summary>
        /// Nothing is added to the binding parameters; only ApplyDispatchBehavior does work in this
        /// behavior.
        /// </summary>
        public void AddBindingParameters(
            ServiceDescription serviceDescription,
            ServiceHostBase serviceHostBase,
            Collection<ServiceEndpoint> endpoints,
            BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(
            ServiceDescription serviceDescription,
            ServiceHostBase serviceHostBase)
        {
            foreach (var dispatcherObject in serviceHostBase.ChannelDispatchers)
            {
                // The cast expects each dispatcher to be a ChannelDispatcher; any other type would
                // raise InvalidCastException.
                var dispatcher = (ChannelDispatcher)dispatcherObject;
                // Registering this instance makes HandleError run for each unhandled exception on
                // every endpoint.
                dispatcher.ErrorHandlers.Add(this);
            }
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }

        public bool HandleError(Exception ex)
        {
            Logger.Log.Exception(ex);
            // Returning false tells WCF the error was not handled, so its default handling still
            // happens after logging.
            return false;
        }

        /// <summary>
        /// Leaves the fault untouched, so the client gets whatever fault WCF already built.
        /// </summary>
        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
        }

        public async Task<CreateAssemblySessionResultDTO> CreateAssemblySessionAsync(
            string workspaceFolderPath,
            string templateFileName,
            string answers,
            bool presentInterview)
        {
            // Does not call CheckIfDBInstalled or ValidateTemplateFileName. The file only has to
            // exist under the workspace folder.
            ValidateWorkspaceFolderPath(workspaceFolderPath);   
            // Null gives ArgumentNullException, and an empty or whitespace-only name gives
            // ArgumentException. The null check must come first to keep that split.
            if (templateFileName == null)
            {
                throw new ArgumentNullException(nameof(templateFileName));
            }
            if (string.IsNullOrWhiteSpace(templateFileName))
            {
                throw new ArgumentException("Template file name cannot be only whitespace", nameof(templateFileName));
            }
            if (!File.Exists(Path.Combine(workspaceFolderPath, templateFileName)))
            {
                throw new ArgumentException("Template file does not exist", nameof(templateFileName));
            }
            var mainTemplatePath = new TestMainTemplatePath(
                workspaceFolderPath,
                templateFileName);

            // The session is created with no extra argument in the third position and a 30-minute
            // span in its options. presentInterview is passed through to the session options.
            var sessionID = await _assemblySessionManager.CreateSessionAsync(mainTemplatePath,answers,null,new SessionOptionsDTO(presentInterview,true,TimeSpan.FromMinutes(30)));

            // An interview URL is returned only when an interview is to be shown. The relative
            // path follows Uri resolution rules, so a base URL without a trailing slash loses its
            // last path segment.
            return presentInterview ? 
            new CreateAssemblySessionResultDTO
            {
                SessionID = sessionID,
                InterviewUrl = new Uri(_localWebServiceUrl, $"hd/GetInterview?sessionID={sessionID}"),
            }
            : new CreateAssemblySessionResultDTO
            {
                SessionID = sessionID,
            };
            
        }

        /// <summary>
        /// Not async: the session manager's task is returned directly, and the null check throws
        /// synchronously.
        /// </summary>
        public Task DestroyAssemblySessionAsync(string sessionID)
        {
            if (sessionID == null)
            {
                throw new ArgumentNullException(nameof(sessionID));
            }
            return _assemblySessionManager.DestroySessionAsync(sessionID);
        }

        public async Task<string> GetAnswersAsync(string sessionId)
        {
            if (sessionId == null)
            {
                throw new ArgumentNullException(nameof(sessionId));
            }
            var stream = await _assemblySessionManager.GetAnswersAsync(sessionId);

            // A null answers stream from the session manager becomes a null result, not an empty
            // string.
            if (stream == null)
            {
                return null;
            }

            // The answers are read as text, re-encoded as UTF-8, gzip-compressed and returned as
            // Base64. Disposing the reader also disposes the stream it read.
            using (var reader = new StreamReader(stream))
            {
                string uncompressedAnswers = await reader.ReadToEndAsync();
                using (var uncompressedStream = new MemoryStream(Encoding.UTF8.GetBytes(uncompressedAnswers)))
                {
                    using (var compressedStream = new MemoryStream())
                    {
                        // The compressor must be disposed before ToArray so the gzip trailer is
                        // written; reading earlier would give truncated data.
                        using (var compressor = new GZipStream(compressedStream, CompressionMode.Compress))
                        {
                            uncompressedStream.CopyTo(compressor);
                        }
                        return Convert.ToBase64String(compressedStream.ToArray());
                    }
                }
            }
        }

        #endregion
    }
}
