/*
 * Builds and drives the editor view model for a multi-select variable field, adding a list-format
 * choice to the selection-variable editing inherited from the base class. The static Create method
 * builds the repository helper, the find-replace model and three chained name selectors (variable,
 * linked dialog, option source) from one field specification, then hands them to the constructor.
 * Initialize has to run after construction: it fills the variable and list formats, and only then
 * creates the add/remove "my formats" commands and subscribes to list-format changes. The format
 * list is rebuilt whenever a user format is added or removed, which then refreshes the enabled
 * state of both commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Prism.Commands;
using Prism.Services.Dialogs;
using Prism.Events;

using EvmeDex.Platform.Components;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.ComponentStudio;
using EvmeDex.Platform.Views.Developer.LocalResources;
using EvmeDex.Platform.Views.Developer.FieldEditor.LocalResources;

namespace EvmeDex.Platform.Views.Developer
{
    public class MultiSelectVariableFieldVM : SelectionVariableFieldEditorVM
    {
        private IEnumerable<FormatInfo> _listFormats;
        private IFieldProperty<string> _listFormat;

        #region Create

        /// <summary>
        /// The field specification is passed in as both the auto-choose and the field-creator
        /// argument. The field editor view model fills several roles, including selection monitor
        /// and user notification, so the helpers built here share those same instances.
        /// </summary>
        internal static MultiSelectVariableFieldVM Create(IEditorComponentContext context, ISchedulerProvider schedulerProvider,
                IFieldEditorTemplateModel fieldEditorTemplateModel, IDialogService dialogService, IEventAggregator eventAggregator, 
                FieldSpecification fieldSpec, FieldEditorViewModel fieldEditorViewModel, FieldProperty<CompType> variableType, 
                ILinkableDialogsCache linkableDialogsCache, AdvancedMergeFieldPropsVM advancedMergeFieldPropsVM)
        {
            IVariableFieldRepositoryHelper repositoryHelper = new VariableFieldRepositoryHelper(context, eventAggregator);

            IFindReplaceModel modelHelper = new FindReplaceModel(fieldEditorTemplateModel, fieldEditorViewModel, fieldEditorViewModel);

            // The selectors are built in dependency order and cannot be reordered: the linked
            // dialog selector takes the variable selector, and the option source selector takes
            // both.
            IVariableComponentNameSelector variableSelector = new MultiSelectVarNameSelector(fieldSpec.VariableFieldSpec.VariableName, repositoryHelper, fieldEditorViewModel, 
                    eventAggregator, fieldEditorViewModel, schedulerProvider);

            ILinkedDialogComponentNameSelector linkedDialogSelector = new LinkedDialogComponentNameSelectorVM(fieldSpec.VariableFieldSpec.LinkedDialogName, variableSelector,
                            repositoryHelper, linkableDialogsCache, fieldEditorViewModel, eventAggregator, fieldEditorViewModel, schedulerProvider);

            IOptionSourceComponentNameSelector optionSourceSelector = new OptionSourceComponentNameSelectorVM(dialogService, fieldSpec.VariableFieldSpec.OptionSourceName,
                                    variableSelector, linkedDialogSelector, repositoryHelper, fieldEditorViewModel, eventAggregator, fieldEditorViewModel, schedulerProvider);

            // The option source selector is created after the linked dialog selector, so it cannot
            // go into that constructor. It is registered here instead, as the antecedent of the
            // dialog selector's component actions.
            linkedDialogSelector.OverrideComponentActionAntecedent(optionSourceSelector);

            IAdvancedCommonFieldPropsVM advancedCommonFieldPropsVM = new AdvancedCommonFieldPropsVM(fieldSpec.VariableFieldSpec.FieldSpec.Comment, fieldSpec.VariableFieldSpec.FieldSpec.PreserveEmptyParagraph);

            return new MultiSelectVariableFieldVM(fieldSpec, dialogService, variableType, fieldSpec.VariableFieldSpec.VariableFormat, fieldSpec.VariableFieldSpec.MergeSelectionColumnName,
                    fieldSpec.VariableFieldSpec.MergeSelectionListFormat, variableSelector, optionSourceSelector, linkedDialogSelector, advancedMergeFieldPropsVM, advancedCommonFieldPropsVM, fieldEditorTemplateModel, 
                    modelHelper, repositoryHelper, fieldSpec, fieldEditorViewModel, eventAggregator, context, schedulerProvider, fieldEditorViewModel);
        }

        #endregion

        /// <summary>
        /// Only ListFormat is set here; ListFormats and the two commands stay null until Initialize
        /// runs.
        /// </summary>
        internal MultiSelectVariableFieldVM(IAutoChoose autoChoose, IDialogService dialogService, IFieldProperty<CompType> variableType, IFieldProperty<string> variableFormat,
                IFieldProperty<string> mergeSelectionColumnName, IFieldProperty<string> listFormat, 
                IVariableComponentNameSelector variableSelector, IOptionSourceComponentNameSelector optionSourceSelector, ILinkedDialogComponentNameSelector linkedDialogSelector,
                IAdvancedMergeFieldPropsVM advancedMergeFieldPropsVM, IAdvancedCommonFieldPropsVM advancedCommonFieldPropsVM, IFieldEditorTemplateModel fieldEditorTemplateModel, IFindReplaceModel modelHelper, 
                IVariableFieldRepositoryHelper repositoryHelper, IFieldCreator fieldCreator, ISelectionMonitor selectionMonitor, IEventAggregator eventAggregator, 
                IEditorComponentContext context, ISchedulerProvider scheduler, IUserNotification exceptionNotification) : base(dialogService, autoChoose, variableType, variableFormat, mergeSelectionColumnName,
                    variableSelector, optionSourceSelector, linkedDialogSelector, advancedMergeFieldPropsVM, advancedCommonFieldPropsVM, fieldEditorTemplateModel, modelHelper, 
                    repositoryHelper, fieldCreator, selectionMonitor, eventAggregator, context, scheduler, exceptionNotification)
        {
            ListFormat = listFormat;
        }

        public IEnumerable<FormatInfo> ListFormats
        {
            get { return _listFormats; }
            set
            {
                // Assigning a list that AreListFormatListsEqual judges equal raises no
                // notifications. The null-conditional calls matter because Initialize fills this
                // property before it creates the commands.
                if (!AreListFormatListsEqual(_listFormats, value))
                {
                    _listFormats = value;
                    RaisePropertyChanged(nameof(ListFormats));
                    AddToMyListFormatsCommand?.RaiseCanExecuteChanged();
                    RemoveFromMyListFormatsCommand?.RaiseCanExecuteChanged();
                }
            }
        }

        public IFieldProperty<string> ListFormat
        {
            get { return _listFormat; }
            set
            {
                // This is a reference comparison, so a different property object holding the same
                // value still raises the notification.
                if (_listFormat != value)
                {
                    _listFormat = value;
                    RaisePropertyChanged(nameof(ListFormat));
                }
            }
        }

        public DelegateCommand AddToMyListFormatsCommand { get; private set; }

        private void AddToMyListFormats()
        {
            // The list is rebuilt from the stored user formats only when the add reports success.
            // The new entry then appears, and the ListFormats setter re-queries both commands.
            if (FormatInfo.AddToMyFormats(ListFormats, ListFormat.ResolvedChoice, FormatKind.List))
                ListFormats = GetListFormats();
        }

        private bool CanAddToMyListFormats()
        {
            return FormatInfo.CanAddToMyFormats(ListFormats, ListFormat.ResolvedChoice, FormatKind.List);
        }
                    
        public DelegateCommand RemoveFromMyListFormatsCommand { get; private set; }

        private void RemoveFromMyListFormats()
        {
            // As with adding, the list is reloaded only after a successful removal, so the removed
            // format disappears and both commands are re-queried.
            if (FormatInfo.RemoveFromMyFormats(ListFormats, ListFormat.ResolvedChoice, FormatKind.List))
                ListFormats = GetListFormats();
        }

        private bool CanRemoveFromMyListFormats()
        {
            return FormatInfo.CanRemoveFromMyFormats(ListFormats, ListFormat.ResolvedChoice, FormatKind.List);
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            UpdateVariableFormats();
            UpdateListFormats();

            // The commands are created after UpdateListFormats, so the first fill of ListFormats
            // skips their null-conditional CanExecute refresh.
            AddToMyListFormatsCommand = new DelegateCommand(AddToMyListFormats, CanAddToMyListFormats);
            RemoveFromMyListFormatsCommand = new DelegateCommand(RemoveFromMyListFormats, CanRemoveFromMyListFormats);
            // A view built before Initialize (Composer's, at a multi-select field) reads them again.
            RaisePropertyChanged(nameof(AddToMyListFormatsCommand));
            RaisePropertyChanged(nameof(RemoveFromMyListFormatsCommand));

            // This is subscribed last, after both commands exist, because the handler calls them
            // without a null check.
            ListFormat.AddResolvedChoiceChangedHandler(ListFormat_ResolvedChoiceChanged);
        }

        protected override bool IsRecognisedVariableTypeforMergeField(CompType compType)
        {
            // Only multi-select variables are accepted as the merge-field variable type for this
            // editor.
            return (CompType.multiSelectVarType == compType);
        }

        public override async Task OnComponentSelectionValidated(ComponentSelectionValidationEventArgs args)
        {
            await base.OnComponentSelectionValidated(args);
            // A newly validated variable selection can change which formats apply, so the formats
            // are recomputed once the base handling has finished.
            UpdateVariableFormats();
        }

        #region Event Handlers

        private void ListFormat_ResolvedChoiceChanged(object sender, System.EventArgs args)
        {
            // Whether a format can be added or removed depends on the resolved list format, so
            // both commands re-evaluate CanExecute whenever it changes.
            AddToMyListFormatsCommand.RaiseCanExecuteChanged();
            RemoveFromMyListFormatsCommand.RaiseCanExecuteChanged();
        }
        #endregion

        #region Helpers

        private void UpdateListFormats()
        {
            ListFormats = GetListFormats();
        }

        private IEnumerable<FormatInfo> GetListFormats()
        {
            // The result always starts with the empty default format, followed by the stored user
            // list formats in the order GetUserFormats returns them. For example, two stored
            // formats give three entries. Each entry is wrapped with English language info.
            var specialFormats = new List<string>();
            specialFormats.Add(string.Empty); // Default format
            specialFormats.AddRange(FormatInfo.GetUserFormats(FormatKind.List));

            var info = Lang.GetLangInfo(LanguageCode.enu);
            return specialFormats.Select(fmt => new FormatInfo(fmt, FormatKind.List, info)).ToList();
        }

        /// <summary>
        /// Maps the merge column's value type to the matching format kind, one to one for date,
        /// number, text and true/false.
        /// </summary>
        private FormatKind GetMergeColumnFormatKind()
        {
            // Column types not listed below fall back to FormatKind.None.
            var formatKind = FormatKind.None;
            switch (GetMergeColumnType())
            {
                case ValType.Date:
                    formatKind = FormatKind.Date;
                    break;
                case ValType.Number:
                    formatKind = FormatKind.Number;
                    break;
                case ValType.Text:
                    formatKind = FormatKind.Text;
                    break;
                case ValType.TrueFalse:
                    formatKind = FormatKind.TrueFalse;
                    break;
            }
            return formatKind;
        }

        #endregion

    }
}
