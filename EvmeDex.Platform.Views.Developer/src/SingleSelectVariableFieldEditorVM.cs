/*
 * Builds the field editor for a single-select variable. Create makes one repository helper and one
 * find-replace model, then the variable, linked dialog and option source selectors, each taking
 * the ones built before it. It hands them all to the constructor, which forwards them unchanged to
 * SelectionVariableFieldEditorVM. Its only behaviour of its own is to recognise a merge field for
 * the single-select variable type alone.
 */
using Prism.Events;
using Prism.Services.Dialogs;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.ComponentStudio;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// Field editor view model for single-select variables.
    /// </summary>
    public class SingleSelectVariableFieldEditorVM : SelectionVariableFieldEditorVM
    {
        /// <summary>
        /// Builds the selector chain as MultiSelectVariableFieldVM.Create does, with the
        /// single-select variable selector.
        /// </summary>
        internal static SingleSelectVariableFieldEditorVM Create(IDialogService dialogService, IEditorComponentContext context, ISchedulerProvider schedulerProvider,
                IComponentTranslationService componentTranslationService, IFieldEditorTemplateModel fieldEditorTemplateModel, IEventAggregator eventAggregator,
                FieldSpecification fieldSpec, FieldEditorViewModel fieldEditorViewModel, FieldProperty<CompType> variableType,
                ILinkableDialogsCache linkableDialogsCache, AdvancedMergeFieldPropsVM advancedMergeFieldPropsVM)
        {
            // Every selector and the editor share this one helper, so all of them work on the same
            // component context and event aggregator.
            IVariableFieldRepositoryHelper repositoryHelper = new VariableFieldRepositoryHelper(context, eventAggregator);

            // The field editor view model fills two of the find-replace model's parameters.
            IFindReplaceModel modelHelper = new FindReplaceModel(fieldEditorTemplateModel, fieldEditorViewModel, fieldEditorViewModel);

            // The variable selector is built first because the linked dialog and option source
            // selectors both take it; its starting name comes from the field specification.
            IVariableComponentNameSelector variableSelector = new SingleSelectVarNameSelector(fieldSpec.VariableFieldSpec.VariableName, repositoryHelper, fieldEditorViewModel,
                    eventAggregator, fieldEditorViewModel, schedulerProvider);

            // The linked dialog selector is built before the option source selector, which takes
            // it as an argument.
            ILinkedDialogComponentNameSelector linkedDialogSelector = new LinkedDialogComponentNameSelectorVM(fieldSpec.VariableFieldSpec.LinkedDialogName, variableSelector,
                            repositoryHelper, linkableDialogsCache, fieldEditorViewModel, eventAggregator, fieldEditorViewModel, schedulerProvider);

            IOptionSourceComponentNameSelector optionSourceSelector = new OptionSourceComponentNameSelectorVM(dialogService, fieldSpec.VariableFieldSpec.OptionSourceName,
                                    variableSelector, linkedDialogSelector, repositoryHelper, fieldEditorViewModel, eventAggregator, fieldEditorViewModel, schedulerProvider);

            // The option source selector does not exist yet when the linked dialog selector is
            // built, so the antecedent is set here. PreprocessFieldInsertion in the base class
            // relies on the option source selector running the linked dialog's pending actions.
            linkedDialogSelector.OverrideComponentActionAntecedent(optionSourceSelector);

            // The comment and PreserveEmptyParagraph settings of the field specification seed the
            // advanced common properties.
            IAdvancedCommonFieldPropsVM advancedCommonFieldPropsVM = new AdvancedCommonFieldPropsVM(fieldSpec.VariableFieldSpec.FieldSpec.Comment, fieldSpec.VariableFieldSpec.FieldSpec.PreserveEmptyParagraph);

            // fieldSpec fills both the IAutoChoose and the IFieldCreator parameters.
            // fieldEditorViewModel fills both the selection monitor and the user notification
            // parameters.
            return new SingleSelectVariableFieldEditorVM(fieldSpec, dialogService, variableType, fieldSpec.VariableFieldSpec.VariableFormat, fieldSpec.VariableFieldSpec.MergeSelectionColumnName,
                    variableSelector, optionSourceSelector, linkedDialogSelector, advancedMergeFieldPropsVM, advancedCommonFieldPropsVM, fieldEditorTemplateModel,
                    modelHelper, repositoryHelper, fieldSpec, fieldEditorViewModel, eventAggregator, context, schedulerProvider, fieldEditorViewModel);
        }

        /// <summary>
        /// autoChoose comes before dialogService here, while the base constructor takes
        /// dialogService first. Nothing is added beyond forwarding the arguments.
        /// </summary>
        internal SingleSelectVariableFieldEditorVM(IAutoChoose autoChoose, IDialogService dialogService, IFieldProperty<CompType> variableType, IFieldProperty<string> variableFormat,
                IFieldProperty<string> mergeSelectionColumnName,
                IVariableComponentNameSelector variableSelector, IOptionSourceComponentNameSelector optionSourceSelector, ILinkedDialogComponentNameSelector linkedDialogSelector,
                IAdvancedMergeFieldPropsVM advancedMergeFieldPropsVM, IAdvancedCommonFieldPropsVM advancedCommonFieldPropsVM, IFieldEditorTemplateModel fieldEditorTemplateModel, IFindReplaceModel modelHelper,
                IVariableFieldRepositoryHelper repositoryHelper, IFieldCreator fieldCreator, ISelectionMonitor selectionMonitor, IEventAggregator eventAggregator,
                IEditorComponentContext context, ISchedulerProvider scheduler, IUserNotification exceptionNotification) : base(dialogService, autoChoose, variableType, variableFormat, mergeSelectionColumnName,
                    variableSelector, optionSourceSelector, linkedDialogSelector, advancedMergeFieldPropsVM, advancedCommonFieldPropsVM, fieldEditorTemplateModel, modelHelper,
                    repositoryHelper, fieldCreator, selectionMonitor, eventAggregator, context, scheduler, exceptionNotification)
        {
        }

        protected override bool IsRecognisedVariableTypeforMergeField(CompType compType)
        {
            // Only singleSelectVarType matches; every other variable type, multi-select included,
            // is not recognised as this editor's merge field.
            return (CompType.singleSelectVarType == compType);
        }
    }
}
