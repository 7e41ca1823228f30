using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using EvmeDex.Platform.Content;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Views.Developer;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;

namespace EvmeDex.Platform.Composer
{
	/// <summary>
	/// The model of an open answer intake template. The template holds no fields: what it saves are
	/// its properties and its component file, and its interview is translated from its interview
	/// component by the template translation service, with which the model is registered while open.
	/// </summary>
	internal sealed class AnswerIntakeModel : IAnswerIntakeModel, ITranslationTemplateModel
	{
		private readonly ITemplateTranslationService _templateTranslationService;
		private IEnumerable<TranslationMetadata> _translationMetadata = Enumerable.Empty<TranslationMetadata>();
		private bool _disposed;

		internal AnswerIntakeModel(ITemplateRepositoryContext templateRepositoryContext, ITemplateTranslationService templateTranslationService,
			ISchedulerProvider schedulerProvider)
		{
			TemplateRepositoryContext = templateRepositoryContext ?? throw new ArgumentNullException(nameof(templateRepositoryContext));
			_templateTranslationService = templateTranslationService ?? throw new ArgumentNullException(nameof(templateTranslationService));
			// The model has no background work of its own: the translation service schedules the interview's.
			if (schedulerProvider == null) throw new ArgumentNullException(nameof(schedulerProvider));
			TemplateTracker = _templateTranslationService.Add(this);
		}

		#region Events

		public event EventHandler<IBeforeCloseEventArgs> BeforeClose;
		public event EventHandler<IBeforeSaveEventArgs> BeforeSave;
		public event EventHandler AfterSave;
		public event EventHandler BeginProgramaticSave;
		public event EventHandler EndProgramaticSave;
		public event EventHandler<TranslationMetadataEventArgs> TranslationMetadataUpdated;

		/// <summary>The read-only state is the repository context's and does not change while open.</summary>
		public event EventHandler IsReadOnlyChanged
		{
			add { }
			remove { }
		}

		#endregion

		#region Properties

		public string TemplateFilePath => TemplateRepositoryContext.FilePath;

		public string WorkspaceFolderPath => Path.GetDirectoryName(TemplateFilePath);

		public ITemplateRepositoryContext TemplateRepositoryContext { get; }

		public IComponentRepositoryContext ComponentRepositoryContext => TemplateRepositoryContext.ComponentRepositoryContext;

		public IEnumerable<TranslationMetadata> TranslationMetadata
		{
			get { return _translationMetadata; }
			set
			{
				_translationMetadata = value ?? Enumerable.Empty<TranslationMetadata>();
				TranslationMetadataUpdated?.Invoke(this, new TranslationMetadataEventArgs(TemplateFilePath, _translationMetadata));
			}
		}

		public TemplateTracker TemplateTracker { get; }

		public bool SupportsImages => false;

		public bool SupportsRichFormats => false;

		public bool IsReadOnly => TemplateRepositoryContext.IsReadOnly;

		/// <summary>The template is modified when its properties or its components are.</summary>
		public bool IsTemplateFileModified => TemplateRepositoryContext.IsModified || (ComponentRepositoryContext?.IsModified ?? false);

		#endregion

		#region Methods

		public void RaiseBeforeSave(IBeforeSaveEventArgs eventArgs) => BeforeSave?.Invoke(this, eventArgs);

		public void RaiseAfterSave() => AfterSave?.Invoke(this, EventArgs.Empty);

		public void RaiseBeforeClose(IBeforeCloseEventArgs eventArgs) => BeforeClose?.Invoke(this, eventArgs);

		public void DoInitialInterviewUpdate() => _templateTranslationService.DoInitialUpdate(TemplateFilePath);

		public Task<bool> PrepareTestFilesAsync() => _templateTranslationService.PrepareTestFilesAsync(TemplateFilePath);

		/// <summary>An answer intake template has no fields for the translation to read.</summary>
		public IImmutableList<TemplateField> GetTemplateFieldSnapshot() => ImmutableList<TemplateField>.Empty;

		/// <summary>Saves the template's properties and components; false when a BeforeSave subscriber cancels.</summary>
		public bool SaveTemplateAndRelatedFiles()
		{
			if (!StartSave())
				return false;
			try
			{
				SaveTemplateFile();
				SaveTemplateRelatedFiles();
			}
			finally
			{
				EndProgramaticSave?.Invoke(this, EventArgs.Empty);
			}
			RaiseAfterSave();
			return true;
		}

		public async Task<bool> SaveTemplateAndRelatedFilesAsync(IProgress<string> progress = null)
		{
			if (!StartSave())
				return false;
			try
			{
				await TemplateRepositoryContext.SaveChangesAsync();
				if (ComponentRepositoryContext != null)
					await ComponentRepositoryContext.SaveChangesAsync();
				await SaveTemplateRelatedFilesAsync();
			}
			finally
			{
				EndProgramaticSave?.Invoke(this, EventArgs.Empty);
			}
			RaiseAfterSave();
			return true;
		}

		/// <summary>Asks the BeforeSave subscribers; unless one cancels, the programmatic save begins.</summary>
		private bool StartSave()
		{
			var args = new BeforeSaveEventArgs();
			RaiseBeforeSave(args);
			if (args.Cancel)
				return false;
			BeginProgramaticSave?.Invoke(this, EventArgs.Empty);
			return true;
		}

		/// <summary>The template file of an answer intake is its properties and its component file.</summary>
		public bool SaveTemplateFile()
		{
			TemplateRepositoryContext.SaveChanges();
			ComponentRepositoryContext?.SaveChanges();
			return true;
		}

		public void SaveTemplateRelatedFiles() => _templateTranslationService.SaveTemplateRelatedFiles(TemplateFilePath);

		public Task SaveTemplateRelatedFilesAsync() => _templateTranslationService.SaveTemplateRelatedFilesAsync(TemplateFilePath);

		public string WriteRecoveryComponentFile() => ComponentRepositoryContext.WriteRecoveryComponentFile();

		/// <summary>
		/// The template has no text whose edits could be grouped; its components keep their own undo.
		/// </summary>
		public void BeginUndoGroup(string undoGroupName)
		{
		}

		public void EndUndoGroup()
		{
		}

		/// <summary>
		/// An answer intake template has no fields that could name a component or a template, so
		/// there is nothing to replace in it; the references in its components are replaced in the
		/// component file.
		/// </summary>
		public FindReplaceRefsResult FindReplaceReferences(FindReplaceNameList findReplaceNameList, FindReplaceTmplList findReplaceTmplList,
			string parentComponentName, bool convertMultipleChoice, bool createTextVar, bool readOnly)
		{
			return new FindReplaceRefsResult(TemplateFilePath);
		}

		public void Dispose()
		{
			if (_disposed)
				return;
			_disposed = true;
			_templateTranslationService.Remove(this);
		}

		#endregion
	}
}
