/*
 * Manages translation for open template models: Add registers a model and returns its
 * TemplateTracker, and Remove unregisters it. The remaining members act on a template chosen by
 * its file path, covering the initial update, saving related files and preparing test files. The
 * Find lookups return nullable results, so callers must handle a path that has no match.
 */
#region

using System;
using System.Threading.Tasks;

using EvmeDex.Platform.Content;
using EvmeDex.Platform.Parser;

#endregion

namespace EvmeDex.Platform.Views.Developer
{
	public interface ITemplateTranslationService : IComponentTranslationService, IDisposable
	{
		#region template model management
		TemplateTracker Add(ITranslationTemplateModel model);
		void Remove(ITranslationTemplateModel model);
		#endregion

		#region internal/save operations
		void DoInitialUpdate(string templateFilePath);
		void BeginUpdate(string templateFilePath);
		void SaveTemplateRelatedFiles(string templateFilePath);
		Task SaveTemplateRelatedFilesAsync(string templateFilePath);
		Task<bool> PrepareTestFilesAsync(string templateFilePath);
		#endregion

		#region indexer
		ITemplateRepositoryContext? FindTemplateRepositoryContext(string templateFilePath);
		TemplateTracker? FindTemplateTracker(string templateFilePath);
		#endregion
	}
}
