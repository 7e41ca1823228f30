/*
 * Extends the general template-creation service with Word-specific asynchronous operations that
 * build a template from a Word range, an existing file or a start/end position pair, and save a
 * template context to a new path.
 */
using System.Threading.Tasks;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using Word = Microsoft.Office.Interop.Word;

namespace EvmeDex.Platform.WordAddIn
{
	internal interface IWordCreateTemplateService : ICreateTemplateService
	{
		/// <summary>
		/// Only this method hands back the created Word document, and makeVisible defaults to true.
		/// </summary>
		Task<Word.Document> CreateTemplateFromRangeAsync(string workspaceFolderPath, string templateFileName, TemplateProperties templateProperties, Word.Range basedOnRange, bool makeVisible = true);
		Task CreateTemplateFromFileAsync(string workspaceFolderPath, string templateFileName, TemplateProperties templateProperties, string basedOnFileName);
		Task CreateInsertedTemplateAsync(string workspaceFolderPath, string templateFileName, TemplateProperties templateProperties, int rangeStart, int rangeEnd);
		Task SaveTemplateAsAsync(string saveAsFilePath, ITemplateRepositoryContext templateContext);
	}
}
