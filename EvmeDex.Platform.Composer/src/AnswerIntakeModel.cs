using System.Collections.Immutable;

using EvmeDex.Platform.Content;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Developer;

namespace EvmeDex.Platform.Composer
{
	/// <summary>
	/// The model of an open answer intake template. The template holds no fields: what it saves are
	/// its properties and its component file, and its interview is translated from its interview
	/// component by the template translation service, with which the base registers the model while open.
	/// </summary>
	internal sealed class AnswerIntakeModel : TemplateModelBase, IAnswerIntakeModel
	{
		internal AnswerIntakeModel(ITemplateRepositoryContext templateRepositoryContext, ITemplateTranslationService templateTranslationService,
			ISchedulerProvider schedulerProvider)
			: base(templateRepositoryContext, templateTranslationService, schedulerProvider)
		{
		}

		public override bool SupportsImages => false;

		public override bool SupportsRichFormats => false;

		/// <summary>The read-only state is the repository context's and does not change while open.</summary>
		public override bool IsReadOnly => TemplateRepositoryContext.IsReadOnly;

		/// <summary>The template is modified when its properties or its components are.</summary>
		public override bool IsTemplateFileModified => TemplateRepositoryContext.IsModified || (ComponentRepositoryContext?.IsModified ?? false);

		/// <summary>The template file of an answer intake is its properties and its component file.</summary>
		protected override void WriteTemplateFile()
		{
			TemplateRepositoryContext.SaveChanges();
			ComponentRepositoryContext?.SaveChanges();
		}

		/// <summary>An answer intake template has no fields for the translation to read.</summary>
		protected override IImmutableList<TemplateField> GetFieldSnapshot() => ImmutableList<TemplateField>.Empty;

		/// <summary>
		/// An answer intake template has no fields that could name a component or a template: its parse
		/// item is its interview, as its translation parses it, so a find/replace renames the components
		/// its properties name (the custom interview); the references in its components are replaced in
		/// the component file.
		/// </summary>
		protected override CParseItem CreateParseItem() => new InterviewParseItem(TemplateFilePath, TemplateRepositoryContext);

		/// <summary>
		/// The template has no text whose edits could be grouped; its components keep their own undo.
		/// </summary>
		public override void BeginUndoGroup(string undoGroupName)
		{
		}

		public override void EndUndoGroup()
		{
		}
	}
}
