/*
 * A view model base for editing a variable merge field, tying together a variable type choice, a
 * component name selector and a format choice. When the type or the selected component changes, it
 * derives a component mask from them, rebuilds the list of formats on offer, keeps the user's
 * format selection, and recomputes the default format text. Insertion first runs
 * PreprocessFieldInsertion, then builds a new field inside an undo group and puts it in place of
 * the document selection. PersistField writes the choices back into an existing field. The cached
 * mask in _previousFormatCompMask is shared by the format list, the My Formats commands and
 * Refresh; subclasses decide which types are recognised and can add type-specific persistence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;
using EvmeDex.Platform.Views.Developer.FieldEditor.LocalResources;
using EvmeDex.Platform.Views.Triggers;
using Prism.Events;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Views.Developer.FieldEditor;
using EvmeDex.Platform.Parser.Fields;
using Prism.Commands;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Utility;
using Trace = System.Diagnostics.Trace;


namespace EvmeDex.Platform.Views.Developer
{
    public abstract class VariableFieldEditorBaseVM : MergeFieldLeafEditorVM
    {
        #region Fields
        /// <summary>
        /// Mask last used to build VariableFormats. The add/remove commands and Refresh take their
        /// format kind from it, so until UpdateVariableFormats first runs they work with the enum's
        /// default value.
        /// </summary>
        private CompMask _previousFormatCompMask;

		#endregion Fields

        #region Constructors
        internal IVariableFieldRepositoryHelper _repositoryHelper;
        private IFindReplaceModel _modelHelper;
        protected ISelectionMonitor _selectionMonitor;
        private IFieldCreator _fieldCreator;
        private IFieldEditorTemplateModel _fieldEditorTemplateModel;
        /// <summary>
        /// Stays empty until UpdateDefaultVariableFormat runs, for example on a type change, a
        /// repository change or a field load.
        /// </summary>
        private string _defaultVariableFormat = "";

        /// <summary>
        /// VariableType, VariableComponentNameSelector and AdvancedMergeFieldProps are dereferenced
        /// here without checks, so they must be supplied; VariableFormat is only checked before its
        /// own handler is attached.
        /// </summary>
        public VariableFieldEditorBaseVM(IAutoChoose autoChoose, IFieldProperty<CompType> variableType, IFieldProperty<string> variableFormat,
            IVariableComponentNameSelector variableSelector, IAdvancedMergeFieldPropsVM advancedMergeFieldPropsVM,
            IAdvancedCommonFieldPropsVM advancedCommonFieldPropsVM, IFieldEditorTemplateModel fieldEditorTemplateModel,
            IFindReplaceModel modelHelper, IVariableFieldRepositoryHelper repositoryHelper, IFieldCreator fieldCreator,
            ISelectionMonitor selectionMonitor, IEventAggregator eventAgregator, IUserNotification userNotification)
            : base(selectionMonitor, modelHelper, fieldCreator, userNotification, advancedCommonFieldPropsVM, eventAgregator)
        {
            AutoChoose = autoChoose;
            VariableType = variableType;
            VariableFormat = variableFormat;
            _modelHelper = modelHelper;
            VariableComponentNameSelector = variableSelector;
            _repositoryHelper = repositoryHelper;
            _selectionMonitor = selectionMonitor;
            _fieldCreator = fieldCreator;
            _fieldEditorTemplateModel = fieldEditorTemplateModel;
            AdvancedMergeFieldProps = advancedMergeFieldPropsVM;
            this.ErrorNotificationRequest = new MessageBoxRequest();
            // Each validation by the selector ends up in OnComponentSelectionValidated, through a
            // wrapper that reports exceptions to the user instead of letting them escape the
            // event.
            this.VariableComponentNameSelector.OnComponentSelectionValidated += new ComponentSelectionValidationEvent(this._variableComponentNameSelector_OnComponentSelectionValidated);

            // A change of the resolved type refreshes option visibility, the format list, selector
            // validation and the default format, in that order (see OnVariableTypeChanged).
            VariableType.AddResolvedChoiceChangedHandler(VariableType_OnOnResolvedChoiceChanged);
            // Repository changes can alter a component's default format; editor refresh events can
            // alter the user format lists.
            eventAgregator.GetEvent<ComponentCollectionChangedEvent>().Subscribe(OnRepositoryComponentCollectionChanged);
            eventAgregator.GetEvent<FieldEditorRefreshEvent>().Subscribe(Refresh);
            ShowVariableFieldOptions = false;
            // Either kind of change to the advanced properties can affect the default format,
            // because GetDefaultVariableFormat ignores the component's default while any advanced
            // property is non-default.
            AdvancedMergeFieldProps.PropertiesAreDefaultChanged += (s, e) => UpdateAdvancedModeLockedOn();
            AdvancedMergeFieldProps.AdvancedFieldPropertyChanged += (s, e) => UpdateDefaultVariableFormat();
            // Both commands are enabled or disabled from the current format list, the resolved
            // format and the format kind of the cached mask.
            AddToMyFormatsCommand = new DelegateCommand(AddToMyFormats, CanAddToMyFormats);
            RemoveFromMyFormatsCommand = new DelegateCommand(RemoveFromMyFormats, CanRemoveFromMyFormats);
            if (VariableFormat is not null)
            {
                // A different resolved format can change whether it may be added to or removed
                // from My Formats, so both commands are re-evaluated.
                VariableFormat.AddResolvedChoiceChangedHandler((s, e) =>
                {
                    AddToMyFormatsCommand?.RaiseCanExecuteChanged();
                    RemoveFromMyFormatsCommand?.RaiseCanExecuteChanged();
                });
            }
		}
        #endregion Constructors

        #region Properties
        public IFieldProperty<CompType> VariableType { get; }

		public IAdvancedMergeFieldPropsVM AdvancedMergeFieldProps { get; }

        /// <summary>
        /// The advanced section counts as default only when the base properties and the merge-field
        /// properties are both at their defaults.
        /// </summary>
        protected override bool AdvancedPropertiesAreDefault()
        {
            if (!base.AdvancedPropertiesAreDefault())
            {
                return false;
            }

            return AdvancedMergeFieldProps.PropertiesAreDefault;
        }

        protected IAutoChoose AutoChoose { get; }

        private bool _showVariableFieldOptions;
        /// <summary>
        /// Raises PropertyChanged only when the value actually changes.
        /// </summary>
        public bool ShowVariableFieldOptions
        {
            get { return _showVariableFieldOptions; }
            set
            {
                if (value != _showVariableFieldOptions)
                {
                    _showVariableFieldOptions = value;
                    RaisePropertyChanged("ShowVariableFieldOptions");
                }
            }
        }

        public IVariableComponentNameSelector VariableComponentNameSelector { get; }

        public IFieldProperty<string> VariableFormat { get; }

        private IEnumerable<FormatInfo> _variableFormats;
        /// <summary>
        /// The equality test compares references, so every list returned by GetVariableFormats
        /// counts as a change, even with the same strings.
        /// </summary>
        public IEnumerable<FormatInfo> VariableFormats
        {
            get { return _variableFormats; }
            private set
            {
                if (value != _variableFormats)
                {
                    // The choice is captured before the notification because a bound dropdown
                    // being repopulated can clear it; it is written back after the commands are
                    // refreshed.
                    var selection = VariableFormat.Choice;
                    _variableFormats = value;

                    // force a recalc of the resolved value
                    RaisePropertyChanged("VariableFormats");


                    // Notify commands that their can-execute state may have changed
                    AddToMyFormatsCommand?.RaiseCanExecuteChanged();
                    RemoveFromMyFormatsCommand?.RaiseCanExecuteChanged();

                    // restore previous selection (if it was lost due to repopulating dropdown)
                    VariableFormat.Choice = selection;
                }
            }
        }
        #endregion Properties

        /// <summary>
        /// Builds the list offered for a mask. The first entry is always an empty string, followed
        /// by the user formats for the mask's format kind. A mask whose kind is None yields a
        /// one-item list holding only the empty format. Each call returns a new materialised list.
        /// </summary>
        private IEnumerable<FormatInfo> GetVariableFormats(CompMask mask)
        {
            FormatKind formatKind = FormatInfo.GetFormatKind(mask);
            List<string> formatStrings = new List<string>();
            formatStrings.Add(string.Empty);
            if (formatKind != FormatKind.None)
                formatStrings.AddRange(FormatInfo.GetUserFormats(formatKind));
            LangInfo pFlang = Lang.GetLangInfo(LanguageCode.noLanguage);
            return formatStrings.Select(fmt => new FormatInfo(fmt, formatKind, pFlang)).ToList();
        }

        /// <summary>
        /// Rebuilds the format list when the mask changes, or when the mask is unchanged but the
        /// user format strings differ in content or order. The resolved format is then restored.
        /// </summary>
        protected void UpdateVariableFormats()
        {
            string currentFormat = VariableFormat.ResolvedChoice;
            CompMask formatCompMask = GetVariableFormatCompMask();
            if (formatCompMask != _previousFormatCompMask)
            {
                // Using a cached value because the mask can change without actually
                // affecting the available formats.
                _previousFormatCompMask = formatCompMask;
                VariableFormats = GetVariableFormats(formatCompMask);
            }
            else
            {
                // Formats are compared by their strings in sequence, so a reorder counts as a
                // change but a new list with the same strings does not.
                var variableFormatsNew = GetVariableFormats(formatCompMask);
                if (VariableFormats is null ||
                    !VariableFormats.Select(f => f.Format).SequenceEqual(
                        variableFormatsNew.Select(f => f.Format)))
                {
                    // Even though the mask is the same, the formats could have changed
                    // or been re-ordered. We don't re-fire the prop changed notification
                    // unless the list itself changes.
                    VariableFormats = variableFormatsNew;
                }
            }

            // Rebuilding can change which value resolves, so the value from before the rebuild is
            // put back whenever it differs.
            if (VariableFormat.ResolvedChoice != currentFormat)
                VariableFormat.ResolvedChoice = currentFormat;
        }

		#region SelectionMonitor Handlers
        /// <summary>
        /// Uses the kind of the cached mask rather than recomputing the mask from the current type.
        /// </summary>
        private bool CanAddToMyFormats()
        {
            return FormatInfo.CanAddToMyFormats(this.VariableFormats, VariableFormat.ResolvedChoice, FormatInfo.GetFormatKind(this._previousFormatCompMask));
        }

        private void AddToMyFormats()
        {
            // The list is rebuilt only when the add reports success, so the new user format
            // appears in the dropdown.
            if (FormatInfo.AddToMyFormats(this.VariableFormats, VariableFormat.ResolvedChoice, FormatInfo.GetFormatKind(_previousFormatCompMask)))
                VariableFormats = GetVariableFormats(_previousFormatCompMask);
        }

        private bool CanRemoveFromMyFormats()
        {
            return FormatInfo.CanRemoveFromMyFormats(this.VariableFormats, VariableFormat.ResolvedChoice, FormatInfo.GetFormatKind(this._previousFormatCompMask));
        }

        private void RemoveFromMyFormats()
        {
            // As with adding, the list is rebuilt only on reported success, using the cached mask.
            if (FormatInfo.RemoveFromMyFormats(this.VariableFormats, VariableFormat.ResolvedChoice, FormatInfo.GetFormatKind(_previousFormatCompMask)))
                VariableFormats = GetVariableFormats(_previousFormatCompMask);
        }

        /// <summary>
        /// Reached through FieldEditorRefreshEvent. It rebuilds from the cached mask without
        /// recomputing it from the type.
        /// </summary>
        protected virtual void Refresh()
        {
            // Even though the mask is the same, the formats could have changed
            // or been re-ordered. We don't re-fire the prop changed notification
            // unless the list itself changes.
            var variableFormatsNew = GetVariableFormats(_previousFormatCompMask);
            // The list is replaced when none exists yet or when the two wrapped sequences of
            // format strings compare unequal.
            if (VariableFormats is null || new ReadOnlyList<string>(VariableFormats.Select(f => f.Format)) != new ReadOnlyList<string>(variableFormatsNew.Select(f => f.Format)))
            {
                VariableFormats = variableFormatsNew;
            }
        }
		#endregion SelectionMonitor Handlers

        #region Commands
        public DelegateCommand AddToMyFormatsCommand { get; }
        public DelegateCommand RemoveFromMyFormatsCommand { get; }

        #endregion Commands
        #region Properties
		public MessageBoxRequest ErrorNotificationRequest { get; private set; }
        #endregion Properties

        /// <summary>
        /// Goes through the user notification service; ErrorNotificationRequest is not used here.
        /// </summary>
        protected void RaiseErrorNotificationRequest(string title, string content)
        {
            _userNotification.RaiseNotificationRequest(title, content);
        }
        public override Task Initialize()
        {
            return Task.CompletedTask;
        }
        #region EventHandlers
        /// <summary>
        /// The returned task is not awaited, so only exceptions raised before
        /// OnComponentSelectionValidated returns reach this catch.
        /// </summary>
        internal void _variableComponentNameSelector_OnComponentSelectionValidated(object e, ComponentSelectionValidationEventArgs args)
        {
            try
            {
                this.OnComponentSelectionValidated(args);
            }
            catch (Exception err)
            {
                _userNotification.RaiseNotificationRequestOfException(err);
            }
        }
        /// <summary>
        /// Selection properties are updated first, because the format mask for computation,
        /// multiple choice and single select types depends on the selected component name. For
        /// lastType it stops before the default format update. Otherwise the default format is
        /// recomputed only when the name is valid and names an existing component.
        /// </summary>
        public virtual Task OnComponentSelectionValidated(ComponentSelectionValidationEventArgs args)
        {
            _selectionMonitor.UpdateSelectionProperties();
            UpdateVariableFormats();
            UpdateShowVariableFieldOptions();
            RaiseCanExecuteInsert();
            UpdateIsNewFieldAllowed();
            if (VariableType.ResolvedChoice == CompType.lastType)
            {
                return Task.CompletedTask;
            }
            if (args.IsExistingComponentNameSelected && args.IsValidComponentName)
            {
                UpdateDefaultVariableFormat();
            }
            return Task.CompletedTask;
        }
        /// <summary>
        /// Leaves replace mode before the base class clears its choices, then clears the type and
        /// hides the variable options.
        /// </summary>
        public override async Task OnClearAllChoices()
        {
            this.ExitReplaceMode(true);
            await base.OnClearAllChoices();
            this.VariableType.ClearAll();
            this.ShowVariableFieldOptions = false;
        }
		#endregion EventHandlers

		#region SelectionMonitor Handlers
        /// <summary>
        /// Loading a field only triggers a recompute of the default format text shown for it.
        /// </summary>
        public override void OnLoadedPropertiesFromField(Field field)
        {
            UpdateDefaultVariableFormat();
        }
        #endregion SelectionMonitor Handlers

        #region Methods
        /// <summary>
        /// A null field is traced and ignored. Otherwise a fresh field is created with a new id. If
        /// its runtime type differs from the given field, the fresh one is filled in and replaces
        /// the original in the template. All edits happen between BeginUndoGroup and the
        /// EndUndoGroup in finally.
        /// </summary>
        public override void PersistField(Field field)
        {
            if (field == null)
            {
                Trace.WriteLine("##### VariableFieldVM.PersistField: field parameter is null, so it cannot be persisted");
                return;
            }
            try
            {
                Field originalField = field;
                Field newField = _fieldCreator.CreateField(_modelHelper.NewFieldId());

                // Types are compared at runtime; when they match, the original field is updated in
                // place and the fresh one is not used.
                if (newField != null && originalField != null && originalField.GetType() != newField.GetType())
                {
                    // A field name was selected that refers to a different type of field.  We will use the new field.
                    field = newField;
                }

                _modelHelper.BeginUndoGroup("Update EvmeDex field.");
                // Stale type-specific data is stripped before the decision tree and subclass data
                // are saved, so values written by those later steps are not cleared.
                RemoveInvalidFieldProperties(field);
                _fieldCreator.SaveDecisionTreeToField(field);
                PersistTypeSpecificData(field);

                // Reference comparison: true only when the fresh field was adopted above.
                if (originalField != field)
                {
                    // A new type of field, so we replace the old one.
                    _fieldEditorTemplateModel.ReplaceField(originalField, field);
                }
                else
                {
                    _fieldEditorTemplateModel.UpdateFieldText(field);
                }

                // When the resolved type is lastType, the type choice is set from the repository
                // descriptor for the field's variable name, if one is found.
                if (this.VariableType.ResolvedChoice == CompType.lastType)
                {
                    var descriptor = this._repositoryHelper.GetComponentDescriptor((field as IVariableField).VariableName);
                    if (descriptor is not null)
                    {
                        this.VariableType.Choice = descriptor.Type;
                    }
                }
            }
            catch (Exception x)
            {
                throw x;
            }
            finally
            {
                _modelHelper.EndUndoGroup();
            }
        }

        /// <summary>
        /// Hook for subclasses; it runs after the decision tree is saved and before the field text
        /// is replaced or updated.
        /// </summary>
        internal virtual void PersistTypeSpecificData(Field field)
        {
        }

        /// <summary>
        /// Clears computation parameters unless the type is a computation, and clears the merge
        /// text component name unless the type is multiple choice, so a field changed to another
        /// type keeps no leftover settings.
        /// </summary>
        private void RemoveInvalidFieldProperties(Field field)
        {
            if (VariableType.ResolvedChoice != CompType.compVarType)
            {
                (field as ComputationField)?.Parameters?.Clear();
            }

            if (VariableType.ResolvedChoice != CompType.multChoiceVarType)
            {
                var multipleChoiceField = field as MultipleChoiceField;

                if (multipleChoiceField != null)
                {
                    if (!String.IsNullOrEmpty(multipleChoiceField.MergeTextComponentName))
                    {
                        multipleChoiceField.MergeTextComponentName = null;
                    }
                }
            }
        }
        /// <summary>
        /// Nothing happens when preprocessing fails. Otherwise the new field is created, passed
        /// through the before-save hook, the decision tree and the after-save hook, then put in
        /// place of the selection. The finally block exits replace mode, ends the selection change
        /// and ends the undo group, in reverse order of their starts.
        /// </summary>
        protected override async Task ExecuteInsert()
        {
            if (!await this.PreprocessFieldInsertion())
            {
                return;
            }
            try
            {
                _modelHelper.BeginUndoGroup("Insert EvmeDex field(s).");
                _modelHelper.BeginProgSelChange();
                if (!this.InReplaceMode)
                {
                    // Replace mode is entered only if it is not already active, but the finally
                    // block exits it in both cases.
                    EnterReplaceMode(false);
                }
                Field newField = _fieldCreator.CreateField(_modelHelper.NewFieldId());
                await OnBeforeSaveToField(newField);
                this._fieldCreator.SaveDecisionTreeToField(newField);
                OnAfterSaveToField(newField);
                _modelHelper.ReplaceSelectionWithField(newField, true);
                _modelHelper.GoToReplaceModeStart();
                _fieldEditorTemplateModel.SetFocusToDoc();
            }
            finally
            {
                this.ExitReplaceMode(false);
                _modelHelper.EndProgSelChange();
                _modelHelper.EndUndoGroup();
            }
        }

        /// <summary>
        /// Returns false while the selector reports errors. Pending selector actions are awaited
        /// before insertion goes ahead.
        /// </summary>
        protected override async Task<bool> PreprocessFieldInsertion()
        {
            if (!this.VariableComponentNameSelector.HasNoErrors)
                return false;

            if (this.VariableComponentNameSelector.HasPendingActions)
            {
                await this.VariableComponentNameSelector.PerformComponentActionsAsync();
            }

            return true;
        }

        /// <summary>
        /// Maps the resolved type to the mask that selects its formats. Computation, multiple
        /// choice and single select types look up the selected component. Any unlisted type throws
        /// NotSupportedException; when raised through the type change or validation handlers, that
        /// exception goes to user notification.
        /// </summary>
        protected virtual CompMask GetVariableFormatCompMask()
        {
            switch (this.VariableType.ResolvedChoice)
            {
                case CompType.textVarType:
                    return CompMask.M_TEXT_VAR;
                case CompType.numberVarType:
                    return CompMask.M_NUMBER_VAR;
                case CompType.dateVarType:
                    return CompMask.M_DATE_VAR;
                case CompType.compVarType:
                    return GetComputationFormatCompMask();
                case CompType.multChoiceVarType:
                    return GetMultipleChoiceFormatCompMask();
                case CompType.tableVarType:
                    return CompMask.M_TABLE_VAR;
                // These four take the masks Component Studio gives the same variables.
                case CompType.imageVarType:
                    return CompMask.M_IMAGE_VAR;
                case CompType.trueFalseVarType:
                    return CompMask.M_TRUE_FALSE_FORMAT;
                case CompType.singleSelectVarType:
                    return GetSingleSelectFormatCompMask();
                case CompType.multiSelectVarType:
                    return CompMask.M_TEXT_FORMAT;
                case CompType.lastType:
                    // lastType takes the union of the text, date, table and number masks.
                    return CompMask.M_TEXT_VAR | CompMask.M_DATE_VAR | CompMask.M_TABLE_VAR | CompMask.M_NUMBER_VAR;
                default:
                    throw new NotSupportedException($"The component type {this.VariableType.ResolvedChoice} does not have an associated formats");
            }
        }

        /// <summary>
        /// Looks up the descriptor by the selector's name and the current type, then maps its value
        /// type. For example, a Number value gives M_NUMBER_VAR and Undefined gives M_NULL_MASK; a
        /// missing descriptor or any unlisted value type falls back to M_TEXT_VAR.
        /// </summary>
        private CompMask GetComputationFormatCompMask()
        {
            CompMask formatCompMask;
            var descriptor = this._repositoryHelper.GetComponentDescriptorByNameAndType(this.VariableComponentNameSelector.ComponentName, this.VariableType.ResolvedChoice);
            if (descriptor is not null)
            {
                switch (descriptor.ValueType)
                {
                    case EvmeDex.Platform.Answers.ValType.Text:
                        formatCompMask = CompMask.M_TEXT_VAR;
                        break;
                    case EvmeDex.Platform.Answers.ValType.Number:
                        formatCompMask = CompMask.M_NUMBER_VAR;
                        break;
                    case EvmeDex.Platform.Answers.ValType.Date:
                        formatCompMask = CompMask.M_DATE_VAR;
                        break;
                    case EvmeDex.Platform.Answers.ValType.RecordList:
                        formatCompMask = CompMask.M_TABLE_VAR;
                        break;
                    case EvmeDex.Platform.Answers.ValType.Undefined:
                        formatCompMask = CompMask.M_NULL_MASK;
                        break;
                    default:
                        formatCompMask = CompMask.M_TEXT_VAR;
                        break;
                }
            }
            else
            {
                formatCompMask = CompMask.M_TEXT_VAR;
            }
            return formatCompMask;
        }

        /// <summary>
        /// Defaults to M_TEXT_VAR. It switches to M_LIST_VAR only when the descriptor exists,
        /// resolves to a MultipleChoiceVariable and has MultipleSelect set.
        /// </summary>
        private CompMask GetMultipleChoiceFormatCompMask()
        {
            CompMask formatCompMask = CompMask.M_TEXT_VAR;
            var descriptor = this._repositoryHelper.GetComponentDescriptorByNameAndType(this.VariableComponentNameSelector.ComponentName, this.VariableType.ResolvedChoice);
            if (descriptor is not null && descriptor.GetComponent(true) is MultipleChoiceVariable multipleChoiceVariable && multipleChoiceVariable.MultipleSelect)
            {
                formatCompMask = CompMask.M_LIST_VAR;
            }
            return formatCompMask;

        }
        /// <summary>
        /// When no descriptor is found, or its component is not a SingleSelectVariable, null is
        /// passed on to the helper.
        /// </summary>
        private CompMask GetSingleSelectFormatCompMask()
        {
            var descriptor = this._repositoryHelper.GetComponentDescriptorByNameAndType(this.VariableComponentNameSelector.ComponentName, this.VariableType.ResolvedChoice);
            return ComponentHelper.GetSingleSelectFormatCompMask(descriptor?.GetComponent(true) as SingleSelectVariable);
        }
        #endregion Methods

        /// <summary>
        /// The setter raises the change and calls the subclass hook only when the text actually
        /// differs.
        /// </summary>
        public string DefaultVariableFormat
        {
            get { return _defaultVariableFormat; }
            private set
            {
                if (value != _defaultVariableFormat)
                {
                    _defaultVariableFormat = value;
                    this.RaisePropertyChanged("DefaultVariableFormat");
                    this.OnDefaultVariableFormatChanged();
                }
            }
        }

        protected virtual void OnDefaultVariableFormatChanged()
        { }

        protected void UpdateDefaultVariableFormat()
        {
            this.DefaultVariableFormat = GetDefaultVariableFormat();
        }

        /// <summary>
        /// The component's own default is used only when it is non-empty and no advanced property
        /// is non-default; otherwise the host application text is returned. For example, a
        /// component default of "0.00" is replaced by the application text as soon as an advanced
        /// property is set.
        /// </summary>
        private string GetDefaultVariableFormat()
        {
            string defaultFormat = _repositoryHelper.GetDefFormat(this.VariableComponentNameSelector.ComponentName);

            if (!string.IsNullOrEmpty(defaultFormat))
            {
                if (this.AdvancedMergeFieldProps.FieldHasNonDefaultAdvancedProperties())
                {
                    return GetAppDefaultFormatText();
                }
                else
                {
                    return defaultFormat;
                }
            }
            else
            {
                return GetAppDefaultFormatText();
            }
        }

        /// <summary>
        /// Text types get the text wording. Multiple choice gets the multiple-select wording only
        /// when the repository reports the named component as multiple select. Every other type
        /// gets the generic wording.
        /// </summary>
        private string GetAppDefaultFormatText()
        {
            switch (this.VariableType.ResolvedChoice)
            {
                case CompType.textVarType:
                    return FieldEditorLocResources.DefFormat_HostApplicationDefaultText;
                case CompType.multChoiceVarType:
                    if (_repositoryHelper.IsMultipleSelect(this.VariableComponentNameSelector.ComponentName))
                    {
                        return FieldEditorLocResources.DefFormat_HostApplicationDefaultMulitpleSelect;
                    }
                    else
                    {
                        return FieldEditorLocResources.DefFormat_HostApplicationDefaultText;
                    }
                default:
                    return FieldEditorLocResources.DefFormat_HostApplicationDefault;
            }
        }

        /// <summary>
        /// Runs on each ComponentCollectionChangedEvent; subclasses can extend
        /// RepositoryChangedRaised to do more work after a repository change.
        /// </summary>
        protected virtual async void OnRepositoryComponentCollectionChanged(ComponentCollectionChangedEventArgs args)
        {
            await this.RepositoryChangedRaised();
        }

        public virtual Task RepositoryChangedRaised()
        {
            this.UpdateDefaultVariableFormat();
            return Task.CompletedTask;
        }

        public void RaiseIsInsertVisible()
        {
            RaisePropertyChanged("IsInsertVisible");
        }

        /// <summary>
        /// Computed on each read with no automatic notification, so callers must use
        /// RaiseIsInsertVisible when the selection or the type choice changes.
        /// </summary>
        public bool IsInsertVisible
        {
            get { return !this._selectionMonitor.IsSelectionInField && this.VariableType.HasChoice; }
        }

        /// <summary>
        /// Keeps IsNewFieldAllowed in step with the insert rule; it is called after each
        /// validation.
        /// </summary>
        protected void UpdateIsNewFieldAllowed()
        {
            IsNewFieldAllowed = CanExecuteInsert();
        }

        protected void RaiseCanExecuteInsert()
        {
            InsertCommand?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Insertion depends only on the selector holding a valid name, not on the type or the
        /// format.
        /// </summary>
        protected override bool CanExecuteInsert()
        {
            return this.VariableComponentNameSelector.HasValidName;
        }

        #region VariableFieldOptions

        /// <summary>
        /// A single static accessor for the field editor's localized resources, shared by every
        /// instance and subclass.
        /// </summary>
        protected static readonly ResourceAccessor s_resourceAccessor = new ResourceAccessor("FieldEditorLocResources");

        /// <summary>
        /// Exceptions from the update chain, such as NotSupportedException from
        /// GetVariableFormatCompMask, are shown to the user instead of escaping the event.
        /// </summary>
        private void VariableType_OnOnResolvedChoiceChanged(object sender, System.EventArgs args)
        {
            try
            {
                OnVariableTypeChanged();
            }
            catch (Exception err)
            {
                _userNotification.RaiseNotificationRequestOfException(err);
            }
        }

        /// <summary>
        /// Formats are rebuilt before the selector is validated, and the default format is computed
        /// last, after validation.
        /// </summary>
        private void OnVariableTypeChanged()
        {
            this.UpdateShowVariableFieldOptions();
            this.UpdateVariableFormats();
            this.VariableComponentNameSelector.Validate(null);
            this.UpdateDefaultVariableFormat();
        }

        private void UpdateShowVariableFieldOptions()
        {
            this.ShowVariableFieldOptions = GetShowVariableFieldOptions();
        }

        /// <summary>
        /// A chosen type that is recognised shows the options. For lastType, a chosen name shows
        /// them; with no name and auto-choose off, they are hidden. Otherwise, with auto-choose on
        /// and a type suggestion present, the subclass's verdict on the suggestion decides. For
        /// example, no type choice plus a suggested textVarType returns
        /// IsRecognisedVariableTypeforMergeField(textVarType). The last fallback is whether a name
        /// is chosen.
        /// </summary>
        private bool GetShowVariableFieldOptions()
        {
            if (VariableType.HasChoice)
            {
                if (this.IsRecognisedVariableTypeforMergeField(VariableType.ResolvedChoice))
                {
                    return true;
                }

                if ((VariableType.ResolvedChoice == CompType.lastType))
                {
                    if (VariableComponentNameSelector.HasChoice)
                    {
                        return true;
                    }
                    else if (!AutoChoose.AutoChoose)
                    {
                        return false;
                    }
                }
            }

            if (AutoChoose.AutoChoose && VariableType.HasSuggestion)
            {
                return this.IsRecognisedVariableTypeforMergeField(VariableType.Suggestion);
            }

            if (VariableComponentNameSelector.HasChoice)
            {
                return true;
            }

            return false;
        }

        private void VariableFormat_OnChoiceChanged(object sender, System.EventArgs args)
        {
        }
        #endregion

        /// <summary>
        /// Refreshes only the advanced merge-field properties; the format list and default format
        /// are not updated here.
        /// </summary>
        public override void Update()
        {
            this.AdvancedMergeFieldProps.Update();
        }

        /// <summary>
        /// Subclasses decide which types count as recognised; GetShowVariableFieldOptions calls
        /// this for both the chosen type and the suggested type.
        /// </summary>
        protected abstract bool IsRecognisedVariableTypeforMergeField(CompType compType);
    }
}
