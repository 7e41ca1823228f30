/*
 * Lets the component editor work with a date variable. It rejects any other component when
 * constructed, then answers the base view model's hooks with date-specific values: the answer
 * value type, whether the dialog width is automatic or full, and the format mask. The rest of the
 * editing behaviour is inherited from VariableComponentViewModel.
 */
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Views.Developer.Services;
using Prism.Events;
using Prism.Services.Dialogs;
using System;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
    public class DateComponentViewModel : VariableComponentViewModel
    {
        public DateComponentViewModel(Component component, IDialogService dialogService, IMergeTextService mergeTextService, 
            IAdvancedMergeFieldService advancedMergeFieldService, IComponentManagementService componentManagementService,
            IEventAggregator eventAggregator, IComponentRepositoryContext context, IComponentTranslationService componentTranslationService, ITestBrowserService testBrowserService,
            ISchedulerProvider schedulerProvider, bool isModal) : base (component, dialogService, mergeTextService, advancedMergeFieldService, componentManagementService, eventAggregator, context, componentTranslationService, testBrowserService, schedulerProvider, isModal)
        {
            // The check runs after the base constructor. Any component that is not a DateVariable,
            // null included, then raises ArgumentOutOfRangeException.
            if (component as DateVariable == null)
            {
                throw new ArgumentOutOfRangeException(nameof(component));
            }

        }

        /// <summary>
        /// The as-cast relies on Component still being the object checked in the constructor.
        /// Otherwise it would yield null and the property read would throw.
        /// </summary>
        public ValType VariableAnswerType => (this.Component as DateVariable).ValType;

        protected override bool GetIsRegDialogWidthAutomatic()
        {
            // Only the Calculated width counts as automatic.
            return Variable.FieldWidth == FieldWidth.Calculated;
        }

        protected override bool GetIsRegDialogWidthFull()
        {
            // Default is treated the same as Full, so a field with no explicit width is laid out
            // full width.
            return Variable.FieldWidth == FieldWidth.Full || Variable.FieldWidth == FieldWidth.Default;
        }

        protected override CompMask GetVariableFormatCompMask()
        {
            // Date fields share the date format mask.
            return CompMask.M_DATE_FORMAT;
        }
    }
}
