/*
 * Carries the inputs for a new-template request. The title, repository and template properties are
 * fixed at construction, and the workspace and file choices are settable afterwards.
 */
using System;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Views.Common;

namespace EvmeDex.Platform.Views.Developer
{
	public class NewTemplateRequestContext : RequestContextBase
	{
		public NewTemplateRequestContext(string title, IContentRepository contentRepository, TemplateProperties templateProperties)
		{
			Title = title;
			// A null repository or null template properties throws ArgumentNullException at once,
			// but a null title is accepted.
			ContentRepository = contentRepository ?? throw new ArgumentNullException(nameof(contentRepository));
			TemplateProperties = templateProperties ?? throw new ArgumentNullException(nameof(templateProperties));
		}

		public override string Title { get; }
		public IContentRepository ContentRepository { get; }
		public TemplateProperties TemplateProperties { get; }
		public string WorkspaceFolderPath { get; set; }
		public string TemplateFileName { get; set; }
		public bool UseExistingFile { get; set; }
		public string ExistingFileName { get; set; }
	}
}
