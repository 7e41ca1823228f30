using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Parser;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Component = EvmeDex.Platform.Components.Component;

namespace EvmeDex.Platform.Views.Developer.Common
{
	/// <summary>
	/// Keeps the translation of a component file's components up to date: every component is
	/// translated in the background on creation and on each Refresh, and TranslatedComponents is
	/// announced when a translation finishes.
	/// </summary>
	public class ComponentTracker : INotifyPropertyChanged, IDisposable
	{
		private readonly ComponentTranslator _translator;
		private readonly bool _usePrettyFormatting;
		private TranslatedComponents _translatedComponents;
		private bool _disposed;

		public ComponentTracker(IComponentRepositoryContext componentRepositoryContext, ComponentTranslator translator, bool usePrettyFormatting)
		{
			ComponentRepositoryContext = componentRepositoryContext ?? throw new ArgumentNullException(nameof(componentRepositoryContext));
			_translator = translator ?? throw new ArgumentNullException(nameof(translator));
			_usePrettyFormatting = usePrettyFormatting;
			// Each change to the component file starts a new translation.
			ComponentRepositoryContext.Changed += ComponentRepositoryContext_Changed;
			Refresh();
		}

		private void ComponentRepositoryContext_Changed(object sender, System.EventArgs e) => Refresh();

		public event PropertyChangedEventHandler PropertyChanged;

		public IComponentRepositoryContext ComponentRepositoryContext { get; }

		public string FilePath => ComponentRepositoryContext.FilePath;

		/// <summary>
		/// The translation in progress, or the last one finished.
		/// </summary>
		public Task<TranslatedComponents> BackgroundWork { get; private set; }

		public TranslatedComponents TranslatedComponents
		{
			get => _translatedComponents;
			private set
			{
				_translatedComponents = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TranslatedComponents)));
			}
		}

		/// <summary>
		/// Starts a new translation of all the file's components; the result replaces the previous
		/// one when it finishes, unless the tracker was disposed meanwhile.
		/// </summary>
		public void Refresh()
		{
			if (_disposed)
				throw new ObjectDisposedException(nameof(ComponentTracker));
			// The translator and TranslatedComponents take read-only components and context: the file's snapshot.
			var snapshot = ComponentRepositoryContext.Snapshot();
			var work = Task.Run(() => Translate(snapshot));
			BackgroundWork = work;
			work.ContinueWith(t =>
			{
				if (!_disposed && BackgroundWork == work)
					TranslatedComponents = t.Result;
			}, TaskContinuationOptions.OnlyOnRanToCompletion);
		}

		private TranslatedComponents Translate(IComponentContext snapshot)
		{
			return TranslatedComponents.Create(snapshot, _usePrettyFormatting, _translator);
		}

		public void Dispose()
		{
			ComponentRepositoryContext.Changed -= ComponentRepositoryContext_Changed;
			_disposed = true;
		}
	}
}
