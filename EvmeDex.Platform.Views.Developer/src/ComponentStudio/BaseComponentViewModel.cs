/*
 * Serves as the shared base for the Component Studio editors, each of which wraps a single
 * repository component for editing. The static FactoryMethod picks a concrete subclass from the
 * component's CompType, builds it, and awaits InitializeAsync before returning it. InitializeAsync
 * calls SetComponent, which moves the PropertyChanged subscription to the new component, refreshes
 * every binding, copies the name and rebinds Title and Prompt. It then queues the reference
 * observer on the dispatcher, unless the component is an item owned by another component. Edits to
 * Name go through sanitizing, validation and the management service, and the rename callback
 * rebinds the view model to the renamed component. Sidebar and additional-information layout is
 * kept in sync across view models through SidebarLayoutChangedEvent and CopySidebarProperties.
 */
using EvmeDex.Platform.Answers;
using ActiproSoftware.Windows.Controls.Docking;
using Microsoft.Xaml.Behaviors.Layout;
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Components.DialogElements;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.LocalResources;
using EvmeDex.Platform.Views.Developer.Services;
using EvmeDex.Platform.Views.Developer.Triggers;
using EvmeDex.Platform.Views.Triggers;
using MvvmValidation;
using Component = EvmeDex.Platform.Components.Component;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	/// <summary>
	/// Holds the state and commands common to every component editor tab. Subclasses add the
	/// type-specific properties and override hooks such as HasAdditionalInformation,
	/// CanConvertComponent, GetFixedTableVM and UpdateComponentAsync. The class is normally created
	/// through FactoryMethod rather than by calling a constructor directly.
	/// </summary>
	public class BaseComponentViewModel : ManagedEventsBaseViewModel, IThrottledDataRequester, IComponentStudioDockingWindow
	{
		/// <summary>
		/// Set at the end of Dispose and checked at its start, so a second Dispose call returns at
		/// once. IsDisposed reads it.
		/// </summary>
		protected bool _disposed;

		/// <summary>
		/// Required: the constructor throws when it is null, and FactoryMethod checks it as well.
		/// </summary>
		protected readonly IDialogService _dialogService;
		/// <summary>
		/// Not null-checked by the constructor; it is only passed on to the field editors and to
		/// FactoryMethod's subclasses.
		/// </summary>
		protected readonly IMergeTextService _mergeTextService;
		protected readonly IAdvancedMergeFieldService _advancedMergeFieldService;
		/// <summary>
		/// Not null-checked; it is used directly by DuplicateComponent and RenameComponentInline.
		/// </summary>
		protected readonly IComponentManagementService _componentManagementService;
		/// <summary>
		/// Required. Its Dispatcher schedules the deferred reference-observer update, and it is
		/// passed to Title and Prompt.
		/// </summary>
		protected readonly ISchedulerProvider _schedulerProvider;
		/// <summary>
		/// The wrapped component. It is null until InitializeAsync runs and is replaced only
		/// through SetComponent, which moves the PropertyChanged subscription with it. Dispose sets
		/// it back to null.
		/// </summary>
		private Component _component;

		/// <summary>
		/// A null or empty value means there is no error. HasError is derived from it.
		/// </summary>
		private string _errorMessage;
		/// <summary>
		/// Holds the sanitized name shown in the editor. UpdateComponentAsync writes it directly,
		/// bypassing the Name setter and its sanitizing. The PropertyChanged it then raises reaches
		/// RenameComponentInline, which returns at once because the name equals Component.Name.
		/// </summary>
		private string _name;

		private bool _isActive;
		private bool _isSelected;

		private TabLayoutKind _tabbedKind;

		/// <summary>
		/// Starts at the enum default, which in WPF is Visible, so a new editor shows its sidebar.
		/// This is why the tooltip below starts with the Hide wording.
		/// </summary>
		private System.Windows.Visibility _sidebarVisibility;
		/// <summary>
		/// Together with the sidebar's 1* width, this gives the content 3/(3+1), or three quarters,
		/// of the shared width until the user drags the splitter.
		/// </summary>
		private GridLength _contentWidth = new GridLength(3, GridUnitType.Star);
		private GridLength _sidebarWidth = new GridLength(1, GridUnitType.Star);
		private string _sidebarToggleButtonToolTip = string.Format(ComponentManagerViewResources.SidebarToggleToolTipTemplate, ComponentManagerViewResources.Hide);

		/// <summary>
		/// The raw expanded flag. AdditionalInformationExpanded reports it only when
		/// HasAdditionalInformation is true.
		/// </summary>
		private bool _additionalInformationVisibility;
		/// <summary>
		/// Stored in pixels. This is the height the panel takes when expanded, and
		/// SetAdditionalInformationHeight overwrites it.
		/// </summary>
		private GridLength _additionalInformationExpandedHeight = new GridLength(200);
		/// <summary>
		/// Auto height is used while the panel is collapsed. SetAdditionalInformationHeight also
		/// compares incoming values against it.
		/// </summary>
		private GridLength _additionalInformationCollapsedHeight = new GridLength(0, GridUnitType.Auto);
		/// <summary>
		/// Starts true. The Name setter updates it, while in-place rename is allowed, to whether
		/// the typed name exactly equals SuggestedName.
		/// </summary>
		protected bool _useSuggestedName = true;

		protected readonly ITestBrowserService _testBrowserService;

		/// <summary>
		/// Assigned once by the constructor through the private Context setter.
		/// </summary>
		private IComponentRepositoryContext _context;

		public event EventHandler<EventArgs> ThrottledDataRequested;

		/// <summary>
		/// Notifies the listeners first, then makes Title and Prompt push their pending text to the
		/// component. It runs on each ThrottledComponentDataRequestedEvent and once more during
		/// Dispose.
		/// </summary>
		private void RaiseThrottledDataRequested()
		{
			ThrottledDataRequested?.Invoke(this, new System.EventArgs());

			Title?.SynchronizeToProperty();
			Prompt?.SynchronizeToProperty();
		}

		/// <summary>
		/// Fixed at construction from the isModal argument that FactoryMethod passes through.
		/// </summary>
		public bool IsModal { get; }

		public IEventAggregator EventAggregator => _eventAggregator;

		/// <summary>
		/// Used only by UpdateTitleWaterMark to shorten a variable's prompt into a title. It can be
		/// replaced before InitializeAsync runs.
		/// </summary>
		public IPromptTrimmer PromptTrimmer { get; set; } = new PromptTrimmer();

		public bool Delay { get; set; } = true;
		public bool IsOpen { get; set; } = true;

		/// <summary>
		/// Stays empty until InitializeAsync calls UpdateTitleWaterMark.
		/// </summary>
		private string _titleWatermark = "";

		/// <summary>For the XAML designer only (DialogEditorViewModel's parameterless constructor).</summary>
		protected BaseComponentViewModel() : base(new EventAggregator())
		{
		}

		// as this is internal base class was not documented.
		internal BaseComponentViewModel(Component component, IDialogService dialogService,
			IMergeTextService mergeTextService, IAdvancedMergeFieldService advancedMergeFieldService,
			IComponentManagementService componentManagementService, IEventAggregator eventAggregator,
			IComponentRepositoryContext context, IComponentTranslationService componentTranslationService,
			ITestBrowserService testBrowserService, ISchedulerProvider schedulerProvider, bool isModal)
			: base(eventAggregator)
		{
			// The component is only validated here. It is stored later, when InitializeAsync calls
			// SetComponent, so Component is still null for the rest of the constructor. Title and
			// Prompt receive the component directly for that reason.
			if (component == null)
			{
				throw new ArgumentNullException(nameof(component));
			}

			// Only the dialog service, context and scheduler provider are required. The merge,
			// management, translation and test-browser services may arrive as null, and the code
			// that uses ComponentTranslationService checks it first.
			_dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
			_mergeTextService = mergeTextService;
			_advancedMergeFieldService = advancedMergeFieldService;
			_componentManagementService = componentManagementService;
			// Goes through the private setter, which raises PropertyChanged for Context.
			Context = context ?? throw new ArgumentNullException(nameof(context));
			_schedulerProvider = schedulerProvider ?? throw new ArgumentNullException(nameof(schedulerProvider));
			IsModal = isModal;
			ComponentTranslationService = componentTranslationService;
			_testBrowserService = testBrowserService;

			// This one template model is shared by Title, Prompt and the FieldEditor that
			// InitializeFieldEditorAsync creates, so all of them edit through the same document.
			PropertyTemplateModel = new ComponentPropertyTemplateModel(Context.GetEditorContext());
			// Refreshes IsFieldEditorActive whenever the template document changes. Dispose
			// removes this handler.
			PropertyTemplateModel.DocumentChanged += PropertyTemplateModel_DocumentChanged;

			Title = new TemplatableTextPropertyViewModel(_schedulerProvider, dialogService, PropertyTemplateModel, component, nameof(Component.Title), eventAggregator);

			// Only variables that are not dialogs get a Prompt editor. Everywhere else Prompt
			// stays null, which is why the other members reach it through ?.
			if ((component as Variable) != null && (component as Dialog) == null)
			{
				Prompt = new TemplatableTextPropertyViewModel(_schedulerProvider, dialogService, PropertyTemplateModel, component, nameof(Variable.Prompt), eventAggregator);
			}

			// Each command's CanExecute reads Component. UpdateComponent re-evaluates the commands
			// after every SetComponent, because the component is null while they are being created
			// here.
			TestComponentCommand = new DelegateCommand(TestComponent, CanTestComponent);
			RenameComponentCommand = new DelegateCommand(RenameComponent, CanRenameComponent);
			DuplicateComponentCommand = new DelegateCommand(DuplicateComponent, CanDuplicateComponent);
			ConvertComponentCommand = new DelegateCommand(ConvertComponent, CanConvertComponent);
			DeleteComponentCommand = new DelegateCommand(DeleteComponent, CanDeleteComponent);
			OpenItemCommand = new DelegateCommand<ComponentReference>(OpenReferenceItem);
			ToggleSidebarCommand = new DelegateCommand(ToggleSidebar);
			SetComponentPropertyFocusRequest = new SetComponentPropertyFocusRequest();
			MessageBoxRequest = new MessageBoxRequest();
			// The view model listens to its own changes so that an edit to Name becomes a
			// component rename through RenameComponentInline.
			PropertyChanged += BaseComponentViewModel_PropertyChanged;

			// Registers OnThrottledComponentDataRequested. UnSubscribeFromEvents reverses this.
			SubscribeToEvents();
		}

		protected virtual void OnThrottledComponentDataRequested()
		{
			RaiseThrottledDataRequested();
		}

		/// <summary>
		/// Creates the field editor on the first call. Later calls return at once, so awaiting this
		/// method repeatedly is harmless.
		/// </summary>
		public async Task InitializeFieldEditorAsync()
		{
			if (FieldEditor != null)
			{
				return;
			}

			// The editor works on the same PropertyTemplateModel as Title and Prompt. The argument
			// passed as null is left unset for this editor.
			FieldEditor = FieldEditorViewModel.Create(_advancedMergeFieldService, PropertyTemplateModel, Context.GetEditorContext(),
				new FieldEditorTemplateModel(PropertyTemplateModel), _dialogService, _mergeTextService, _eventAggregator, null, ComponentTranslationService, _testBrowserService);

			await FieldEditor.Initialize();
		}

		/// <summary>
		/// Only a SelectionVariableVM gets a child editor. Its editor uses the template model of
		/// the view model's FixedTableVM rather than this view model's own model.
		/// </summary>
		public async Task InitializeChildFieldEditorAsync()
		{
			if (ChildFieldEditor != null)
			{
				return;
			}

			var selectionVariableVM = this as SelectionVariableVM;
			if (selectionVariableVM == null)
			{
				return;
			}

			ChildFieldEditor = FieldEditorViewModel.Create(_advancedMergeFieldService, selectionVariableVM?.FixedTableVM?.PropertyTemplateModel, Context.GetEditorContext(),
				new FieldEditorTemplateModel(selectionVariableVM?.FixedTableVM?.PropertyTemplateModel), _dialogService, _mergeTextService, _eventAggregator, null, ComponentTranslationService, _testBrowserService);

			await ChildFieldEditor.Initialize();
		}

		/// <summary>
		/// SetComponent must finish before the watermark is computed, because UpdateTitleWaterMark
		/// reads Component's prompt and name.
		/// </summary>
		public virtual async Task InitializeAsync(Component component)
		{
			await SetComponent(component);
			UpdateTitleWaterMark();
		}

		/// <summary>
		/// Turns each Name change into a rename attempt. Trailing whitespace is trimmed first, so
		/// "Total " and "Total" count as the same name.
		/// </summary>
		private void BaseComponentViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(Name))
			{
				RenameComponentInline(Name.TrimEnd());
			}
		}

		/// <summary>
		/// Given a component, and other standard settings from the view model, creates the appropriate component view model.
		/// </summary>
		/// <param name="component">Component to wrap in a view model.</param>
		/// <param name="dialogService">Dialog service required to show modal windows.</param>
		/// <param name="mergeTextService">Used to handle merge text fields.</param>
		/// <param name="advancedMergeFieldService">Used to handle advanced merge text fields.</param>
		/// <param name="componentManagementService">Service for handling Rename/Duplicate/Delete actions.</param>
		/// <param name="eventAggregator">Event aggregator used to coordinate behaviors across the view model layer.</param>
		/// <param name="context">Context describes which file the component exists in.</param>
		/// <param name="componentTranslationService">For running DCFs to determine component references.</param>
		/// <param name="testBrowserService">Service for handling test browsers.</param>
		/// <param name="isNewComponent">Flags the component to pop up a name me box, where predefined values will already be populated.</param>
		/// <param name="isModal">Value sets whether or not the Component studio should appear as a full modal.</param>
		public static async Task<BaseComponentViewModel> FactoryMethod(Component component, IDialogService dialogService,
			IMergeTextService mergeTextService, IAdvancedMergeFieldService advancedMergeFieldService,
			IComponentManagementService componentManagementService, IEventAggregator eventAggregator, IComponentRepositoryContext context,
			IComponentTranslationService componentTranslationService, ITestBrowserService testBrowserService, ISchedulerProvider schedulerProvider, bool isNewComponent = false, bool isModal = false)
		{
			// These checks mirror the constructor's. The event aggregator is also checked here,
			// because every subclass subscribes through it.
			if (component == null)
			{
				throw new ArgumentNullException(nameof(component));
			}

			if (eventAggregator == null)
			{
				throw new ArgumentNullException(nameof(eventAggregator));
			}

			if (dialogService == null)
			{
				throw new ArgumentNullException(nameof(dialogService));
			}

			if (context == null)
			{
				throw new ArgumentNullException(nameof(context));
			}

			BaseComponentViewModel vm = null;

			// Dispatches on CompType. The casts in several branches assume the component's runtime
			// type agrees with its CompType.
			switch (component.CompType)
			{
				case CompType.textVarType:
					// A text variable's option source view model is built and initialized first,
					// then handed to the text editor.
					var optionSourceVM = new TextVariableOptionSourceVM((TextVariable)component, dialogService,
						eventAggregator, context, isNewComponent);
					optionSourceVM.Initialize();

					// Only some subclasses receive isNewComponent, which marks the component as
					// new for naming.
					vm = new TextComponentViewModel(component, dialogService, mergeTextService, advancedMergeFieldService,
						componentManagementService, eventAggregator, context, componentTranslationService, testBrowserService, schedulerProvider, optionSourceVM, isNewComponent, isModal);
					break;
				case CompType.numberVarType:
					vm = new NumberComponentViewModel(component, dialogService, mergeTextService, advancedMergeFieldService,
						componentManagementService, eventAggregator, context, componentTranslationService, testBrowserService, schedulerProvider, isModal);
					break;
				case CompType.dateVarType:
					vm = new DateComponentViewModel(component, dialogService, mergeTextService, advancedMergeFieldService,
						componentManagementService, eventAggregator, context, componentTranslationService, testBrowserService, schedulerProvider, isModal);
					break;
				case CompType.trueFalseVarType:
					vm = new TrueFalseComponentViewModel(component, dialogService, mergeTextService, advancedMergeFieldService,
						componentManagementService, eventAggregator, context, componentTranslationService, testBrowserService, schedulerProvider, isModal);
					break;
				case CompType.multChoiceVarType:
					vm = new MultipleChoiceComponentViewModel(component, dialogService, mergeTextService,
						advancedMergeFieldService,
						componentManagementService, eventAggregator, context, componentTranslationService, testBrowserService, schedulerProvider, isModal);
					break;
				case CompType.singleSelectVarType:
					vm = new SingleSelectVariableVM((SingleSelectVariable)component, dialogService,
						mergeTextService,
						advancedMergeFieldService,
						componentManagementService, eventAggregator, context, componentTranslationService, testBrowserService, schedulerProvider, isNewComponent, isModal);
					break;
				case CompType.multiSelectVarType:
					vm = new MultiSelectVariableVM((MultiSelectVariable)component, dialogService,
						mergeTextService,
						advancedMergeFieldService,
						componentManagementService, eventAggregator, context, componentTranslationService, testBrowserService, schedulerProvider, isNewComponent, isModal);
					break;
				case CompType.tableVarType:
					vm = new TableVariableVM((TableVariable)component, dialogService, mergeTextService,
						advancedMergeFieldService,
						componentManagementService, eventAggregator, context, componentTranslationService, testBrowserService, schedulerProvider, isModal);
					break;
				case CompType.recordVarType:
					vm = new RecordComponentViewModel(component, dialogService, mergeTextService,
						advancedMergeFieldService,
						componentManagementService, eventAggregator, context, componentTranslationService, testBrowserService, schedulerProvider, isModal);
					break;
				case CompType.imageVarType:
					vm = new ImageVariableComponentViewModel(component, dialogService, mergeTextService,
						advancedMergeFieldService,
						componentManagementService, eventAggregator, context, componentTranslationService, testBrowserService, schedulerProvider, isModal);
					break;
				case CompType.variableListType:
					// Dialogs and script components are built through their own factory methods.
					// The script editor gets an edit context that allows any list.
					vm = DialogEditorViewModel.DialogEditorFactoryMethod(component, dialogService, mergeTextService,
						advancedMergeFieldService,
						componentManagementService, eventAggregator, context, componentTranslationService, testBrowserService, schedulerProvider, isModal, isNewComponent);
					break;
				case CompType.compVarType:
					vm = ScriptComponentViewModel.FactoryMethod(new ComponentScriptEditContext(context.GetEditorContext(),
							component, ScriptEditorListRestriction.Any, eventAggregator), componentTranslationService, dialogService,
						mergeTextService, advancedMergeFieldService, componentManagementService, eventAggregator, testBrowserService, schedulerProvider, isModal);
					break;
				case CompType.fixedTableType:
					// A fixed table editor gets its own clipboard and wait-cursor managers, and
					// its first column is not fixed.
					vm = new FixedTableVM((FixedTable)component, dialogService, mergeTextService, advancedMergeFieldService,
						componentManagementService, eventAggregator, context, componentTranslationService, testBrowserService, schedulerProvider, new FixedTableClipboardManager(new ClipboardManager()),
						new MouseWaitStateManager(), isFirstColumnFixed: false, isModal: isModal);
					break;
				case CompType.staticTextType:
					// Static text components are split further by dialog element type. A type that
					// is not listed leaves vm null, so the check below throws.
					switch (((DialogElement)component).Type)
					{
						case DialogItemType.TextDialogElement:
							vm = new TextDialogElementViewModel(component, dialogService, mergeTextService, advancedMergeFieldService,
								componentManagementService, eventAggregator, context, componentTranslationService, testBrowserService, schedulerProvider, isModal);
							break;
						case DialogItemType.WebLinkDialogElement:
							vm = new WebLinkDialogElementViewModel(component, dialogService, mergeTextService, advancedMergeFieldService,
								componentManagementService, eventAggregator, context, componentTranslationService, testBrowserService, schedulerProvider, isModal);
							break;
						case DialogItemType.ScriptLinkDialogElement:
							vm = new ScriptLinkDialogElementViewModel(component, dialogService, mergeTextService, advancedMergeFieldService,
								componentManagementService, eventAggregator, context, componentTranslationService, testBrowserService, schedulerProvider, isNewComponent, isModal);
							break;
						case DialogItemType.ImageDialogElement:
							vm = new ImageDialogElementViewModel(component, dialogService, mergeTextService, advancedMergeFieldService,
								componentManagementService, eventAggregator, context, componentTranslationService, testBrowserService, schedulerProvider, isModal);
							break;
						case DialogItemType.VerticalSpacingDialogElement:
							vm = new VerticalSpacingDialogElementViewModel(component, dialogService, mergeTextService,
								advancedMergeFieldService,
								componentManagementService, eventAggregator, context, componentTranslationService, testBrowserService, schedulerProvider, isModal: isModal);
							break;
						case DialogItemType.HorizontalDividerDialogElement:
							vm = new HorizontalDividerDialogElementViewModel(component, dialogService, mergeTextService,
								advancedMergeFieldService,
								componentManagementService, eventAggregator, context, componentTranslationService, testBrowserService, schedulerProvider, isModal: isModal);
							break;
						case DialogItemType.InterviewEventDialogElement:
							vm = new InterviewEventDialogElementViewModel(component, dialogService, mergeTextService,
								advancedMergeFieldService,
								componentManagementService, eventAggregator, context, componentTranslationService, testBrowserService, schedulerProvider, isNewComponent, isModal);
							break;
					}
					break;
				// The four simple format types and the group format all share one format editor.
				case CompType.textFormatType:
				case CompType.numberFormatType:
				case CompType.dateFormatType:
				case CompType.trueFalseFormatType:
				case CompType.groupFormatType:
					vm = new FormatComponentViewModel(component, dialogService, mergeTextService,
						advancedMergeFieldService,
						componentManagementService, eventAggregator, context, componentTranslationService, testBrowserService, schedulerProvider, isModal);
					break;
				// Text validation components use the base class itself, with no subclass.
				case CompType.textValidationType:
					// Its editor shows only the notes, which every component view model has.
					vm = new BaseComponentViewModel(component, dialogService, mergeTextService, advancedMergeFieldService,
						componentManagementService, eventAggregator, context, componentTranslationService, testBrowserService, schedulerProvider, isModal);
					break;
				case CompType.multChoiceFormatType:
					vm = new MergeTextComponentViewModel(component, dialogService, mergeTextService, advancedMergeFieldService,
						componentManagementService, eventAggregator, context, componentTranslationService, testBrowserService, schedulerProvider, isModal);
					break;
			}

			// This is reached by any CompType or dialog item type that the switch does not handle.
			if (vm == null)
			{
				throw new ArgumentOutOfRangeException(nameof(component), "Unhandled (and unexpected) component type!");
			}

			// Initialization runs before the view model is returned, so callers receive a view
			// model whose Component, Name, Title and Prompt are already set.
			await vm.InitializeAsync(component);
			return vm;
		}

		/// <summary>
		/// Replaces each run of characters other than ASCII letters and digits with a single
		/// underscore, trims trailing underscores and keeps at most 100 characters. For example,
		/// "Client's name?" becomes "Client_s_name_" and then "Client_s_name". Leading underscores
		/// are kept, so " x" becomes "_x".
		/// </summary>
		protected string SanitizeName(string componentName)
		{
			// Title is sanitized down to a-z A-Z 0-9 characters with no trailing underscores.
			var sanitizedName = Regex.Replace(componentName, @"([^a-zA-Z0-9])+", "_").TrimEnd('_');

			// We also want a max character count of 100
			if (sanitizedName.Length > 100)
			{
				// The cap applies after trimming, so a 150-character name keeps its first 100
				// characters.
				sanitizedName = sanitizedName.Substring(0, 100);
			}

			return sanitizedName;
		}

		#region SidebarVisibility

		/// <summary>
		/// Recomputed on each read. SetSidebarVisibility raises its change notification.
		/// </summary>
		public string SidebarToggleButtonText => SidebarVisibility == System.Windows.Visibility.Visible ? ComponentManagerViewResources.SidebarHide : ComponentManagerViewResources.SidebarShow;

		public string SidebarToggleButtonToolTip
		{
			get => _sidebarToggleButtonToolTip;
			set => SetProperty(ref _sidebarToggleButtonToolTip, value);
		}

		/// <summary>
		/// Fills the tooltip template with the Hide wording while the sidebar is visible, and with
		/// Show otherwise.
		/// </summary>
		private void UpdateToggleButtonToolTip() =>
			SidebarToggleButtonToolTip =
				string.Format(ComponentManagerViewResources.SidebarToggleToolTipTemplate,
					SidebarVisibility == System.Windows.Visibility.Visible
						? ComponentManagerViewResources.Hide
						: ComponentManagerViewResources.Show);

		/// <summary>
		/// Goes through the SidebarVisibility setter, so a toggle also publishes
		/// SidebarLayoutChangedEvent. The extra tooltip update repeats what SetSidebarVisibility
		/// already did.
		/// </summary>
		private void ToggleSidebar()
		{
			this.SidebarVisibility = SidebarVisibility == System.Windows.Visibility.Visible ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
			UpdateToggleButtonToolTip();
		}

		public System.Windows.Visibility SidebarVisibility
		{
			get => _sidebarVisibility;
			set
			{
				// The event is published only when the value actually changes. The Set methods
				// themselves publish nothing, so a view model that applies another's layout
				// through them does not broadcast it again.
				if (SetSidebarVisibility(value))
				{
					_eventAggregator.GetEvent<SidebarLayoutChangedEvent>().Publish(this);
				}
			}
		}

		/// <summary>
		/// Copies sidebar properties from the source to the destination viewmodel and causes all registered viewmodels and view panes to update themselves.
		/// </summary>
		/// <param name="source">Viewmodel to copy properties from.</param>
		/// <param name="destination">Viewmodel to copy properties to.</param>
		public static void CopySidebarProperties(BaseComponentViewModel source, BaseComponentViewModel destination)
		{
			if (source == null)
			{
				throw new ArgumentNullException(nameof(source));
			}

			if (destination == null)
			{
				throw new ArgumentNullException(nameof(destination));
			}

			// Uses only the Set methods. The destination raises its own PropertyChanged
			// notifications, but no SidebarLayoutChangedEvent is published.
			destination.SetSidebarVisibility(source.SidebarVisibility);
			destination.SetSidebarWidth(source);
			// The expanded flag is copied before the height. When the source is collapsed, its
			// AdditionalInformationHeight reads Auto, which SetAdditionalInformationHeight
			// ignores, so the destination keeps its own expanded height.
			destination.SetAdditionalInformationExpanded(source.AdditionalInformationExpanded);
			destination.SetAdditionalInformationHeight(source.AdditionalInformationHeight);
		}

		/// <summary>
		/// Returns true only when the value changed. In that case it raises notifications for
		/// SidebarVisibility and SidebarToggleButtonText and refreshes the tooltip.
		/// </summary>
		public bool SetSidebarVisibility(System.Windows.Visibility value)
		{
			if (value != _sidebarVisibility)
			{
				_sidebarVisibility = value;
				RaisePropertyChanged(nameof(SidebarVisibility));
				RaisePropertyChanged(nameof(SidebarToggleButtonText));
				UpdateToggleButtonToolTip();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Both width setters go through SetSidebarWidth, which stores the pair together, so the
		/// sidebar and content widths never get out of step with each other.
		/// </summary>
		public GridLength ContentWidth
		{
			get => _contentWidth;
			set
			{
				if (SetSidebarWidth(SidebarWidth, value))
				{
					_eventAggregator.GetEvent<SidebarLayoutChangedEvent>().Publish(this);
				}
			}
		}

		public GridLength SidebarWidth
		{
			get => _sidebarWidth;
			set
			{
				if (SetSidebarWidth(value, ContentWidth))
				{
					_eventAggregator.GetEvent<SidebarLayoutChangedEvent>().Publish(this);
				}
			}
		}

		/// <summary>
		/// Returns true when either width differs. Both widths are then stored, and both change
		/// notifications are raised even if only one changed.
		/// </summary>
		public bool SetSidebarWidth(GridLength sidebarWidth, GridLength contentWidth)
		{
			if (sidebarWidth != _sidebarWidth || contentWidth != _contentWidth)
			{
				_sidebarWidth = sidebarWidth;
				_contentWidth = contentWidth;
				RaisePropertyChanged(nameof(SidebarWidth));
				RaisePropertyChanged(nameof(ContentWidth));
				return true;
			}
			return false;
		}

		/// <summary>
		/// Copies both widths from another view model. It does not check sourceVM for null.
		/// </summary>
		public bool SetSidebarWidth(BaseComponentViewModel sourceVM)
		{
			return SetSidebarWidth(sourceVM.SidebarWidth, sourceVM.ContentWidth);
		}

		/// <summary>
		/// Subclasses override this to enable the additional information panel. While it is false,
		/// AdditionalInformationExpanded reads false and its setter does nothing.
		/// </summary>
		public virtual bool HasAdditionalInformation => false;

		public bool AdditionalInformationExpanded
		{
			get => HasAdditionalInformation && _additionalInformationVisibility;
			set
			{
				// The check short-circuits, so nothing is stored or published for a view model
				// without an additional information panel.
				if (HasAdditionalInformation && SetAdditionalInformationExpanded(value))
				{
					_eventAggregator.GetEvent<SidebarLayoutChangedEvent>().Publish(this);
				}
			}
		}

		/// <summary>
		/// Unlike the property setter, this method does not check HasAdditionalInformation. It
		/// raises the height notification too, because the height depends on the flag.
		/// </summary>
		public bool SetAdditionalInformationExpanded(bool value)
		{
			if (value != _additionalInformationVisibility)
			{
				_additionalInformationVisibility = value;
				RaisePropertyChanged(nameof(AdditionalInformationExpanded));
				RaisePropertyChanged(nameof(AdditionalInformationHeight));
				return true;
			}
			return false;
		}

		public GridLength AdditionalInformationHeight
		{
			// While collapsed, this returns the Auto height no matter what expanded height is
			// stored.
			get => AdditionalInformationExpanded ? _additionalInformationExpandedHeight : _additionalInformationCollapsedHeight;
			set
			{
				if (SetAdditionalInformationHeight(value))
				{
					_eventAggregator.GetEvent<SidebarLayoutChangedEvent>().Publish(this);
				}
			}
		}

		/// <summary>
		/// Any value other than the collapsed Auto height becomes the new expanded height. For
		/// example, 250 pixels is stored and reported, while Auto returns false and changes
		/// nothing.
		/// </summary>
		public bool SetAdditionalInformationHeight(GridLength value)
		{
			if (value != _additionalInformationCollapsedHeight)
			{
				_additionalInformationExpandedHeight = value;
				RaisePropertyChanged(nameof(AdditionalInformationHeight));
				return true;
			}
			return false;
		}
		#endregion SidebarVisibility

		/// <summary>
		/// Testing needs the translation service, a writable context and a component that matches
		/// the all-components mask.
		/// </summary>
		private bool CanTestComponent()
		{
			return ComponentTranslationService != null && !Context.IsReadOnly &&
				Component.Match(Component, CompMask.M_ALL_COMPONENTS);
		}

		private void TestComponent()
		{
			_eventAggregator.GetEvent<TestComponentEvent>().Publish(Component);
		}

		public virtual bool IsConvertComponentVisible => false;

		protected virtual bool CanConvertComponent()
		{
			return false;
		}

		protected virtual void ConvertComponent()
		{
		}

		private bool CanDuplicateComponent()
		{
			return !Component.IsReadOnly;
		}

		/// <summary>
		/// The local variable is checked right after the service call returns, so the new component
		/// is opened only if the callback has run by then.
		/// </summary>
		private void DuplicateComponent()
		{
			Component duplicatedComponent = null;
			_componentManagementService.RaiseDuplicateComponentsRequest(_dialogService, CurrentComponentDescriptor, Context,
				newComponent => { duplicatedComponent = newComponent; }); //One level deep, all others fail currently.
			if (duplicatedComponent != null)
			{
				// The duplicate is opened by publishing a single descriptor built from its name
				// and type.
				var descriptor = new ComponentDescriptor(Context.Repository, duplicatedComponent.Name, duplicatedComponent.CompType, ValType.Text);
				_eventAggregator.GetEvent<OpenComponentsEvent>().Publish(new[]
				{
					descriptor
				});
			}
		}

		private bool CanDeleteComponent()
		{
			return !Component.IsReadOnly;
		}

		/// <summary>
		/// Deletion happens in the dialog callback and only when the user confirmed. Any exception,
		/// whether from building the request or from deleting, is logged and not rethrown.
		/// </summary>
		private void DeleteComponent()
		{
			try
			{
				// References are trimmed and sorted before they are shown. Without an observer,
				// the dialog gets an empty list.
				var componentReferences = ComponentReferenceExtensions.TrimAndSort(ComponentReferenceObserver?.ComponentReferences ?? new ObservableCollection<ComponentReference>());
				var title = s_resourceAccessor.GetLocalizedString(nameof(ComponentManagerViewResources.DeleteComponents));
				var request = new DeleteSingleComponentInteractionRequest(title, Component, componentReferences);
				var bDelete = false;
				// The callback reads request.Confirmed instead of the dialog result, so only the
				// request decides whether deletion goes ahead.
				_dialogService.ShowDialog("DeleteSingleComponentView",
				new DialogParametersDictionary(request), r =>
				{
					bDelete = request.Confirmed;
					if (bDelete)
					{
						var repo = Context.Repository;
						// The outer undo group covers both the removal of dialog items and the
						// removal of the component itself.
						using (repo.UndoGroup())
						{
							using (repo.UndoGroup(""))
							{
								//Remove item from dialog - must do BEFORE remove
								foreach (var cmpReference in componentReferences.Where(c => c.ComponentReferenceType == ComponentReferenceType.Component && ((ComponentToComponentReference)c).ComponentType == CompType.variableListType))
								{
									// Only references from dialogs are followed. Any item in such
									// a dialog that has the component's name is removed, and
									// ToList takes a snapshot so removing items does not disturb
									// the enumeration.
									var dialog = repo.FindComponent(((ComponentToComponentReference)cmpReference).ComponentName) as Dialog;
									if (dialog != null)
									{
										foreach (var item in dialog.Items.Where(f => f.Name == Component.Name).ToList())
										{
											dialog.Items.Remove(item);
										}
									}
								}
							}
							// The component is removed after the dialog items, as the comment
							// above requires.
							repo.Remove(Component.Name);
						}
					}
				});
			}
			catch (Exception ex)
			{
				Logger.Log.Exception(ex);
			}
		}

		/// <summary>
		/// Yields one descriptor when the repository contains the component, and none otherwise.
		/// With no descriptor, renaming and duplicating have nothing to act on.
		/// </summary>
		private IEnumerable<IComponentDescriptor> CurrentComponentDescriptor => Context.Repository.Contains(Component) ? new[] { Context.GetDescriptor(Component) } : Enumerable.Empty<IComponentDescriptor>();

		/// <summary>
		/// The rename is handed to whoever handles RenameComponentsEvent. Without a translation
		/// service, the command does nothing.
		/// </summary>
		private void RenameComponent()
		{
			if (ComponentTranslationService != null)
			{
				var param = new RenameComponentsEventParam(CurrentComponentDescriptor, ComponentCreatedCallback);
				_eventAggregator.GetEvent<RenameComponentsEvent>().Publish(param);
			}
		}

		/// <summary>
		/// Clears any earlier error and then checks the name in order: an unchanged name, an
		/// invalid name, then a taken name. Only a name that passes all three is sent to the
		/// management service, which calls back with the renamed component.
		/// </summary>
		protected void RenameComponentInline(string newName)
		{
			ErrorMessage = null;

			// This also makes the rename triggered by UpdateComponentAsync's Name notification do
			// nothing.
			if (newName == Component.Name)
			{
				return;
			}

			string errorMessage;

			// The validation text from NameChecker is shown as it is, and the component is not
			// renamed.
			if (!NameChecker.IsValidName(newName, out errorMessage, NameKind.Component))
			{
				ErrorMessage = errorMessage;
				return;
			}

			var repository = Context.Repository;

			if (repository.Contains(newName))
			{
				var component = repository.FindComponent(newName);

				var userErrorMessage = s_resourceAccessor.GetLocalizedString(nameof(ComponentManagerViewResources.InvalidName_AlreadyExists));
				// The message template receives the display name of the existing component's type
				// first, then the display name of this component's type.
				ErrorMessage = string.Format(userErrorMessage, ComponentDisplayInfo.CompTypeDataMap[component.CompType].ItemName, ComponentDisplayInfo.CompTypeDataMap[Component.CompType].ItemName);
				return;
			}

			// The query is lazy. Any runs it, and it is empty when the repository does not contain
			// the component.
			var renameData = CurrentComponentDescriptor.Select(d => new RenameData(d, repository) { NewName = newName });

			if (renameData.Any())
			{
				_componentManagementService.RenameComponents(repository, renameData, ComponentCreatedCallback);
			}
		}

		/// <summary>
		/// Rebinds the view model to the component the rename or creation produced, so Name, the
		/// commands and the reference observer follow it.
		/// </summary>
		private async void ComponentCreatedCallback(Component component)
		{
			await SetComponent(component);
		}

		/// <summary>
		/// Rename, duplicate and delete are all blocked only by the component's read-only flag.
		/// </summary>
		private bool CanRenameComponent()
		{
			return !Component.IsReadOnly;
		}

		/// <summary>
		/// Looks the component up by the top-level part of the name. It returns null rather than an
		/// empty sequence when nothing is found, and every caller checks for that null.
		/// </summary>
		private IEnumerable<IComponentDescriptor> GetSingleDescriptorInIEnumerable(string componentName)
		{
			var component = Context.FindComponent(Component.GetTopLevelName(componentName));
			if (component != null)
			{
				return Enumerable.Repeat(Context.GetDescriptor(component), 1);
			}

			return null;
		}

		/// <summary>
		/// For each of the three kinds of parser entry, this opens the component, waits for the
		/// open to finish if a handler supplied a task, and then publishes the matching
		/// go-to-location event. Any other kind of entry is ignored.
		/// </summary>
		private async void GotoParseLocation(ParserStackEntry parserStackEntry)
		{
			if (parserStackEntry is ComponentScriptParserStackEntry)
			{
				var scriptParserEntry = parserStackEntry as ComponentScriptParserStackEntry;
				var componentDescriptor = GetSingleDescriptorInIEnumerable(scriptParserEntry.ComponentName);
				if (componentDescriptor != null)
				{
					var arg = new OpenComponentsWithTaskEventArgs() { ComponentDescriptors = componentDescriptor };
					_eventAggregator.GetEvent<OpenComponentsWithTaskEvent>().Publish(arg);
					// A handler of OpenComponentsWithTaskEvent may set CompletionTask. Awaiting it
					// makes sure the editor is open before the location event is published; when
					// no task is set, the event is published at once.
					if (arg?.CompletionTask != null)
					{
						await arg.CompletionTask;
					}
					_eventAggregator.GetEvent<GoToComponentScriptErrorLocation>().Publish(scriptParserEntry);
				}
			}
			else if (parserStackEntry is ComponentTextParserStackEntry)
			{
				var textParserEntry = parserStackEntry as ComponentTextParserStackEntry;
				var componentDescriptor = GetSingleDescriptorInIEnumerable(textParserEntry.ComponentName);
				if (componentDescriptor != null)
				{
					var arg = new OpenComponentsWithTaskEventArgs() { ComponentDescriptors = componentDescriptor };
					_eventAggregator.GetEvent<OpenComponentsWithTaskEvent>().Publish(arg);
					if (arg?.CompletionTask != null)
					{
						await arg.CompletionTask;
					}
					_eventAggregator.GetEvent<GoToComponentTextErrorLocation>().Publish(textParserEntry);
				}
			}
			else if (parserStackEntry is VariableListParserStackEntry)
			{
				var varListStackEntry = parserStackEntry as VariableListParserStackEntry;
				var componentDescriptor = GetSingleDescriptorInIEnumerable(varListStackEntry.ComponentName);
				if (componentDescriptor != null)
				{
					var arg = new OpenComponentsWithTaskEventArgs() { ComponentDescriptors = componentDescriptor };
					_eventAggregator.GetEvent<OpenComponentsWithTaskEvent>().Publish(arg);
					if (arg?.CompletionTask != null)
					{
						await arg.CompletionTask;
					}
					_eventAggregator.GetEvent<GoToVariableListErrorLocation>().Publish(varListStackEntry);
				}
			}
		}

		private void OpenReferenceItem(ComponentReference reference)
		{
			if (reference == null)
			{
				return;
			}

			// Component references are opened inside the studio. Any other reference type is
			// treated as a TemplateToComponentReference.
			if (reference.ComponentReferenceType == ComponentReferenceType.Component)
			{
				var componentReference = reference as ComponentToComponentReference;
				var locations = componentReference.Locations;
				var firstLocation = locations?.FirstOrDefault();
				// Only the first location is used. When there is none, or it does not convert to a
				// parser entry, the referring component is simply opened.
				var stackEntry = firstLocation != null ? CParser.ToParserStackEntry(firstLocation) : null;
				if (stackEntry != null)
				{
					GotoParseLocation(stackEntry);
				}
				else
				{
					var componentDescriptors = new List<IComponentDescriptor>
					{
						new ComponentDescriptor(Context.Repository, componentReference.ComponentName, componentReference.ComponentType, ValType.Text)
					};

					_eventAggregator.GetEvent<OpenComponentsEvent>().Publish(componentDescriptors);
				}
			}
			else
			{
				var templateReference = reference as TemplateToComponentReference;
				var locations = templateReference.Locations;
				var firstLocation = locations?.FirstOrDefault();
				var stackEntry = firstLocation != null ? CParser.ToParserStackEntry(firstLocation) : null;
				if (stackEntry != null)
				{
					_eventAggregator.GetEvent<GoToErrorLocationEvent>().Publish(stackEntry);
				}
				else
				{
					// Without a usable location, the referring template is opened for editing
					// through its file path.
					_eventAggregator.GetEvent<EditTemplateEvent>().Publish(templateReference.FilePath);
				}
			}
		}

		/// <summary>
		/// Maps a component property name to the view-model binding path that shows it. For
		/// example, "Text" maps to "Component.Text" for a Format and to "ResourceText" otherwise.
		/// Names that are not listed pass through unchanged.
		/// </summary>
		protected virtual string GetVMPropertyFromComponentProperty(string propertyName)
		{
			switch (propertyName)
			{
				case "Name":
					return nameof(Name);
				case "Prompt":
					return nameof(Prompt);
				case "Annotation":
					return $"{nameof(Component)}.Annotation";
				case "Url":
					return "ResourceUrl";
				case "AnchorTag":
					return "ResourceUrl";
				case "Text":
					if (Component is Format)
					{
						return $"{nameof(Component)}.Text";
					}

					return "ResourceText";
				default:
					return propertyName;
			}
		}

		/// <summary>
		/// Picks the tab that holds the property, extracts the caret and field positions from
		/// focusData, and maps the name to a binding path. It then records the result in
		/// PropertyToFocus and raises SetComponentPropertyFocusRequest so the view can move focus.
		/// </summary>
		public virtual FocusedProperty SetFocusedProperty(string propertyName, object focusData, ExpanderTag tag)
		{
			switch (propertyName)
			{
				case "FieldWidth":
				case "FieldWidthValue":
				case "ColumnWidth":
				case "ColumnWidthValue":
				case "RegularWidth":
				case "SpreadsheetWidth":
				case "Prompt":
					// The tag parameter is overwritten locally, so the tab chosen here takes
					// precedence over the tag the caller passed.
					tag = ExpanderTag.OptionsTab;
					break;
				case "Annotation":
					tag = ExpanderTag.NotesTab;
					break;
				case "Url":
				case "AnchorTag":
					if (!(Component is WebLinkDialogElement))
					{
						tag = ExpanderTag.OptionsTab;
					}
					break;
				case "Text":
					if (!(Component is Format) && !(Component is TextDialogElement) && !(Component is MultipleChoiceVariable))
					{
						tag = ExpanderTag.OptionsTab;
					}

					// "Text" always expands the additional information panel, whichever tab was
					// chosen.
					SetAdditionalInformationExpanded(true);
					break;
			}

			// -1 means no field or index is known. A position of 0 puts the caret at the start.
			int position = 0, fieldNumber = -1, fieldPosition = -1, propertyIndex = -1, propertyIndex2 = -1;
			if (focusData != null)
			{
				if (focusData is ComponentScriptParserStackEntry)
				{
					position = ((ComponentScriptParserStackEntry)focusData).ScriptPosition;
					fieldNumber = ((ComponentScriptParserStackEntry)focusData).FieldNumber;
					fieldPosition = ((ComponentScriptParserStackEntry)focusData).FieldPosition;
					propertyIndex = ((ComponentScriptParserStackEntry)focusData).PropertyIndex;
					propertyIndex2 = ((ComponentScriptParserStackEntry)focusData).PropertyIndex2;
				}
				else if (focusData is ComponentTextParserStackEntry)
				{
					fieldNumber = ((ComponentTextParserStackEntry)focusData).FieldNumber;
					fieldPosition = ((ComponentTextParserStackEntry)focusData).FieldPosition;
					propertyIndex = ((ComponentTextParserStackEntry)focusData).PropertyIndex;
					propertyIndex2 = ((ComponentTextParserStackEntry)focusData).PropertyIndex2;
				}
				else if (focusData is ComponentUndoneEventArgs)
				{
					var e = focusData as ComponentUndoneEventArgs;
					// For an undo, the caret position comes from Util.StrDiffPos on the old and
					// new values. The values are cast with as, so non-string values arrive as
					// null.
					position = Util.StrDiffPos(e.OldVal as string, e.NewVal as string);

					var fixedTableVM = GetFixedTableVM();
					if (fixedTableVM != null)
					{
						if (e.PropName == "Cells")
						{
							var cells = e.Target as UndoableCollection<string>;
							if (cells != null)
							{
								// Finds the row whose Cells collection is the undo target. If no
								// row matches, propertyIndex ends at Rows.Count; with 3 rows, for
								// example, it ends at 3.
								for (propertyIndex = 0; propertyIndex < fixedTableVM.FixedTable.Rows.Count; propertyIndex++)
								{
									if (e.Target == fixedTableVM.FixedTable.Rows[propertyIndex].Cells)
									{
										break;
									}
								}
								// The undo event's index gives the cell's column within the row.
								propertyIndex2 = e.Index;
								tag = ExpanderTag.FixedTableValuesTab;
							}
						}
						else if (e.Target is RecordFieldDef)
						{
							var fieldDef = e.Target as RecordFieldDef;
							// IndexOf returns -1 when the field is not in the record definition.
							propertyIndex = fixedTableVM.RecordDefinition.FieldsCollection.IndexOf(fieldDef);
							tag = ExpanderTag.RecordDefTab;
						}
					}
				}
			}

			// The mapping happens after the switch above, because the switch works on component
			// property names rather than binding paths.
			propertyName = GetVMPropertyFromComponentProperty(propertyName);

			// Raised so the bindings refresh before the view acts on the focus request.
			RaisePropertyChanged(propertyName);

			//Last focus tag wins..
			var focusedProperty = new FocusedProperty()
			{
				PropertyName = propertyName,
				PropertyIndex = propertyIndex,
				PropertyIndex2 = propertyIndex2,
				FocusData = focusData,
				FieldNumber = fieldNumber,
				FieldOffset = fieldPosition,
				Offset = position,
				ContainerTag = tag
			};
			// The most recent request replaces any earlier one, as the comment above notes.
			PropertyToFocus = focusedProperty;
			SetComponentPropertyFocusRequest.Raise(focusedProperty);
			return focusedProperty;
		}

		protected virtual FixedTableVM GetFixedTableVM()
		{
			return null;
		}

		/// <summary>
		/// Converts a property ID into the component property name that SetFocusedProperty
		/// understands. IDs that are not listed fall back to their enum name.
		/// </summary>
		private string GetPropertyNameFromCompPropID(CompPropID propertyID)
		{
			switch (propertyID)
			{
				case CompPropID.TitleText:
					return "Title";
				case CompPropID.PromptText:
					return "Prompt";
				case CompPropID.DIItemText:
					return "Text";
				case CompPropID.DIRepeatTitleText:
					return "RepeatTitle";
				case CompPropID.DIAddIterationButtonText:
					return "AddIterationButtonText";
				case CompPropID.DEImageFile:
					return "ImageFile";
				case CompPropID.DEComputedVariableName:
					return "ComputedVariableName";
				case CompPropID.DEInterviewEventVariableName:
					return "VariableName";
				case CompPropID.DEUrl:
					return "Url";
				case CompPropID.CompName:
					return "Name";
				case CompPropID.SVOptSrc:
					return "OptionSource";
				case CompPropID.SVDspCol:
					return "DisplayColumn";
				case CompPropID.TVAnsSrc:
					return "AnswerSuggestionSourceName";
				case CompPropID.TVAnsSrcCol:
					return "AnswerSuggestionSourceColumn";
				case CompPropID.ParamName:
					return "Parameters";
				case CompPropID.LocalVarName:
					return "LocalVars";
				case CompPropID.RecFldNames:
				case CompPropID.RecFldName:
					return "RecordFieldDef.Name";
				case CompPropID.FixTblColumns:
				case CompPropID.FixTblData:
					return "Cells";
				case CompPropID.MCOptionPromptText:
					return "Choices";
				case CompPropID.MCDefaultMergeList:
					return "DefaultMergeList";
				default:
					return propertyID.ToString();
			}
		}

		public FocusedProperty SetFocusedProperty(CompPropID propertyID, object focusData, ExpanderTag tag)
		{
			return SetFocusedProperty(GetPropertyNameFromCompPropID(propertyID), focusData, tag);
		}

		/// <summary>
		/// Forwards the component's property changes to the view. An Annotation change refreshes
		/// only the notes tab header, and a Title change also refreshes PromptWatermark.
		/// </summary>
		protected virtual void component_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(Name) || e.PropertyName == nameof(Prompt))
			{
				// Name and Prompt changes refresh the title watermark, because it is built from
				// them.
				UpdateTitleWaterMark();
			}

			switch (e.PropertyName)
			{
				case "Annotation":
					RaisePropertyChanged(nameof(NotesTabHeader));
					break;
				case "Title":
					RaisePropertyChanged(e.PropertyName);
					RaisePropertyChanged(nameof(PromptWatermark));
					break;
				default:
					RaisePropertyChanged(e.PropertyName);
					break;
			}
		}

		#region IValidatableObject

		/// <summary>Determines whether the current object is valid.</summary>
		/// <param name="validationMessage">Contains the message that describes why the object is not valid (when the object is not valid)</param>
		/// <returns>true if the object is valid, otherwise false.</returns>
		public virtual bool IsValid(out string validationMessage)
		{
			// The view model is valid only when it has a non-empty name and no error. The message
			// is null when there is no error.
			validationMessage = HasError ? ErrorMessage : null;

			return !String.IsNullOrEmpty(Name) && !HasError;
		}

		#endregion IValidatableObject

		/// <summary>
		/// Subclasses override this. While it is empty, a non-empty name never matches it.
		/// </summary>
		public virtual string SuggestedName => string.Empty;

		public IComponentRepositoryContext Context
		{
			get => _context;
			private set
			{
				if (value != _context)
				{
					_context = value;
					RaisePropertyChanged(nameof(Context));
				}
			}
		}

		public IComponentTranslationService ComponentTranslationService { get; private set; }

		/// <summary>
		/// In-place rename needs a writable component. Before the reference observer exists it is
		/// allowed. After that, it needs no references and a type other than script or dialog.
		/// </summary>
		public bool CanRenameInPlace =>
			Component != null && !Component.IsReadOnly && (this.ComponentReferenceObserver == null || (this.ComponentReferenceObserver.ComponentReferences.Count <= 0 && Component.CompType != CompType.compVarType &&
																									  Component.CompType != CompType.variableListType));

		public bool HasError => !string.IsNullOrEmpty(ErrorMessage);
		/// <summary>
		/// The setter raises notifications even when the value is unchanged, so HasError bindings
		/// refresh every time an error is cleared.
		/// </summary>
		public string ErrorMessage
		{
			get => _errorMessage;
			set
			{
				_errorMessage = value;
				RaisePropertyChanged();
				RaisePropertyChanged(nameof(HasError));
			}
		}

		public SetComponentPropertyFocusRequest SetComponentPropertyFocusRequest { get; }
		public MessageBoxRequest MessageBoxRequest { get; }
		public DelegateCommand TestComponentCommand { get; }
		public DelegateCommand RenameComponentCommand { get; }
		public DelegateCommand DuplicateComponentCommand { get; }
		public DelegateCommand ConvertComponentCommand { get; }
		public DelegateCommand DeleteComponentCommand { get; }
		public DelegateCommand<ComponentReference> OpenItemCommand { get; }
		public DelegateCommand ToggleSidebarCommand { get; }

		/// <summary>
		/// The setter sanitizes the value with CmpUtil, stores it only if it changed, and raises
		/// Name. The raise reaches BaseComponentViewModel_PropertyChanged, which attempts the
		/// rename.
		/// </summary>
		public string Name
		{
			get => _name;
			set
			{
				var sanitizedName = CmpUtil.GetSanitizedComponentName(value);
				if (_name != sanitizedName)
				{
					_name = sanitizedName;
					if (CanRenameInPlace)
					{
						// Checked only while in-place rename is allowed, so the flag keeps its
						// earlier value otherwise.
						_useSuggestedName = string.Equals(sanitizedName, SuggestedName, StringComparison.Ordinal);
					}
					RaisePropertyChanged();
					RaisePropertyChanged(nameof(PromptWatermark));
					RaisePropertyChanged(nameof(TabTitle));
				}
			}
		}

		public FocusedProperty PropertyToFocus { get; set; }

		/// <summary>
		/// Raises a notification on every assignment, even with the same value.
		/// </summary>
		public bool IsSelected
		{
			get => _isSelected;
			set
			{
				_isSelected = value;
				RaisePropertyChanged(nameof(IsSelected));
			}
		}


		/// <summary>
		/// The value is the same for every component type.
		/// </summary>
		public bool NeedsFieldEditor => true;

		private void PropertyTemplateModel_DocumentChanged(object sender, System.EventArgs e)
		{
			RaisePropertyChanged(nameof(IsFieldEditorActive));
		}

		/// <summary>
		/// Reports true while the shared template model has a document loaded.
		/// </summary>
		public bool IsFieldEditorActive => PropertyTemplateModel.Document != null;

		public FieldEditorViewModel FieldEditor { get; private set; }

		public FieldEditorViewModel ChildFieldEditor { get; private set; }

		public ComponentPropertyTemplateModel PropertyTemplateModel { get; private set; }

		public TemplatableTextPropertyViewModel Title { get; protected set; }

		/// <summary>
		/// Returns the localized notes label, with " +" appended when the component has a non-blank
		/// annotation.
		/// </summary>
		public string NotesTabHeader
		{
			get
			{
				string tabHeader = s_resourceAccessor.GetLocalizedString(nameof(ComponentManagerViewResources.Notes));
				if (!string.IsNullOrWhiteSpace(Component.Annotation))
				{
					tabHeader += " +";
				}
				return tabHeader;
			}
		}

		public string ReferencedByTabHeader
		{
			get
			{
				string tabHeader = s_resourceAccessor.GetLocalizedString(nameof(ComponentManagerViewResources.ReferencedBy));
				// Without an observer the count is 0. The label, the formatted count and a
				// trailing colon are joined with a space.
				string countElement = String.Format(s_resourceAccessor.GetLocalizedString(nameof(ComponentManagerViewResources.ParenTextParen)), ComponentReferenceObserver?.ComponentReferences.Count ?? 0);
				return tabHeader + " " + countElement + ":";
			}
		}

		public ObservableCollection<ComponentReference> ComponentReferences => ComponentReferenceObserver?.ComponentReferences;

		/// <summary>
		/// The lifted comparison is false when the observer or its collection is null.
		/// </summary>
		public bool IsReferencedByExpanderEnabled => ComponentReferenceObserver?.ComponentReferences?.Count > 0;

		public virtual void SelectedPropertyTabChanged(ExpanderTag tag)
		{
		}

		public TemplatableTextPropertyViewModel Prompt { get; protected set; }

		/// <summary>
		/// Falls back to the edited Name when the component has no non-blank title.
		/// </summary>
		public string PromptWatermark
		{
			get
			{
				if (!string.IsNullOrWhiteSpace(Component.Title))
				{
					return Component.Title;
				}

				return Name;
			}
		}

		public string TitleWatermark
		{
			get => _titleWatermark;
			private set
			{
				if (value != _titleWatermark)
				{
					_titleWatermark = value;
					RaisePropertyChanged();
				}
			}
		}

		/// <summary>
		/// Narrower than the constructor's test for creating Prompt, because it also excludes
		/// computed variables.
		/// </summary>
		public bool HasPrompt => Component is Variable && !(Component is ComputedVariable) && !(Component is Dialog);

		public virtual bool IsBehaviorTabVisible => true;

		public virtual Component Component => _component;

		/// <summary>
		/// Moves the PropertyChanged subscription to the new component and raises a change with a
		/// null property name, which tells WPF to refresh every binding. UpdateComponent runs even
		/// when the same component is passed again.
		/// </summary>
		public virtual async Task SetComponent(Component value)
		{
			if (value != _component)
			{
				if (_component != null)
				{
					_component.PropertyChanged -= component_PropertyChanged;
				}
				_component = value;
				if (_component != null)
				{
					_component.PropertyChanged += component_PropertyChanged;
				}
				RaisePropertyChanged(null);
			}

			await UpdateComponent();
		}

		/// <summary>
		/// One accessor for the localized resources is shared by all instances.
		/// </summary>
		protected static ResourceAccessor s_resourceAccessor = new ResourceAccessor("ComponentManagerViewResources");

		/// <summary>
		/// After the component-specific update, it re-evaluates the commands whose CanExecute
		/// depends on the component. Exceptions thrown while doing so are swallowed.
		/// </summary>
		private async Task UpdateComponent()
		{
			await UpdateComponentAsync();

			try
			{
				TestComponentCommand?.RaiseCanExecuteChanged();
				RenameComponentCommand?.RaiseCanExecuteChanged();
				DeleteComponentCommand?.RaiseCanExecuteChanged();
				ConvertComponentCommand?.RaiseCanExecuteChanged();
			}
			catch (Exception)
			{
				// ignored
			}
		}

		/// <summary>
		/// Copies the name without going through the Name setter and rebinds Title and Prompt. It
		/// then defers the reference lookup, so the method itself completes synchronously.
		/// </summary>
		public virtual async Task UpdateComponentAsync()
		{
			_name = _component.Name;
			RaisePropertyChanged(nameof(Name));
			RaisePropertyChanged(nameof(PromptWatermark));
			RaisePropertyChanged(nameof(TabTitle));

			Title?.UpdateComponent(_component);
			Prompt?.UpdateComponent(_component);

			// A component owned by another component is an array item. It gets no reference
			// observer.
			if (Component.Owner is Component)
			{
				// Don't look for component references/options if this is an array item.
				return;
			}

			QueueComponentReferenceObserverUpdate();
			await Task.CompletedTask;
		}

		/// <summary>
		/// Removes the collection handler before returning the observer to the service, so no
		/// change notifications arrive after release.
		/// </summary>
		private void ReleaseComponentReferenceObserver()
		{
			if (ComponentReferenceObserver != null)
			{
				ComponentReferenceObserver.ComponentReferences.CollectionChanged -= ComponentReferences_CollectionChanged;
				ComponentTranslationService?.ReleaseComponentReferenceObserver(ComponentReferenceObserver);
				ComponentReferenceObserver = null;
			}
		}

		/// <summary>
		/// Any change in the references affects in-place rename and the Referenced By header, so
		/// all four dependent properties are refreshed.
		/// </summary>
		private void ComponentReferences_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			RaisePropertyChanged(nameof(CanRenameInPlace));
			RaisePropertyChanged(nameof(ComponentReferences));
			RaisePropertyChanged(nameof(ReferencedByTabHeader));
			RaisePropertyChanged(nameof(IsReferencedByExpanderEnabled));
		}

		/// <summary>
		/// True for text, number, date, multiple-choice, true/false and image variables only.
		/// </summary>
		public bool HasStandardProperties => Component.CompType == CompType.textVarType ||
											 Component.CompType == CompType.numberVarType ||
											 Component.CompType == CompType.dateVarType ||
											 Component.CompType == CompType.multChoiceVarType ||
											 Component.CompType == CompType.trueFalseVarType ||
											 Component.CompType == CompType.imageVarType;

		/// <summary>
		/// Covers the four simple format types. Group formats are not included here, although
		/// FactoryMethod gives them the same view model.
		/// </summary>
		public bool IsFormat => Component.CompType == CompType.textFormatType ||
			Component.CompType == CompType.dateFormatType ||
			Component.CompType == CompType.trueFalseFormatType ||
			Component.CompType == CompType.numberFormatType;

		/// <summary>
		/// A writable component that belongs to no component library counts as new.
		/// </summary>
		public bool IsNew => !Component.IsReadOnly && Component.CompLib == null;

		public IComponentReferenceObserver ComponentReferenceObserver { get; private set; }

		public virtual void Refresh()
		{
		}

		/// <summary>
		/// Paired with UnSubscribeFromEvents. Both pass the inherited _refCount by reference to the
		/// aggregator helpers.
		/// </summary>
		public override void SubscribeToEvents()
		{
			//Subscribe to events
			_eventAggregator.SubscribeToEvent<ThrottledComponentDataRequestedEvent>(OnThrottledComponentDataRequested, ref _refCount);
		}

		public override void UnSubscribeFromEvents()
		{
			//Unsubscribe from events
			_eventAggregator.UnSubscribeFromEvent<ThrottledComponentDataRequestedEvent>(OnThrottledComponentDataRequested, ref _refCount);
		}

		/// <summary>
		/// The getter reads the component's own flag, and assignments have no effect.
		/// </summary>
		public virtual bool IsReadOnly
		{
			get => Component.IsReadOnly;
			set { }
		}

		public TabLayoutKind TabKind
		{
			get => _tabbedKind;
			set
			{
				_tabbedKind = value;
				RaisePropertyChanged(nameof(TabKind));
			}
		}

		/// <summary>
		/// Shows the component's stored name rather than _name, so the tab keeps the committed name
		/// while an invalid name is being typed.
		/// </summary>
		public string TabTitle => Component.Name;

		/// <summary>
		/// Dialog elements take their icon from their item type, and other components from their
		/// CompType. When neither map has an entry, the result is null.
		/// </summary>
		public Uri TabImage
		{
			get
			{
				if (Component is DialogElement)
				{
					var itemType = ((DialogElement)Component).Type;
					if (ComponentDisplayInfo.DialogItemTypeDataMap.ContainsKey(itemType))
					{
						return ComponentDisplayInfo.DialogItemTypeDataMap[itemType].ImagePath;
					}
				}
				else if (ComponentDisplayInfo.CompTypeDataMap.ContainsKey(Component.CompType))
				{
					return ComponentDisplayInfo.CompTypeDataMap[Component.CompType].ImagePath;
				}

				return null;
			}
		}

		/// <summary>
		/// Raises a notification on every assignment, even with the same value.
		/// </summary>
		public bool IsActive
		{
			get => _isActive;
			set
			{
				_isActive = value;
				RaisePropertyChanged(nameof(IsActive));
			}
		}

		/// <summary>
		/// The order matters: listeners are notified first, then the reference observer, the child
		/// view models and the event handlers are released. Only then is _disposed set and the base
		/// class disposed.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (_disposed)
			{
				return;
			}

			//Dispose them
			if (disposing)
			{
				// Raise an event to let any listening viewmodels dispose of their resources.
				RaiseThrottledDataRequested();

				// Release any remaining resources
				ReleaseComponentReferenceObserver();

				// Each child is disposed and then set to null, so the ?. calls elsewhere, and a
				// repeated Dispose, skip it.
				Title?.Dispose();
				Title = null;
				Prompt?.Dispose();
				Prompt = null;
				FieldEditor?.Dispose();
				FieldEditor = null;
				ChildFieldEditor?.Dispose();
				ChildFieldEditor = null;

				if (_component != null)
				{
					_component.PropertyChanged -= component_PropertyChanged;
					_component = null;
				}

				// This assumes PropertyTemplateModel is still set, as the constructor leaves it.
				PropertyTemplateModel.DocumentChanged -= PropertyTemplateModel_DocumentChanged;
				PropertyTemplateModel = null;
				PropertyChanged -= BaseComponentViewModel_PropertyChanged;
			}

			_disposed = true;
			base.Dispose(disposing);
		}

		public bool IsDisposed
		{
			get => _disposed;
			private set
			{
				_disposed = value;
				RaisePropertyChanged(nameof(IsDisposed));
			}
		}

		/// <summary>
		/// Uses the variable's trimmed prompt, and falls back to the component name when there is
		/// no prompt or the trimmed result is empty or "NONE". For example, a number variable with
		/// an empty prompt shows its name.
		/// </summary>
		private void UpdateTitleWaterMark()
		{
			// try to populate the prompt
			var title = string.Empty;

			var variable = Component as Variable;
			if (variable != null && variable.Prompt != string.Empty)
			{
				title = ((Variable)Component).Prompt;
				// trim prompt
				title = PromptTrimmer.TrimPromptToTitle(title);
			}
			if (title == string.Empty || title == "NONE")
			{
				title = Component.Name;
			}
			TitleWatermark = title;
		}

		private void QueueComponentReferenceObserverUpdate()
		{
			// Schedules the update on the dispatcher with a one-tick due time, so it runs after
			// the current work instead of inside UpdateComponentAsync.
			_schedulerProvider.Dispatcher.Schedule(TimeSpan.FromTicks(1), UpdateComponentReferenceObserver);
		}

		/// <summary>
		/// Replaces the observer only when there is none or the component has been renamed, and
		/// only if the name is not blank and a translation service exists. Failures are logged, not
		/// rethrown.
		/// </summary>
		private void UpdateComponentReferenceObserver()
		{
			try
			{
				if (Component != null && Context != null)
				{
					if ((ComponentReferenceObserver == null || Component.Name != ComponentReferenceObserver.ComponentName) && !string.IsNullOrWhiteSpace(Component.Name))
					{
						if (ComponentTranslationService != null)
						{
							// The old observer is released before the new one is requested, so
							// only one observer is ever hooked to this view model.
							ReleaseComponentReferenceObserver();
							ComponentReferenceObserver = ComponentTranslationService.GetComponentReferenceObserver(Context.FilePath, Component.Name);
							ComponentReferenceObserver.ComponentReferences.CollectionChanged += ComponentReferences_CollectionChanged;
							RaisePropertyChanged(nameof(ComponentReferenceObserver));
							RaisePropertyChanged(nameof(CanRenameInPlace));
							RaisePropertyChanged(nameof(ComponentReferences));
							RaisePropertyChanged(nameof(ReferencedByTabHeader));
							RaisePropertyChanged(nameof(IsReferencedByExpanderEnabled));
						}
					}
				}
			}
			catch (Exception exception)
			{
				Logger.Log.Exception(exception);
			}
		}
	}
}
