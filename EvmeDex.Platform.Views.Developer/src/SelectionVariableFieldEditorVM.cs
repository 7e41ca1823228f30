using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Events;
using Prism.Services.Dialogs;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// Shared field editor of single- and multi-select variables: the variable editor plus the
    /// option source, the linked dialog and the merge column of the option source.
    /// </summary>
    public abstract class SelectionVariableFieldEditorVM : VariableFieldEditorBaseVM
    {
        protected SelectionVariableFieldEditorVM(IDialogService dialogService, IAutoChoose autoChoose, IFieldProperty<CompType> variableType,
                IFieldProperty<string> variableFormat, IFieldProperty<string> mergeSelectionColumnName,
                IVariableComponentNameSelector variableSelector, IOptionSourceComponentNameSelector optionSourceSelector, ILinkedDialogComponentNameSelector linkedDialogSelector,
                IAdvancedMergeFieldPropsVM advancedMergeFieldPropsVM, IAdvancedCommonFieldPropsVM advancedCommonFieldPropsVM, IFieldEditorTemplateModel fieldEditorTemplateModel,
                IFindReplaceModel modelHelper, IVariableFieldRepositoryHelper repositoryHelper, IFieldCreator fieldCreator, ISelectionMonitor selectionMonitor,
                IEventAggregator eventAggregator, IEditorComponentContext context, ISchedulerProvider scheduler, IUserNotification exceptionNotification)
            : base(autoChoose, variableType, variableFormat, variableSelector, advancedMergeFieldPropsVM, advancedCommonFieldPropsVM, fieldEditorTemplateModel,
                  modelHelper, repositoryHelper, fieldCreator, selectionMonitor, eventAggregator, exceptionNotification)
        {
            OptionSourceComponentNameSelector = optionSourceSelector;
            LinkedDialogComponentNameSelector = linkedDialogSelector;
            SelVarCommonFieldEditorVM = new SelVarComparisonCommonFieldEditorVM(variableSelector, mergeSelectionColumnName, context);
            // A new option source changes the merge column's type and error.
            OptionSourceComponentNameSelector.OnComponentSelectionValidated += (s, e) => SelVarCommonFieldEditorVM.OptionSourceChanged();
        }

        public IOptionSourceComponentNameSelector OptionSourceComponentNameSelector { get; }

        public ILinkedDialogComponentNameSelector LinkedDialogComponentNameSelector { get; }

        /// <summary>
        /// The merge column of the option source (its name, the columns offered and the error).
        /// </summary>
        public ISelVarCommonFieldEditorVM SelVarCommonFieldEditorVM { get; }

        public override async Task Initialize()
        {
            await base.Initialize();
            SelVarCommonFieldEditorVM.Initialize();
        }

        /// <summary>
        /// The type of the merge column; it decides which formats apply.
        /// </summary>
        protected ValType GetMergeColumnType()
        {
            return SelVarCommonFieldEditorVM.GetColumnType();
        }

        /// <summary>
        /// Two format lists are equal when they hold the same format strings in the same order;
        /// a null list equals only another null list.
        /// </summary>
        protected static bool AreListFormatListsEqual(IEnumerable<FormatInfo> first, IEnumerable<FormatInfo> second)
        {
            if (first is null || second is null)
                return first is null && second is null;
            return first.Select(f => f.Format).SequenceEqual(second.Select(f => f.Format));
        }

        /// <summary>
        /// The option source selector runs the linked dialog's and the variable's actions too
        /// (it is their antecedent), so its pending actions go first.
        /// </summary>
        protected override async Task<bool> PreprocessFieldInsertion()
        {
            if (!VariableComponentNameSelector.HasNoErrors || !OptionSourceComponentNameSelector.HasNoErrors)
                return false;

            if (OptionSourceComponentNameSelector.HasPendingActions)
                await OptionSourceComponentNameSelector.PerformComponentActionsAsync();
            else if (VariableComponentNameSelector.HasPendingActions)
                await VariableComponentNameSelector.PerformComponentActionsAsync();

            return true;
        }
    }
}
