/*
 * Extends the shared template-creation service with a lookup of open Word documents and one async
 * creator per template kind. Each creator writes into a workspace folder under a file name, with
 * the given properties.
 */
using System.Threading.Tasks;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Author.Services
{
    public interface IAuthorCreateTemplateService : ICreateTemplateService
    {
        Task<string[]> GetOpenWordDocumentsAsync();
        Task CreateWordTemplateAsync(string workspaceFolderPath, string templateFileName, TemplateProperties templateProperties, string basedOnFilePath);
        Task CreateFormTemplateAsync(string workspaceFolderPath, string templateFileName, TemplateProperties templateProperties, string basedOnFilePath);
        Task CreatePlainTextTemplateAsync(string workspaceFolderPath, string templateFileName, TemplateProperties templateProperties, string basedOnFilePath);
        /// <summary>
        /// Unlike the other creators, this one takes no base file.
        /// </summary>
        Task CreateIntakeTemplateAsync(string workspaceFolderPath, string templateFileName, TemplateProperties templateProperties);
    }
}
