/*
 * Gives a minimal view of a template for translation: its repository contexts, a save call that
 * returns a bool, an immutable snapshot of its template fields, and settable translation metadata.
 */
#region

using System.Collections.Generic;
using System.Collections.Immutable;

using EvmeDex.Platform.Content;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Parser;

#endregion

namespace EvmeDex.Platform.Views.Developer
{
	public interface ITranslationTemplateModel
	{
		ITemplateRepositoryContext TemplateRepositoryContext { get; }
		IComponentRepositoryContext ComponentRepositoryContext { get; }
		bool SaveTemplateFile();
		IImmutableList<TemplateField> GetTemplateFieldSnapshot();
		IEnumerable<TranslationMetadata> TranslationMetadata { get; set; }
	}
}
