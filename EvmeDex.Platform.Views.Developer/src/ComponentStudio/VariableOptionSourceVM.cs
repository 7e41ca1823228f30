using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.FieldEditor.LocalResources;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Services.Dialogs;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	/// <summary>
	/// Picks the option source (or answer suggestion source) of a variable in Component Studio.
	/// ComponentName reads and writes the variable's source through the hooks of the subclass,
	/// Components lists the option sources of the component file, and the source is validated
	/// whenever it or the file changes. An empty name is valid (no source).
	/// </summary>
	public abstract class VariableOptionSourceVM : BindableBase, IComponentNameSelector, IDisposable
	{
		private static readonly ResourceAccessor s_resourceAccessor = new ResourceAccessor("FieldEditorLocResources");

		protected readonly IDialogService _dialogService;
		protected readonly IEventAggregator _eventAggregator;
		protected readonly IComponentRepositoryContext _context;
		protected readonly bool _isNewComponent;

		private Variable _variable;
		private ObservableCollection<IComponentDescriptor> _components;
		private IComponentDescriptor _selectedDescriptor;
		private string _optionSourceError = string.Empty;
		private bool _isValidated;
		private bool _disposed;

		protected VariableOptionSourceVM(Variable variable, IDialogService dialogService, IEventAggregator eventAggregator, IComponentRepositoryContext context, bool isNewComponent)
		{
			_dialogService = dialogService;
			_eventAggregator = eventAggregator;
			_context = context ?? throw new ArgumentNullException(nameof(context));
			_isNewComponent = isNewComponent;
			EditComponentCommand = new DelegateCommand(EditComponent, () => IsComponentEditable);
			_context.ComponentCollectionChanged += Context_ComponentCollectionChanged;
			SetVariable(variable);
		}

		#region hooks of the subclasses
		protected abstract string GetOptionSourceFromVariable(Variable variable);

		protected abstract void SetVariableOptionSource(Variable variable, string optionSource);

		protected abstract bool IsNewOptionSource(Variable variable, string newOptionSource);

		/// <summary>
		/// The variable's property that holds the source; its change notices revalidate.
		/// </summary>
		protected abstract string GetOptionSourcePropertyName();

		/// <summary>
		/// A selection needs a key to select by, so a source without one is refused.
		/// </summary>
		protected virtual bool ValidateOptionSourceKeyType(IOptionSourceComponent optionSource)
		{
			return optionSource.HasAnyKey;
		}

		protected virtual void OnVariablePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == GetOptionSourcePropertyName())
			{
				RaisePropertyChanged(nameof(ComponentName));
				Validate();
			}
		}

		protected virtual void RebuildComponentsList()
		{
			_components.Clear();
			foreach (var descriptor in _context.QueryComponents(CompMask.M_ALL_OPTION_SOURCES).Items.OrderBy(d => d.Name, StringComparer.CurrentCultureIgnoreCase))
			{
				_components.Add(descriptor);
			}
		}
		#endregion

		/// <summary>
		/// Lists the option sources and checks the current one, before the view shows them.
		/// </summary>
		public void Initialize()
		{
			Validate();
		}

		protected Variable GetVariable() => _variable;

		protected void SetVariable(Variable variable)
		{
			if (ReferenceEquals(_variable, variable))
				return;
			if (_variable != null)
				_variable.PropertyChanged -= OnVariablePropertyChanged;
			_variable = variable;
			if (_variable != null)
				_variable.PropertyChanged += OnVariablePropertyChanged;
			RaisePropertyChanged(nameof(Variable));
			RaisePropertyChanged(nameof(ComponentName));
			// From the constructor the subclass is not set up yet, so the first check waits for
			// the first reader (see EnsureValidated).
			_isValidated = false;
			if (_components != null)
				Validate();
		}

		public Variable Variable
		{
			get => GetVariable();
			set => SetVariable(value);
		}

		/// <summary>
		/// True while Components is being rebuilt, when the list controls bound to it write back
		/// passing selections that must not reach the variable.
		/// </summary>
		protected bool IsComponentsChanging { get; private set; }

		public ObservableCollection<IComponentDescriptor> Components
		{
			get
			{
				if (_components == null)
				{
					_components = new ObservableCollection<IComponentDescriptor>();
					UpdateComponents();
				}
				return _components;
			}
		}

		private void UpdateComponents()
		{
			IsComponentsChanging = true;
			try
			{
				RebuildComponentsList();
			}
			finally
			{
				IsComponentsChanging = false;
			}
		}

		public string ComponentName
		{
			get => (_variable == null ? null : GetOptionSourceFromVariable(_variable)) ?? string.Empty;
			set
			{
				if (_variable == null || IsComponentsChanging)
					return;
				SetVariableOptionSource(_variable, value ?? string.Empty);
				RaisePropertyChanged(nameof(ComponentName));
				Validate();
			}
		}

		private IComponentDescriptor SelectedDescriptor
		{
			get
			{
				EnsureValidated();
				return _selectedDescriptor;
			}
		}

		private void EnsureValidated()
		{
			if (!_isValidated)
				Validate();
		}

		public bool DoesComponentExist => SelectedDescriptor != null;

		/// <summary>
		/// lastType (no component type) while the name matches no source.
		/// </summary>
		public CompType SelectedComponentType => SelectedDescriptor?.Type ?? CompType.lastType;

		public bool IsSelectionMutable => !_context.IsReadOnly;

		public bool IsComponentNameEditable => !_context.IsReadOnly;

		public bool HasSuggestion => false;

		public bool IsComponentEditable => DoesComponentExist;

		public ICommand EditComponentCommand { get; }

		public string EditComponent_ToolTip => s_resourceAccessor.GetLocalizedString("EditComponent_ToolTip");

		public string ComponentError => OptionSourceError;

		public string OptionSourceError
		{
			get
			{
				EnsureValidated();
				return _optionSourceError;
			}
		}

		public bool HasNoErrors => string.IsNullOrEmpty(OptionSourceError);

		public SetFocusToOptionSourceRequest SetFocusToOptionSourceRequest { get; } = new SetFocusToOptionSourceRequest();

		public IEnumerable<ComponentActionItem> ComponentActions { get; } = new List<ComponentActionItem>();

		/// <summary>
		/// Looks the name up among Components and checks the source it names: it must exist, have
		/// fields and pass the key check of the subclass.
		/// </summary>
		protected void Validate()
		{
			_isValidated = true;
			string name = ComponentName;
			_selectedDescriptor = string.IsNullOrEmpty(name) ? null : Components.FirstOrDefault(d => CmpUtil.AreComponentStringsEquivalent(d?.Name, name));

			string error = string.Empty;
			if (!string.IsNullOrEmpty(name))
			{
				if (_selectedDescriptor == null)
					error = FieldEditorLocResources.MissingOptionSourceErrorText;
				else if (_selectedDescriptor.GetComponent(true) is IOptionSourceComponent optionSource)
				{
					if (!optionSource.HasFields)
						error = string.Format(FieldEditorLocResources.OptionSourceNoFields, name);
					else if (!ValidateOptionSourceKeyType(optionSource))
						error = string.Format(FieldEditorLocResources.OptionSourceNoKey, name);
				}
			}
			if (_optionSourceError != error)
			{
				_optionSourceError = error;
				RaisePropertyChanged(nameof(OptionSourceError));
				RaisePropertyChanged(nameof(ComponentError));
				RaisePropertyChanged(nameof(HasNoErrors));
			}
			RaisePropertyChanged(nameof(DoesComponentExist));
			RaisePropertyChanged(nameof(SelectedComponentType));
			RaisePropertyChanged(nameof(IsComponentEditable));
			((DelegateCommand)EditComponentCommand).RaiseCanExecuteChanged();
		}

		private void Context_ComponentCollectionChanged(object sender, ComponentCollectionChangedEventArgs e)
		{
			if (_components != null)
				UpdateComponents();
			Validate();
		}

		/// <summary>
		/// Opens the source in its own Component Studio tab.
		/// </summary>
		private void EditComponent()
		{
			if (SelectedDescriptor != null)
				_eventAggregator?.GetEvent<OpenComponentsEvent>().Publish(new[] { SelectedDescriptor });
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (_disposed)
				return;
			_disposed = true;
			if (disposing)
			{
				_context.ComponentCollectionChanged -= Context_ComponentCollectionChanged;
				if (_variable != null)
					_variable.PropertyChanged -= OnVariablePropertyChanged;
			}
		}
	}
}
