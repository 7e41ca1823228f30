/*
 * Creates a new template file in a workspace folder, optionally filled with text copied from a
 * range of an existing plain-text template model. Template properties and the component repository
 * are created concurrently through the content repository, then the text is written and the files
 * are added to source control when enabled. Any failure rolls back through the helper and
 * rethrows.
 */
using System;
using System.Threading.Tasks;

using EvmeDex.Platform.Content;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Developer;
using EvmeDex.Platform.Views.Developer.Common;

namespace EvmeDex.Platform.Composer
{
	internal class ComposerCreateTemplateService : CreateTemplateService, IComposerCreateTemplateService
	{
		internal ComposerCreateTemplateService(IContentRepository contentRepository)
		{
			this.ContentRepository = contentRepository ?? throw new ArgumentNullException(nameof(contentRepository));
		}

		public async Task CreateInsertedTemplateAsync(string workspaceFolderPath, string templateFileName, TemplateProperties templateProperties,
			PlainTextTemplateModel model, int rangeStart, int rangeEnd)
		{
			var helper = new TemplateCreationHelper(workspaceFolderPath, templateFileName, templateProperties);

			try
			{
				string basedOnText = string.Empty;

				// Text is copied only when a model is given and the range is non-empty; rangeStart
				// 10 with rangeEnd 10 leaves the new file empty.
				if (model != null && (rangeEnd > rangeStart))
				{
					// If the user is copying from an InfoPath or InterviewWeb template,
					// we want to copy it as text including questions.
					basedOnText = model.GetText(model.Selection.CreateNewRange(rangeStart, rangeEnd));
				}

				await Task.WhenAll(this.ContentRepository.CreateTemplatePropertiesAsync(helper.TemplateFilePath, templateProperties),
					this.ContentRepository.CreateComponentRepositoryAsync(helper.TemplateFilePath, templateProperties));

				Util.WriteAllText(helper.TemplateFilePath, basedOnText);

				if (helper.IsSourceControlEnabled)
				{
					helper.AddAllFilesToSourceControl();
				}
			}
			catch
			{
				// The helper rolls back first, then the bare throw rethrows the exception with its
				// original stack trace.
				helper.Rollback();
				throw;
			}
		}

		#region Private Properties

		private IContentRepository ContentRepository { get; }

		#endregion
	}
}
