/*
 * Extends the variable-component view model for components that implement IRecordComponent,
 * keeping a RecordDefinitionViewModel in step with the component's field list.
 * UpdateComponentAsync captures the record and hands it to RecordDefinition. _record is null until
 * then, so the Fields change handler relies on that method having run first. Field-related
 * property names are mapped to the definition's FieldsCollection and routed to the record
 * definition tab when focused. Disposal releases the definition before the base class runs its own
 * cleanup.
 */
using System;
using System.Threading.Tasks;

using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Utility;
using Prism.Events;
using Prism.Services.Dialogs;

using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Services;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio {
    public class RecordComponentViewModel : VariableComponentViewModel {
        /// <summary>
        /// Set only by UpdateComponentAsync and read by the Fields change handler.
        /// </summary>
        private IRecordComponent _record;

        public RecordDefinitionViewModel RecordDefinition { get; } = new RecordDefinitionViewModel(NameKind.Component);

        public RecordComponentViewModel(Component component, IDialogService dialogService,
                IMergeTextService mergeTextService, IAdvancedMergeFieldService advancedMergeFieldService,
                IComponentManagementService componentManagementService, IEventAggregator eventAggregator,
                IComponentRepositoryContext context, IComponentTranslationService componentTranslationService,
                ITestBrowserService testBrowserService, Platform.ISchedulerProvider schedulerProvider, bool isModal)
            : base(component, dialogService, mergeTextService, advancedMergeFieldService, componentManagementService,
                    eventAggregator, context, componentTranslationService, testBrowserService, schedulerProvider, isModal) {}

        public override async Task UpdateComponentAsync() {
            if (!(Component is IRecordComponent)) {
                // Thrown before any assignment, so a component that is not a record leaves _record
                // and RecordDefinition unchanged.
                throw new ArgumentOutOfRangeException("Component", $"Argument must of type {typeof(IRecordComponent)}");
            }

            _record = (IRecordComponent)Component;
            // When this record differs from the current one, the RecordComponent setter also loads
            // its Fields into the definition.
            RecordDefinition.RecordComponent = _record;

            await base.UpdateComponentAsync();
        }

        protected override void component_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            if (e.PropertyName == nameof(IRecordComponent.Fields)) {
                // Assigning a new collection disposes the old validation wrappers, builds new ones
                // and revalidates; reassigning the same instance does nothing.
                RecordDefinition.FieldsCollection = _record.Fields;
            }

            base.component_PropertyChanged(sender, e);
        }

        /// <summary>
        /// Transforms a property name such as "InterviewLabel" returned by the HDF Component
        /// class to the Component ViewModel variation of the name.
        /// </summary>
        protected override string GetVMPropertyFromComponentProperty(string propertyName) {

            // Fields is shown through the definition's FieldsCollection, so its name is mapped
            // there instead of going through the base mapping.
            if (propertyName == nameof(IRecordComponent.Fields)) {
                return nameof(RecordDefinitionViewModel.FieldsCollection);
            }

            return base.GetVMPropertyFromComponentProperty(propertyName);
        }

        public override FocusedProperty SetFocusedProperty(string propertyName, object focusData, ExpanderTag tag) {
            switch (propertyName) {
                // The field-level names, including the qualified RecordFieldDef.Name, all move
                // focus to the record definition tab, and Annotation moves it to the notes tab.
                // Any other name keeps the tag the caller passed.
                case nameof(IRecordComponent.Fields):
                case nameof(RecordFieldDef)+"."+nameof(RecordFieldDef.Name):
                case nameof(RecordFieldDef.Type):
                case nameof(RecordFieldDef.IsOptional):
                case nameof(RecordFieldDef.IsKey):
                    tag = ExpanderTag.RecordDefTab;
                    break;
                case nameof(Component.Annotation):
                    tag = ExpanderTag.NotesTab;
                    break;
            }
            return base.SetFocusedProperty(propertyName, focusData, tag);
        }

        protected override bool GetIsRegDialogWidthFull() {
            // Both Full and Default widths count as full width; any other width returns false.
            return Variable.FieldWidth == Components.FieldWidth.Full || Variable.FieldWidth == Components.FieldWidth.Default;
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                // The definition is released only on explicit disposal, before the base class
                // disposes.
                RecordDefinition.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
