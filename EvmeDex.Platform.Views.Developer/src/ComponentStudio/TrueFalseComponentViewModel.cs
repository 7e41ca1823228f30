/*
 * Backs the editor for a true/false variable component. It rejects other component types, exposes
 * the variable's value type, selects the true/false format mask, and treats the Default field
 * width as full width.
 */
using System;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Views.Developer.Services;
using Prism.Events;
using Prism.Services.Dialogs;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
    public class TrueFalseComponentViewModel : VariableComponentViewModel
    {
        public TrueFalseComponentViewModel(Component component,
            IDialogService dialogService,
            IMergeTextService mergeTextService,
            IAdvancedMergeFieldService advancedMergeFieldService,
            IComponentManagementService componentManagementService,
            IEventAggregator eventAggregator,
            IComponentRepositoryContext context,
            IComponentTranslationService componentTranslationService,
            ITestBrowserService testBrowserService,
            ISchedulerProvider schedulerProvider,
            bool isModal) : base(component, dialogService, mergeTextService, advancedMergeFieldService, componentManagementService, eventAggregator, context, componentTranslationService, testBrowserService, schedulerProvider, isModal)
        {
            // The "as" check throws for null as well as for any component that is not a
            // TrueFalseVariable.
            if ((component as TrueFalseVariable) == null)
            {
                throw new ArgumentOutOfRangeException("component");
            }
        }

        public ValType VariableAnswerType
        {
            get
            {
                // This cast succeeds because the constructor only accepts a TrueFalseVariable.
                return (Component as Variable).ValType;
            }
        }

        protected override bool GetIsRegDialogWidthFull()
        {
            // For true/false components the Default width counts as full, whereas number
            // components count it as automatic.
            return Variable.FieldWidth == FieldWidth.Full || Variable.FieldWidth == FieldWidth.Default;
        }

        protected override CompMask GetVariableFormatCompMask()
        {
            // Selects the true/false format mask used when the variable's format choices are
            // looked up.
            return CompMask.M_TRUE_FALSE_FORMAT;
        }
    }
}
