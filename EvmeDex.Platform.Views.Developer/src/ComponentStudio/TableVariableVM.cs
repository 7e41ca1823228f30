/*
 * Edits a table variable whose columns come from a record definition view model. That view model
 * is created with the object but is attached to the component only in UpdateComponentAsync. That
 * method also checks that the component implements IRecordComponent before running the base
 * update. The class maps the component's Fields property to the view name FieldsCollection and
 * sends focus on column properties to the columns tab. It also supplies the table's width rule,
 * format mask and default format label.
 */
using System.Threading.Tasks;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Services;
using Prism.Events;
using Prism.Services.Dialogs;
using System;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
    internal class TableVariableVM : VariableComponentViewModel
    {
        /// <summary>
        /// Created once per view model with NameKind.RecordField. Its RecordComponent is not
        /// assigned here; UpdateComponentAsync assigns it.
        /// </summary>
        public RecordDefinitionViewModel RecordDefinition { get; } =
            new RecordDefinitionViewModel(NameKind.RecordField);

        public TableVariableVM(TableVariable component, IDialogService dialogService,
            IMergeTextService mergeTextService, IAdvancedMergeFieldService advancedMergeFieldService,
            IComponentManagementService componentManagementService, IEventAggregator eventAggregator,
            IComponentRepositoryContext context, IComponentTranslationService componentTranslationService,
            ITestBrowserService testBrowserService, ISchedulerProvider schedulerProvider, 
            bool isModal) : base(component,
            dialogService, mergeTextService, advancedMergeFieldService, componentManagementService,
            eventAggregator, context, componentTranslationService, testBrowserService, schedulerProvider, isModal)
        {
        }

        /// <summary>
        /// A direct cast, unlike the as-casts elsewhere: it throws InvalidCastException if
        /// Component is not a TableVariable.
        /// </summary>
        TableVariable TableVariable => (TableVariable)Component;

        public ValType VariableAnswerType => TableVariable.ValType;

        public override async Task UpdateComponentAsync()
        {
            // A null component, or one without IRecordComponent, throws before anything is
            // assigned and before the base update runs.
            if (Component as IRecordComponent == null)
            {
                throw new ArgumentOutOfRangeException(nameof(Component), $@"Argument must of type {typeof(IRecordComponent)}");
            }

            // The record definition is attached before the base update is awaited, so it is
            // already set while the base work runs.
            RecordDefinition.RecordComponent = (IRecordComponent)this.Component;

            await base.UpdateComponentAsync();
        }

        protected override string GetVMPropertyFromComponentProperty(string propertyName)
        {
            // Changes to the component's Fields are reported under the view-model name
            // FieldsCollection.
            if (propertyName == nameof(TableVariable.Fields)) return "FieldsCollection";

            return base.GetVMPropertyFromComponentProperty(propertyName);
        }

        protected override bool GetIsRegDialogWidthFull()
        {
            // Default counts as Full, so a table with no explicit width is laid out full width.
            return Variable.FieldWidth == FieldWidth.Full || Variable.FieldWidth == FieldWidth.Default;
        }

        protected override CompMask GetVariableFormatCompMask()
        {
            return CompMask.M_TABLE_FORMAT;
        }

        public override FocusedProperty SetFocusedProperty(string propertyName, object focusData, ExpanderTag tag)
        {
            // Focus on Fields, or on any of the listed column-level names, is moved to the columns
            // tab. The property name itself passes through unchanged.
            if (propertyName == nameof(TableVariable.Fields) ||
                propertyName == "RecordFieldDef.Name" ||
                propertyName == "Type" ||
                propertyName == "IsOptional" ||
                propertyName == "IsKey") tag = ExpanderTag.TableVarColumnsTab;
            return base.SetFocusedProperty(propertyName, focusData, tag);
        }

        public override string DefaultFormatLabel
        {
            get
            {
                // The label is looked up under the resource key DefaultListFormat.
                return s_resourceAccessor.GetLocalizedString("DefaultListFormat");
            }
        }
    }
}
