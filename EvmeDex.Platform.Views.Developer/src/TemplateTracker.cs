using EvmeDex.Platform.Components;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Developer.Common;
using System;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Threading.Tasks;

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// Keeps the translation of an open template up to date: the template's properties and fields are
	/// translated against a read-only snapshot of the template, joined with the component file's
	/// translation from its <see cref="ComponentTracker"/>, and composed into the interview.
	/// PartiallyTranslatedTemplate and IncrementallyTranslatedTemplate are announced when a translation
	/// finishes.
	/// </summary>
	public class TemplateTracker : INotifyPropertyChanged, IDisposable
	{
		private readonly TemplatePropertiesTranslator _propertiesTranslator;
		private readonly TemplateFieldTranslator _fieldTranslator;
		private readonly InterviewComposer _interviewComposer;
		private readonly bool _usePrettyFormatting;
		private ComponentTracker _componentTracker;
		private IImmutableList<TemplateField> _templateFields = ImmutableList<TemplateField>.Empty;
		private PartiallyTranslatedTemplate _partiallyTranslatedTemplate;
		private IncrementallyTranslatedTemplate _incrementallyTranslatedTemplate;
		private bool _disposed;

		public TemplateTracker(ITemplateRepositoryContext templateRepositoryContext, TemplatePropertiesTranslator propertiesTranslator,
			TemplateFieldTranslator fieldTranslator, InterviewComposer interviewComposer, bool usePrettyFormatting, ComponentTracker componentTracker)
		{
			TemplateRepositoryContext = templateRepositoryContext ?? throw new ArgumentNullException(nameof(templateRepositoryContext));
			_propertiesTranslator = propertiesTranslator ?? throw new ArgumentNullException(nameof(propertiesTranslator));
			_fieldTranslator = fieldTranslator ?? throw new ArgumentNullException(nameof(fieldTranslator));
			_interviewComposer = interviewComposer ?? throw new ArgumentNullException(nameof(interviewComposer));
			_usePrettyFormatting = usePrettyFormatting;
			_componentTracker = componentTracker ?? throw new ArgumentNullException(nameof(componentTracker));
			// Nothing is translated until the fields are known (GetUpToDateInterview/Async).
			BackgroundWork = Task.FromResult<IncrementallyTranslatedTemplate>(null);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public ITemplateRepositoryContext TemplateRepositoryContext { get; }

		public string FilePath => TemplateRepositoryContext.FilePath;

		/// <summary>
		/// The tracker of the template's component file; a new one retranslates the template.
		/// </summary>
		public ComponentTracker ComponentTracker
		{
			get => _componentTracker;
			set
			{
				_componentTracker = value ?? throw new ArgumentNullException(nameof(value));
				Refresh();
			}
		}

		/// <summary>
		/// The translation in progress, or the last one finished.
		/// </summary>
		public Task<IncrementallyTranslatedTemplate> BackgroundWork { get; private set; }

		public PartiallyTranslatedTemplate PartiallyTranslatedTemplate
		{
			get => _partiallyTranslatedTemplate;
			private set { _partiallyTranslatedTemplate = value; OnPropertyChanged(nameof(PartiallyTranslatedTemplate)); }
		}

		public IncrementallyTranslatedTemplate IncrementallyTranslatedTemplate
		{
			get => _incrementallyTranslatedTemplate;
			private set { _incrementallyTranslatedTemplate = value; OnPropertyChanged(nameof(IncrementallyTranslatedTemplate)); }
		}

		/// <summary>
		/// Translates the template with the given fields, unless the last translation was of the same
		/// fields and the template and component file have not changed since.
		/// </summary>
		public Task<IncrementallyTranslatedTemplate> GetUpToDateInterviewAsync(IImmutableList<TemplateField> templateFields)
		{
			ThrowIfDisposed();
			var current = IncrementallyTranslatedTemplate;
			if (current != null && BackgroundWork.IsCompleted && IsSameFields(current.TemplateFields, templateFields)
				&& !TemplateRepositoryContext.IsModified && current.PartiallyTranslatedTemplate.TranslatedComponents == _componentTracker.TranslatedComponents)
			{
				return BackgroundWork;
			}
			_templateFields = templateFields ?? throw new ArgumentNullException(nameof(templateFields));
			return Start();
		}

		public IncrementallyTranslatedTemplate GetUpToDateInterview(IImmutableList<TemplateField> templateFields)
		{
			// The work runs on pool threads without the caller's context, so waiting here cannot deadlock.
			return GetUpToDateInterviewAsync(templateFields).GetAwaiter().GetResult();
		}

		/// <summary>
		/// Starts a new translation with the last fields given.
		/// </summary>
		public void Refresh()
		{
			ThrowIfDisposed();
			Start();
		}

		private Task<IncrementallyTranslatedTemplate> Start()
		{
			var templateContext = TemplateRepositoryContext.Snapshot();
			var templateFields = _templateFields;
			var componentTracker = _componentTracker;
			var work = Task.Run(async () =>
			{
				var translatedComponents = await componentTracker.BackgroundWork.ConfigureAwait(false);
				return Translate(templateContext, templateFields, translatedComponents);
			});
			BackgroundWork = work;
			var scheduler = System.Threading.SynchronizationContext.Current != null ? TaskScheduler.FromCurrentSynchronizationContext() : TaskScheduler.Current;
			work.ContinueWith(t =>
			{
				if (!_disposed && BackgroundWork == work)
				{
					PartiallyTranslatedTemplate = t.Result.PartiallyTranslatedTemplate;
					IncrementallyTranslatedTemplate = t.Result;
				}
			}, default, TaskContinuationOptions.OnlyOnRanToCompletion, scheduler);
			return work;
		}

		private IncrementallyTranslatedTemplate Translate(ITemplateContext templateContext, IImmutableList<TemplateField> templateFields, TranslatedComponents translatedComponents)
		{
			var additionalFiles = Task.Run(() => TranslatedAdditionalFiles.Create(templateContext));
			var properties = TranslatedTemplateProperties.Create(templateContext, _usePrettyFormatting, _propertiesTranslator);
			var fields = TranslatedTemplateFields.Create(templateContext, templateFields, _usePrettyFormatting, _fieldTranslator);
			var pt = new PartiallyTranslatedTemplate(templateContext, templateFields, Util.GetFileTimeStamp(templateContext.FilePath), properties, fields, translatedComponents);
			var af = additionalFiles.Result;
			return pt.HasErrors
				? new IncrementallyTranslatedTemplate(pt, af)
				: new IncrementallyTranslatedTemplate(pt, _interviewComposer(pt, null, null), af);
		}

		private static bool IsSameFields(IImmutableList<TemplateField> a, IImmutableList<TemplateField> b)
		{
			if (ReferenceEquals(a, b)) return true;
			if (a == null || b == null || a.Count != b.Count) return false;
			for (int i = 0; i < a.Count; i++)
			{
				if (a[i].FieldText != b[i].FieldText) return false;
			}
			return true;
		}

		private void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		private void ThrowIfDisposed()
		{
			if (_disposed)
				throw new ObjectDisposedException(nameof(TemplateTracker));
		}

		public void Dispose()
		{
			_disposed = true;
		}
	}
}
