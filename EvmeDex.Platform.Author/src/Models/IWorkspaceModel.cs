/*
 * Contract for an open workspace that adds disposal to the packaging model. It exposes the
 * workspace properties and the content and source-control repositories. It raises events when
 * templates are added, updated or deleted and when the repository or properties change. It also
 * offers async operations on templates, imports, properties and the database.
 */
using EvmeDex.Platform.Components;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvmeDex.Platform.Author.Files;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.SourceControl;
using EvmeDex.Platform.WorkspaceServices.DataTransferObjects;

namespace EvmeDex.Platform.Author.Models
{
    public interface IWorkspaceModel : IPackageTemplatesModel, IDisposable
    {
        string WorkspaceName { get; }
        AuthorWorkspaceProperties WorkspaceProperties { get; }
        IContentRepository ContentRepository { get; }
        /// <summary>
        /// Settable; RaiseSourceRepositoryChanged lets callers raise SourceRepositoryChanged
        /// explicitly.
        /// </summary>
        ISourceControlRepository SourceRepository { get; set; }

        event EventHandler<TemplateInfoDTO> TemplateAdded;
        event EventHandler<TemplateInfoDTO> TemplateUpdated;
        /// <summary>
        /// A deletion carries only a string, not a template DTO.
        /// </summary>
        event EventHandler<string> TemplateDeleted;
        event EventHandler SourceRepositoryChanged;
        event EventHandler WorkspacePropertiesChanged;

        Task<TemplateDetailsDTO> GetTemplateDetailsAsync(string templateFilePath);
        Task<TemplateDeletionResultDTO> GetTemplateDetailsFilteredForDeletionAsync(IEnumerable<string> templateFilePaths);
        Task<IEnumerable<TemplateInfoDTO>> GetTemplateListAsync();
        void RaiseSourceRepositoryChanged();
        bool IsTemplateLocked(string templateFileName);

        Task RemoveWorkspaceFilesAsync(IEnumerable<string> fileNames);
        Task GotoErrorAsync(ParserStackEntry parserStackEntry);

        Task EditComponentFileAsync(string templateFileName);

        Task<TemplateProperties> ReadTemplatePropertiesAsync(string templateFileName);
        Task WriteTemplatePropertiesAsync(string templateFileName, TemplateProperties properties);

        Task RefreshWorkspacePropertiesAsync();
        /// <summary>
        /// The returned handle is IDisposable, and the caller must dispose it to release the
        /// properties file.
        /// </summary>
        Task<IWorkspacePropertiesFile> EditWorkspacePropertiesAsync();
        Task<string> ImportFilesAsync(IEnumerable<string> filePaths);
        Task RefreshDatabaseAsync(bool forceRebuild);
        /// <summary>
        /// The upload destination is read and written here as a plain string, while the upload
        /// methods take an UploadDestination.
        /// </summary>
        string GetCurrentUploadDestination();
        void SetCurrentUploadDestination(string destination);
        Task<IEnumerable<string>> GetAllUsedInTemplatesAsync(IEnumerable<string> selectedTemplates);
    }
}
