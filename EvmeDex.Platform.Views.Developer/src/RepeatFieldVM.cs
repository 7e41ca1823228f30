/*
 * A view model lets the user insert a repeat field or edit one, choosing its repeat type (standard
 * or table row), its output format, the dialog component it repeats over, and sort and filter
 * settings. Create builds the component selectors and the advanced sort and filter view model
 * around one shared repository helper, then passes them to the constructor. The constructor checks
 * its dependencies, subscribes to selection, choice and advanced-property changes, and builds the
 * format list and repeat-type options. Update refreshes which types are offered and can suggest a
 * type. ExecuteInsert and PersistField write the field through the field creator and the model
 * helper.
 */
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;
using EvmeDex.Platform.Views.Developer.FieldEditor.LocalResources;
using EvmeDex.Platform.Views.Developer.FieldEditor;
using EvmeDex.Platform.WorkspaceServices;
using EvmeDex.Platform.WorkspaceServices.Client;
using Prism.Commands;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using eventArgs = EvmeDex.Platform.Views.Developer.Common.EventArgs;

namespace EvmeDex.Platform.Views.Developer
{
	public class RepeatFieldVM : AdvancedFieldEditorLeafVM
	{
		#region Private Fields
		/// <summary>
		/// Holds the repeat format property behind RepeatFormat; its resolved choice is the value
		/// the Add/Remove my-formats commands act on.
		/// </summary>
		private IFieldProperty<string> _repeatFormat;
		private readonly IRepeatFieldModelHelper _modelHelper;
		private IRepeatedDialogCache _repeatedDialogCache;
		private readonly IRepeatFieldRepositoryHelper _repositoryHelper;
		#endregion Private Fields

		#region Protected Fields
		protected static ResourceAccessor s_resourceAccessor = new ResourceAccessor("FieldEditorLocResources");
		#endregion Protected Fields

		private IFieldCreator _fieldCreator;
		/// <summary>
		/// Gives each repeat type its localized label and image, which the static constructor
		/// copies onto the shared option items.
		/// </summary>
		public static readonly Dictionary<TextRepeatType, OptionData> TextRepeatTypeDataMap = new Dictionary<TextRepeatType, OptionData>()
			{
				{ Common.TextRepeatType.Standard, new OptionData() {ItemName = FieldEditorLocResources.OPT_RPT_SelectedText,
					ImagePath= new Uri("Images\\RegularRepeat.png", UriKind.Relative) }},
				{Common.TextRepeatType.Table, new OptionData() {ItemName = FieldEditorLocResources.OPT_RPT_TableRow,
					ImagePath= new Uri("Images\\TableRepeat.png", UriKind.Relative) } }
			};

		/// <summary>
		/// Static option items shared by every instance, in the order Standard then Table; this
		/// order decides the order of TextRepeatTypeOptions.
		/// </summary>
		static readonly IEnumerable<TextRepeatTypeOptionListBoxItem> s_textRepeatTypeOptionList = new List<TextRepeatTypeOptionListBoxItem>
		{
			new TextRepeatTypeOptionListBoxItem(Common.TextRepeatType.Standard,false,""),
			new TextRepeatTypeOptionListBoxItem(Common.TextRepeatType.Table, false,"")
		};

		private bool _isRepeatFieldDetailShown;
		private IEnumerable<FormatInfo> _repeatFormats;
		private bool _isInsertEnabled;
		/// <summary>
		/// Nesting depth of UpdateTextRepeatTypeLevel; while above zero, a reentrant call returns
		/// at once instead of suggesting a type again.
		/// </summary>
		private int _updatingTextRepeatType;

		/// <summary>
		/// Fills each shared option's label and image from TextRepeatTypeDataMap; an option with no
		/// map entry would make the indexer throw KeyNotFoundException.
		/// </summary>
		static RepeatFieldVM()
		{
			foreach (TextRepeatTypeOptionListBoxItem option in s_textRepeatTypeOptionList)
			{
				OptionData optionData = TextRepeatTypeDataMap[option.Option];
				option.ItemName = optionData.ItemName;
				option.ImagePath = optionData.ImagePath;
			}
		}

		/// <summary>
		/// One RepeatFieldRepositoryHelper and one SchedulerProvider are shared by the dialog cache
		/// and by every selector built here, and fieldEditorViewModel fills several roles in each
		/// of them.
		/// </summary>
		public static RepeatFieldVM Create(IRepeatFieldModelHelper repeatFieldModelHelper,
										   IEditorComponentContext context,
										   IRepeatFieldSpecification fieldSpec,
										   IEventAggregator eventAggregator,
										   FieldEditorViewModel fieldEditorViewModel)
		{
			RepeatFieldRepositoryHelper repositoryHelper = new RepeatFieldRepositoryHelper(context, new FieldEditorRegistry(), eventAggregator);
			RepeatedDialogCache repeatedDialogCache = new RepeatedDialogCache(repositoryHelper, eventAggregator, fieldEditorViewModel);
			RepeatDialogVariablesAndChildrenVM dialogVariablesAndChildren = new RepeatDialogVariablesAndChildrenVM(repositoryHelper);
			SchedulerProvider schedulerProvider = new SchedulerProvider();

			RepeatDialogComponentNameSelectorVM componentNameSelector = new RepeatDialogComponentNameSelectorVM(
								fieldSpec.RepeatComponentName,
								repositoryHelper,
								repeatedDialogCache,
								dialogVariablesAndChildren,
								fieldEditorViewModel,
								eventAggregator,
								fieldEditorViewModel,
								schedulerProvider);

			// The first sort selector draws its candidates from the dialog variables, and the
			// second sort selector is given sortBySelector1.FilteredComponents, so the second list
			// follows the filtering done by the first.
			SelfFilteringComponentNameSelector sortBySelector1 = new SelfFilteringComponentNameSelector(
								dialogVariablesAndChildren.DialogVariables,
								fieldSpec.SortByComponentName1,
								repositoryHelper,
								fieldEditorViewModel,
								eventAggregator,
								fieldEditorViewModel,
								schedulerProvider);

			ReadOnlyComponentSelectorVM sortBySelector2 = new ReadOnlyComponentSelectorVM(
								sortBySelector1.FilteredComponents,
								fieldSpec.SortByComponentName2,
								repositoryHelper,
								fieldEditorViewModel,
								eventAggregator,
								fieldEditorViewModel,
								schedulerProvider);

			RepeatFilterByComponentSelectorVM filterBySelector = new RepeatFilterByComponentSelectorVM(
								fieldSpec.FilterByComponentName,
								repositoryHelper,
								fieldEditorViewModel,
								eventAggregator,
								fieldEditorViewModel,
								schedulerProvider);

			AdvancedRepeatFieldPropsVM advancedRepeatFieldProps = new AdvancedRepeatFieldPropsVM(
								fieldSpec.Ascending1,
								fieldSpec.Ascending2,
								fieldSpec.SortFirst,
								fieldSpec.SortByComponentName1,
								fieldSpec.SortByComponentName2,
								fieldSpec.FilterByComponentName,
								sortBySelector1,
								sortBySelector2,
								filterBySelector);

			// fieldSpec.FieldSpec is passed twice, once as the auto-choose source and once as the
			// field creator, and fieldEditorViewModel serves as the selection monitor and as the
			// user notification.
			return new RepeatFieldVM(fieldSpec.TextRepeatType,
									 fieldSpec.RepeatFormat,
									 componentNameSelector,
									 repeatFieldModelHelper,
									 repositoryHelper,
									 repeatedDialogCache,
									 advancedRepeatFieldProps,
									 new AdvancedCommonFieldPropsVM(fieldSpec.FieldSpec.Comment, fieldSpec.FieldSpec.PreserveEmptyParagraph),
									 fieldSpec.FieldSpec,
									 fieldSpec.FieldSpec,
									 fieldEditorViewModel,
									 eventAggregator,
									 fieldEditorViewModel);
		}

		/// <summary>
		/// The view binds to this collection; it starts empty and UpdateTextRepeatTypeOptions fills
		/// it in place.
		/// </summary>
		private ObservableCollection<TextRepeatTypeOptionListBoxItem> _textRepeatTypeOptions = new ObservableCollection<TextRepeatTypeOptionListBoxItem>();

		/// <summary>
		/// Throws ArgumentNullException for most dependencies; advancedCommonFieldPropsVM and
		/// exceptionNotification go to the base unchecked, and a null eventAgregator only skips the
		/// refresh subscription.
		/// </summary>
		public RepeatFieldVM(IFieldProperty<TextRepeatType> textRepeatType,
								  IFieldProperty<string> repeatFormat,
								  IRepeatedDialogComponentNameSelector componentNameSelector,
								  IRepeatFieldModelHelper modelHelper,
								  IRepeatFieldRepositoryHelper repositoryHelper,
								  IRepeatedDialogCache repeatedDialogCache,
								  IAdvancedRepeatFieldPropsVM advancedRepeatFieldPropsVM,
								  IAdvancedCommonFieldPropsVM advancedCommonFieldPropsVM,
								  IAutoChoose autoChoose,
								  IFieldCreator fieldCreator,
								  ISelectionMonitor selectionMonitor,
								  IEventAggregator eventAgregator,
								  IUserNotification exceptionNotification) : base(advancedCommonFieldPropsVM, exceptionNotification, eventAgregator)
		{
			if (repositoryHelper == null)
			{
				throw new ArgumentNullException("repositoryHelper");
			}
			if (modelHelper == null)
			{
				throw new ArgumentNullException("modelHelper");
			}
			if (repeatFormat == null)
			{
				throw new ArgumentNullException("repeatFormat");
			}
			if (fieldCreator == null)
			{
				throw new ArgumentNullException("fieldCreator");
			}
			if (textRepeatType == null)
			{
				throw new ArgumentNullException("textRepeatType");
			}
			if (repeatedDialogCache == null)
			{
				throw new ArgumentNullException("repeatedDialogCache");
			}
			if (selectionMonitor == null)
			{
				throw new ArgumentNullException("selectionMonitor");
			}
			if (autoChoose == null)
			{
				throw new ArgumentNullException("autoChoose");
			}
			if (componentNameSelector == null)
			{
				throw new ArgumentNullException("componentNameSelector");
			}
			if (advancedRepeatFieldPropsVM == null)
			{
				throw new ArgumentNullException("advancedRepeatFieldPropsVM");
			}
			_repositoryHelper = repositoryHelper;
			_modelHelper = modelHelper;
			_repeatFormat = repeatFormat;
			_fieldCreator = fieldCreator;

			TextRepeatType = textRepeatType;
			_repeatedDialogCache = repeatedDialogCache;

			AdvancedRepeatFieldProps = advancedRepeatFieldPropsVM;

			AutoChoose = autoChoose;


			DialogComponentNameSelectorVM = componentNameSelector;
			// Insert is enabled or disabled each time the component selector finishes validating,
			// depending on whether its name is valid.
			DialogComponentNameSelectorVM.OnComponentSelectionValidated  += (s, e) =>
			{
				IsNewFieldAllowed = DialogComponentNameSelectorVM.HasValidName;
			};

			SelectionMonitor = selectionMonitor;

			// IsInsertVisible is computed from the selection, so it is re-raised whenever the
			// selection moves into or out of a field.
			SelectionMonitor.IsSelectionInFieldChanged +=
				(s, e) =>
				{
					RaisePropertyChanged("IsInsertVisible");
				};

			TextRepeatType.AddChoiceChangedHandler(
				(s, e) =>
				{
					UpdateIsRepeatFieldDetailShown();
				});

			// Any change to the sort or filter settings re-evaluates whether advanced mode stays
			// locked on.
			AdvancedRepeatFieldProps.AdvancedPropertyChanged +=
				(s, e) =>
				{
					UpdateAdvancedModeLockedOn();
				};

			AddToMyFormatsCommand = new DelegateCommand(AddToMyFormats, CanAddToMyFormats);
			RemoveFromMyFormatsCommand = new DelegateCommand(RemoveFromMyFormats, CanRemoveFromMyFormats);
			if (RepeatFormat != null)
			{
				// Whether a format can be added to or removed from my formats depends on the
				// resolved format, so both commands are re-evaluated when it changes.
				RepeatFormat.AddResolvedChoiceChangedHandler(
					(s, e) =>
					{
						AddToMyFormatsCommand.RaiseCanExecuteChanged();
						RemoveFromMyFormatsCommand.RaiseCanExecuteChanged();
					});
			}

			// The commands must exist before this call, because the RepeatFormats setter raises
			// their CanExecuteChanged.
			UpdateRepeatFormats();

			UpdateTextRepeatTypeOptions();

			UpdateIsRepeatFieldDetailShown();

			if (eventAgregator != null)
			{
				// Reloads the user's formats whenever a FieldEditorRefreshEvent is published.
				eventAgregator.GetEvent<FieldEditorRefreshEvent>().Subscribe(Refresh);
			}
		}

		/// <summary>
		/// Defaults hold only when both the common advanced properties and the repeat-specific ones
		/// are at their defaults.
		/// </summary>
		protected override bool AdvancedPropertiesAreDefault()
		{
			if (!base.AdvancedPropertiesAreDefault())
			{
				return false;
			}
			return AdvancedRepeatFieldProps.PropertiesAreDefault;
		}

		public override void Update()
		{
			UpdateInternal();
		}

		/// <summary>
		/// Errors from rebuilding the options or the detail flag are shown to the user rather than
		/// thrown; UpdateTextRepeatTypeLevel runs outside the try, so its exceptions reach the
		/// caller.
		/// </summary>
		private void UpdateInternal()
		{
			try
			{
				UpdateTextRepeatTypeOptions();
				UpdateIsRepeatFieldDetailShown();
			}
			catch (Exception ex)
			{
				_userNotification.RaiseNotificationRequestOfException(ex);
			}
			UpdateTextRepeatTypeLevel();
		}

		public IRepeatedDialogComponentNameSelector DialogComponentNameSelectorVM { get; set; }

		/// <summary>
		/// Returns true when the component name selector has no errors, so insertion may go ahead.
		/// </summary>
		private bool FilterBadComponentName()
		{
			return DialogComponentNameSelectorVM.HasNoErrors;
		}

		public DelegateCommand AddToMyFormatsCommand
		{
			get;
		}

		public DelegateCommand RemoveFromMyFormatsCommand
		{
			get;
		}

		/// <summary>
		/// Returns without inserting if the component name has errors. Pending component actions
		/// are awaited before the field is built. The repeat type is read once and passed to
		/// InsertRepeatField with a new empty field that carries the saved decision tree.
		/// </summary>
		protected override async Task ExecuteInsert()
		{
			if (!FilterBadComponentName())
			{
				return;
			}

			if (DialogComponentNameSelectorVM.HasNoErrors && DialogComponentNameSelectorVM.HasPendingActions)
			{
				await DialogComponentNameSelectorVM.PerformComponentActionsAsync();
			}

			TextRepeatType repeatType = TextRepeatType.ResolvedChoice;
			Field field = _fieldCreator.CreateEmptyField(_modelHelper.GetNewFieldId());
			_fieldCreator.SaveDecisionTreeToField(field);
			_modelHelper.InsertRepeatField(field, repeatType);

			Logger.Log.FieldInserted("Repeat");
		}

		protected override bool CanExecuteInsert()
		{
			return IsNewFieldAllowed;
		}

		/// <summary>
		/// The decision-tree save and the text update share one undo group. The group is closed and
		/// the update logged in the finally block, even when an error is caught and shown to the
		/// user.
		/// </summary>
		public override void PersistField(Field field)
		{
			try
			{
				_modelHelper.BeginUndoGroup("Update REPEAT block.");
				_fieldCreator.SaveDecisionTreeToField(field);
				_modelHelper.UpdateFieldText(field);
			}
			catch (Exception ex)
			{
				_userNotification.RaiseNotificationRequestOfException(ex);
			}
			finally
			{
				_modelHelper.EndUndoGroup();
				Logger.Log.FieldUpdated("Repeat");
			}
		}
		#region Public Properties

		public static TopFieldType ParentFieldType { get; } = TopFieldType.Repeat;
		public ISelectionMonitor SelectionMonitor { get; }
		public IAutoChoose AutoChoose { get; }
		public IAdvancedRepeatFieldPropsVM AdvancedRepeatFieldProps { get; }
		public IFieldProperty<TextRepeatType> TextRepeatType { get; }
		public IFieldProperty<string> RepeatFormat
		{
			get
			{
				return _repeatFormat;
			}
		}
		/// <summary>
		/// Raises PropertyChanged only when the value actually changes.
		/// </summary>
		public bool IsRepeatFieldDetailShown
		{
			get
			{
				return _isRepeatFieldDetailShown;
			}
			private set
			{
				if (value != _isRepeatFieldDetailShown)
				{
					_isRepeatFieldDetailShown = value;
					RaisePropertyChanged("IsRepeatFieldDetailShown");
				}
			}
		}

		/// <summary>
		/// Shown when exactly one repeat kind is allowed, or when the resolved type is itself
		/// allowed. Example: regular allowed, table not gives true through the first clause; both
		/// allowed with resolved Table gives true through the third; neither allowed gives false.
		/// </summary>
		private void UpdateIsRepeatFieldDetailShown()
		{
			bool isTableRepeatAllowed = _modelHelper.CalculateIsNewRowRepeatAllowed();
			bool isRegularRepeatAllowed = _modelHelper.CalculateIsRegularRepeatAllowed();

			TextRepeatType resolvedTextRepeatType = TextRepeatType.ResolvedChoice;
			IsRepeatFieldDetailShown = ((isRegularRepeatAllowed != isTableRepeatAllowed) ||
																 ((resolvedTextRepeatType == Common.TextRepeatType.Standard) && isRegularRepeatAllowed) ||
																 ((resolvedTextRepeatType == Common.TextRepeatType.Table) && isTableRepeatAllowed));
		}

		public IEnumerable<FormatInfo> RepeatFormats
		{
			get
			{
				return _repeatFormats;
			}
			// Compares by reference; a new list, even with equal contents, notifies the view and
			// re-evaluates both format commands.
			private set
			{
				if (value != _repeatFormats)
				{
					_repeatFormats = value;
					RaisePropertyChanged("RepeatFormats");

					AddToMyFormatsCommand?.RaiseCanExecuteChanged();
					RemoveFromMyFormatsCommand?.RaiseCanExecuteChanged();
				}
			}
		}

		/// <summary>
		/// The list starts with an empty format, followed by the user's formats for the repeat
		/// format kind, each wrapped with English language info; two user formats give three
		/// entries.
		/// </summary>
		private IEnumerable<FormatInfo> GetRepeatFormats()
		{
			FormatKind formatKind = FormatInfo.GetFormatKind(CompMask.M_ALL_REPEAT_CONTEXTS);
			List<string> repeatFormatStrings = new List<string>() { string.Empty };
			repeatFormatStrings.AddRange(FormatInfo.GetUserFormats(formatKind));
			LangInfo langInfo = Lang.GetLangInfo(LanguageCode.enu);

			return repeatFormatStrings.Select(fmt => new FormatInfo(fmt, formatKind, langInfo)).ToList();
		}

		/// <summary>
		/// Replaces the list only when none exists yet or when the ReadOnlyList comparison of the
		/// format strings reports a difference, which avoids needless change notifications.
		/// </summary>
		private void UpdateRepeatFormats()
		{
			IEnumerable<FormatInfo> repeatFormats = GetRepeatFormats();
			if ((_repeatFormats == null) || new ReadOnlyList<string>(_repeatFormats.Select(f => f.Format)) != new ReadOnlyList<string>(repeatFormats.Select(f => f.Format)))
			{
				RepeatFormats = repeatFormats;
			}
		}

		private bool CanAddToMyFormats()
		{
			return FormatInfo.CanAddToMyFormats(_repeatFormats, RepeatFormat.ResolvedChoice, FormatInfo.GetFormatKind(CompMask.M_ALL_REPEAT_CONTEXTS));
		}

		/// <summary>
		/// Rebuilds the format list only when the add reports a change; removal below follows the
		/// same rule.
		/// </summary>
		private void AddToMyFormats()
		{
			bool changed = FormatInfo.AddToMyFormats(_repeatFormats, RepeatFormat.ResolvedChoice, FormatInfo.GetFormatKind(CompMask.M_ALL_REPEAT_CONTEXTS));
			if (changed)
			{
				UpdateRepeatFormats();
			}
		}

		private bool CanRemoveFromMyFormats()
		{
			return FormatInfo.CanRemoveFromMyFormats(_repeatFormats, RepeatFormat.ResolvedChoice, FormatInfo.GetFormatKind(CompMask.M_ALL_REPEAT_CONTEXTS));
		}

		private void RemoveFromMyFormats()
		{
			bool changed = FormatInfo.RemoveFromMyFormats(_repeatFormats, RepeatFormat.ResolvedChoice, FormatInfo.GetFormatKind(CompMask.M_ALL_REPEAT_CONTEXTS));
			if (changed)
			{
				UpdateRepeatFormats();
			}
		}


		public void Refresh()
		{
			UpdateRepeatFormats();
		}

		/// <summary>
		/// Raises notifications on every set, even when the value is unchanged, and asks
		/// InsertCommand, when present, to re-query CanExecuteInsert.
		/// </summary>
		public bool IsNewFieldAllowed
		{
			get
			{
				return _isInsertEnabled;
			}
			set
			{
				_isInsertEnabled = value;
				RaisePropertyChanged("IsNewFieldAllowed");
				RaisePropertyChanged("CanExecuteInsert");
				if (InsertCommand != null)
				{
					InsertCommand.RaiseCanExecuteChanged();
				}
			}
		}

		/// <summary>
		/// Insert is offered only when the selection is not already inside a field.
		/// </summary>
		public bool IsInsertVisible
		{
			get
			{
				return !SelectionMonitor.IsSelectionInField;
			}
		}

		public ObservableCollection<TextRepeatTypeOptionListBoxItem> TextRepeatTypeOptions
		{
			get
			{
				return _textRepeatTypeOptions;
			}
			set
			{
				if (_textRepeatTypeOptions != value)
				{
					_textRepeatTypeOptions = value;
					RaisePropertyChanged("TextRepeatTypeOptions");
				}
			}
		}

		

		/// <summary>
		/// Reads both allowed flags from the model helper; any error is shown to the user instead
		/// of propagating.
		/// </summary>
		internal void UpdateTextRepeatTypeOptions()
		{
			try
			{
				bool isTableRepeatAllowed = _modelHelper.CalculateIsNewRowRepeatAllowed();
				bool isRegularRepeatAllowed = _modelHelper.CalculateIsRegularRepeatAllowed();
				UpdateTextRepeatTypeOptionsFromAllowed(isTableRepeatAllowed, isRegularRepeatAllowed);
			}
			catch (Exception ex)
			{
				_userNotification.RaiseNotificationRequestOfException(ex);
			}
		}

		/// <summary>
		/// Brings TextRepeatTypeOptions in line with the allowed flags in place, keeping the static
		/// order; i is the next position to check. Example: starting from [Standard, Table] with
		/// only table allowed, Standard's slot is removed, then Table matches at position 0, giving
		/// [Table].
		/// </summary>
		private void UpdateTextRepeatTypeOptionsFromAllowed(bool isTableRepeatAllowed, bool isRegularRepeatAllowed)
		{
			int i = 0;
			foreach (TextRepeatTypeOptionListBoxItem item in s_textRepeatTypeOptionList)
			{
				bool shouldInclude =
					((item.Option == Common.TextRepeatType.Table) && isTableRepeatAllowed) ||
					((item.Option == Common.TextRepeatType.Standard) && isRegularRepeatAllowed);

				bool updateIndex = false;
				if (i >= TextRepeatTypeOptions.Count())
				{
					// Past the end of the current list, an allowed item is appended unless the
					// list already holds it.
					if (!TextRepeatTypeOptions.Contains(item) && shouldInclude)
					{
						TextRepeatTypeOptions.Add(item);
						updateIndex = true;
					}
				}
				else
				{
					TextRepeatTypeOptionListBoxItem correspondingOption = TextRepeatTypeOptions[i];
					if (shouldInclude)
					{
						if (item.Option != correspondingOption.Option)
						{
							// The slot holds a different option, as when [Table] becomes
							// [Standard, Table]: Standard overwrites Table at position 0, and
							// Table is then appended.
							TextRepeatTypeOptions[i] = item;
						}
						updateIndex = true;
					}
					else
					{
						// remove the option from the options list
						TextRepeatTypeOptions.Remove(correspondingOption);
					}
				}

				if (updateIndex)
				{
					++i;
				}
			}
		}

		public bool UpdatingTextRepeatType
		{
			get
			{
				return _updatingTextRepeatType > 0;
			}
		}

		/// <summary>
		/// Calls to EnterUpdatingTextRepeatType and ExitUpdatingTextRepeatType must be paired, or
		/// UpdatingTextRepeatType stays true.
		/// </summary>
		public void EnterUpdatingTextRepeatType()
		{
			++_updatingTextRepeatType;
		}

		public void ExitUpdatingTextRepeatType()
		{
			--_updatingTextRepeatType;
		}

		public IRepeatFieldRepositoryHelper RepositoryHelper
		{
			get { return _repositoryHelper; }
		}

		#endregion Public Properties

		/// <summary>
		/// With a single option, any differing user choice is cleared and that option becomes the
		/// suggestion; for example, only Table offered while Standard is chosen gives a cleared
		/// choice and a Table suggestion. With several options including Table, Table is suggested.
		/// </summary>
		private void UpdateTextRepeatTypeLevel()
		{
			if (UpdatingTextRepeatType)
			{
				return;
			}
			EnterUpdatingTextRepeatType();
			if (TextRepeatTypeOptions.Count == 1)
			{
				TextRepeatTypeOptionListBoxItem theOnlyOption = TextRepeatTypeOptions[0];

				if (TextRepeatType.Choice != theOnlyOption.Option)
				{
					TextRepeatType.ClearChoice();
				}
				TextRepeatType.SetSuggestion(theOnlyOption.Option);
			}

			else if(TextRepeatTypeOptions.Contains(new TextRepeatTypeOptionListBoxItem(Common.TextRepeatType.Table, false, "")))
			{
				TextRepeatType.SetSuggestion(Common.TextRepeatType.Table);
			}

			string initialRepeatComponentName = LoadRepeatCmpPropertiesFromSuggestions();
			// Only a non-empty name is passed to the selector as its suggested component name.
			if (!string.IsNullOrEmpty(initialRepeatComponentName))
			{
				DialogComponentNameSelectorVM.SetSuggestedName(initialRepeatComponentName);
			}
			ExitUpdatingTextRepeatType();
		}
		/// <summary>
		/// Returns an empty string, so UpdateTextRepeatTypeLevel leaves the selector's suggested
		/// name unchanged.
		/// </summary>
		public string LoadRepeatCmpPropertiesFromSuggestions()
		{

			return string.Empty;
		}
	}
}
