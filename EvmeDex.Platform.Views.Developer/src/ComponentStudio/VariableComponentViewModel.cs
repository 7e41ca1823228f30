/*
 * View model that exposes a Variable component's settings to an editor view. These cover the
 * default format and its selectable list, whether the variable is asked automatically, regular and
 * spreadsheet dialog widths, the automated interview action, and merge padding, fill, alignment
 * and unanswered text. Most properties read and write the wrapped Variable directly. Changes
 * raised by the component come back through component_PropertyChanged, which re-raises the
 * matching view-model names. The format list and the linked dialog shown in the help text are
 * rebuilt on initialization, refresh, update and when matching components are added to or removed
 * from the repository collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Services;


namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	#region VariableComponentViewModel class

	/// <summary>
	/// Derived view models supply their format kind by overriding GetVariableFormatCompMask. This
	/// class returns the null mask, so what its format list holds depends on how FormatInfo
	/// classifies that mask.
	/// </summary>
	public class VariableComponentViewModel : BaseComponentViewModel
    {
		#region Fields

		/// <summary>
		/// Result of the last FindLinkedDialogAsync lookup that changed it. It is null until a
		/// dialog is found, and AskAutomaticallyHelpText reads it to choose its wording.
		/// </summary>
		IComponentDescriptor _linkedDialogDescriptor;
		/// <summary>
		/// Mask used by the last UpdateDefaultFormats rebuild. The add and remove commands read
		/// this stored value, not a fresh call to GetVariableFormatCompMask, so they act on the
		/// same format kind as the displayed list.
		/// </summary>
		CompMask _previousFormatCompMask = CompMask.M_NULL_MASK;
		/// <summary>
		/// Set only while the DefaultFormats setter raises its notifications. Any DefaultFormat
		/// write that arrives during that window is dropped, so Variable.DefFormat is not replaced
		/// while the list is swapped.
		/// </summary>
		bool _defaultFormatsChanging = false;
		IEnumerable<FormatInfo> _defaultFormats;
		/// <summary>
		/// Owned by this view model. The Resource setter disposes the old instance when it is
		/// replaced, and Dispose releases the current one.
		/// </summary>
		ResourceEditorViewModel _resource;

		#endregion

		#region Static properties and constructor

		/// <summary>
		/// Runs once per application domain. The display strings are localized when it runs, and
		/// the dictionary keeps that text afterward.
		/// </summary>
		static VariableComponentViewModel()
        {
            AutoInterviewActions = new Dictionary<AutoInterviewAction, string>();
            AutoInterviewActions.Add(AutoInterviewAction.Default, BaseComponentViewModel.s_resourceAccessor.GetLocalizedString("Default"));
            AutoInterviewActions.Add(AutoInterviewAction.Gray, BaseComponentViewModel.s_resourceAccessor.GetLocalizedString("AutoGrayIrrelevant"));
            AutoInterviewActions.Add(AutoInterviewAction.Hide,    BaseComponentViewModel.s_resourceAccessor.GetLocalizedString("AutoHideIrrelevant"));
            AutoInterviewActions.Add(AutoInterviewAction.Ignore,    BaseComponentViewModel.s_resourceAccessor.GetLocalizedString("ShowIrrelevant"));
        }

		#endregion

		#region Constructor

		/// <summary>For the XAML designer only.</summary>
		protected VariableComponentViewModel()
		{
		}

		/// <summary>
		/// Requires a Variable; other component types throw after the base constructor has run. The
		/// commands are created here, but the format list they consult stays null until
		/// InitializeAsync builds it.
		/// </summary>
		public VariableComponentViewModel(Component component, IDialogService dialogService,
			IMergeTextService mergeTextService, IAdvancedMergeFieldService advancedMergeFieldService,
			IComponentManagementService componentManagementService,
			IEventAggregator eventAggregator, IComponentRepositoryContext context,
			IComponentTranslationService componentTranslationService, ITestBrowserService testBrowserService,
			ISchedulerProvider schedulerProvider, bool isModal)
			: base(component, dialogService, mergeTextService, advancedMergeFieldService, componentManagementService, eventAggregator, context,
				componentTranslationService, testBrowserService, schedulerProvider, isModal)
		{
			if (!(component is Variable))
				throw new ArgumentOutOfRangeException(nameof(component));

			// The DefaultFormat and DefaultFormats setters use ?. on these commands, so they still
			// work if they run before these assignments.
			this.AddToMyFormatsCommand = new DelegateCommand(AddToMyFormats, CanAddToMyFormats);
			this.RemoveFromMyFormatsCommand = new DelegateCommand(RemoveFromMyFormats, CanRemoveFromMyFormats);
		}

		/// <summary>
		/// The collection-change handler shares the _refCount bookkeeping with the base
		/// subscriptions.
		/// </summary>
		public override void SubscribeToEvents()
		{
			_eventAggregator.SubscribeToEvent<ComponentCollectionChangedEvent, ComponentCollectionChangedEventArgs>(VariableComponentViewModel_ComponentCollectionChanged,
				ref _refCount);

			base.SubscribeToEvents();
		}

		/// <summary>
		/// Mirrors SubscribeToEvents, using the same handler and ref count, before the base
		/// unsubscribes.
		/// </summary>
		public override void UnSubscribeFromEvents()
		{
			_eventAggregator.UnSubscribeFromEvent<ComponentCollectionChangedEvent, ComponentCollectionChangedEventArgs>(VariableComponentViewModel_ComponentCollectionChanged,
				ref _refCount);

			base.UnSubscribeFromEvents();
		}

		/// <summary>
		/// Base initialization runs first, then the format list is built from the mask the
		/// component reports.
		/// </summary>
		public override async Task InitializeAsync(Component component)
		{
			await base.InitializeAsync(component);

			UpdateDefaultFormats();
		}

		/// <summary>
		/// Null when the component is not a Variable. The constructor and UpdateComponentAsync
		/// enforce the type, so other members dereference it without checks.
		/// </summary>
		protected Variable Variable { get { return this.Component as Variable; } }

		/// <summary>
		/// A new resource editor is built on every update, and the Resource setter disposes the
		/// previous one. The linked dialog lookup completes before the base update runs.
		/// </summary>
		public override async Task UpdateComponentAsync()
		{
			if (!(Component is Variable))
				throw new ArgumentOutOfRangeException(BaseComponentViewModel.s_resourceAccessor.GetLocalizedString("ErrorCannotCreateVariableComponentVM"));

			this.Resource = new ResourceEditorViewModel(this.Variable, PropertyTemplateModel, _schedulerProvider, _eventAggregator);
			await FindLinkedDialogAsync();
			await base.UpdateComponentAsync();
		}

		/// <summary>
		/// Edits held in the resource editor are pushed into the property before the base handles
		/// the request. Resource is null before the first update and after Dispose, hence the ?.
		/// operator.
		/// </summary>
		protected override void OnThrottledComponentDataRequested()
		{
			this.Resource?.SynchronizeToProperty();
			base.OnThrottledComponentDataRequested();
		}
		#endregion

		#region Common Variable Member Properties

		/// <summary>
		/// A stored null reads as the empty string, and the setter turns null into empty before
		/// comparing. Equal values and writes made while _defaultFormatsChanging is set change
		/// nothing. The commands are re-queried because their answer depends on the current format
		/// text.
		/// </summary>
		public string DefaultFormat
		{
			get { return this.Variable.DefFormat ?? string.Empty; }
			set
			{
				var newValue = value ?? string.Empty;
				if (DefaultFormat != newValue && !_defaultFormatsChanging)
				{
					this.Variable.DefFormat = newValue;
					RaisePropertyChanged(nameof(DefaultFormat));
					AddToMyFormatsCommand?.RaiseCanExecuteChanged();
					RemoveFromMyFormatsCommand?.RaiseCanExecuteChanged();
				}
			}
		}

		public virtual string DefaultFormatLabel     { get { return BaseComponentViewModel.s_resourceAccessor.GetLocalizedString("DefaultFormat"); } }
		public virtual string DefaultFormatWatermark { get { return BaseComponentViewModel.s_resourceAccessor.GetLocalizedString("DefaultFormat_Watermark"); } }

		/// <summary>
		/// The setter compares by reference, so assigning a new list with the same contents still
		/// notifies.
		/// </summary>
		public IEnumerable<FormatInfo> DefaultFormats
		{
			get { return _defaultFormats; }
			private set
			{
				if (_defaultFormats != value)
				{
					// The flag stays set across the property and command notifications and is
					// cleared only after they return.
					_defaultFormatsChanging = true;
					_defaultFormats = value;
					RaisePropertyChanged(nameof(DefaultFormats));
					AddToMyFormatsCommand?.RaiseCanExecuteChanged();
					RemoveFromMyFormatsCommand?.RaiseCanExecuteChanged();
					_defaultFormatsChanging = false;
				}
			}
		}

		public DelegateCommand AddToMyFormatsCommand { get; }

		public DelegateCommand RemoveFromMyFormatsCommand { get; }

		/// <summary>
		/// Asks FormatInfo whether the current text can be added for the kind of the last mask.
		/// </summary>
		private bool CanAddToMyFormats()
		{
			return FormatInfo.CanAddToMyFormats(_defaultFormats, DefaultFormat, FormatInfo.GetFormatKind(_previousFormatCompMask));
		}

		/// <summary>
		/// When FormatInfo reports a change, the list is rebuilt from the same mask so it shows the
		/// new user formats. A false result leaves the list untouched.
		/// </summary>
		private void AddToMyFormats()
		{
			if (FormatInfo.AddToMyFormats(_defaultFormats, DefaultFormat, FormatInfo.GetFormatKind(_previousFormatCompMask)))
				this.DefaultFormats = GetDefaultFormats(_previousFormatCompMask);
		}

		/// <summary>
		/// Uses the same format kind as CanAddToMyFormats, taken from the stored mask.
		/// </summary>
		private bool CanRemoveFromMyFormats()
		{
			return FormatInfo.CanRemoveFromMyFormats(_defaultFormats, DefaultFormat, FormatInfo.GetFormatKind(_previousFormatCompMask));
		}

		/// <summary>
		/// Same pattern as AddToMyFormats: the list is rebuilt only when FormatInfo reports a
		/// change.
		/// </summary>
		private void RemoveFromMyFormats()
		{
			if (FormatInfo.RemoveFromMyFormats(_defaultFormats, DefaultFormat, FormatInfo.GetFormatKind(_previousFormatCompMask)))
				this.DefaultFormats = GetDefaultFormats(_previousFormatCompMask);
		}

		/// <summary>
		/// Override point for derived variable types. The result drives both the format kind and
		/// the rebuild check in UpdateDefaultFormats.
		/// </summary>
		protected virtual CompMask GetVariableFormatCompMask()
		{
			return CompMask.M_NULL_MASK;
		}

		/// <summary>
		/// The empty string always comes first, matching DefaultFormat's empty value when no format
		/// is stored. For example, a kind with user formats "a" and "b" yields "", "a", "b", each
		/// wrapped as a FormatInfo. Kind None yields only the empty entry.
		/// </summary>
		IEnumerable<FormatInfo> GetDefaultFormats(CompMask mask)
		{
			var formatKind = FormatInfo.GetFormatKind(mask);
			var formats = new List<string>();
			formats.Add(string.Empty);
			if (formatKind != FormatKind.None)
				formats.AddRange(FormatInfo.GetUserFormats(formatKind));
			// Each entry is built with the English language info, whatever the component's own
			// language is.
			var langInfo = Lang.GetLangInfo(EvmeDex.Platform.Language.LanguageCode.enu);
			return formats.Select(fmt => new FormatInfo(fmt, formatKind, langInfo)).ToList();
		}

		/// <summary>
		/// Rebuilds the list when the mask changed. With an unchanged mask, it builds a candidate
		/// list and assigns it only when no list exists yet or the format-string comparison reports
		/// a difference. This avoids needless change notifications.
		/// </summary>
		void UpdateDefaultFormats()
		{
			CompMask newFormatMask = GetVariableFormatCompMask();

			if (_previousFormatCompMask != newFormatMask)
			{
				// The mask is stored before the assignment because the DefaultFormats setter
				// re-queries the commands, and they read this field.
				_previousFormatCompMask = newFormatMask;
				DefaultFormats = GetDefaultFormats(newFormatMask);
			}
			else
			{
				var newDefaultFormats = GetDefaultFormats(newFormatMask);
				if (_defaultFormats == null ||
					new ReadOnlyList<string>(_defaultFormats.Select(f => f.Format)) != new ReadOnlyList<string>(newDefaultFormats.Select(f => f.Format)))
				{
					DefaultFormats = newDefaultFormats;
				}
			}
			
		}

		/// <summary>
		/// Base refresh runs first, then the format list is rechecked, since user formats may have
		/// changed.
		/// </summary>
		public override void Refresh()
		{
			base.Refresh();

			UpdateDefaultFormats();
		}

		#endregion

		#region Dialog Member Properties

		/// <summary>
		/// The help text and the linked-dialog lookup are refreshed in component_PropertyChanged
		/// when the Variable reports "AskAutomatically", not in this setter.
		/// </summary>
		public bool AskAutomatically
        {
            get { return this.Variable.AskAutomatically; }
            set
            {
                if (this.Variable.AskAutomatically != value)
                {
                    this.Variable.AskAutomatically = value;
                    RaisePropertyChanged("AskAutomatically");
                }
            }
        }

		/// <summary>
		/// Three cases: asked automatically with a found dialog names that dialog, asked
		/// automatically with none found gives the not-linked hint, and not asked automatically
		/// gives the no-effect text.
		/// </summary>
		public virtual string AskAutomaticallyHelpText
		{
			get
			{
				if (this.Variable.AskAutomatically)
				{
					if (_linkedDialogDescriptor != null)
						return string.Format(BaseComponentViewModel.s_resourceAccessor.GetLocalizedString("AskAutomatically_LinkedHint"), _linkedDialogDescriptor.Name);
					else
						return BaseComponentViewModel.s_resourceAccessor.GetLocalizedString("AskAutomatically_NotLinkedHint");
				}
				else
				{
					return BaseComponentViewModel.s_resourceAccessor.GetLocalizedString("AskAutomatically_NoEffect");
				}
			}
		}

		public bool WarnIfUnanswered
        {
            get { return this.Variable.WarnIfUnanswered; }
            set
            {
                if (this.Variable.WarnIfUnanswered != value)
                {
                    this.Variable.WarnIfUnanswered = value;
                    RaisePropertyChanged("WarnIfUnanswered");
                }
            }
        }

        public bool SaveAnswer
        {
            get { return this.Variable.SaveAnswer; }
            set
            {
                if (this.Variable.SaveAnswer != value)
                {
                    this.Variable.SaveAnswer = value;
                    RaisePropertyChanged("SaveAnswer");
                }
            }
        }

		#endregion

		#region Regular Dialog Member Properties

		/// <summary>
		/// Reads the enum name for every mode except Exact, which reads the number. For example,
		/// Exact with 120 gives "120". The setter maps the names "Calculated", "Full" and
		/// "Default". Any other text selects Exact and stores the number only if it parses, so
		/// "abc" switches to Exact but keeps the old value. Mode and value change inside one undo
		/// group.
		/// </summary>
		public string RegularWidth
		{
			get
			{
				if (this.Variable.FieldWidth != FieldWidth.Exact)
					return this.Variable.FieldWidth.ToString();
				else
					return this.Variable.FieldWidthValue.ToString();
			}
			set
			{
				using (this.Variable.UndoGroup())
				{
					if (value == "Calculated")
						this.Variable.FieldWidth = FieldWidth.Calculated;
					else if (value == "Full")
						this.Variable.FieldWidth = FieldWidth.Full;
					else if (value == "Default")
						this.Variable.FieldWidth = FieldWidth.Default;
					else
					{
						this.Variable.FieldWidth = FieldWidth.Exact;
						int thisWidth;
						if (int.TryParse(value, out thisWidth))
							this.Variable.FieldWidthValue = thisWidth;;
					}
				}
			}
		}

		/// <summary>
		/// Only a true value acts. Writing false changes nothing; another option has to be set true
		/// to leave Default.
		/// </summary>
		public virtual bool IsRegDialogWidthDefault
		{
			get { return GetIsRegDialogWidthDefault(); }
			set
			{
				// Default holds no width (0, as the overrides store), so an exact width entered before is not saved.
				if (value && Variable.FieldWidth != FieldWidth.Default)
				{
					using (this.Variable.UndoGroup())
					{
						this.Variable.FieldWidth = FieldWidth.Default;
						this.Variable.FieldWidthValue = 0;
					}
				}
			}
		}

		/// <summary>
		/// Overridable so derived types can decide what counts as the Default mode.
		/// </summary>
		protected virtual bool GetIsRegDialogWidthDefault()
		{
			return Variable.FieldWidth == FieldWidth.Default;
		}

		/// <summary>
		/// Calculated stores -1 as the width value, which ExactFieldWidthOnRegDialog shows as 0.
		/// </summary>
		public virtual bool IsRegDialogWidthAutomatic
		{
			get { return GetIsRegDialogWidthAutomatic(); }
			set
			{
				if (value && Variable.FieldWidth != FieldWidth.Calculated)
				{
					using (this.Variable.UndoGroup())
					{
						this.Variable.FieldWidth = FieldWidth.Calculated;
						this.Variable.FieldWidthValue = -1;
					}
				}
			}
		}

		protected virtual bool GetIsRegDialogWidthAutomatic()
		{
			return Variable.FieldWidth == FieldWidth.Calculated;
		}

		public virtual bool IsRegDialogWidthFull
		{
			get { return GetIsRegDialogWidthFull(); }
			set
			{
				if (value && Variable.FieldWidth != FieldWidth.Full)
				{
					using (this.Variable.UndoGroup())
					{
						this.Variable.FieldWidth = FieldWidth.Full;
						this.Variable.FieldWidthValue = 0;
					}
				}
			}
		}

		protected virtual bool GetIsRegDialogWidthFull()
		{
			return Variable.FieldWidth == FieldWidth.Full;
		}

		/// <summary>
		/// Switches only the mode and keeps the current FieldWidthValue. For example, after
		/// Calculated the value is -1, so the exact width shows 0 until the user enters one.
		/// </summary>
		public bool IsRegDialogWidthExact
		{
			get { return GetIsRegDialogWidthExact(); }
			set
			{
				if (value && !GetIsRegDialogWidthExact())
				{
					this.Variable.FieldWidth = FieldWidth.Exact;
				}
			}
		}

		private bool GetIsRegDialogWidthExact()
        {
			return Variable.FieldWidth == FieldWidth.Exact;
        }

		/// <summary>
		/// Zero and negative stored values read as 0. The setter writes the given value without
		/// range checks.
		/// </summary>
		public int ExactFieldWidthOnRegDialog
		{
			get
			{
				if (this.Variable.FieldWidthValue <= 0)
					return 0;
				else
					return this.Variable.FieldWidthValue;
			}
			set
			{
				if (value != this.Variable.FieldWidthValue)
					this.Variable.FieldWidthValue = value;
			}
		}
		#endregion

		#region Spreadsheet Mode Dialog Member Properties

		/// <summary>
		/// Any text other than "Calculated" selects AtLeast with a width clamped to 1 through 200.
		/// For example, "500" stores 200, "0" stores 1, and text that does not parse stores 1.
		/// Calculated resets the value to 0.
		/// </summary>
		public string SpreadsheetWidth
		{
			get
			{
				if (this.Variable.ColumnWidth != ColumnWidth.AtLeast)
					return this.Variable.ColumnWidth.ToString();
				else
					return this.Variable.ColumnWidthValue.ToString();
			}
			set
			{
				using (this.Variable.UndoGroup())
				{
					if (value == "Calculated")
					{
						this.Variable.ColumnWidth = ColumnWidth.Calculated;
						this.Variable.ColumnWidthValue = 0;
					}
					else
					{
						this.Variable.ColumnWidth = ColumnWidth.AtLeast;
						int thisWidth;
						if (int.TryParse(value, out thisWidth))
						{
							if (thisWidth < 1)
								thisWidth = 1;
							else if (thisWidth > 200)
								thisWidth = 200;
						}
						else
							thisWidth = 1;
						this.Variable.ColumnWidthValue = thisWidth;
					}
				}
			}
		}

		/// <summary>
		/// Setting this true resets the column width value to 0. Setting false does nothing.
		/// </summary>
		public bool IsSpreadDialogWidthAutomatic
		{
			get { return GetIsSpreadDialogWidthAutomatic(); }
			set
			{
				if (value && !GetIsSpreadDialogWidthAutomatic())
				{
					this.Variable.ColumnWidth = ColumnWidth.Calculated;
					this.Variable.ColumnWidthValue = 0;
				}
			}
		}

		private bool GetIsSpreadDialogWidthAutomatic()
		{
			return Variable.ColumnWidth == ColumnWidth.Calculated;
		}

		/// <summary>
		/// Switches only the mode, so after Automatic the width value stays 0 until the user sets
		/// one.
		/// </summary>
		public bool IsSpreadDialogWidthExact
		{
			get { return GetIsSpreadDialogWidthExact(); }
			set
			{
				if (value && !GetIsSpreadDialogWidthExact())
				{
					this.Variable.ColumnWidth = ColumnWidth.AtLeast;
				}
			}
		}

		private bool GetIsSpreadDialogWidthExact()
		{
			return Variable.ColumnWidth == ColumnWidth.AtLeast;
		}

		/// <summary>
		/// Unlike ExactFieldWidthOnRegDialog, this reads the stored value without adjustment.
		/// </summary>
		public int ExactSpreadColumnWidth
		{
			get { return this.Variable.ColumnWidthValue; }
			set
			{
				if (value != this.Variable.ColumnWidthValue)
					this.Variable.ColumnWidthValue = value;
			}
		}
		#endregion

		#region Automated Interview Options Member Properties

		/// <summary>
		/// There is no change check or notification here. The "AutoInterviewAction" component
		/// change raises the notification through component_PropertyChanged.
		/// </summary>
		public AutoInterviewAction AutoInterviewAction
		{
			get { return this.Variable.AutoInterviewAction; }
			set { this.Variable.AutoInterviewAction = value; }
		}

		/// <summary>
		/// Maps each action to its localized display text and is filled once by the static
		/// constructor.
		/// </summary>
		public static Dictionary<AutoInterviewAction, string> AutoInterviewActions { get; }
		#endregion

		#region Merge Member Properties

		/// <summary>
		/// A stored '\0' means no fill character and reads as an empty string. The setter keeps
		/// only the first character, so "ab" stores 'a', and an empty string stores '\0'.
		/// </summary>
		public string MergeFieldFillCharacter
		{
			get
			{
				return this.Variable.DefFillChar != '\0' ? this.Variable.DefFillChar.ToString() : string.Empty;
			}
			set
			{
				char sampleFillChar = value.Length > 0 ? value[0] : '\0';
				if (this.MergeFieldFillCharacter != value)
				{
					this.Variable.DefFillChar = sampleFillChar;
					RaisePropertyChanged("MergeFieldFillCharacter");
				}
			}
		}

		/// <summary>
		/// HasPadding is derived from this width, so it is notified as well.
		/// </summary>
		public int MergeFieldWidth
		{
			get { return this.Variable.DefFieldWidth; }
			set
			{
				if (this.Variable.DefFieldWidth != value)
				{
					this.Variable.DefFieldWidth = value;
					RaisePropertyChanged(nameof(HasPadding));
					RaisePropertyChanged(nameof(MergeFieldWidth));
				}
			}
		}

		public MergeAlignment MergeFieldAlignment
		{
			get { return this.Variable.DefAlignment; }
			set { this.Variable.DefAlignment = value; }
		}

		int _defaultPadding = 10;  // save the last-used nonzero padding setting

		/// <summary>
		/// Padding is on when the merge width is above 0. For example, turning padding off at width
		/// 25 remembers 25 and stores 0, and turning it back on restores 25. Turning it on when
		/// nothing was remembered gives the initial 10.
		/// </summary>
		public bool HasPadding
		{
			get
			{
				return this.MergeFieldWidth > 0;
			}
			set
			{
				if (this.HasPadding != value)
				{
					// make sure _defaultPadding contains an appropriate value (in case this.MergeFieldWidth is nonzero)
					if (!value)
						_defaultPadding = Math.Max(1, this.MergeFieldWidth);
					// set the appropriate padding value for this variable
					this.MergeFieldWidth = value ? _defaultPadding : 0;
					RaisePropertyChanged("HasPadding");
				}
			}
		}

		public string MergeFieldUnansweredText
		{
			get { return this.Variable.DefUnansText; }
			set
			{
				if (this.MergeFieldUnansweredText != value)
				{
					this.Variable.DefUnansText = value;
					RaisePropertyChanged("MergeFieldUnansweredText");
				}
			}
		}

		/// <summary>
		/// True when the stored format ends with "*". It has no setter and is re-raised whenever
		/// DefFormat changes.
		/// </summary>
		public bool NonbreakingFormat
		{
			get { return (this.Variable.DefFormat ?? string.Empty).EndsWith("*"); }
		}

		#endregion

		#region Additional Information Tab Members

		/// <summary>
		/// Always true here, so the editor shows the additional information tab for variables.
		/// </summary>
		public override bool HasAdditionalInformation => true;

		/// <summary>
		/// Replacing the editor disposes the previous instance before the new one is stored.
		/// </summary>
		public ResourceEditorViewModel Resource
		{
			get { return _resource; }
			private set
			{
				if (_resource != value)
				{
					if (_resource != null)
						_resource.Dispose();
					_resource = value;
					RaisePropertyChanged("Resource");
				}
			}
		}

		#endregion

		#region Event Methods

		/// <summary>
		/// async void, as an event handler must be. It forwards to the Task-returning method, which
		/// callers in the same assembly can await directly.
		/// </summary>
		protected virtual async void VariableComponentViewModel_ComponentCollectionChanged(ComponentCollectionChangedEventArgs e)
        {
			await AfterComponentCollectionChangedAsync(e);
        }

		/// <summary>
		/// Add and Remove check the affected item against the format mask and the variable-list
		/// mask. Reset sets both checks. Any other action triggers neither.
		/// </summary>
		internal async Task AfterComponentCollectionChangedAsync(ComponentCollectionChangedEventArgs e)
		{
			bool formatCheck = false;
			bool linkCheck = false;
			// Format lists depend on translation and legacy variable components, and the help text
			// depends on dialogs. Reset rechecks both.
			switch (e.Action)
			{
				case ComponentCollectionChangedAction.Add:
					formatCheck = Component.Match(e.Item, CompMask.M_ALL_FORMATS);
					linkCheck = Component.Match(e.Item, CompMask.M_VARIABLE_LIST);
					break;
				case ComponentCollectionChangedAction.Remove:
					formatCheck = Component.Match(e.Item, CompMask.M_ALL_FORMATS);
					linkCheck = Component.Match(e.Item, CompMask.M_VARIABLE_LIST);
					break;
				case ComponentCollectionChangedAction.Reset:
					formatCheck = true;
					linkCheck = true;
					break;
			}

			if (formatCheck)
				UpdateDefaultFormats();
			if (linkCheck)
				await FindLinkedDialogAsync();
		}

		/// <summary>
		/// Looks up the dialog only when the variable is asked automatically and has a name.
		/// Otherwise the previous descriptor is kept. The help text is raised only when the
		/// returned descriptor differs by reference.
		/// </summary>
		private async Task FindLinkedDialogAsync()
		{
			if (this.Variable != null && this.Variable.AskAutomatically && !string.IsNullOrEmpty(this.Variable.Name))
			{
				var dialogDescriptor = await this.Context.GetVariableLinkedDialogAsync(this.Component.Name);
				if (dialogDescriptor != _linkedDialogDescriptor)
				{
					_linkedDialogDescriptor = dialogDescriptor;
					this.RaisePropertyChanged("AskAutomaticallyHelpText");
				}
			}
		}

		/// <summary>
		/// Maps component property names to the tab that hosts their editor. TrueFalseSameLine is
		/// also renamed to its Component path. Unlisted names pass through with the caller's tag.
		/// </summary>
		public override FocusedProperty SetFocusedProperty(string propertyName, object focusData, ExpanderTag tag)
		{
			switch (propertyName)
			{
				case "Title":
				case "Prompt":
				case "FieldWidth":
                case "FieldWidthValue":
				case "ColumnWidth":
                case "ColumnWidthValue":
					tag = ExpanderTag.DisplayTab;
					break;
                case "TrueFalseSameLine":
                    tag = ExpanderTag.DisplayTab;
                    propertyName = "Component.TrueFalseSameLine";
                    break;
                case "AskAutomatically":
				case "WarnIfUnanswered":
				case "SaveAnswer":
				case "AutoInterviewAction":
				case "DefFormat":
				case "DefUnansText":
				case "DefFieldWidth":
				case "DefAlignment":
				case "DefFillChar":
					tag = ExpanderTag.BehaviorTab;
					break;
			}
			return base.SetFocusedProperty(propertyName, focusData, tag);
		}

		/// <summary>
		/// Translates component property names into view-model notifications. A width mode change
		/// raises every option of that group, because the true one changes together with the
		/// others. Unlisted names are passed on only to the base.
		/// </summary>
		protected override void component_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "FieldWidth":
					RaisePropertyChanged(nameof(RegularWidth));
					RaisePropertyChanged(nameof(IsRegDialogWidthAutomatic));
					RaisePropertyChanged(nameof(IsRegDialogWidthFull));
					RaisePropertyChanged(nameof(IsRegDialogWidthExact));
					RaisePropertyChanged(nameof(IsRegDialogWidthDefault));
					break;
				case "FieldWidthValue":
					RaisePropertyChanged(nameof(RegularWidth));
					RaisePropertyChanged(nameof(ExactFieldWidthOnRegDialog));
					break;
				case "ColumnWidth":
					RaisePropertyChanged(nameof(SpreadsheetWidth));
					RaisePropertyChanged(nameof(IsSpreadDialogWidthAutomatic));
					RaisePropertyChanged(nameof(IsSpreadDialogWidthExact));
					break;
				case "ColumnWidthValue":
					RaisePropertyChanged(nameof(SpreadsheetWidth));
					RaisePropertyChanged(nameof(ExactSpreadColumnWidth));
					break;
				case "AskAutomatically":
					RaisePropertyChanged(nameof(AskAutomatically));
					RaisePropertyChanged(nameof(AskAutomaticallyHelpText));
					// The lookup is started but not awaited, so the notification loop continues
					// while it runs.
					_ = FindLinkedDialogAsync();
					break;
				case "WarnIfUnanswered":
					RaisePropertyChanged(nameof(WarnIfUnanswered));
					break;
				case "SaveAnswer":
					RaisePropertyChanged(nameof(SaveAnswer));
					break;
				case "AutoInterviewAction":
					RaisePropertyChanged(nameof(AutoInterviewAction));
					break;
				case "DefFormat":
					RaisePropertyChanged(nameof(DefaultFormat));
					RaisePropertyChanged(nameof(NonbreakingFormat));
					break;
				case "DefUnansText":
					RaisePropertyChanged(nameof(MergeFieldUnansweredText));
					break;
				case "DefFieldWidth":
					RaisePropertyChanged(nameof(MergeFieldWidth));
					RaisePropertyChanged(nameof(HasPadding));
					break;
				case "DefAlignment":
					RaisePropertyChanged(nameof(MergeFieldAlignment));
					break;
				case "DefFillChar":
					RaisePropertyChanged(nameof(MergeFieldFillCharacter));
					break;
			}
			base.component_PropertyChanged(sender, e);
		}

		/// <summary>
		/// For FieldWidth it returns the option that is currently true: Automatic, then Full, and
		/// any other mode, including Default, yields IsRegDialogWidthExact. ColumnWidth follows the
		/// same idea with two options.
		/// </summary>
		protected override string GetVMPropertyFromComponentProperty(string propertyName)
		{
			switch (propertyName)
			{
				case "Title":
					return nameof(Title);
				case "Prompt":
					return nameof(Prompt);
				case "FieldWidth":
					if (this.IsRegDialogWidthAutomatic)
						return nameof(IsRegDialogWidthAutomatic);
					else if (this.IsRegDialogWidthFull)
						return nameof(IsRegDialogWidthFull);
					else
						return nameof(IsRegDialogWidthExact);
				case "ColumnWidth":
					if (this.IsSpreadDialogWidthAutomatic)
						return nameof(IsSpreadDialogWidthAutomatic);
					else
						return nameof(IsSpreadDialogWidthExact);
				case "AskAutomatically":
					return nameof(AskAutomatically);
				case "WarnIfUnanswered":
					return nameof(WarnIfUnanswered);
				case "SaveAnswer":
					return nameof(SaveAnswer);
				case "AutoInterviewAction":
					return nameof(AutoInterviewAction);
				// HasPadding is raised first, then the width editor is returned when padding is on
				// and the padding switch when it is off.
				case "DefFieldWidth":
					this.RaisePropertyChanged(nameof(HasPadding));
					if (HasPadding)
						return nameof(MergeFieldWidth);
					else
						return nameof(HasPadding);
				case "DefAlignment":
					return nameof(MergeFieldAlignment);
				case "DefFillChar":
					return nameof(MergeFieldFillCharacter);
				// NonbreakingFormat is derived from DefFormat, so it is raised before the mapped
				// name is returned.
				case "DefFormat":
					this.RaisePropertyChanged(nameof(NonbreakingFormat));
					return nameof(DefaultFormat);
				case "DefUnansText":
					return nameof(MergeFieldUnansweredText);
				default:
					return base.GetVMPropertyFromComponentProperty(propertyName);
			}
		}

		#endregion

		#region Dispose method

		/// <summary>
		/// Runs its cleanup once, guarded by _disposed. The collection handler is unsubscribed
		/// directly through the event rather than through the ref-counted path used by
		/// UnSubscribeFromEvents.
		/// </summary>
		protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
    				if (_resource != null)
					{
						_resource.Dispose();
						_resource = null;
					}

					_linkedDialogDescriptor = null;

					_eventAggregator.GetEvent<ComponentCollectionChangedEvent>().Unsubscribe(VariableComponentViewModel_ComponentCollectionChanged);
                }
            }

            base.Dispose(disposing);
        }

		#endregion
	}
	#endregion

	#region GoToLineNumberViewModel class

	/// <summary>
	/// Dialog view model with no state of its own. After the base handles the opening parameters,
	/// it raises Context so bound views read it again.
	/// </summary>
	public class GoToLineNumberViewModel : DialogViewModelBase<GoToLineNumberInteractionRequest>
	{
		public override void OnDialogOpened(IDialogParameters parameters)
		{
			base.OnDialogOpened(parameters);
			this.RaisePropertyChanged(nameof(Context));
		}
	}

	#endregion
}
