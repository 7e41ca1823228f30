/*
 * Edits the options of a multiple-choice variable in a grid. It keeps a view-side collection of
 * MultipleChoiceOption rows in step with a model OptionList and with two merge-text format
 * components, a default one and a fallback one. The view list is kept one row longer than the
 * model, and typing into that trailing prototype row turns it into a real option. Edits flow to
 * the model through SaveChangesToModelAsync, and model changes flow back through
 * ReadChangesFromModel; the shared _ignoreChanges flag stops each direction from re-triggering the
 * other. Merge texts live in two working string lists that are compared with the bound formats to
 * decide dirtiness, and saving them reuses, overwrites or creates a format component inside an
 * undo group.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Data;
using EvmeDex.Platform;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.ComponentStudio;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;
using Component = EvmeDex.Platform.Components.Component;
using ResourceLocation = EvmeDex.Platform.Components.ResourceLocation;

namespace EvmeDex.Platform.Views.Developer
{
	public class MultipleChoiceOptionsViewModel : ManagedEventsBaseViewModel, IMultipleChoiceOptionsVM
	{
		/// <summary>
		/// Shared by all instances; supplies localized headers, default option names, category
		/// labels and validation messages by key.
		/// </summary>
		protected static ResourceAccessor s_resourceAccessor = new ResourceAccessor("ComponentManagerViewResources");

		private readonly IEditorComponentContext _context;
		private readonly IDialogService _dialogService;
		private readonly IMergeTextService _mergeTextService;
		private OptionList _optionList;
		private ObservableCollection<MultipleChoiceOption> _options;
		private IComponentTranslationService _componentTranslationService;
		/// <summary>
		/// Re-entrancy guard shared by both sync directions. It is held while one side writes the
		/// other, so the change events raised by those writes return early instead of echoing back.
		/// </summary>
		private bool _ignoreChanges;
		private bool _isReadOnly;
		private bool _hasMergeText;
		private bool _disposed;
		private bool _isMergeTextDirty;
		private int _selectedIndex;
		private string _errorMessage;
		private string _fallbackMergeListName;
		private string _variableName;
		private string _defaultMergeListName;
		/// <summary>
		/// Holds the default merge list name while HasMergeText is switched off, so switching it
		/// back on can restore the name.
		/// </summary>
		private string _previousMergeListName;
		private MultipleChoiceFormat _fallbackMergeList;
		private MultipleChoiceFormat _defaultMergeList;
		private ListCollectionView _availableMergeTextComponents;
		/// <summary>
		/// Working copy of the default merge texts, one per option index. It is copied from the
		/// bound default format's Choices, edited through the rows, and compared with that format
		/// to compute IsMergeTextDirty.
		/// </summary>
		private List<string> _mergeTextChoices;
		/// <summary>
		/// Working copy of the fallback format's choices. It is edited only while a fallback format
		/// is bound, and IsFallbackMergeTextDirty compares it with that format.
		/// </summary>
		private List<string> _mergeTextFallbackChoices;
		/// <summary>
		/// Backing list for AvailableMergeTextComponents. It is cleared and refilled on each get,
		/// so the same ListCollectionView can simply be refreshed.
		/// </summary>
		private List<MergeTextItem> _mergeTextList;
		private ComponentPropertyTemplateModel _propertyTemplateModel;
		private ISchedulerProvider _scheduleProvider;
		/// <summary>
		/// Last editor built by ActiveResource; disposed when it is replaced and on Dispose.
		/// </summary>
		private ResourceEditorViewModel _activeResource;

		public bool CanEditPrompts { get; set; } = true;
		public bool CanEditResources { get; set; } = true;

		public string MergeTextColumnHeader { get; set; } = s_resourceAccessor.GetLocalizedString("DefaultMergeText");

		public string MergeTextPrompt { get; set; } = s_resourceAccessor.GetLocalizedString("DefaultMergeTextPrompt");

		/// <summary>
		/// Chains with no options, merge list or variable name and with read-only off. The
		/// OptionList getter then creates an empty list on first use.
		/// </summary>
		public MultipleChoiceOptionsViewModel(IDialogService dialogService, IMergeTextService mergeTextService, IEditorComponentContext context,
			IComponentTranslationService componentTranslationService, IEventAggregator eventAggregator, ComponentPropertyTemplateModel propertyTemplateModel, ISchedulerProvider scheduleProvider) :
			this(null, null, null, dialogService, mergeTextService, context, componentTranslationService, false, eventAggregator, propertyTemplateModel, scheduleProvider)
		{
		}

		/// <summary>
		/// Passes no fallback merge text name.
		/// </summary>
		public MultipleChoiceOptionsViewModel(OptionList options, string defaultMergeList, string variableName, IDialogService dialogService, IMergeTextService mergeTextService,
			IEditorComponentContext componentContext, IComponentTranslationService componentTranslationService, bool readOnly, IEventAggregator eventAggregator, ComponentPropertyTemplateModel propertyTemplateModel, ISchedulerProvider scheduleProvider) :
			this(options, defaultMergeList, null, variableName, dialogService, mergeTextService, componentContext, componentTranslationService, readOnly, eventAggregator, propertyTemplateModel, scheduleProvider)
		{
		}

		public MultipleChoiceOptionsViewModel(OptionList options, string mergeTextName, string fallbackMergeTextName, string variableName, IDialogService dialogService, IMergeTextService mergeTextService,
			IEditorComponentContext context, IComponentTranslationService componentTranslationService, bool readOnly, IEventAggregator eventAggregator, ComponentPropertyTemplateModel propertyTemplateModel, ISchedulerProvider scheduleProvider) : base(eventAggregator)
		{
			// Must run before Reset, because the IsReadOnly setter raises CanExecuteChanged on
			// these commands.
			InitializeDelegateCommands();
			// Both lists must exist before Reset, since the merge-list setters clear them and
			// ReadChangesFromModel reads their counts.
			_mergeTextChoices = new List<string>();
			_mergeTextFallbackChoices = new List<string>();
			_componentTranslationService = componentTranslationService;
			_dialogService = dialogService;
			_mergeTextService = mergeTextService;
			_context = context;
			// Listens for repository changes so the lists of pickable components are re-queried.
			SubscribeToEvents();

			// Assigned before Reset because the rows that Reset builds receive these objects.
			_propertyTemplateModel = propertyTemplateModel;
			_scheduleProvider = scheduleProvider;  
			
			Reset(variableName, mergeTextName, fallbackMergeTextName, options, readOnly);
		}
		public DelegateCommand InsertOptionCommand { get; private set; }
		public DelegateCommand RemoveOptionCommand { get; private set; }
		public DelegateCommand MoveOptionUpCommand { get; private set; }
		public DelegateCommand MoveOptionDownCommand { get; private set; }
		public DelegateCommand<string> CopyOptionsCommand { get; private set; }
		public DelegateCommand EditMergeTextComponentCommand { get; private set; }

		private void InitializeDelegateCommands()
		{
			RemoveOptionCommand = new DelegateCommand(RemoveOption, CanRemoveOption);
			CopyOptionsCommand = new DelegateCommand<string>(CopyOptions, CanCopyOptions);
			EditMergeTextComponentCommand = new DelegateCommand(EditMergeTextComponentAsync, CanEditMergeTextComponent);
			InsertOptionCommand = new DelegateCommand(InsertOption, CanInsertOption);
			MoveOptionUpCommand = new DelegateCommand(MoveOptionUp, CanMoveOptionUp);
			MoveOptionDownCommand = new DelegateCommand(MoveOptionDown, CanMoveOptionDown);
		}
		private bool CanInsertOption()
		{
			return !IsReadOnly;
		}
		/// <summary>
		/// Inserts a new uniquely named row above the selected row and keeps the selection on the
		/// new row. For example, with row 2 selected the new row takes index 2 and the old row
		/// moves to 3. The insert raises Options_CollectionChanged, which wires the row and pushes
		/// it to the model.
		/// </summary>
		private void InsertOption()
		{
			// With no selection the new row goes to the top.
			if (SelectedIndex < 0)
			{
				SelectedIndex = 0;
			}

			var newOptionName = GenerateOptionName();
			var insertIndex = SelectedIndex;

			Options.Insert(insertIndex, new MultipleChoiceOption(newOptionName, _propertyTemplateModel, _scheduleProvider, _eventAggregator, _dialogService));
			SelectedIndex = insertIndex;
		}
		private bool CanRemoveOption()
		{
			return !IsReadOnly && SelectedIndex >= 0;
		}
		/// <summary>
		/// Removing the trailing prototype only resets it. Any other removal shifts the following
		/// rows up, and the same index then selects the row that followed.
		/// </summary>
		private void RemoveOption()
		{
			if (SelectedIndex < 0 || SelectedIndex >= Options.Count)
			{
				return;
			}

			if (SelectedIndex == Options.Count - 1)
			{
				// The prototype always stays; clear its values and position.
				Options[SelectedIndex].Reset();
			}
			else
			{
				// Use SelectedIndex to track the row being removed, then bind SelectedIndex to the row that is after.
				var removeIndex = SelectedIndex;
				Options.RemoveAt(removeIndex);
				// The removed row was never the last row, so this index is still within range
				// after removal and the setter does not coerce it to -1.
				SelectedIndex = removeIndex;
			}

			// Shortens each working merge-text list by one entry once it is as long as the row
			// count. For example, 5 rows become 4, and a 4-entry list loses its entry at index 3.
			if (_mergeTextChoices.Count >= Options.Count)
			{
				_mergeTextChoices.RemoveAt(Options.Count - 1);
			}
			if (_mergeTextFallbackChoices.Count >= Options.Count)
			{
				_mergeTextFallbackChoices.RemoveAt(Options.Count - 1);
			}
		}
		private bool CanMoveOptionUp()
		{
			// Row 0 cannot move up, and the prototype row (Count - 1) never moves. With 3 options
			// plus the prototype, rows 1 and 2 can move up.
			return !IsReadOnly && SelectedIndex > 0 && SelectedIndex < Options.Count() - 1;
		}
		private void MoveOptionUp()
		{
			MoveOption(-1);
		}
		private bool CanMoveOptionDown()
		{
			// Also excludes the row just above the prototype, so no row is swapped with the
			// prototype. With 4 rows, only rows 0 and 1 can move down.
			return !IsReadOnly && SelectedIndex >= 0 && SelectedIndex < Options.Count() - 2;
		}
		private void MoveOptionDown()
		{
			MoveOption(1);
		}
		private bool CanCopyOptions(string variableName)
		{
			return !IsReadOnly && !string.IsNullOrEmpty(variableName);
		}
		/// <summary>
		/// Replaces the model options with copies of another multiple-choice variable's option
		/// names, with empty prompts and no resources. All of it happens in one undo step. Each
		/// model change raises OptionList_CollectionChanged, which rebuilds the rows.
		/// </summary>
		private void CopyOptions(string sourceName)
		{
			if (string.IsNullOrEmpty(sourceName) || IsReadOnly)
			{
				return;
			}

			// A name that does not resolve to a multiple-choice variable leaves the options
			// untouched.
			var sourceComponent = ComponentContext.FindComponent(sourceName) as MultipleChoiceVariable;
			if (sourceComponent == null)
			{
				return;
			}

			using (OptionList.UndoGroup())
			{
				while (OptionList.Count > 0)
				{
					OptionList.RemoveAt(0);
				}
				OptionList.AddRange(sourceComponent.Options.Select(o => new Option(o.Name, string.Empty, null)));
			}
		}
		private bool CanEditMergeTextComponent()
		{
			// With no default name, editing targets the fallback format, so a fallback name is
			// required. Otherwise the named default component must exist.
			if (string.IsNullOrEmpty(DefaultMergeListName))
			{
				return !string.IsNullOrEmpty(FallbackMergeListName) && string.IsNullOrEmpty(MergeTextComponentError);
			}

			return string.IsNullOrEmpty(MergeTextComponentError) && null != ComponentContext.FindComponent(DefaultMergeListName);
		}
		/// <summary>
		/// First writes pending merge-text edits, which may rename or create the default format. It
		/// then opens the default component, or the fallback when no default is named.
		/// </summary>
		private async void EditMergeTextComponentAsync()
		{
			Component componentToEdit = null;

			// Send current changes to to the edit
			await SaveMergeTextChangesAsync();

			// Get the component they want to edit, this should never be null since we check it in CanEditMergeTextComponent.
			componentToEdit = string.IsNullOrEmpty(DefaultMergeListName) ? ComponentContext.FindComponent(FallbackMergeListName) : ComponentContext.FindComponent(DefaultMergeListName);

			// Stops when the component found is not a multiple-choice format; a null component
			// still reaches the publish step.
			if ((componentToEdit != null) && (componentToEdit.CompType != CompType.multChoiceFormatType))
			{
				return;
			}

			// In auto-save mode the studio is asked to activate the default component by name;
			// otherwise the component object itself is sent for modal editing.
			if (AutoSaveMergeText)
			{
				_eventAggregator.PublishEvent<ActivateComponentStudioEvent, string>(DefaultMergeListName);
			}
			else
			{
				_eventAggregator.PublishEvent<EditComponentModallyEvent, Component>(componentToEdit);
			}
		}

		public event EventHandler OptionsChanged;
		/// <summary>
		/// Handlers added here are all dropped in Dispose.
		/// </summary>
		public void RegisterOptionsChanged(EventHandler e)
		{
			OptionsChanged += e;
		}

		/// <summary>
		/// Wires or unwires a row's own PropertyChanged and its Resource's PropertyChanged. Either
		/// direction throws ArgumentNullException when the row has no Resource.
		/// </summary>
		private void RegisterMultipleChoiceOptionPropertyChangedEvents(MultipleChoiceOption option, bool subscribe)
		{
			if (option == null)
			{
				throw new ArgumentNullException(nameof(option));
			}

			if (subscribe)
			{
				//Subscribe to options name and resource changes
				option.PropertyChanged += MultipleChoiceOption_PropertyChanged;
				if (option.Resource != null)
				{
					option.Resource.PropertyChanged += MultipleChoiceOption_ResourcePropertyChanged;
				}
				else
				{
					throw new ArgumentNullException();
				}
			}
			else
			{
				option.PropertyChanged -= MultipleChoiceOption_PropertyChanged;
				if (option.Resource != null)
				{
					option.Resource.PropertyChanged -= MultipleChoiceOption_ResourcePropertyChanged;
				}
				else
				{
					throw new ArgumentNullException();
				}
			}
		}

		/// <summary>
		/// Model-side counterpart of the row wiring. Unlike the row version, it tolerates an option
		/// with no Resource.
		/// </summary>
		private void RegisterOptionPropertyChangedEvents(Option option, bool subscribe)
		{
			if (option == null)
			{
				throw new ArgumentNullException(nameof(option));
			}

			if (subscribe)
			{
				//Subscribe to options name and resource changes
				option.PropertyChanged += Option_PropertyChanged;
				if (option.Resource != null)
				{
					option.Resource.PropertyChanged += Option_ResourcePropertyChanged;
				}
			}
			else
			{
				option.PropertyChanged -= Option_PropertyChanged;
				if (option.Resource != null)
				{
					option.Resource.PropertyChanged -= Option_ResourcePropertyChanged;
				}
			}
		}

		/// <summary>
		/// Add and Remove wire or unwire the affected rows. Moves only reorder existing rows, which
		/// are already wired. Unless the guard is held, for example while ReadChangesFromModel
		/// rebuilds rows, the change is then pushed to the model.
		/// </summary>
		private async void Options_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					foreach (MultipleChoiceOption option in e.NewItems)
					{
						RegisterMultipleChoiceOptionPropertyChangedEvents(option, true);
					}
					break;
				case NotifyCollectionChangedAction.Remove:
					foreach (MultipleChoiceOption option in e.OldItems)
					{
						RegisterMultipleChoiceOptionPropertyChangedEvents(option, false);
					}
					break;
			}

			if (_ignoreChanges)
			{
				return;
			}
			// The guard stays set across the await, so events raised while the save runs return
			// early.
			_ignoreChanges = true;
			await SaveChangesToModelAsync();
			_ignoreChanges = false;
		}

		/// <summary>
		/// Keeps per-option subscriptions in step with the model list and then refreshes the rows.
		/// The refresh returns at once while a save holds the guard.
		/// </summary>
		private void OptionList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					foreach (Option option in e.NewItems)
					{
						RegisterOptionPropertyChangedEvents(option, true);
					}
					break;
				case NotifyCollectionChangedAction.Remove:
					foreach (Option option in e.OldItems)
					{
						RegisterOptionPropertyChangedEvents(option, false);
					}
					break;
			}

			// Refresh this instance based on the new OptionList values
			ReadChangesFromModel();
		}
		private async void MultipleChoiceOption_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (_ignoreChanges)
			{
				return;
			}
			_ignoreChanges = true;

			var optionViewModel = sender as MultipleChoiceOption;
			if (optionViewModel != null)
			{
				switch (e.PropertyName)
				{
					case "Name":
					case "Prompt":
						// Promotes the prototype row once it has a name or prompt. A missing name
						// is generated, and a new prototype is appended that takes the working
						// merge texts at index Options.Count when they exist. Example: 3 options
						// plus the prototype, typing in row 3 appends a row at index 4 with
						// _mergeTextChoices[4].
						if (optionViewModel == Options.Last() && (!string.IsNullOrEmpty(optionViewModel.Name) || !string.IsNullOrEmpty(optionViewModel.Prompt)))
						{
							// The last option is special. As soon as a name or value is entered there, we actually want to add a new option to the set.
							if (string.IsNullOrEmpty(optionViewModel.Name))
							{
								// Raises PropertyChanged again, but the guard makes that nested
								// call return.
								optionViewModel.Name = GenerateOptionName();
							}

							string mergeText = _mergeTextChoices.Count > Options.Count ? _mergeTextChoices[Options.Count] : null;
							string fallbackMergeText = _mergeTextFallbackChoices.Count > Options.Count ? _mergeTextFallbackChoices[Options.Count] : null;
							var resource = new Resource();
							// The Add raises Options_CollectionChanged, which wires the new
							// prototype but returns before saving because the guard is held. The
							// save below then adds the promoted row to OptionList.
							Options.Add(new MultipleChoiceOption(null, null, mergeText, fallbackMergeText, resource, _propertyTemplateModel, _scheduleProvider, _eventAggregator, _dialogService));
						}
						break;
				}

				await SaveChangesToModelAsync();
			}

			_ignoreChanges = false;
		}
		/// <summary>
		/// A row's resource edit is pushed to the model under the guard.
		/// </summary>
		private async void MultipleChoiceOption_ResourcePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (!(sender is Resource))
			{
				return;
			}

			if (_ignoreChanges)
			{
				return;
			}
			_ignoreChanges = true;
			await SaveChangesToModelAsync();
			_ignoreChanges = false;
		}

		/// <summary>
		/// Any model-side option edit is mirrored back into the rows.
		/// </summary>
		private void Option_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
            ReadChangesFromModel();
		}

		private void Option_ResourcePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (!(sender is Resource))
			{
				return;
			}

			ReadChangesFromModel();
		}

		/// <summary>
		/// Raises change notification on every property whose getter queries the repository, so
		/// bindings re-read it after components are added, removed or renamed.
		/// </summary>
		private void _context_Changed(ComponentCollectionChangedEventArgs e)
		{
			RaisePropertyChanged("AvailableMergeTextComponents");
			RaisePropertyChanged("IsCopyOptionsVisible");
			RaisePropertyChanged("AvailableMultipleChoiceVariables");
			RaisePropertyChanged("DefaultMergeListName");
		}

		/// <summary>
		/// Serves both the format's PropertyChanged and its Choices' CollectionChanged. It recopies
		/// the choices and refreshes the rows.
		/// </summary>
		private void _defaultMergeList_PropertyChanged(object sender, EventArgs e)
		{
			_mergeTextChoices = _defaultMergeList.Choices.ToList();
			ReadChangesFromModel();
		}

		private void _fallbackMergeList_PropertyChanged(object sender, EventArgs e)
		{
			_mergeTextFallbackChoices = _fallbackMergeList.Choices.ToList();
			ReadChangesFromModel();
		}

		public bool AutoSaveMergeText { get; set; }
		/// <summary>
		/// True when any other multiple-choice variable exists to copy from.
		/// </summary>
		public bool IsCopyOptionsVisible { get { return AvailableMultipleChoiceVariables.Count() > 0; } }
		public IEnumerable<string> AvailableMultipleChoiceVariables
		{
			get
			{
				// Lists the other multiple-choice variables to copy from (CopyOptions takes only those), leaving out this one.
				return ComponentContext.QueryComponents(CompMask.M_MULT_CHOICE_VAR, null).Items.Where(x => x.Name != _variableName).Select(x => x.Name);
			}
		}

		protected IComponentRepositoryContext ComponentContext
		{
			get
			{
				return _context.ComponentRepositoryContext;
			}
		}
		/// <summary>
		/// The getter lazily creates an empty list and subscribes to it. The setter moves
		/// collection and per-option subscriptions from the old list to the new one, rebuilds the
		/// rows and reselects the first row. Setting null leaves the field null until the next get
		/// creates a fresh list.
		/// </summary>
		public OptionList OptionList
		{
			get
			{
				if (_optionList == null)
				{
					_optionList = new OptionList();
					_optionList.CollectionChanged += OptionList_CollectionChanged;
				}
				return _optionList;
			}
			set
			{
				if (_optionList != value)
				{
					if (_optionList != null)
					{
						_optionList.CollectionChanged -= OptionList_CollectionChanged;
						foreach (Option option in _optionList)
						{
							RegisterOptionPropertyChangedEvents(option, false);
						}
					}

					_optionList = value;
					if (_optionList != null)
					{
						_optionList.CollectionChanged += OptionList_CollectionChanged;
						foreach (Option option in _optionList)
						{
							RegisterOptionPropertyChangedEvents(option, true);
						}

						ReadChangesFromModel();
					}

					// Selects the first row, or -1 when there are no rows, because the setter
					// coerces indexes past the end.
					SelectedIndex = 0;
					RaisePropertyChanged("Options");
				}
			}
		}

		/// <summary>
		/// Created lazily and subscribed once; the collection instance is never replaced.
		/// </summary>
		public ObservableCollection<MultipleChoiceOption> Options
		{
			get
			{
				if (_options == null)
				{
					_options = new ObservableCollection<MultipleChoiceOption>();
					_options.CollectionChanged += Options_CollectionChanged;
				}
				return _options;
			}
		}

		/// <summary>
		/// Raises its notifications on every set, even when the value is unchanged, and refreshes
		/// only the insert, remove and move commands.
		/// </summary>
		public bool IsReadOnly
		{
			get { return _isReadOnly; }
			set
			{
				_isReadOnly = value;
				RaisePropertyChanged("IsReadOnly");
				InsertOptionCommand.RaiseCanExecuteChanged();
				RemoveOptionCommand.RaiseCanExecuteChanged();
				MoveOptionUpCommand.RaiseCanExecuteChanged();
				MoveOptionDownCommand.RaiseCanExecuteChanged();
			}
		}
		public int SelectedIndex
		{
			get { return _selectedIndex; }
			set
			{
				// An index at or past the end becomes -1 (no selection); negative values pass
				// through unchanged.
				if (value >= Options.Count)
				{
					value = -1;
				}

				if (_selectedIndex != value)
				{
					_selectedIndex = value;
					RaisePropertyChanged("SelectedIndex");
					// Announcing ActiveResource makes bindings re-read it, which builds an editor
					// for the newly selected row.
					RaisePropertyChanged("ActiveResource");
					MoveOptionDownCommand.RaiseCanExecuteChanged();
					MoveOptionUpCommand.RaiseCanExecuteChanged();
					RemoveOptionCommand.RaiseCanExecuteChanged();
				}
			}
		}
		/// <summary>
		/// Each get builds a fresh editor for the selected row's resource and disposes the previous
		/// one. This happens only when a row is selected and the view is editable; otherwise the
		/// last editor, possibly null, is returned.
		/// </summary>
		public ResourceEditorViewModel ActiveResource
		{
			get
			{
				if (CanRemoveOption())
				{
					var component = ComponentContext.FindComponent(_variableName);

					// dispose of the old viewModel first
					if (_activeResource != null)
					{
						_activeResource.Dispose();
					}
					_activeResource = new MCOptionResourceEditorViewModel(component, Options[_selectedIndex].Resource, _propertyTemplateModel, _scheduleProvider, _eventAggregator);
				}
				return _activeResource;
			}
		}

		/// <summary>
		/// Pushes pending edits from the active resource editor and from every row, prototype
		/// included, to their bound properties.
		/// </summary>
		public void SynchronizeToProperty()
		{
			if (_activeResource != null)
				_activeResource.SynchronizeToProperty();
			foreach (var option in Options)
				option.SynchronizeToProperty();
		}

		/// <summary>
		/// Setting a non-empty name turns merge text on and validates it. An invalid name, a
		/// missing component or a component of another type binds no format, which clears the
		/// working merge texts. An empty name skips validation and leaves MergeTextComponentError
		/// as it was.
		/// </summary>
		public string DefaultMergeListName
		{
			get { return _defaultMergeListName; }
			set
			{
				if (_defaultMergeListName != value)
				{
					_defaultMergeListName = value;
					Component defaultMergeListComponent = null;

					if (!string.IsNullOrEmpty(_defaultMergeListName))
					{
						// The field is already assigned at this point, so the HasMergeText setter
						// sees a non-empty name and does not restore _previousMergeListName over
						// it.
						HasMergeText = true;
						string message;
						if (NameChecker.IsValidName(_defaultMergeListName, out message))
						{
							defaultMergeListComponent = ComponentContext.FindComponent(_defaultMergeListName);
							if (defaultMergeListComponent != null && !(defaultMergeListComponent is MultipleChoiceFormat))
							{
								// A name that resolves to a component of another type gets a
								// message naming that component's type instead of the name-check
								// message.
								message = string.Format(s_resourceAccessor.GetLocalizedString("WrongMergeTextComponentType"), _defaultMergeListName, ComponentDisplayInfo.CompTypeDataMap[defaultMergeListComponent.CompType].ItemName);
							}
						}
						MergeTextComponentError = message;
						RaisePropertyChanged("MergeTextComponentError");
					}

					SetDefaultMergeList(defaultMergeListComponent as MultipleChoiceFormat);
					RaisePropertyChanged("DefaultMergeListName");
					EditMergeTextComponentCommand.RaiseCanExecuteChanged();
				}
			}
		}

		public string DefaultMergeListNameWatermark { get; private set; }

		/// <summary>
		/// Set only through Reset. The name is not validated, and a name that resolves to no
		/// multiple-choice format binds nothing.
		/// </summary>
		public string FallbackMergeListName
		{
			get { return _fallbackMergeListName; }
			private set
			{
				if (_fallbackMergeListName != value)
				{
					_fallbackMergeListName = value;
					Component fallbackMergeListComponent = null;

					if (!string.IsNullOrEmpty(_fallbackMergeListName))
					{
						HasMergeText = true;
						fallbackMergeListComponent = ComponentContext.FindComponent(_fallbackMergeListName);
					}
					SetFallbackMergeList(fallbackMergeListComponent as MultipleChoiceFormat);

					RaisePropertyChanged("FallbackMergeListName");
					RaisePropertyChanged("CanToggleMergeText");
					RaisePropertyChanged("HasMergeText");
					RaisePropertyChanged("AvailableMergeTextComponents");
					RaisePropertyChanged("DefaultMergeListName");
					RaisePropertyChanged("IsFallbackMergeTextDirty");
					EditMergeTextComponentCommand.RaiseCanExecuteChanged();
				}
			}
		}

		/// <summary>
		/// Merge text can be toggled off only when no fallback list is named.
		/// </summary>
		public bool CanToggleMergeText { get { return string.IsNullOrEmpty(FallbackMergeListName); } }
		/// <summary>
		/// The getter reports true whenever a fallback name exists, whatever was last set. The
		/// setter stashes or restores the default name: with default "Colors", setting false
		/// stashes "Colors" and clears the name, and setting true restores "Colors".
		/// </summary>
		public bool HasMergeText
		{
			get { return !CanToggleMergeText || _hasMergeText; }
			set
			{
				_hasMergeText = value;
				if (!_hasMergeText && !string.IsNullOrEmpty(DefaultMergeListName))
				{
					_previousMergeListName = DefaultMergeListName;
					DefaultMergeListName = string.Empty;
				}
				if (_hasMergeText && string.IsNullOrEmpty(DefaultMergeListName))
				{
					DefaultMergeListName = _previousMergeListName;
					_previousMergeListName = string.Empty;
				}
				// Listeners are told on every set, including a set to the same value.
				if (OptionsChanged != null)
				{
					OptionsChanged(this, EventArgs.Empty);
				}

				RaisePropertyChanged("HasMergeText");
				RaisePropertyChanged("IsFallbackMergeTextDirty");
			}
		}

		/// <summary>
		/// Builds a grouped list of merge-text formats. The fallback comes first, then formats
		/// whose choice count equals the option count, then all others, each group sorted by name,
		/// with the fallback left out of the later groups. Example: with 3 options, fallback F, A(3
		/// choices), C(3) and B(2), the order is F, A, C, B.
		/// </summary>
		public ListCollectionView AvailableMergeTextComponents
		{
			get
			{
				IEnumerable<IComponentDescriptor> items = ComponentContext.QueryComponents(CompMask.M_MULT_CHOICE_FORMAT, null).Items;
				var matchingList = items.Where(x =>
				{
					if (x.Name == FallbackMergeListName) { return false; }
					var f = x.GetComponent(true) as MultipleChoiceFormat; return null != f && f.ChoicesCount == OptionList.Count;
				}).Select(x => x.Name).OrderBy(x => x);
				var restOfList = items.Where(x => x.Name != FallbackMergeListName && !matchingList.Contains(x.Name)).Select(x => x.Name).OrderBy(x => x);

				if (_mergeTextList == null)
				{
					_mergeTextList = new List<MergeTextItem>();
				}
				else
				{
					_mergeTextList.Clear();
				}

				var fallbackMergeTextItem = _mergeTextService.GetMergeTextItem(FallbackMergeListName, s_resourceAccessor.GetLocalizedString("DefaultMergeText"));
				if (fallbackMergeTextItem != null)
				{
					_mergeTextList.Add(fallbackMergeTextItem);
				}
				_mergeTextList.AddRange(matchingList.Select(n => _mergeTextService.GetMergeTextItem(n, string.Format(s_resourceAccessor.GetLocalizedString("MergeTextsWithOptions"), OptionList.Count))).ToList());
				// The category is chosen while these items are built, before AddRange adds them.
				// So the count covers only the fallback and matching entries, and the plain label
				// is used only when neither exists.
				_mergeTextList.AddRange(restOfList.Select(n => _mergeTextService.GetMergeTextItem(n, s_resourceAccessor.GetLocalizedString(_mergeTextList.Count > 0 ? "OtherMergeTexts" : "MergeTexts"))).ToList());

				if (_availableMergeTextComponents == null)
				{
					// The view is created once over the reused list and grouped by each item's
					// Category; later reads only refresh it.
					_availableMergeTextComponents = new ListCollectionView(_mergeTextList);
					_availableMergeTextComponents.GroupDescriptions.Add(new PropertyGroupDescription("Category"));
				}
				else
				{
					_availableMergeTextComponents.Refresh();
				}
				// Re-announces the selected name so bound pickers reselect it among the rebuilt
				// items.
				RaisePropertyChanged("DefaultMergeListName");
				return _availableMergeTextComponents;
			}
		}

		public string MergeTextComponentError { get; private set; }

		public override void SubscribeToEvents()
		{
			_eventAggregator.SubscribeToEvent<ComponentCollectionChangedEvent, ComponentCollectionChangedEventArgs>(_context_Changed, ref _refCount);
		}

		public override void UnSubscribeFromEvents()
		{
			_eventAggregator.UnSubscribeFromEvent<ComponentCollectionChangedEvent, ComponentCollectionChangedEventArgs>(_context_Changed, ref _refCount);
		}

		/// <summary>
		/// Moves handlers from the old default format to the new one, on both its PropertyChanged
		/// and its Choices collection. It then reloads the working choices, or clears them for
		/// null, and refreshes the rows. Passing the format already bound does nothing.
		/// </summary>
		private void SetDefaultMergeList(MultipleChoiceFormat value)
		{
			if (_defaultMergeList != value)
			{
				if (_defaultMergeList != null)
				{
					_defaultMergeList.PropertyChanged -= _defaultMergeList_PropertyChanged;
					_defaultMergeList.Choices.CollectionChanged -= _defaultMergeList_PropertyChanged;
				}
				_defaultMergeList = value;
				if (_defaultMergeList != null)
				{
					_defaultMergeList.PropertyChanged += _defaultMergeList_PropertyChanged;
					_defaultMergeList.Choices.CollectionChanged += _defaultMergeList_PropertyChanged;

					_mergeTextChoices = _defaultMergeList.Choices.ToList();
				}
				else
				{
					_mergeTextChoices.Clear();
				}
				ReadChangesFromModel();
			}
		}

		/// <summary>
		/// Fallback counterpart of SetDefaultMergeList, feeding _mergeTextFallbackChoices.
		/// </summary>
		private void SetFallbackMergeList(MultipleChoiceFormat value)
		{
			if (_fallbackMergeList != value)
			{
				if (_fallbackMergeList != null)
				{
					_fallbackMergeList.PropertyChanged -= _fallbackMergeList_PropertyChanged;
					_fallbackMergeList.Choices.CollectionChanged -= _fallbackMergeList_PropertyChanged;
				}
				_fallbackMergeList = value;
				if (_fallbackMergeList != null)
				{
					_fallbackMergeList.PropertyChanged += _fallbackMergeList_PropertyChanged;
					_fallbackMergeList.Choices.CollectionChanged += _fallbackMergeList_PropertyChanged;

					_mergeTextFallbackChoices = _fallbackMergeList.Choices.ToList();
				}
				else
				{
					_mergeTextFallbackChoices.Clear();
				}
				ReadChangesFromModel();
			}
		}

		/// <summary>
		/// Reloads all state in order. Read-only comes first so the commands reflect it. The
		/// fallback and default names come next, so their choices are loaded before OptionList
		/// rebuilds the rows. Merge text ends up on when either name is set.
		/// </summary>
		public void Reset(string variableName, string defaultMergeListName, string fallbackListName, OptionList options, bool isReadOnly)
		{
			IsReadOnly = isReadOnly;
			_variableName = variableName;
			_previousMergeListName = string.Empty;
			FallbackMergeListName = fallbackListName;
			DefaultMergeListName = defaultMergeListName;
			OptionList = options;
			HasMergeText = !string.IsNullOrEmpty(FallbackMergeListName) || !string.IsNullOrEmpty(DefaultMergeListName);
			RaisePropertyChanged("AvailableMultipleChoiceVariables");
		}

		private void MoveOption(int delta)
		{
			if (delta == 0)
			{
				return;
			}

			// Move raises a Move change, and Options_CollectionChanged then rewrites the model's
			// names, prompts and resources in the new order.
			Options.Move(SelectedIndex, SelectedIndex + delta);
		}

		/// <summary>
		/// Fills the localized default-name format with the lowest unused number from 1. If the
		/// names for 1 and 2 are taken, the name for 3 is returned; the comparison is exact and
		/// case-sensitive.
		/// </summary>
		private string GenerateOptionName()
		{
			var newOptionName = s_resourceAccessor.GetLocalizedString("Option_DefaultName");
			var i = 1;
			while (Options.FirstOrDefault(opt => opt.Name == string.Format(newOptionName, i)) != null)
			{
				i++;
			}

			return string.Format(newOptionName, i);
		}

		/// <summary>
		/// Syncs options to the model
		/// </summary>
		private async Task SaveChangesToModelAsync()
		{
			// All model edits made here form one undo step.
			using (OptionList?.UndoGroup())
			{
				// Add items to the OptionList if needed
				if (OptionList.Count < Options.Count() - 1)
				{
					OptionList.AddRange(Options.Skip(OptionList.Count).Take(Options.Count() - OptionList.Count - 1).Select(mco => new Option(mco.Name, mco.Prompt, mco.Resource.DeepCopy())));
				}
				// Remove items form the OptionList if needed
				else
				{
					while (OptionList.Count >= Options.Count())
					{
						OptionList.RemoveAt(OptionList.Count - 1);
					}
				}

				// Save Changes
				SaveOptionsChangesToModel();
				await SaveMergeTextChangesToModelAsync();
			}

			// Validation and the dirty check run after the undo group closes, on the final state.
			ValidateOptions();
			EvaluateMergeTextState();

			// This event is to help trigger other parts into action
			OptionsChanged?.Invoke(this, EventArgs.Empty);
		}

		// Syncs changes from Options back to model.
		private void SaveOptionsChangesToModel()
		{
			// Set option list values
			for (var i = 0; i < OptionList.Count; i++)
			{
				// Copies each real row into the model option at the same index. The working
				// merge-text list is appended to whenever its count equals i, so its count is at
				// least i on each pass.
				var option = OptionList[i];
				option.Name = Options[i].Name;
				option.Prompt = Options[i].Prompt;

				if (_mergeTextChoices.Count == i)
				{
					_mergeTextChoices.Add(Options[i].MergeText);
				}
				else
				{
					_mergeTextChoices[i] = Options[i].MergeText;
				}

				// The fallback working list is maintained only while a fallback format is bound.
				if (_fallbackMergeList != null)
				{
					if (_mergeTextFallbackChoices.Count == i)
					{
						_mergeTextFallbackChoices.Add(Options[i].FallbackMergeText);
					}
					else
					{
						_mergeTextFallbackChoices[i] = Options[i].FallbackMergeText;
					}
				}

				var resource = Options[i].Resource;
				if (option.Resource == null)
				{
					// Create a new resource and copy the description values in
					option.Resource = new Resource(resource);
				}
				else
				{
					// Copy the description values in the current resource to preserve undo.
					option.Resource.ResourceType = resource.ResourceType;
					option.Resource.Url = resource.Url;
					option.Resource.Text = resource.Text;
				}
			}

			// Drops fallback entries beyond the real options, so they cannot count toward
			// IsFallbackMergeTextDirty.
			if (_mergeTextFallbackChoices.Count > OptionList.Count)
			{
				_mergeTextFallbackChoices.RemoveRange(OptionList.Count, _mergeTextFallbackChoices.Count - OptionList.Count);
			}
			EvaluateMergeTextState();
		}

		private async Task SaveMergeTextChangesToModelAsync()
		{
			// The prototype's merge text is kept when the working list is still short of the real
			// option count.
			var prototypeMergeText = Options[Options.Count - 1].MergeText;
			if (_mergeTextChoices.Count < Options.Count - 1)
			{
				// Add the merge text entered in the prototype to _mergeTextChoices
				_mergeTextChoices.Add(prototypeMergeText);
			}

			// If we are autosaving save any merge text dirty or fallback items.
			// So if the save new button was clicked when you are adding multiple
			// options the merge text items never underneath the prototype
			// will get saved unless we handle it here. These changes to the model
			// are applied when they click on the autosave button.
			if (HasMergeText && AutoSaveMergeText && (IsMergeTextDirty || IsFallbackMergeTextDirty))
			{
				// Delegate the task to SaveMergeTextChangesAsync() to create
				// a new choice or change the default merge list
				// based on if the values are being used elsewhere.
				await SaveMergeTextChangesAsync();
			}
		}

		public bool IsMergeTextDirty
		{
			get
			{
				// Set only by EvaluateMergeTextState, which recomputes it after every sync.
				return _isMergeTextDirty;
			}
			set
			{
				if (value != _isMergeTextDirty)
				{
					_isMergeTextDirty = value;
					RaisePropertyChanged(nameof(IsMergeTextDirty));
				}
			}
		}

		public bool IsFallbackMergeTextDirty
		{
			get
			{
				// Dirty when the working list is shorter than the format's choices or differs at
				// any shared index; extra working entries are ignored. Example: format [a,b,c]
				// with working [a,b] is dirty, while working [a,b,c,d] is not.
				if (HasMergeText && _fallbackMergeList != null)
				{
					if (_mergeTextFallbackChoices.Count < _fallbackMergeList.ChoicesCount)
					{
						return true;
					}

					for (var i = 0; i < _mergeTextFallbackChoices.Count; i++)
					{
						if (_fallbackMergeList.ChoicesCount > i && _mergeTextFallbackChoices[i] != _fallbackMergeList.Choices[i])
						{
							return true;
						}
					}
				}

				return false;
			}
		}

		public async Task SaveMergeTextChangesAsync()
		{
			// This task could make changes or create new components, so group them in one undo step.
			using (ComponentContext.Repository.UndoGroup())
			{
				// The fallback is handled before the default; both run inside one repository undo
				// step.
				SaveDirtyFallbackMergeText(_mergeTextFallbackChoices);
				await SaveDirtyMergeTextAsync(_mergeTextChoices);
			}
		}

		/// <summary>
		/// Creates a new fallback merge text, either by finding an existing one with the same
		/// choices, or creating a new one.
		/// </summary>
		private void SaveDirtyFallbackMergeText(List<string> fallbackChoices)
		{
			// Reuses a format whose choices match the trimmed fallback list, or creates one named
			// after a numbered copy of the fallback's name. A fallback whose name was derived from
			// its own choices gets a choice-based name instead. The result is written to the
			// variable's DefaultMergeList.
			if (IsFallbackMergeTextDirty && _fallbackMergeList != null)
			{
				var variable = ComponentContext.Repository.FindComponent(_variableName) as MultipleChoiceVariable;
				var choices = new List<string>(_mergeTextService.GetTrimmedChoices(fallbackChoices));
				var formatComponent = _mergeTextService.FindExistingMatchingFormat(ComponentContext, choices);
				if (formatComponent == null)
				{
					var originalFormatName = HasAutogeneratedName(_fallbackMergeList) ? null : GenerateComponentCopyName(_fallbackMergeList.Name);
					formatComponent = _mergeTextService.CreateNewMultipleChoiceFormatComponent(ComponentContext.Repository, GetNewMergeTextName(choices, originalFormatName), choices);
				}
				variable.DefaultMergeList = formatComponent.Name;
			}
		}
		/// <summary>
		/// Creates a new default merge text, either by finding an existing one with the same
		/// choices, or creating a new one.
		/// </summary>
		private async Task SaveDirtyMergeTextAsync(List<string> mergeTextChoices)
		{
			if (IsMergeTextDirty)
			{
				var choices = GetTrimmedChoices(mergeTextChoices);
				var formatComponent = _mergeTextService.FindExistingMatchingFormat(ComponentContext, choices);

				// The bound format is overwritten in place only under auto-save, when its name was
				// chosen by hand and it is not referenced elsewhere.
				var saveAs = AutoSaveMergeText && _defaultMergeList != null && !HasAutogeneratedName(_defaultMergeList);

				if (saveAs)
				{
					// Check to see if the format is being used elsewhere.
					saveAs = ! await _mergeTextService.MergeTextIsUsedElsewhereAsync(ComponentContext, _componentTranslationService, DefaultMergeListName);
				}

				if (saveAs)
				{
					// The merge texts are the currently existing ones. Just save them
					_defaultMergeList.Choices = new UndoableCollection<string>(choices);
				}
				else
				{
					// Find or create the new default or fallback merge text.
					if (formatComponent == null)
					{
						// Create a new merge text. Try to use the name of the default merge text, if we have one, since it has no autogenerated name.
						var originalFormatName = _defaultMergeList == null || HasAutogeneratedName(_defaultMergeList) ? null : GenerateComponentCopyName(_defaultMergeList.Name);
						// Uses a numbered copy of a hand-chosen default name when one exists;
						// otherwise a name derived from the choices or the repository default.
						formatComponent = _mergeTextService.CreateNewMultipleChoiceFormatComponent(ComponentContext.Repository, GetNewMergeTextName(choices, originalFormatName), choices);
					}
					// Captured before rebinding, since the rebinding below replaces
					// _defaultMergeList.
					var componentToRemove = _defaultMergeList;
					if (DefaultMergeListName != formatComponent.Name)
					{
						DefaultMergeListName = formatComponent.Name;
					}
					else
					{
						// When the name is unchanged the setter would do nothing, so the new
						// format is bound directly.
						SetDefaultMergeList(formatComponent);
					}

					// Check if componentToRemove is being used elsewhere.
					saveAs = AutoSaveMergeText && componentToRemove != null;
					if (saveAs)
					{
						// The old format is deleted only under auto-save and only when no other
						// place still references it.
						saveAs = ! await _mergeTextService.MergeTextIsUsedElsewhereAsync(ComponentContext, _componentTranslationService, componentToRemove.Name);
					}

					// Remove the old default merge text
					if (saveAs)
					{
						// Remove the old merge text if it is not being used elsewhere.
						ComponentContext.Repository.Remove(componentToRemove);
					}
				}
			}
		}

		/// <summary>
		/// Increments a trailing number, or appends 1, until the name is free. Example: "Colors2"
		/// gives "Colors3", or "Colors4" if "Colors3" exists; "Colors" gives "Colors1". A digit run
		/// too large for int restarts at 1.
		/// </summary>
		private string GenerateComponentCopyName(string name)
		{
			var index = name.Length - 1;
			while (index >= 0 && char.IsDigit(name[index]))
			{
				index--;
			}

			var baseName = name.Substring(0, index + 1);
			int number;
			if (!int.TryParse(name.Substring(index + 1), out number))
			{
				number = 0;
			}
			number++;

			while (ComponentContext.Repository.FindComponent(baseName + number.ToString()) != null)
			{
				number++;
			}

			return baseName + number.ToString();
		}

		private bool HasAutogeneratedName(MultipleChoiceFormat format)
		{
			return format.Name == GenerateDefaultMergeTextName(format.Choices, false);
		}

		private List<string> GetTrimmedChoices(List<string> choices)
		{
			// Only trailing empty entries are dropped; inner ones keep their positions. Example:
			// [a, "", b, "", null] gives [a, "", b].
			var trimmedChoices = new List<string>(choices);
			while (trimmedChoices.Count > 0 && string.IsNullOrEmpty(trimmedChoices[trimmedChoices.Count - 1]))
			{
				trimmedChoices.RemoveAt(trimmedChoices.Count - 1);
			}
			return trimmedChoices;
		}

		private MultipleChoiceFormat CreateNewMultipleChoiceFormatComponent(string name, List<string> choices)
		{
			// Creates the format with an empty second argument and adds it to the repository.
			var component = new MultipleChoiceFormat(name, string.Empty, choices);
			ComponentContext.Repository.Add(component);
			return component;
		}

		private string GetNewMergeTextName(IEnumerable<string> choices, string desiredName)
		{
			if (choices == null)
			{
				throw new ArgumentNullException(nameof(choices));
			}
			// The desired name wins when it is valid and not already in the repository. Otherwise
			// a name derived from the choices is used, and the repository default name when that
			// is empty, invalid or taken.
			if (!string.IsNullOrEmpty(desiredName) && NameChecker.IsValidName(desiredName, out _) && !ComponentContext.Repository.Contains(desiredName))
			{
				return desiredName;
			}
			var name = CreateMergeTextComponentNameFromValues(choices.ToList());
			if (string.IsNullOrEmpty(name) || !NameChecker.IsValidName(name, out _) || ComponentContext.Repository.Contains(name))
			{
				name = ComponentContext.Repository.GetDefaultName(CompType.multChoiceFormatType);
			}
			return name;
		}

		/// <summary>
		/// Syncs the model values back into Options.
		/// </summary>
		private void ReadChangesFromModel()
		{
			// Returns at once while a save holds the guard, so the model writes it makes do not
			// rebuild the rows mid-save.
			if (_ignoreChanges)
			{
				return;
			}
			_ignoreChanges = true;

			// Set Options values.
			if (Options.Count() <= OptionList.Count)
			{
				// With as many rows as model options or fewer, appends rows for the missing
				// options plus a fresh prototype. Example: 0 rows and 3 options give 4 rows.
				Options.AddRange(OptionList.Skip(Options.Count()).Take(OptionList.Count - Options.Count()).Select((o) =>
				new MultipleChoiceOption(o.Name, o.Prompt, null, null, (o.Resource != null) ? o.Resource.DeepCopy() : new Resource(), _propertyTemplateModel, _scheduleProvider, _eventAggregator, _dialogService))
					.Concat(new List<MultipleChoiceOption>() { new MultipleChoiceOption(_propertyTemplateModel, _scheduleProvider, _eventAggregator, _dialogService) }));
			}
			else
			{
				// With more rows than that, trims from the end down to one row per option plus the
				// prototype. Example: 6 rows and 3 options leave 4.
				while (Options.Count() > OptionList.Count + 1)
				{
					Options.RemoveAt(Options.Count() - 1);
				}
			}


			for (var i = 0; i < Options.Count(); i++)
			{
				var option = Options[i];
				// Every row is then overwritten by index. The prototype gets no name or prompt and
				// an empty text resource, but can still show a working merge text at its index.
				option.Name = i < OptionList.Count ? OptionList[i].Name : null;
				option.Prompt = i < OptionList.Count ? OptionList[i].Prompt : null;

				if (_mergeTextChoices.Count > i)
				{
					option.MergeText = _mergeTextChoices[i];
				}
				else
				{
					option.MergeText = null;
				}

				if (_mergeTextFallbackChoices.Count > i)
				{
					option.FallbackMergeText = _mergeTextFallbackChoices[i];
				}
				else
				{
					option.FallbackMergeText = null;
				}

				// Resource fields are copied into each row's existing Resource, which keeps the
				// row's resource subscription attached.
				var resource = i < OptionList.Count && OptionList[i].Resource != null ? OptionList[i].Resource : new Resource(ResourceType.Text, ResourceLocation.ResourcePane, string.Empty, string.Empty);
				option.Resource.ResourceType = resource.ResourceType;
				option.Resource.Url = resource.Url;
				option.Resource.Text = resource.Text;
			}

			// The guard is released before validation, which reads the rows and raises its own
			// notifications.
			_ignoreChanges = false;
			ValidateOptions();
			EvaluateMergeTextState();
		}

		private IComponentDescriptor GetPreExistingMatchingMergeTextComponent(MultipleChoiceFormat newFormat)
		{
			// Returns the first format whose choices equal newFormat's exactly, in count and
			// order, or null.
			return ComponentContext.QueryComponents(CompMask.M_MULT_CHOICE_FORMAT, null).Items.Where(x =>
			{
				var f = x.GetComponent(true) as MultipleChoiceFormat;
				if (f != null && f.ChoicesCount == newFormat.ChoicesCount)
				{
					for (var i = 0; i < f.ChoicesCount; i++)
					{
						if (f.Choices[i] != newFormat.Choices[i])
						{
							return false;
						}
					}
					return true;
				}
				return false;
			}).FirstOrDefault();
		}

		/// <summary>
		/// Returns a boolean indicating whether the mergetext is used elsewhere in the document
		/// aside from the MC component creator.
		/// </summary>
		private async Task<bool> MergeTextIsUsedElsewhereAsync(string mergeTextName)
		{
			// Reports false for an empty name, a missing translation service or an unknown
			// component. More than one up-to-date reference counts as use elsewhere.
			if (string.IsNullOrEmpty(mergeTextName))
				return false;

			var services = _componentTranslationService;
			if (services == null)
				return false;

			var comp = !string.IsNullOrEmpty(mergeTextName) ? ComponentContext.FindComponent(mergeTextName) : null;
			if (comp == null)
				return false;

			var desc = ComponentContext.GetDescriptor(comp);
			var references = await services.GetUpToDateComponentReferencesAsync(desc.FilePath, desc.Name);
			return references.Count() > 1;
		}

		private string GenerateDefaultMergeTextName(IEnumerable<string> choices, bool fallback)
		{
			var name = CreateMergeTextComponentNameFromValues(choices.ToList());
			// With fallback set, a derived name already in the repository is also replaced by the
			// repository default name.
			if (string.IsNullOrEmpty(name) || !NameChecker.IsValidName(name, out _) || (fallback && ComponentContext.Repository.Contains(name)))
			{
				name = ComponentContext.Repository.GetDefaultName(CompType.multChoiceFormatType);
			}
			return name;
		}

		private string CreateMergeTextComponentNameFromValues(List<string> choices)
		{
			// Joins choices up to the last non-empty one with "/". Colons are dropped, guillemets
			// become angle brackets, doubled slashes are collapsed, and the result is capped at
			// 100 characters and trimmed. Example: ["Red", "", "Blue", ""] gives "Red/Blue";
			// all-empty input gives "".
			var length = choices.FindLastIndex(choice => !string.IsNullOrEmpty(choice)) + 1;
			var name = String.Join("/", choices.Take(length).Select(c => string.IsNullOrEmpty(c) ? string.Empty : c)).Replace(":", string.Empty).Replace("«", "<").Replace("»", ">").Trim();
			while (name.Contains("//"))
			{
				name = name.Replace("//", "/");
			}
			if (name.Length > 100)
			{
				name = name.Substring(0, 100);
			}
			return name.Trim();
		}

		/// <summary>
		/// Returns whether there is an error message. This does not indicate that
		/// the MC is valid, since there are still checks that must happen on the model side.
		/// </summary>
		public bool HasError { get { return !string.IsNullOrEmpty(ErrorMessage); } }

		public string ErrorMessage
		{
			get { return _errorMessage; }
			private set
			{
				// Announces both the text and HasError only when the message really changes.
				if (_errorMessage != value)
				{
					_errorMessage = value;
					RaisePropertyChanged("HasError");
					RaisePropertyChanged("ErrorMessage");
				}
			}
		}

		/// <summary>
		/// Checks only the real rows, leaving out the prototype, and reports the first problem
		/// found. Blank names come first, then names repeated when case is ignored, then the
		/// merge-text count. Example: names "A", "a", "B" report one repeated name.
		/// </summary>
		private void ValidateOptions()
		{
			const string nullOptionString = "NULL_UNANSWERED";
			ErrorMessage = null;

			// Use the number of times that each option's name appears to determine whether they are unique.
			var optionHistogram = (Options == null) ? new Dictionary<string, int>() : Options.Take(Options.Count - 1).GroupBy(
														option => option.Name,
														StringComparer.InvariantCultureIgnoreCase)
														.ToDictionary(
														x => (string.IsNullOrEmpty(x.Key) ? nullOptionString : x.Key),
														x => x.Count());

			if (optionHistogram.ContainsKey(nullOptionString))
			{
				ErrorMessage = s_resourceAccessor.GetLocalizedString((optionHistogram[nullOptionString] == 1) ? "ValidationError_MCOptionNameIsBlank" : "ValidationError_MCOptionNamesAreBlank");
				return;
			}

			var offendingOptionPairs = optionHistogram.Where(s => s.Value > 1);
			// A single repeated name is named in the message; several repeats get only the general
			// uniqueness message.
			if (offendingOptionPairs.Count() == 1)
			{
				ErrorMessage = string.Format(s_resourceAccessor.GetLocalizedString("ValidationError_MCOptionNamesAreSame"), offendingOptionPairs.First().Key);
				ErrorMessage += " ";
				ErrorMessage += s_resourceAccessor.GetLocalizedString("ValidationError_MCOptionNamesMustBeUnique");
				return;
			}
			else if (offendingOptionPairs.Count() > 1)
			{
				ErrorMessage = s_resourceAccessor.GetLocalizedString("ValidationError_MCOptionNamesMustBeUnique");
				return;
			}

			// Uses the position of the first entry equal to the last defined merge text. With 3
			// options, [x, y, "", z] places z at index 3 and reports too many; [x, "", y] defines
			// 2 texts for 3 options and reports too few.
			var definedMergeTexts = _mergeTextChoices.Where(s => !string.IsNullOrEmpty(s));
			if (definedMergeTexts.Count() > 0)
			{
				// There are defined merge texts.
				if (_mergeTextChoices.IndexOf(definedMergeTexts.Last()) >= Options.Count() - 1)
				{
					// There are too many merge texts
					ErrorMessage = s_resourceAccessor.GetLocalizedString("ValidationError_TooManyMergeTextValues");
				}
				else if (definedMergeTexts.Count() < Options.Count - 1)
				{
					// There are too few merge texts
					ErrorMessage = s_resourceAccessor.GetLocalizedString("ValidationError_TooFewMergeTextValues");
				}
			}
		}

		private void EvaluateMergeTextState()
		{
			// Dirty means merge text is on and some working entry differs from the bound default's
			// choice at the same index. Entries past the format, or with no format bound, count
			// only when non-empty. Example: format [a,b] with working [a,b,""] is clean, while
			// [a,b,c] is dirty.
			var d = false;
			if (HasMergeText)
			{
				for (var i = 0; i < _mergeTextChoices.Count; i++)
				{
					if (_defaultMergeList == null || _defaultMergeList.ChoicesCount <= i)
					{
						if (string.IsNullOrEmpty(_mergeTextChoices[i]))
						{
							continue;
						}
						d = true;
						break;
					}

					if (_mergeTextChoices[i] != _defaultMergeList.Choices[i])
					{
						d = true;
						break;
					}
				}
			}

			IsMergeTextDirty = d;

			// Rows show their fallback texts only when no default format is bound and nothing has
			// been typed over it.
			var fallbackActive = _defaultMergeList == null && !IsMergeTextDirty;
			foreach (var option in Options)
			{
				option.FallbackMergeTextActive = fallbackActive;
			}

			if (IsMergeTextDirty)
			{
				// While dirty, the watermark shows the name a save would derive from the current
				// texts; otherwise it shows the fallback name.
				DefaultMergeListNameWatermark = GenerateDefaultMergeTextName(_mergeTextChoices, false);
			}
			else
			{
				DefaultMergeListNameWatermark = FallbackMergeListName;
			}

			RaisePropertyChanged("DefaultMergeListNameWatermark");
		}

		protected override void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				// Unsubscribe from component changed events
				if (OptionList != null)
				{
					foreach (Option option in OptionList)
					{
						RegisterOptionPropertyChangedEvents(option, false);
					}
					// The setter also detaches the list's CollectionChanged handler; setting null
					// skips the row rebuild.
					OptionList = null;
				}

				if (Options != null)
				{
					// The guard stays set for good, so any later row or model event stops before
					// syncing.
					_ignoreChanges = true;
					Options.CollectionChanged -= Options_CollectionChanged;
					foreach (var option in Options)
					{
						RegisterMultipleChoiceOptionPropertyChangedEvents(option, false);
					}
				}

				// Detach from the bound merge lists while the guard is still set.
				SetDefaultMergeList(null);
				SetFallbackMergeList(null);

				// Unsubscribe from outbound events
				OptionsChanged = null;

				// Cleanup our active resource (if any)
				_activeResource?.Dispose();
				_activeResource = null;

				// Marks the instance so repeated Dispose calls return without detaching again.
				_disposed = true;
				base.Dispose(disposing);
			}
		}
	}
}
